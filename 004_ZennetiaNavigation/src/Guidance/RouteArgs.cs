using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>What a navigation session routes: from where (a site, or the last known location) to where, how, for which vehicle.</summary>
    public class RouteArgs : IRouteArgs
    {
        public INavSite Departure { get; set; }

        public INavSite Destination { get; set; }

        public LatLon LastKnownLocation { get; set; }

        public RoutingStrategy Strategy { get; set; }

        public VehicleSpec VehicleSpec { get; set; }
    }
}
