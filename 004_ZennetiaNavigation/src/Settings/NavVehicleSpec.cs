using Zennetia.GeoBase.Routing;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The vehicle the routes are planned for.
    /// </summary>
    public partial class NavVehicleSpec
    {
        static bool IsTruck(VehicleType type) => (type & VehicleType.Truck) != 0 || type == VehicleType.Unknown;

        /// <summary>Default height in feet (the default dimension unit): 13'6" for trucks.</summary>
        public static double DefaultHeight(VehicleType type) => IsTruck(type) ? 13.5 : 6.0;

        /// <summary>Default length in feet: a 53' trailer behind a tractor.</summary>
        public static double DefaultLength(VehicleType type) => IsTruck(type) ? 70.0 : 16.0;

        /// <summary>Default weight in pounds (the default weight unit).</summary>
        public static double DefaultWeight(VehicleType type) => IsTruck(type) ? 80000.0 : 5000.0;

        /// <summary>Default width in feet.</summary>
        public static double DefaultWidth(VehicleType type) => IsTruck(type) ? 8.5 : 6.5;
    }
}
