/*
 * Factory for vehicles of the standard single truck type. All overloads forward their arguments to
 * SpecifiedVehicle.Create under that type.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class StandardSingleTruck
    {
        // ReSharper disable once UnusedMember.Global

        public static Vehicle Create(Distance height,
            Distance length,
            Distance width,
            int numberOfAxles,
            int numberOfTrailers,
            int numberOfWheels,
            Weight unladenWeight,
            params LoadSpec[] loads)
        {
            // Passes null as the gross weight, which makes it the unladen weight plus the load
            // weights. For example, 8000 kg unladen and a 2000 kg load gives 10000 kg.
            return SpecifiedVehicle.Create(VehicleType.StandardSingleTruck,
                height,
                length,
                width,
                numberOfAxles,
                numberOfTrailers,
                numberOfWheels,
                unladenWeight,
                null,
                loads);
        }

        /// <summary>
        /// Keeps the caller's gross weight as it is, whatever the loads add up to.
        /// </summary>
        public static Vehicle Create(Distance height,
            Distance length,
            Distance width,
            int numberOfAxles,
            int numberOfTrailers,
            int numberOfWheels,
            Weight unladenWeight,
            Weight grossWeight,
            params LoadSpec[] loads)
        {
            return SpecifiedVehicle.Create(VehicleType.StandardSingleTruck,
                height,
                length,
                width,
                numberOfAxles,
                numberOfTrailers,
                numberOfWheels,
                unladenWeight,
                grossWeight,
                loads);
        }

        /// <summary>
        /// Null falls back to the inferred gross weight; any other value is used directly.
        /// </summary>
        public static Vehicle Create(Distance height,
            Distance length,
            Distance width,
            int numberOfAxles,
            int numberOfTrailers,
            int numberOfWheels,
            Weight unladenWeight,
            Weight? grossWeight,
            params LoadSpec[] loads)
        {
            return SpecifiedVehicle.Create(VehicleType.StandardSingleTruck,
                height,
                length,
                width,
                numberOfAxles,
                numberOfTrailers,
                numberOfWheels,
                unladenWeight,
                grossWeight,
                loads);
        }
    }
}
