using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Routing
{
    /// <summary>
    /// otherSites defaults to null, so callers can pass just the site.
    /// </summary>
    public interface IRouteStopResolver
    {
        /// <summary>
        /// other is slightly obsolete and shouldn't be needed now that remote points on Sites have been removed
        /// </summary>
        SiteRouteStop ResolveRouteStop(ISite site, ISite[] otherSites = null);
    }
}
