/*
 * Wraps an Exception so it can travel as a protocol payload; only the constructor sets it.
 */
namespace Zennetia.Routing.Internal.Protocol
{
    using System;
    using Newtonsoft.Json;

    public class RemoteExceptionPayload
    {
        public RemoteExceptionPayload(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }
}
