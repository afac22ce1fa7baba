/*
 * A LatLon point tagged with a numeric id.
 */
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Query.SitesIntersectionService
{
    public interface IUnitPoint
    {
        ulong Id { get; }
        LatLon Point { get; }
    }
}
