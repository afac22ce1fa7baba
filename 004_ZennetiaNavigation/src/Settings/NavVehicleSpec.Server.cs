using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Settings
{
    public partial class NavVehicleSpec
    {
        /// <summary>A vehicle as the back office describes it: metres and kilograms.</summary>
        public NavVehicleSpec(VehicleType vehicleType, double heightMeters, double lengthMeters, double widthMeters, double grossWeightKg,
            IPreferenceService preferences)
        {
            // Stored as given, already in metres and kilograms, with no conversion.
            VehicleType = vehicleType;
            HeightMeters = heightMeters;
            LengthMeters = lengthMeters;
            WidthMeters = widthMeters;
            GrossWeightKg = grossWeightKg;
        }

        public VehicleType VehicleType { get; }

        public double HeightMeters { get; }

        public double LengthMeters { get; }

        public double WidthMeters { get; }

        public double GrossWeightKg { get; }
    }
}
