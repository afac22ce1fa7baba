using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Internal.Routing.ContractionHierarchy
{
    /// <summary>
    /// The client API connection class that connects to the IServer and manages the send/receive network messages.
    /// </summary>
    [Unobfuscated]
    internal class Client
    {

        /// <summary>
        /// Communication protocol
        /// </summary>
        private IContractionHierarchiesProtocol _protocol;

        
        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public IContractionHierarchiesProtocol Protocol
        {
            get { return _protocol; }
        }
        

        /// <summary>
        /// Gets the access id of the API.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public virtual string Identifier
        {
            get { return _protocol.Identifier; }
        }


        /// <summary>
        /// Gets the timeout of the request.
        /// </summary>
        /// <value>
        /// The timeout.
        /// </value>
        public virtual TimeSpan Timeout { get; private set; }

        /// <summary>
        /// Creates the specified API client.
        /// </summary>
        public Client(string server, int port, TimeSpan timeout)
            : this(server, port, timeout, null)
        {
        }

        /// <summary>
        /// Creates the specified API client.
        /// </summary>
        public Client(string server, int port, TimeSpan timeout, Dictionary<string, object> clientProperties)
        {
            Timeout = timeout;

            if (server.StartsWith("::mock::"))
            {
                // The mock path is whatever follows the last "::", so "::mock::routes/a.bin" gives
                // "routes/a.bin"; a bare "::mock::" gives an empty path.
                int i = server.LastIndexOf("::");
                _protocol = new MockClientProtocol { Path = server.Substring(i + 2), Client = this };
                return;
            }

            try
            {
                // The configured port always replaces any port given in the server string.
                UriBuilder builder = new UriBuilder(server)
                {
                    Port = port
                };

                _protocol = new HttpProtocol
                {
                    Uri = builder.Uri,
                    Client = this,
                    ClientProperties = clientProperties
                };
            }
            catch (UriFormatException e)
            {
                // Only the message of the URI error is kept; the original exception is not
                // attached as an inner exception.
                throw new InternalRoutingException(string.Format("Error in contraction hierarchies URI format: {0}", e.Message));
            }
        }

        /// <summary>
        /// Creates the specified API client.
        /// </summary>
        public Client(IContractionHierarchiesProtocol protocol)
        {
            // Timeout is left at its default of zero here, and that zero is what gets passed to
            // SendMessage.
            _protocol = protocol;
        }


        /// <summary>
        /// Performs the specified (synchronous) request.
        /// </summary>
        /// <param name="req"></param>
        public virtual void PerformRequest(Request req)
        {
            TimeSpan timeout = Timeout;

            // The request's own timeout applies only when the client timeout is TimeSpan.MaxValue
            // and the request value is not negative; it is read as milliseconds, so 2500 gives 2.5
            // seconds.
            if (timeout == TimeSpan.MaxValue && req.Timeout >= 0)
            {
                timeout = TimeSpan.FromMilliseconds(req.Timeout);
            }

            PerformRequest(req, timeout, null);
        }

        /// <summary>
        /// Performs the specified (synchronous) request.
        /// </summary>
        /// <param name="req"></param>
        /// <param name="cancellationToken"></param>
        public virtual void PerformRequest(Request req, ICancellationStatus cancellationToken)
        {
            // This overload always uses the client timeout, even when it is TimeSpan.MaxValue, and
            // never falls back to the request's timeout.
            PerformRequest(req, Timeout, cancellationToken);
        }

        /// <summary>
        /// Performs the specified(synchronous) request.
        /// </summary>
        /// <param name="req">The request.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="cancellationToken">The cancellation status.</param>
        private void PerformRequest(Request req, TimeSpan timeout, ICancellationStatus cancellationToken)
        {
            // The response stream is disposed after processing, including when
            // ProcessResponseStream throws, so the request must finish reading inside that call.
            using (ResponseStream response = _protocol.SendMessage(timeout, req, cancellationToken))
            {
                req.ProcessResponseStream(response);
            }
        }
    }
}
