/*
 * Extends IVehicleSpeed with a heading, a location, the nearest and the last known road, and an
 * off-road flag, all settable.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Guidance
{
    public interface IVehicleStatus : IVehicleSpeed
    {
        double Heading { get; set; }

        LatLon Location { get; set; }
        
        GeoCodeFull NearestRoad { get; set; }
        
        GeoCodeFull LastKnownRoad { get; set; }

        bool IsOffRoad { get; set; }
    }
}
