/*
 * Maps one point id to an array of site ids.
 */
namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
    public interface ISitesByPointId
    {
        ulong PointId { get; }
        ulong[] SiteIds { get; }
    }
}
