/*
 * Factory for vehicles of the straight truck type. Each overload passes its measurements, counts,
 * weights and loads to SpecifiedVehicle.Create with the type fixed.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class StraightTruck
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
            // No gross weight is given, so the gross weight is inferred as the unladen weight plus
            // the load weights. For example, 7000 kg with no loads gives 7000 kg.
            return SpecifiedVehicle.Create(VehicleType.StraightTruck,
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
        /// A given gross weight is used as is instead of the inferred sum.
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
            return SpecifiedVehicle.Create(VehicleType.StraightTruck,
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
        /// Null leads to inference from the loads; a value is used directly.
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
            return SpecifiedVehicle.Create(VehicleType.StraightTruck,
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
