using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>Traffic on a stretch of road as the map's traffic layer shows it: the road, how fast it flows.</summary>
    public class Traffic
    {
        public Traffic(string name, TrafficSpeedType trafficSpeed, IList<LatLon> points)
        {
            Name = name;
            TrafficSpeed = trafficSpeed;
            Points = points;
        }

        public string Name { get; }

        public TrafficSpeedType TrafficSpeed { get; }

        public IList<LatLon> Points { get; }
    }

    public static class TrafficUtil
    {
        /// <summary>Traffic points this near the route lie along it.</summary>
        public const double AlongRouteMeters = 15;

        /// <summary>The traffic's points that lie along the route, in the traffic's order.</summary>
        public static ImmutableList<LatLon> GetTrafficAlongRoute(LatLon[] routePoints, Traffic traffic)
        {
            if (routePoints.Length < 2) return ImmutableList<LatLon>.Empty;
            return traffic.Points
                .Where(point => Enumerable.Range(1, routePoints.Length - 1).Any(i =>
                    MathUtil.QuickDistanceFromPointToLine(point, routePoints[i - 1], routePoints[i], DistanceUnit.METERS, out _) <= AlongRouteMeters))
                .ToImmutableList();
        }
    }
}
