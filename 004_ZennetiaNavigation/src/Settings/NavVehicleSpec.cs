using UnitsNet;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The vehicle the routes are planned for.
    /// </summary>
    public partial class NavVehicleSpec
    {
        static bool IsTruck(VehicleType type) => (type & VehicleType.Truck) != 0 || type == VehicleType.Unknown;

        // The preferences keep dimensions in metres and the weight in kilograms; the defaults are
        // whole feet and pounds (the default units) converted.

        /// <summary>Default height: 13'6" for trucks.</summary>
        public static double DefaultHeight(VehicleType type) => Length.FromFeet(IsTruck(type) ? 13.5 : 6.0).Meters;

        /// <summary>Default length: a 53' trailer behind a tractor, 70'.</summary>
        public static double DefaultLength(VehicleType type) => Length.FromFeet(IsTruck(type) ? 70.0 : 16.0).Meters;

        /// <summary>Default weight: 80,000 lb for trucks.</summary>
        public static double DefaultWeight(VehicleType type) => Mass.FromPounds(IsTruck(type) ? 80000.0 : 5000.0).Kilograms;

        /// <summary>Default width: 8'6" for trucks.</summary>
        public static double DefaultWidth(VehicleType type) => Length.FromFeet(IsTruck(type) ? 8.5 : 6.5).Meters;
    }
}
