/*
 * Creates an HttpClient whose handler decompresses gzip responses and whose default headers
 * advertise gzip in Accept-Encoding, so servers may compress replies. Each call builds a new
 * client and handler.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Zennetia.Navigation.Fx;

namespace Zennetia.Navigation.Util
{
    public abstract class NetUtils
    {
        public static HttpClient CreateHttpClient()
        {
            var client = new HttpClient(
                new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.GZip
                }
            );

            var gzip = new StringWithQualityHeaderValue("gzip");
            client.DefaultRequestHeaders.AcceptEncoding.Add(gzip);

            return client;
        }
    }
}
