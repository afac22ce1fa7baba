using System.Collections.Immutable;

namespace Zennetia.Routing.Vehicle
{
    /// <summary>
    ///     A class that represents an Automobile vehicle type.
    /// </summary>
    class Automobile
    {
        /// <summary>
        /// Instantiates an instance of the Automobile vehicle type.
        /// </summary>
        /// <param name="vehicleType">The name of or code that represents this vehicle.</param>
        /// <returns>A Vehicle that represents an automobile.</returns>
        public static Vehicle Create(VehicleType vehicleType = VehicleType.Automobile)
        {
            // A car preset: zero dimensions and weights, 2 axles, 0 trailers, 4 wheels, and no
            // gross weight.
            return SpecifiedVehicle.Create(vehicleType, Distance.Zero, Distance.Zero, Distance.Zero, 2, 0, 4,
                Weight.Zero, Weight.Zero);
        }

        /// <summary>
        /// Instantiates an instance of the Automobile vehicle type.
        /// </summary>
        /// <param name="vehicleType">The name of or code that represents this vehicle.</param>
        /// <param name="loads">An enumerable containing the loads for this vehicle.</param>
        /// <returns>A Vehicle that represents an automobile.</returns>
        public static Vehicle Create(VehicleType vehicleType = VehicleType.Automobile, params LoadSpec[] loads)
        {
            // The same preset as above, with the given loads attached.
            return SpecifiedVehicle.Create(vehicleType, Distance.Zero, Distance.Zero, Distance.Zero, 2, 0, 4,
                Weight.Zero, Weight.Zero, loads);
        }

        /// <summary>
        /// Instantiates an instance of the Automobile vehicle type.
        /// </summary>
        /// <param name="height">The height of the vehicle.</param>
        /// <param name="length">The length of the vehicle.</param>
        /// <param name="width">The width of the vehicle.</param>
        /// <param name="numberOfAxles">The number of axles on the vehicle.</param>
        /// <param name="numberOfTrailers">The number of trailers attached to the vehicle.</param>
        /// <param name="numberOfWheels">The number of wheels on the vehicle.</param>
        /// <param name="unladenWeight">The unladen weight of the vehicle.</param>
        /// <param name="grossWeight">The gross weight of the vehicle (and any trailers).</param>
        /// <param name="loads">An enumerable containing the vehicles loads.</param>
        /// <returns>A Vehicle that represents an automobile.</returns>
        public static Vehicle Create(Distance height, Distance length, Distance width, int numberOfAxles,
            int numberOfTrailers, int numberOfWheels, Weight unladenWeight, Weight? grossWeight = null,
            params LoadSpec[] loads)
        {
            // Unlike the other overloads, the vehicle type is fixed to Automobile here. An omitted
            // gross weight is passed through as null.
            return SpecifiedVehicle.Create(VehicleType.Automobile, height, length, width, numberOfAxles, numberOfTrailers,
                numberOfWheels, unladenWeight, grossWeight, loads);
        }
    }
}
