/*
 * Bundles settable routing inputs: departure and destination sites, last known location, strategy
 * and vehicle spec.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Guidance
{
    public interface IRouteArgs
    {
        INavSite Departure { get; set; }

        INavSite Destination { get; set; }

        LatLon LastKnownLocation { get; set; }

        RoutingStrategy Strategy { get; set; }

        VehicleSpec VehicleSpec { get; set; }
    }
}
