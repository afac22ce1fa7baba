using System.Collections.Immutable;

namespace Zennetia.Routing.Vehicle
{
    /// <summary>
    ///     A class that represents an EmergencyVehicle vehicle type.
    /// </summary>
    class EmergencyVehicle
    {
        /// <summary>
        /// Instantiates an instance of the Emergency vehicle type.
        /// </summary>
        /// <param name="height">The height of the vehicle.</param>
        /// <param name="length">The length of the vehicle.</param>
        /// <param name="width">The width of the vehicle.</param>
        /// <param name="numberOfAxles">The number of axles on the vehicle.</param>
        /// <param name="numberOfTrailers">The number of trailers attached to the vehicle.</param>
        /// <param name="numberOfWheels">The number of wheels on the vehicle.</param>
        /// <param name="weight">The unladen weight of the vehicle.</param>
        /// <param name="loads">An array representing any loads for this vehicle.</param>
        /// <returns>A Vehicle that represents an emergency vehicle.</returns>
        public static Vehicle Create(Distance height, Distance length, Distance width, int numberOfAxles,
            int numberOfTrailers, int numberOfWheels, Weight weight, params LoadSpec[] loads)
        {
            // The gross weight is always null. The parameter order matches SpecifiedVehicle:
            // axles, trailers, wheels.
            return SpecifiedVehicle.Create(VehicleType.Emergency, height, length, width, numberOfAxles, numberOfTrailers,
                numberOfWheels, weight, null, loads);
        }

        /// <summary>
        /// Instantiates an instance of the Emergency vehicle type.
        /// </summary>
        /// <param name="height">The height of the vehicle.</param>
        /// <param name="length">The length of the vehicle.</param>
        /// <param name="width">The width of the vehicle.</param>
        /// <param name="numberOfAxles">The number of axles on the vehicle.</param>
        /// <param name="numberOfTrailers">The number of trailers attached to the vehicle.</param>
        /// <param name="numberOfWheels">The number of wheels on the vehicle.</param>
        /// <param name="unladenWeight">The unladen weight of the vehicle.</param>
        /// <param name="grossWeight">The gross weight of the vehicle (and any trailers).</param>
        /// <param name="loads">An array representing any loads for this vehicle.</param>
        /// <returns>A Vehicle that represents an emergency vehicle.</returns>
        public static Vehicle Create(Distance height, Distance length, Distance width, int numberOfAxles,
            int numberOfTrailers, int numberOfWheels, Weight unladenWeight, Weight? grossWeight, params LoadSpec[] loads)
        {
            // The same as above, but with an explicit gross weight that may be null. The type is
            // always Emergency.
            return SpecifiedVehicle.Create(VehicleType.Emergency, height, length, width, numberOfAxles, numberOfTrailers,
                numberOfWheels, unladenWeight, grossWeight, loads);
        }
    }
}
