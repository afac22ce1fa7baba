using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Zennetia.Navigation.Comms.Headers;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// A server the app talks to. Its address is read from the preferences at each request, so a
    /// changed setting takes effect at once; an address without a scheme is reached over https.
    /// </summary>
    public class Server : IServer
    {
        readonly Func<string> _address;
        readonly ICommsLayer _commsLayer;

        public Server(string name, Func<string> address, ICommsLayer commsLayer)
        {
            Name = name;
            _address = address;
            _commsLayer = commsLayer;
        }

        public Authorization Authorization { get; set; }

        /// <summary>
        /// The address delegate is called on every read, and a null address reads as empty.
        /// </summary>
        public string BaseUrl => _address() ?? string.Empty;

        public string Url => BaseUrl.Contains("://") ? BaseUrl.TrimEnd('/') : "https://" + BaseUrl.TrimEnd('/');

        public string Name { get; }

        public virtual string SendToServerResourcePath => string.Empty;

        public virtual ImmutableList<Header> AdditionalHeaders()
        {
            var headers = ImmutableList.Create<Header>(new NamedHeader("User-Agent", Agents.UserAgent));
            // User-Agent is always sent. The authorization header is added only while
            // Authorization is set, and it is read at each call.
            return Authorization == null ? headers : headers.Add(Authorization.Header);
        }

        public virtual ImmutableDictionary<string, string> AdditionalQueryParameters() => ImmutableDictionary<string, string>.Empty;

        /// <summary>Starts a request whose JSON answer is read into TData.</summary>
        protected CommsRequest<TData> Start<TData>(RequestAsyncCompletedEventHandler<TData> completionHandler, HttpMethod method,
            string resourcePath, IDictionary<string, string> parameters = null, object body = null, Func<string, TData> read = null,
            bool isHighestPriority = false)
        {
            // A string body is sent as it stands, any other object is serialised to JSON, and null
            // sends no body. Without a reader the answer is read as JSON into TData.
            var request = new CommsRequest<TData>(this, method, resourcePath, parameters,
                body == null ? null : body as string ?? JsonConvert.SerializeObject(body),
                read ?? (json => JsonConvert.DeserializeObject<TData>(json)));
            // The handler is attached before the request is queued, so a quick completion still
            // reaches it.
            if (completionHandler != null) request.RequestAsyncCompleted += completionHandler;
            _commsLayer.StartRequest(request, isHighestPriority);
            return request;
        }

        class NamedHeader : Header
        {
            public NamedHeader(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public override string Name { get; }

            public override string Value { get; }
        }
    }
}
