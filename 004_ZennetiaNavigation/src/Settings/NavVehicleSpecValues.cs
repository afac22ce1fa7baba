using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The vehicle as the preferences hold it: type, dimensions in metres, weight in kilograms
    /// and the loads carried. Two specs are equal when all of these are.
    /// </summary>
    public partial class NavVehicleSpec
    {
        public NavVehicleSpec(IPreferenceService preferenceService)
            : this(preferenceService.VehicleType, preferenceService.VehicleHeight, preferenceService.VehicleLength,
                   preferenceService.VehicleWidth, preferenceService.VehicleWeight, preferenceService)
        {
        }

        /// <summary>A vehicle of the given type and size carrying the loads the preferences hold.</summary>
        public NavVehicleSpec(VehicleType type, double heightMeters, double lengthMeters, double widthMeters, double weightKg,
            IPreferenceService preferenceService)
        {
            VehicleType = type;
            HeightMeters = heightMeters;
            LengthMeters = lengthMeters;
            WidthMeters = widthMeters;
            WeightKg = weightKg;
            LoadInfo = preferenceService.LoadInfo;
        }

        public VehicleType VehicleType { get; }
        public double HeightMeters { get; }
        public double LengthMeters { get; }
        public double WidthMeters { get; }
        public double WeightKg { get; }
        public string LoadInfo { get; }

        public override bool Equals(object obj) =>
            obj is NavVehicleSpec other && VehicleType == other.VehicleType && HeightMeters == other.HeightMeters &&
            LengthMeters == other.LengthMeters && WidthMeters == other.WidthMeters && WeightKg == other.WeightKg &&
            LoadInfo == other.LoadInfo;

        public override int GetHashCode() => HashCode.Combine(VehicleType, HeightMeters, LengthMeters, WidthMeters, WeightKg, LoadInfo);
    }
}
