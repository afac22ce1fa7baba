using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// Sends one request to a server: its URL, the resource path and the query parameters (the
    /// server's own first), the server's headers, a JSON body for POST. Returns the answer's text,
    /// or throws a CommsRequestException naming what failed.
    /// </summary>
    internal static class HttpTransport
    {
        /// <summary>
        /// One client is shared by all requests. Its own timeout is off because each call sets one
        /// through the linked token.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public static string Send(IServer server, HttpMethod method, string resourcePath, IDictionary<string, string> parameters,
            string body, int timeoutMs, CancellationToken cancellation)
        {
            // The server's parameters come first. A name present in both lists is sent twice, not
            // merged.
            var query = server.AdditionalQueryParameters()
                .Concat(parameters ?? new Dictionary<string, string>())
                .Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty))
                .ToList();
            var url = server.Url.TrimEnd('/') + "/" + (resourcePath ?? string.Empty).TrimStart('/')
                      + (query.Count > 0 ? "?" + string.Join("&", query) : string.Empty);

            var message = new HttpRequestMessage(method == HttpMethod.POST ? System.Net.Http.HttpMethod.Post : System.Net.Http.HttpMethod.Get, url);
            if (method == HttpMethod.POST)
            {
                message.Content = new StringContent(body ?? string.Empty, Encoding.UTF8, "application/json");
            }
            foreach (var header in server.AdditionalHeaders())
            {
                // A header that cannot be added is skipped without an error.
                message.Headers.TryAddWithoutValidation(header.Name, header.Value);
            }

            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellation))
            {
                // Zero or less means no limit, since CancelAfter(0) would cancel at once.
                timeout.CancelAfter(timeoutMs > 0 ? timeoutMs : Timeout.Infinite);
                HttpResponseMessage response;
                string text;
                try
                {
                    // Sending and reading both use the timeout token, so a slow body also counts
                    // as a timeout.
                    response = Client.Send(message, timeout.Token);
                    text = response.Content.ReadAsStringAsync(timeout.Token).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                    // The caller's own cancel passes through unchanged. Only the timer's cancel
                    // becomes a Timeout.
                    throw;
                }
                catch (OperationCanceledException e)
                {
                    throw new CommsRequestException(CommsRequestError.Timeout, $"{url} did not answer in time.", inner: e);
                }
                catch (HttpRequestException e)
                {
                    throw new CommsRequestException(ErrorFor(e), $"{url} could not be reached: {e.Message}", inner: e);
                }

                // The body is read before the status is checked, so an error status carries the
                // server's text in ResponseBody.
                if (!response.IsSuccessStatusCode)
                {
                    var status = (int)response.StatusCode;
                    throw new CommsRequestException(CommsRequestException.ErrorForStatus(status), $"{url}: {status} {response.ReasonPhrase}", status, text);
                }
                return text;
            }
        }

        static CommsRequestError ErrorFor(HttpRequestException e)
        {
            // Only a SocketException that is the direct inner exception is mapped. Any other cause
            // becomes ConnectionFailed.
            switch ((e.InnerException as SocketException)?.SocketErrorCode)
            {
                case SocketError.ConnectionRefused: return CommsRequestError.ConnectionRefused;
                case SocketError.ConnectionReset: return CommsRequestError.ConnectionReset;
                case SocketError.HostNotFound: return CommsRequestError.HostNotFound;
                case SocketError.HostUnreachable: return CommsRequestError.HostUnreachable;
                case SocketError.NetworkUnreachable: return CommsRequestError.NetworkUnreachable;
                default: return CommsRequestError.ConnectionFailed;
            }
        }
    }
}
