using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// Sends RestApiRequests to the server the comms layer holds under their server name.
    /// </summary>
    public class RestApiClient : IRestApiClient
    {
        public void Request(RestApiRequest request, Action<RestApiResponse> completionHandler)
        {
            // The blocking Request runs on the thread pool, and the handler is called there, not
            // on the caller's thread.
            Task.Run(() => completionHandler(Request(request)));
        }

        public RestApiResponse Request(RestApiRequest request)
        {
            var server = request.CommsLayer.GetServer(request.ServerName.ToString());
            // An unknown server name comes back as an error response; nothing is sent.
            if (server == null)
            {
                return new RestApiResponse(null, new InvalidOperationException($"No server '{request.ServerName}'."), false);
            }
            try
            {
                var json = HttpTransport.Send(server, request.Method, request.ResourcePath, request.Parameters, request.Body,
                    request.Timeout, CancellationToken.None);
                return new RestApiResponse(json, null, false);
            }
            catch (OperationCanceledException)
            {
                // Any OperationCanceledException, its subclasses included, is reported as a cancel
                // with no error.
                return new RestApiResponse(null, null, true);
            }
            catch (Exception e)
            {
                return new RestApiResponse(null, e, false);
            }
        }
    }
}
