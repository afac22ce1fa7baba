using Zennetia.GeoBase.InternalAPI.Routing;

namespace Zennetia.Sites.Core.Models
{
    /// <summary>
    /// A site that can also be turned into a stop for routing.
    /// </summary>
    public interface ISite : ISiteData
    {
        /// <summary>
        /// Converts this site to a RouteStop which can be added to a CompositeRouteRequest
        /// </summary>
        SiteRouteStop ToRouteStop();
    }
}
