using System.Collections.Generic;

namespace Zennetia.Navigation.Comms.Event
{
    /// <summary>
    /// Where a request posted on the event bus goes: the server, the method, the resource path
    /// and the query parameters. Made with Envelope.Builder.
    /// </summary>
    public class Envelope
    {
        /// <summary>
        /// Private, so envelopes come only from EnvelopeBuilder.Build.
        /// </summary>
        Envelope(ServerName serverName, RequestMethod requestMethod, string resourcePath, IDictionary<string, string> parameters)
        {
            ServerName = serverName;
            RequestMethod = requestMethod;
            ResourcePath = resourcePath;
            Parameters = parameters;
        }

        public ServerName ServerName { get; }

        public RequestMethod RequestMethod { get; }

        public string ResourcePath { get; }

        public IDictionary<string, string> Parameters { get; }

        public static EnvelopeBuilder Builder(ServerName serverName) => new EnvelopeBuilder(serverName);

        public class EnvelopeBuilder
        {
            readonly ServerName _serverName;
            readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();
            /// <summary>
            /// Stays the enum's zero value when RequestMethod is never called.
            /// </summary>
            RequestMethod _requestMethod;
            /// <summary>
            /// Empty, not null, when ResourcePath is never called.
            /// </summary>
            string _resourcePath = string.Empty;

            internal EnvelopeBuilder(ServerName serverName)
            {
                _serverName = serverName;
            }

            public EnvelopeBuilder RequestMethod(RequestMethod requestMethod)
            {
                _requestMethod = requestMethod;
                return this;
            }

            public EnvelopeBuilder ResourcePath(string resourcePath)
            {
                _resourcePath = resourcePath;
                return this;
            }

            public EnvelopeBuilder Parameter(string name, string value)
            {
                // A repeated name overwrites the earlier value, so the last value wins.
                _parameters[name] = value;
                return this;
            }

            /// <summary>
            /// The parameters are copied, so later Parameter calls do not change an envelope
            /// already built.
            /// </summary>
            public Envelope Build() => new Envelope(_serverName, _requestMethod, _resourcePath, new Dictionary<string, string>(_parameters));
        }
    }
}
