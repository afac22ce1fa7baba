/*
 * Maps ISitesByPointId members onto SitesByPointId when reading JSON through the shared interface
 * converter.
 */
using Zennetia.Sites.Core.Query.SitesIntersectionService;

namespace Zennetia.Sites.Core.Serialization
{
    internal class SitesByPointConverter : AbstractInterfaceConverter<ISitesByPointId, SitesByPointId> 
    {
        public SitesByPointConverter() {}
    }
}
