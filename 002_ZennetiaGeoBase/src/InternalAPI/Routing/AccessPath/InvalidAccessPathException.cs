/*
 * A serializable access-path error with no members of its own; its internal constructor passes the
 * raw message to the base class for index parsing.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    using System;
    using System.Runtime.Serialization;


    [Serializable]
    public class InvalidAccessPathException : AccessPathException
    {
        internal InvalidAccessPathException(string errorMessage) : base(errorMessage)
        {
        }


        protected InvalidAccessPathException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
