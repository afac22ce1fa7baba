/*
 * A serializable access-path error with no added members; the raw message goes to the base class,
 * which extracts the stop index, path index and approach or departure flag.
 */
namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    using System;
    using System.Runtime.Serialization;


    [Serializable]
    public class LinkWithIdNotFoundException : AccessPathException
    {
        internal LinkWithIdNotFoundException(string errorMessage) : base(errorMessage)
        {
        }


        protected LinkWithIdNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
