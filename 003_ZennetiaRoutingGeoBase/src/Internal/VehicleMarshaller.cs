/*
 * Converts vehicle descriptions in both directions between the service's IVehicle and the engine's
 * VehicleSpec. ToGeoBase resolves every value, narrows it to whole kilograms or centimetres, maps
 * the type, and writes each load into a numbered slot. FromGeoBase reads the fields back, maps the
 * flag-style engine type to a single service type, and collects loads from the first 20 slots.
 * Each call creates its own marshallers, so calls share no state.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing.Vehicle;
using Zennetia.Routing;

namespace Zennetia.Routing.GeoBase.Internal
{
    public class VehicleMarshaller
    {
        public VehicleSpec ToGeoBase(IVehicle vehicle)
        {
            var loadTypeMarshaller = new LoadTypeMarshaller();
            var gbVehicleProfile = new VehicleSpec();
            // The int cast truncates toward zero, so 1234.9 kg becomes 1234 and fractions are lost
            // on a round trip.
            gbVehicleProfile.GrossWeight_kg = (int)vehicle.GrossWeight.ResolvedValue.Kg;
            gbVehicleProfile.Height_cm = (int)vehicle.Height.ResolvedValue.Centimeters;
            gbVehicleProfile.Length_cm = (int)vehicle.Length.ResolvedValue.Centimeters;
            gbVehicleProfile.NumberOfAxles = vehicle.NumberOfAxles.ResolvedValue;
            gbVehicleProfile.NumberOfTrailers = vehicle.NumberOfTrailers.ResolvedValue;
            gbVehicleProfile.NumberOfWheels = vehicle.NumberOfWheels.ResolvedValue;
            gbVehicleProfile.UnladenWeight_kg = (int)vehicle.UnladenWeight.ResolvedValue.Kg;
            gbVehicleProfile.VehicleType = new VehicleTypeMarshaller().ToGeoBase(vehicle.Type.ResolvedValue);
            gbVehicleProfile.Width_cm = (int)vehicle.Width.ResolvedValue.Centimeters;
            gbVehicleProfile.KingpinToLastAxle_cm = (int)vehicle.KingpinToLastAxle.ResolvedValue.Centimeters;

            // i is the slot index, so the first load goes to slot 0 and the rest follow in
            // enumeration order. FromGeoBase reads back only slots 0 to 19.
            int i = 0;
            foreach (var load in vehicle.Loads.ResolvedValue)
            {
                // The uint cast truncates the weight. A load of less than 1 kg is written as 0,
                // and FromGeoBase treats 0 as an empty slot, so that load does not come back.
                gbVehicleProfile.SetLoadInfo(i, loadTypeMarshaller.ToGeoBase(load.Type), (uint)load.Weight.Kg);
                ++i;
            }

            return gbVehicleProfile;
        }

        public IVehicle FromGeoBase(VehicleSpec gbVehicleSpec)
        {
            var unladenWeight = new Weight(Weight.Unit.Kg, gbVehicleSpec.UnladenWeight_kg);
            var grossWeight = new Weight(Weight.Unit.Kg, gbVehicleSpec.GrossWeight_kg);
            var height = new Distance(Distance.Unit.Centimeters, gbVehicleSpec.Height_cm);
            var length = new Distance(Distance.Unit.Centimeters, gbVehicleSpec.Length_cm);
            var width = new Distance(Distance.Unit.Centimeters, gbVehicleSpec.Width_cm);
            var kingpinToLastAxle = new Distance(Distance.Unit.Centimeters, gbVehicleSpec.KingpinToLastAxle_cm);
            var numAxles = gbVehicleSpec.NumberOfAxles;
            var numTrailers = gbVehicleSpec.NumberOfTrailers;
            var numWheels = gbVehicleSpec.NumberOfWheels;
            // The engine type can match several service types. Only the first in the service
            // enum's order is kept, and when none match the enum's default value is used.
            var vehicleType = new VehicleTypeMarshaller().FromGeoBase(gbVehicleSpec.VehicleType).FirstOrDefault();
            var loadTypeMarshaller = new LoadTypeMarshaller();
            var loads = new List<ILoadSpec>();
            // All 20 slots are scanned whatever the vehicle holds, and empty slots are filtered
            // out below.
            for (int i = 0; i < 20; ++i)
            {
                Zennetia.GeoBase.Routing.LoadType gbLoadType;
                uint gbLoadWeightKg;
                gbVehicleSpec.GetLoadInfo(i, out gbLoadType, out gbLoadWeightKg);
                // A zero weight marks a slot as unused, so gaps close up. For example, loads in
                // slots 0 and 3 come back as a two-item list.
                if (gbLoadWeightKg > 0)
                {
                    loads.Add(new LoadSpec(loadTypeMarshaller.FromGeoBase(gbLoadType), new Weight(Weight.Unit.Kg, gbLoadWeightKg)));
                }
            }

            // Each value is wrapped as already resolved, and the loads are frozen into an
            // immutable list.
            return new Zennetia.Routing.Vehicle.Vehicle(
                vehicleType: Resolvable.Create(vehicleType),
                height: Resolvable.Create(height),
                length: Resolvable.Create(length),
                width: Resolvable.Create(width),
                kingpinToLastAxle: Resolvable.Create(kingpinToLastAxle),
                numberOfAxles: Resolvable.Create(numAxles),
                numberOfTrailers: Resolvable.Create(numTrailers),
                numberOfWheels: Resolvable.Create(numWheels),
                unladenWeight: Resolvable.Create(unladenWeight),
                grossWeight: Resolvable.Create(grossWeight),
                loads: Resolvable.CreateEnumerable(loads.ToImmutableList()));
        }
    }
}
