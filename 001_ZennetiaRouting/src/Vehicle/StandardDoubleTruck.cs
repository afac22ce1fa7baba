/*
 * Factory for vehicles of the standard double truck type. Each overload passes its measurements,
 * counts, weights and loads to SpecifiedVehicle.Create with the type fixed.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class StandardDoubleTruck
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
            // No gross weight is supplied, so it is inferred as the unladen weight plus the summed
            // load weights. For example, 9000 kg with loads of 1000 and 500 kg gives 10500 kg.
            return SpecifiedVehicle.Create(VehicleType.StandardDoubleTruck,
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
        /// A supplied gross weight wins over any inference from the loads.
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
            return SpecifiedVehicle.Create(VehicleType.StandardDoubleTruck,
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
        /// With null the gross weight is inferred from the loads; otherwise the given value is
        /// kept.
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
            return SpecifiedVehicle.Create(VehicleType.StandardDoubleTruck,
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
