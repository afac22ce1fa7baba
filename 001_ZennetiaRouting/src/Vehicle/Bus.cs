using System.Collections.Immutable;

namespace Zennetia.Routing.Vehicle
{
    /// <summary>
    ///     A class that represents a Bus vehicle type.
    /// </summary>
    class Bus
    {
        /// <summary>
        /// Instantiates an instance of the Bus vehicle type.
        /// </summary>
        /// <param name="height">The height of the vehicle.</param>
        /// <param name="length">The length of the vehicle.</param>
        /// <param name="width">The width of the vehicle.</param>
        /// <param name="numberOfAxles">The number of axles on the vehicle.</param>
        /// <param name="numberOfWheels">The number of wheels on the vehicle.</param>
        /// <param name="weight">The unladen weight of the vehicle.</param>
        /// <param name="numberOfTrailers">The number of trailers attached to the vehicle.</param>
        /// <param name="loads">An array containing the loads for this vehicle.</param>
        /// <returns>A Vehicle that represents a Bus.</returns>
        public static Vehicle Create(Distance height, Distance length, Distance width, int numberOfAxles,
            int numberOfWheels, Weight weight, int numberOfTrailers = 0, params LoadSpec[] loads)
        {
            // This overload takes wheels before weight and trailers last, but passes them on in
            // SpecifiedVehicle's order: axles, trailers, wheels. The gross weight is always null.
            return SpecifiedVehicle.Create(VehicleType.Bus, height, length, width, numberOfAxles, numberOfTrailers,
                numberOfWheels, weight, null, loads);
        }

        /// <summary>
        /// Instantiates an instance of the Bus vehicle type.
        /// </summary>
        /// <param name="height">The height of the vehicle.</param>
        /// <param name="length">The length of the vehicle.</param>
        /// <param name="width">The width of the vehicle.</param>
        /// <param name="numberOfAxles">The number of axles on the vehicle.</param>
        /// <param name="numberOfTrailers">The number of trailers attached to the vehicle.</param>
        /// <param name="numberOfWheels">The number of wheels on the vehicle.</param>
        /// <param name="unladenWeight">The unladen weight of the vehicle.</param>
        /// <param name="grossWeight">The gross weight of the vehicle (and any trailers).</param>
        /// <param name="loads">An array containing the loads for this vehicle.</param>
        /// <returns>A Vehicle that represents a Bus.</returns>
        public static Vehicle Create(Distance height, Distance length, Distance width, int numberOfAxles,
            int numberOfTrailers, int numberOfWheels, Weight unladenWeight, Weight? grossWeight,
            params LoadSpec[] loads)
        {
            // In this overload trailers come before wheels, and the gross weight must be given,
            // although it may be null. The argument list differs from the other overload's only by
            // that weight, so keep argument types distinct when calling.
            return SpecifiedVehicle.Create(VehicleType.Bus, height, length, width, numberOfAxles, numberOfTrailers,
                numberOfWheels, unladenWeight, grossWeight, loads);
        }
    }
}
