using System.Linq;
using Zennetia.GeoBase;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation
{
    /// <summary>
    /// A stop the navigator routes from or to: the GeoBase route stop (with its yard and access
    /// paths when it is a site) and the site it was made from, if any. An empty stop has no route
    /// stop.
    /// </summary>
    public class NavigationStop
    {
        public NavigationStop()
        {
        }

        public NavigationStop(LatLon location) : this(new RouteStop(location), null)
        {
        }

        public NavigationStop(RouteStop routeStop, INavSite site)
        {
            RouteStop = routeStop;
            Site = site;
        }

        public RouteStop RouteStop { get; }

        public INavSite Site { get; }

        public LatLon Location => RouteStop?.Location ?? LatLon.Empty;

        /// <summary>A stop with a yard holds the points inside it.</summary>
        public bool IsInsideYard(LatLon location)
        {
            return RouteStop is SiteRouteStop siteStop && siteStop.ContainsPoint(location);
        }

        /// <summary>
        /// The points of the stop's first departure (leaving) or approach (arriving) access path,
        /// in travel order; none when the stop has no such path.
        /// </summary>
        public LatLon[] GetAccessPathPoints(LatLon[] routePoints, bool isDeparture)
        {
            var paths = RouteStop == null ? null : isDeparture ? RouteStop.Departures : RouteStop.Approaches;
            if (paths == null || paths.Count == 0) return new LatLon[0];
            return paths[0].PointsInTravelOrder(RouteStop, isDeparture).Select(p => p.Point).ToArray();
        }

        /// <summary>A vehicle moving faster than the threshold starts the route in its heading.</summary>
        public void AddVehicleHeadingIfValid(VehiclePosition vehiclePosition, double movingThresholdMph)
        {
            if (RouteStop != null && vehiclePosition.IsMoving())
            {
                RouteStop.Heading = (float)vehiclePosition.Position.heading;
            }
        }

        /// <summary>
        /// While the vehicle is still inside this (departure) site's yard the route starts from the
        /// site, so that it leaves by the site's access paths; otherwise from the given start.
        /// </summary>
        public NavigationStop ToDepartureSite(NavigationStop start, VehiclePosition vehiclePosition, double movingThresholdMph)
        {
            if (RouteStop == null || !IsInsideYard(vehiclePosition.Position.location)) return start;
            AddVehicleHeadingIfValid(vehiclePosition, movingThresholdMph);
            return this;
        }
    }
}
