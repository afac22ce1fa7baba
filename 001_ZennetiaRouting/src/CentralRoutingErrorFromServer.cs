/*
 * Defines three exception types that separate errors raised inside the routing library, errors
 * reported by the central routing server, and remote errors. Each exception passes its message and
 * any inner exception to the base Exception, and each can be rebuilt from serialized data.
 */
using System;

namespace Zennetia.Routing
{
    public class CentralRoutingInternalException : Exception
    {
        public CentralRoutingInternalException(Exception innerException)
            : base("Internal error in central routing library", innerException)
        { }

        public CentralRoutingInternalException(string message)
            : base(message)
        { }

        public CentralRoutingInternalException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor, used to restore the exception from SerializationInfo.
        /// </summary>
        protected CentralRoutingInternalException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    public class CentralRoutingInternalServerException : Exception
    {
        public CentralRoutingInternalServerException(Exception innerException)
            : base("Internal error within central routing server", innerException)
        { }

        /// <summary>
        /// A fixed prefix goes before the message, so "timeout" becomes "Internal error within
        /// central routing server - timeout"; this overload keeps no inner exception.
        /// </summary>
        public CentralRoutingInternalServerException(string message)
            : base("Internal error within central routing server - " + message)
        { }

        protected CentralRoutingInternalServerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }

    public class CentralRoutingRemoteException : Exception
    {
        /// <summary>
        /// This is the only public constructor, so code outside the class must always supply the
        /// wrapped cause.
        /// </summary>
        public CentralRoutingRemoteException(Exception innerException)
            : base("Remote error encountered", innerException)
        { }

        protected CentralRoutingRemoteException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
