/*
 * Paged site search around a LatLon location, with a WKT geometry string as well.
 */
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Query
{
    public interface ISitesSearchByProximity : IBaseSitesSearch
    {
        LatLon Location { get; }
        string GeometryWkt { get; }
    }
}
