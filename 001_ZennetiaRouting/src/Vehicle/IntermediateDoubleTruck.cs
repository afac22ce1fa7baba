/*
 * Factory for vehicles of the intermediate double truck type. Each overload forwards the
 * dimensions, counts, weights and loads to SpecifiedVehicle.Create with the type fixed.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class IntermediateDoubleTruck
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
            // No gross weight is given, so null is passed and the gross weight is inferred as the
            // unladen weight plus the load weights. For example, 12000 kg unladen with loads of
            // 3000 and 2000 kg gives 17000 kg.
            return SpecifiedVehicle.Create(VehicleType.IntermediateDoubleTruck,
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
        /// An explicit gross weight is kept exactly as given, and no inference from the loads
        /// happens.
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
            return SpecifiedVehicle.Create(VehicleType.IntermediateDoubleTruck,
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
        /// A null gross weight falls back to the inferred sum; a value is used as is.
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
            return SpecifiedVehicle.Create(VehicleType.IntermediateDoubleTruck,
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
