using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Zennetia.Routing.Vehicle
{
    /// <summary>
    /// Shared builder for the typed vehicle factories. KingpinToLastAxle is always left unresolved.
    /// </summary>
    internal class SpecifiedVehicle
    {
        public static Vehicle Create(VehicleType vehicleType,
            Distance height,
            Distance length,
            Distance width,
            int numberOfAxles,
            int numberOfTrailers,
            int numberOfWheels,
            Weight unladenWeight,
            Weight? grossWeight,
            params LoadSpec[] loads)
        {
            // Null or empty loads leave Loads unresolved rather than set to an empty list, so a
            // null and an empty loads array build the same vehicle.
            IResolvable<IEnumerable<ILoadSpec>> loadSpec = new Resolvable<IEnumerable<ILoadSpec>>();
            if (loads != null && loads.Length > 0)
            {
// ReSharper disable once CoVariantArrayConversion
// ReSharper disable once PossibleMultipleEnumeration
                loadSpec = new Resolvable<IEnumerable<ILoadSpec>>(ImmutableList.ToImmutableList(loads.Cast<ILoadSpec>()));
            }

            // A caller's gross weight always wins over the inferred one.
            return new Vehicle(
                vehicleType: new Resolvable<VehicleType>(vehicleType),
                height: new Resolvable<Distance>(height),
                length: new Resolvable<Distance>(length),
                width: new Resolvable<Distance>(width),
                kingpinToLastAxle: new Resolvable<Distance>(),
                numberOfAxles: new Resolvable<int>(numberOfAxles),
                numberOfTrailers: new Resolvable<int>(numberOfTrailers),
                numberOfWheels: new Resolvable<int>(numberOfWheels),
                unladenWeight: new Resolvable<Weight>(unladenWeight),
                grossWeight: new Resolvable<Weight>(grossWeight ?? InferGrossWeight(unladenWeight, loads)),
                loads: loadSpec);
        }

        /// <summary>
        /// Example: an unladen weight of 8000 kg with loads of 1200 kg and 300 kg gives 9500 kg.
        /// The result is always in kilograms, and null or empty loads give the unladen weight.
        /// </summary>
        private static Weight InferGrossWeight(Weight unladenWeight, IEnumerable<LoadSpec> loads)
        {
            var kg = unladenWeight.Kg;
            if (loads != null)
                // ReSharper disable once PossibleMultipleEnumeration
                kg += loads.Select(l => l.Weight.Kg).Sum();

            return new Weight(Weight.Unit.Kg, kg);
        }
    }
}
