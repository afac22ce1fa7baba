using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>Where the vehicle is, how fast it goes, the road it is on and that road's limit.</summary>
    public class VehicleStatus : IVehicleStatus
    {
        public double Heading { get; set; }

        public LatLon Location { get; set; }

        public GeoCodeFull NearestRoad { get; set; }

        public GeoCodeFull LastKnownRoad { get; set; }

        public bool IsOffRoad { get; set; }

        public double VehicleSpeed { get; set; }

        public SpeedUnit VehicleSpeedUnit { get; set; }

        public double SpeedLimit { get; set; }

        public SpeedUnit SpeedLimitUnit { get; set; }
    }
}
