using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Routing;

namespace Zennetia.Routing.GeoBase
{
    /// <summary>
    /// Maps the service's own vehicle types onto the mapping engine's vehicle types, one to one
    /// except where names differ.
    /// </summary>
    internal class VehicleTypeMarshaller
    {
        public Zennetia.GeoBase.Routing.VehicleType ToGeoBase(VehicleType vehicleType)
        {
            switch (vehicleType)
            {
                case VehicleType.Automobile:
                    return Zennetia.GeoBase.Routing.VehicleType.Auto;

                case VehicleType.Bus:
                    return Zennetia.GeoBase.Routing.VehicleType.Bus;

                case VehicleType.Emergency:
                    return Zennetia.GeoBase.Routing.VehicleType.Emergency;

                case VehicleType.Taxi:
                    return Zennetia.GeoBase.Routing.VehicleType.Taxi;

                case VehicleType.StraightTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.StraightTruck;

                case VehicleType.StandardDoubleTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.StandardDouble;

                case VehicleType.IntermediateDoubleTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.IntermediateDouble;

                case VehicleType.LongDoubleTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.LongDouble;

                case VehicleType.StandardTripleTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.Triple;

                case VehicleType.Unknown:
                    return Zennetia.GeoBase.Routing.VehicleType.Unknown;

                // The service's StandardSingleTruck corresponds to the engine's TractorSemiTrailer; the
                // names differ, so this case cannot be matched by name.
                case VehicleType.StandardSingleTruck:
                    return Zennetia.GeoBase.Routing.VehicleType.TractorSemiTrailer;
                // Any value without a case here, including future additions to the enum, throws
                // instead of falling back to a default type.
                default:
                    throw new InvalidCastException("Cannot marshall " + vehicleType + " to GeoBase");
            }
        }

        /// <summary>
        /// The engine's types are flags: every service type whose engine flag is set, in the
        /// service enum's order. None for Default or flags no service type stands for.
        /// </summary>
        public IEnumerable<VehicleType> FromGeoBase(Zennetia.GeoBase.Routing.VehicleType gbVehicleType)
        {
            return ((VehicleType[])Enum.GetValues(typeof(VehicleType)))
                .Where(vehicleType => (gbVehicleType & ToGeoBase(vehicleType)) != 0)
                .ToList();
        }
    }
}
