/*
 * Factory for taxi vehicles. The parameterless overload delegates to Automobile.Create, and the
 * others build a fully specified taxi through SpecifiedVehicle.Create.
 */
namespace Zennetia.Routing.Vehicle
{
    internal class Taxi
    {
        // ReSharper disable once UnusedMember.Global
        public static Vehicle Create()
        {
            return Automobile.Create(VehicleType.Taxi);
        }

        public static Vehicle Create(Distance height,
            Distance length,
            Distance width,
            int numberOfAxles,
            int numberOfTrailers,
            int numberOfWheels,
            Weight unladenWeight,
            params LoadSpec[] loads)
        {
            // No gross weight is passed, so it is inferred as the unladen weight plus the loads.
            // For example, 1500 kg with a 300 kg load gives 1800 kg.
            return SpecifiedVehicle.Create(VehicleType.Taxi,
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
            // A supplied gross weight is kept; null falls back to the inferred value.
            return SpecifiedVehicle.Create(VehicleType.Taxi,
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
