using System;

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
            LoadInfo = preferenceService.LoadInfo;
        }

        /// <summary>The loads carried (IPreferenceService.LoadInfo); null for a vehicle from the back office.</summary>
        public string LoadInfo { get; }

        public override bool Equals(object obj) =>
            obj is NavVehicleSpec other && VehicleType == other.VehicleType && HeightMeters == other.HeightMeters &&
            LengthMeters == other.LengthMeters && WidthMeters == other.WidthMeters && GrossWeightKg == other.GrossWeightKg &&
            LoadInfo == other.LoadInfo;

        public override int GetHashCode() => HashCode.Combine(VehicleType, HeightMeters, LengthMeters, WidthMeters, GrossWeightKg, LoadInfo);
    }
}
