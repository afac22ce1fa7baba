/*
 * Builds an engine route from a recorded GPS trace. Both overloads do the same work for their own
 * argument type. Each GPS point becomes a stop timed relative to the point before it. The route
 * gets its strategy, vehicle and start time, then the first stop becomes the start, the last the
 * end, and the rest intermediate stops in order.
 */
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing.GeoBase.Internal;
using Zennetia.Routing.Internal;

namespace Zennetia.Routing.GeoBase
{
	internal class FittedHistoryArgumentsMarshaller
	{
		public virtual IRoute ToGeoBase(FittedHistoryArguments arguments)
		{
			var gpsPointMarshaller = new GpsPointMarshaller();
			// The first point's elapsed time is measured from RouteStartTimestamp, and each later
			// one from the point before it.
			var previousTimestamp = arguments.RouteStartTimestamp;
			var routeStops = new List<Zennetia.GeoBase.RouteStop>();
			foreach (var gpsPoint in arguments.GpsPoints)
			{
				routeStops.Add(gpsPointMarshaller.ToGeoBase(gpsPoint, previousTimestamp));
				previousTimestamp = gpsPoint.Timestamp;
			}

			var route = new Route();
			route.Strategy = new RoutingStrategyMarshaller().ToGeoBase(arguments.RoutingStrategy);
			route.VehicleSpec = new VehicleMarshaller().ToGeoBase(arguments.Vehicle);
			route.CurrentTime = arguments.RouteStartTimestamp.UtcDateTime;
			// An empty point list makes First throw InvalidOperationException. A single point
			// becomes both start and end, and with two points the loop adds no intermediate stop.
			route.Start = routeStops.First();
			for (var i = 1; i < routeStops.Count - 1; i++)
			{
				route.AddStopAtEnd(routeStops[i]);
			}
			route.End = routeStops.Last();

			return route;
		}

		public virtual IRoute ToGeoBase(FittedHistoryOnOffStreetArguments arguments)
		{
			var gpsPointMarshaller = new GpsPointMarshaller();
			var previousTimestamp = arguments.RouteStartTimestamp;
			var routeStops = new List<Zennetia.GeoBase.RouteStop>();
			foreach (var gpsPoint in arguments.GpsPoints)
			{
				routeStops.Add(gpsPointMarshaller.ToGeoBase(gpsPoint, previousTimestamp));
				previousTimestamp = gpsPoint.Timestamp;
			}

			var route = new Route();
			route.Strategy = new RoutingStrategyMarshaller().ToGeoBase(arguments.RoutingStrategy);
			var v = arguments.Vehicle;
			route.VehicleSpec = new VehicleMarshaller().ToGeoBase(v);
			route.CurrentTime = arguments.RouteStartTimestamp.UtcDateTime;
			route.Start = routeStops.First();
			for (var i = 1; i < routeStops.Count - 1; i++)
			{
				route.AddStopAtEnd(routeStops[i]);
			}
			route.End = routeStops.Last();

			return route;
		}
	}
}
