using Newtonsoft.Json;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Sites.Core.Routing;

namespace Zennetia.Sites.Core.Models
{
	/// <summary>
	/// A site that can be turned into a route stop; the resolver given at construction does the
	/// work, and a site read from JSON gets a new RouteStopResolver.
	/// </summary>
	public class Site : SiteData, ISite
	{
		private readonly IRouteStopResolver _routeStopResolver;

		[JsonConstructor]
		public Site(ISiteData source = null)
			: this(new RouteStopResolver(), source)
		{
		}

		internal Site(IRouteStopResolver routeStopResolver, ISiteData source = null)
			: base(source)
		{
			_routeStopResolver = routeStopResolver;
		}

		public SiteRouteStop ToRouteStop()
		{
			return _routeStopResolver.ResolveRouteStop(this);
		}
	}
}
