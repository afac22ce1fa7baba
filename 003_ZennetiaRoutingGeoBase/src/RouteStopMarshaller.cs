/*
 * Builds an engine route stop from a stop's location through the unchecked helper and copies its
 * description across.
 */
using Zennetia.GeoBase;
using Zennetia.Routing.GeoBase.Utility;

namespace Zennetia.Routing.GeoBase
{
	internal class RouteStopMarshaller
	{
		public Zennetia.GeoBase.RouteStop ToGeoBase(IRouteStop routeStop)
		{
			var gbRouteStop = GeoBaseRouteHelper.CreateUncheckedRouteStop(routeStop.Location);
			gbRouteStop.Description = routeStop.Description;
			return gbRouteStop;
		}
	}
}
