/*
 * Pairs the vehicle speed and the speed limit, each with its own SpeedUnit. The two units may
 * differ, so convert before comparing.
 */
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.Navigation.Guidance
{
    public interface IVehicleSpeed
    {
        double VehicleSpeed { get; set; }

        SpeedUnit VehicleSpeedUnit { get; set; }

        double SpeedLimit { get; set; }

        SpeedUnit SpeedLimitUnit { get; set; }
    }
}
