/*
 * Factory for vehicles of the long double truck type. Every overload hands its dimensions, axle,
 * trailer and wheel counts, weights and loads to SpecifiedVehicle.Create under that type.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class LongDoubleTruck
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
            // Passes null for the gross weight, so it becomes the unladen weight plus the sum of
            // the load weights. For example, 15000 kg with one 5000 kg load gives 20000 kg.
            return SpecifiedVehicle.Create(VehicleType.LongDoubleTruck,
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
        /// The given gross weight is used unchanged, even if it differs from the unladen weight
        /// plus the loads.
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
            return SpecifiedVehicle.Create(VehicleType.LongDoubleTruck,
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
        /// Null means infer the gross weight from the loads; a value is used directly.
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
            return SpecifiedVehicle.Create(VehicleType.LongDoubleTruck,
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
