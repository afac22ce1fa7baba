using System.Collections.Generic;
using Zennetia.Navigation.Comms.Event;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// A plain request to one of the comms layer's servers: resource path, method, query
    /// parameters and body.
    /// </summary>
    public class RestApiRequest
    {
        public RestApiRequest(ServerName serverName, ICommsLayer commsLayer, string resourcePath, HttpMethod method,
            IDictionary<string, string> parameters, string body)
        {
            ServerName = serverName;
            CommsLayer = commsLayer;
            ResourcePath = resourcePath;
            Method = method;
            Parameters = parameters ?? new Dictionary<string, string>();
            Body = body;
        }

        public ServerName ServerName { get; }

        public ICommsLayer CommsLayer { get; }

        public string ResourcePath { get; }

        public HttpMethod Method { get; }

        public IDictionary<string, string> Parameters { get; }

        public string Body { get; }

        /// <summary>Milliseconds to wait for the answer.</summary>
        public int Timeout { get; set; } = 30000;
    }

    /// <summary>
    /// The answer to a RestApiRequest: the text the server sent, or the error, or the cancel.
    /// </summary>
    public class RestApiResponse
    {
        public RestApiResponse(string json, System.Exception error, bool isCancelled)
        {
            Json = json;
            Error = error;
            IsCancelled = isCancelled;
        }

        public string Json { get; }

        public System.Exception Error { get; }

        public bool IsCancelled { get; }
    }
}
