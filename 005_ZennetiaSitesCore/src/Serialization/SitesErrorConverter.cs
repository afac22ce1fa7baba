/*
 * Maps ISitesError members onto SitesError when reading JSON through the interface converter.
 */
using Zennetia.Sites.Core.Query;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SitesErrorConverter : AbstractInterfaceConverter<ISitesError, SitesError> 
    {
        public SitesErrorConverter() {}
    }
}
