/*
 * Requests directions for the given stops from a Navigo service at the URI, returning the
 * Directions the request callback assigned, or an empty Directions if it had not run.
 */
using System;

using Zennetia.GeoBase.Internal.Routing.Navigo;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.InternalAPI.Routing.Navigo
{
	public class NavigoServiceBridge
	{
		public static Directions GetDirections(Uri uri, string configID, string password, params RouteStop[] stops)
		{
			Directions dirs = new Directions();
			NavigoServiceClient navigoServiceClient = new NavigoServiceClient(uri);
			NavigoRouteRequest request = new NavigoRouteRequest(stops, configID, password, directions => dirs = directions);
			navigoServiceClient.PerformRequest(request);
			return dirs;
		}
	}
}
