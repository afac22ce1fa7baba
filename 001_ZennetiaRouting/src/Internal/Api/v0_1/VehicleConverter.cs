/*
 * Converts vehicles to and from JSON. Reading requires the type, dimensions, axle, trailer and
 * wheel counts and unladen weight, and it always builds the generic Vehicle class, with one
 * distance left unresolved and the gross weight computed from the loads. Writing goes through the
 * static Serialise, which RouteStopConverter also calls with type information. Serialise writes
 * each resolved field plus a fixed routing strategy that reading ignores.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using Routing.Internal.Json;
    using Vehicle;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class VehicleConverter : BaseConverter<IVehicle>
    {
        /// <summary>
        /// Maps each vehicle type enum value to the concrete class named in the type field when
        /// type information is written; reading does not use this table.
        /// </summary>
        private static readonly ImmutableDictionary<VehicleType, Type> VehicleTypeMappings =
            new[]
            {
                new { Type = VehicleType.Automobile, TypeInfo = typeof(Automobile) },
                new { Type = VehicleType.Bus, TypeInfo = typeof(Bus) },
                new { Type = VehicleType.Emergency, TypeInfo = typeof(EmergencyVehicle) },
                new { Type = VehicleType.IntermediateDoubleTruck, TypeInfo = typeof(IntermediateDoubleTruck) },
                new { Type = VehicleType.LongDoubleTruck, TypeInfo = typeof(LongDoubleTruck) },
                new { Type = VehicleType.StandardDoubleTruck, TypeInfo = typeof(StandardDoubleTruck) },
                new { Type = VehicleType.StandardSingleTruck, TypeInfo = typeof(StandardSingleTruck) },
                new { Type = VehicleType.StandardTripleTruck, TypeInfo = typeof(StandardTripleTruck) },
                new { Type = VehicleType.StraightTruck, TypeInfo = typeof(StraightTruck) },
                new { Type = VehicleType.Taxi, TypeInfo = typeof(Taxi) }
            }.ToImmutableDictionary(mapping => mapping.Type, mapping => mapping.TypeInfo);

        private const string Type = nameof(IVehicle.Type);
        private const string Height = nameof(IVehicle.Height);
        private const string Length = nameof(IVehicle.Length);
        private const string Width = nameof(IVehicle.Width);
        private const string NumberOfAxles = nameof(IVehicle.NumberOfAxles);
        private const string NumberOfTrailers = nameof(IVehicle.NumberOfTrailers);
        private const string NumberOfWheels = nameof(IVehicle.NumberOfWheels);
        private const string UnladenWeight = nameof(IVehicle.UnladenWeight);
        private const string Loads = nameof(IVehicle.Loads);
        /// <summary>
        /// This name is a literal rather than a nameof, and the property is only written, never
        /// read.
        /// </summary>
        private const string DefaultRoutingStrategy = "DefaultRoutingStrategy";
        private const string GrossWeight = nameof(IVehicle.GrossWeight);

        public override IVehicle ReadJson(JsonReader reader, Type objectType, IVehicle existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // GrossWeight and Loads are not in the required list: gross weight is recomputed below
            // and loads default to empty.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Type, Height, Length, Width, NumberOfAxles, NumberOfTrailers, NumberOfWheels, UnladenWeight);

            var type = jObject[Type].ToObject<VehicleType>(serializer);
            var height = jObject[Height].ToObject<Distance>(serializer);
            var length = jObject[Length].ToObject<Distance>(serializer);
            var width = jObject[Width].ToObject<Distance>(serializer);
            
            var numberOfAxles = (int) jObject[NumberOfAxles];
            var numberOfTrailers = (int) jObject[NumberOfTrailers];
            var numberOfWheels = (int) jObject[NumberOfWheels];
            var unladenWeight = jObject[UnladenWeight].ToObject<Weight>(serializer);

            // A missing Loads property gives an empty array, so the load sum below adds nothing.
            var loads = jObject[Loads]?.ToObject<ILoadSpec[]>(serializer) ?? new ILoadSpec[0];

            // The fifth argument is an unresolved Distance because no JSON property is read for
            // it. Gross weight ignores any written GrossWeight and equals unladen weight plus the
            // load weights in kg; for example, 8000 kg unladen with loads of 1200 and 300 kg gives
            // 9500 kg.
            return new Vehicle(new Resolvable<VehicleType>(type),
                               new Resolvable<Distance>(height),
                               new Resolvable<Distance>(length),
                               new Resolvable<Distance>(width),
                               new Resolvable<Distance>(),
                               new Resolvable<int>(numberOfAxles),
                               new Resolvable<int>(numberOfTrailers),
                               new Resolvable<int>(numberOfWheels),
                               new Resolvable<Weight>(unladenWeight),
                               new Resolvable<Weight>(new Weight(Weight.Unit.Kg, unladenWeight.Kg + loads.Sum(l => l.Weight.Kg))),
                               new Resolvable<IEnumerable<ILoadSpec>>(loads.ToImmutableList()));
        }



        public override void WriteJson(JsonWriter writer, IVehicle value, JsonSerializer serializer)
        {
            // WriteJson never includes the type field; only callers of Serialise that pass
            // writeTypeInfo as true get it.
            Serialise(writer, value, serializer);
        }

        /// <summary>
        /// Writes a whole object, so the writer must be where a value is expected. Every field,
        /// loads included, is read through ResolvedValue with no fallback, unlike the routing
        /// strategy writer.
        /// </summary>
        public static void Serialise(JsonWriter writer, IVehicle value, JsonSerializer serializer, bool writeTypeInfo = false)
        {
            writer.WriteStartObject();

            if (writeTypeInfo)
            {
                // A type missing from the mapping falls back to Automobile for the type field
                // only; the Type property below still writes the real enum name.
                var vehicleType = VehicleTypeMappings.GetValueOrDefault(value.Type.ResolvedValue, typeof(Automobile));
                ConverterHelper.AddJsonTypeField(writer, vehicleType);
            }

            writer.WritePropertyName(Type);
            writer.WriteValue(value.Type.ResolvedValue.ToString());

            writer.WritePropertyName(DefaultRoutingStrategy);
            // A routing strategy built from all-null arguments is written every time, whatever the
            // vehicle holds, and ReadJson ignores this property.
            ConverterHelper.SerialiseObjectWithTypeInformation(writer,
                                                               serializer,
                                                               new RoutingStrategy(null,
                                                                                   null,
                                                                                   null,
                                                                                   null,
                                                                                   null,
                                                                                   null,
                                                                                   null,
                                                                                   null,
                                                                                   null));

            writer.WritePropertyName(Height);
            serializer.Serialize(writer, value.Height.ResolvedValue);

            writer.WritePropertyName(Length);
            serializer.Serialize(writer, value.Length.ResolvedValue);

            writer.WritePropertyName(Width);
            serializer.Serialize(writer, value.Width.ResolvedValue);

            writer.WritePropertyName(NumberOfAxles);
            writer.WriteValue(value.NumberOfAxles.ResolvedValue);

            writer.WritePropertyName(NumberOfTrailers);
            writer.WriteValue(value.NumberOfTrailers.ResolvedValue);

            writer.WritePropertyName(NumberOfWheels);
            writer.WriteValue(value.NumberOfWheels.ResolvedValue);

            writer.WritePropertyName(UnladenWeight);
            serializer.Serialize(writer, value.UnladenWeight.ResolvedValue);

            writer.WritePropertyName(GrossWeight);
            // GrossWeight is written out, but ReadJson recomputes it from the loads instead of
            // reading it.
            serializer.Serialize(writer, value.GrossWeight.ResolvedValue);

            writer.WritePropertyName(Loads);
            writer.WriteStartArray();

            // Each load goes through the serializer, and ReadJson reads the array back as
            // ILoadSpec elements.
            foreach (var load in value.Loads.ResolvedValue)
            {
                serializer.Serialize(writer, load);
            }

            writer.WriteEndArray();

            writer.WriteEndObject();
        }
    }
}
