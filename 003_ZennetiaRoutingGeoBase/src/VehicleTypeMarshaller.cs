using System;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Routing.GeoBase
{
    /// <summary>
    /// Maps the service's own vehicle types onto the mapping engine's vehicle types, one to one
    /// except where names differ.
    /// </summary>
    internal class VehicleTypeMarshaller
    {
        public VehicleType ToGeoBase(Vehicle.VehicleType vehicleType)
        {
            switch (vehicleType)
            {
                case Vehicle.VehicleType.Atv:
                    return VehicleType.Atv;

                case Vehicle.VehicleType.Automobile:
                    return VehicleType.Automobile;

                case Vehicle.VehicleType.ArticulatedTruck:
                    return VehicleType.ArticulatedTruck;

                case Vehicle.VehicleType.Bike:
                    return VehicleType.Bike;

                case Vehicle.VehicleType.Carpool:
                    return VehicleType.Carpool;

                case Vehicle.VehicleType.DualAxleTruck:
                    return VehicleType.DualAxleTruck;

                case Vehicle.VehicleType.Hazmat:
                    return VehicleType.Hazmat;

                case Vehicle.VehicleType.LightTruck:
                    return VehicleType.LightTruck;

                case Vehicle.VehicleType.Motorcycle:
                    return VehicleType.Motorcycle;

                case Vehicle.VehicleType.MaximumWeightTruck:
                    return VehicleType.MaximumWeightTruck;

                // The service's TruckwithTrailer corresponds to the engine's TrailerTruck; the
                // names differ, so this case cannot be matched by name.
                case Vehicle.VehicleType.TruckwithTrailer:
                    return VehicleType.TrailerTruck;
                // Any value without a case here, including future additions to the enum, throws
                // instead of falling back to a default type.
                default:
                    throw new InvalidCastException("Cannot marshall " + vehicleType + " to GeoBase");
            }
        }
    }
}
