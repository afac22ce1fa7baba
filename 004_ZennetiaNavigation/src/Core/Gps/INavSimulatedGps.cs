/*
 * Extends a simulated GPS with a time multiplier and direct location and speed setting, using
 * GeoBase types.
 */
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Core.Gps
{
    public interface INavSimulatedGps : ISimulatedGps
    {
        double TimeMultiplier { get; set; }

        void SetLocation(Zennetia.GeoBase.LatLon lastKnownLocation);
        void SetSpeed(double speed, Zennetia.GeoBase.SpeedUnit speedUnit);
    }
}
