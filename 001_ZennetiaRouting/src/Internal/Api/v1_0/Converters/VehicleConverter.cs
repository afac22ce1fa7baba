/*
 * Converts IVehicle to and from a JSON object keyed by "vehicle", whose value is a VehicleType
 * name or the literal "Resolve" for a type that is not yet known. Reading wraps every property in
 * a Resolvable, leaves absent ones unresolved, and builds a Vehicle from them. Writing emits the
 * dimension, count and weight properties only when the type is resolved; it puts zero in place of
 * most unresolved values and works out the gross weight from the unladen weight plus the loads
 * when it is missing. The static set of accepted names feeds the type inferer, so only a listed
 * "vehicle" string matches.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Immutable;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Zennetia.Routing.Vehicle;

    /// <summary>
    /// Converter for <see cref="IVehicle"/>
    /// </summary> 
    public class VehicleConverter : TypeInfererConverter<IVehicle>
    {
        private const string VehicleJsonName = "vehicle";
        private const string HeightJsonName = "height";
        private const string LengthJsonName = "length";
        private const string WidthJsonName = "width";
        private const string AxlesJsonName = "axles";
        private const string TrailersJsonName = "trailers";
        private const string WheelsJsonName = "wheels";
        private const string UnladenWeightJsonName = "unladenWeight";
        private const string GrossWeightJsonName = "grossWeight";
        private const string KingpinToLastAxleJsonName = "kingpinToLastAxle";
        private const string LoadsJsonName = "loads";
        /// <summary>
        /// This marker stands for an unresolved vehicle type in both directions: ReadJson leaves
        /// the type unresolved when it sees it, and WriteJson writes it when the type is
        /// unresolved.
        /// </summary>
        private const string VehicleTypeResolveValue = "Resolve";

        /// <summary>
        /// Holds the names the inferer accepts in "vehicle". It is filled once in the static
        /// constructor and never changed afterwards.
        /// </summary>
        private static readonly IImmutableSet<string> ValidVehicleTypes;

        static VehicleConverter()
        {
            HashSet<string> vehicles = new HashSet<string>();
            vehicles.Add(nameof(VehicleType.Automobile));
            vehicles.Add(nameof(VehicleType.Bus));
            vehicles.Add(nameof(VehicleType.Emergency));
            vehicles.Add(nameof(VehicleType.IntermediateDoubleTruck));
            vehicles.Add(nameof(VehicleType.LongDoubleTruck));
            // The "Resolve" marker is added next to the enum names, so JSON for an unresolved type
            // still matches the inferer.
            vehicles.Add(VehicleTypeResolveValue);
            vehicles.Add(nameof(VehicleType.StandardDoubleTruck));
            vehicles.Add(nameof(VehicleType.StandardSingleTruck));
            vehicles.Add(nameof(VehicleType.StandardTripleTruck));
            vehicles.Add(nameof(VehicleType.StraightTruck));
            vehicles.Add(nameof(VehicleType.Taxi));

            // The set is immutable after this point, so inferer calls only ever read it.
            ValidVehicleTypes = vehicles.ToImmutableHashSet();
        }

        /// <summary>
        /// Reads out json and creates an instance of the converted type
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> to read from</param>
        /// <param name="objectType">The type of object being read</param>
        /// <param name="existingValue">The existing value of object being read</param>
        /// <param name="serializer">The calling serializer</param>
        /// <returns>Instance of <see cref="IVehicle"/></returns>
        public override IVehicle ReadJson(JsonReader reader, Type objectType, IVehicle existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, VehicleJsonName);

            Resolvable<VehicleType> type = new Resolvable<VehicleType>();
            // Any value other than "Resolve" is converted to VehicleType through the serializer.
            // The comparison is ordinal, so only the exact text "Resolve" keeps the type
            // unresolved.
            if (VehicleTypeResolveValue != (string)json[VehicleJsonName])
            {
                type = new Resolvable<VehicleType>(json[VehicleJsonName].ToObject<VehicleType>(serializer));
            }

            // Each optional field starts unresolved and is replaced only when its property is
            // present, so absent properties reach the Vehicle as unresolved values.
            Resolvable<Distance> height = new Resolvable<Distance>();
            Resolvable<Distance> length = new Resolvable<Distance>();
            Resolvable<Distance> width = new Resolvable<Distance>();
            Resolvable<Distance> kingpinToLastAxle = new Resolvable<Distance>();

            Resolvable<int> axles = new Resolvable<int>();
            Resolvable<int> trailers = new Resolvable<int>();
            Resolvable<int> wheels = new Resolvable<int>();

            Resolvable<Weight> unladenWeight = new Resolvable<Weight>();
            Resolvable<Weight> grossWeight = new Resolvable<Weight>();
            Resolvable<IEnumerable<ILoadSpec>> loads = new Resolvable<IEnumerable<ILoadSpec>>();

            if (json[HeightJsonName] != null)
            {
                height = new Resolvable<Distance>(json[HeightJsonName].ToObject<Distance>(serializer));
            }

            if (json[LengthJsonName] != null)
            {
                length = new Resolvable<Distance>(json[LengthJsonName].ToObject<Distance>(serializer));
            }

            if (json[WidthJsonName] != null)
            {
                width = new Resolvable<Distance>(json[WidthJsonName].ToObject<Distance>(serializer));
            }

            if (json[KingpinToLastAxleJsonName] != null)
            {
                kingpinToLastAxle = new Resolvable<Distance>(json[KingpinToLastAxleJsonName].ToObject<Distance>(serializer));
            }

            if (json[AxlesJsonName] != null)
            {
                axles = new Resolvable<int>((int)json[AxlesJsonName]);
            }

            if (json[TrailersJsonName] != null)
            {
                trailers = new Resolvable<int>((int)json[TrailersJsonName]);
            }

            if (json[WheelsJsonName] != null)
            {
                wheels = new Resolvable<int>((int)json[WheelsJsonName]);
            }

            if (json[LoadsJsonName] != null)
            {
                // Loads are read as an ILoadSpec array through the serializer and then copied into
                // an immutable list before they are wrapped.
                loads = new Resolvable<IEnumerable<ILoadSpec>>(json[LoadsJsonName].ToObject<ILoadSpec[]>(serializer).ToImmutableList());
            }

            if (json[UnladenWeightJsonName] != null)
            {
                unladenWeight = new Resolvable<Weight>(json[UnladenWeightJsonName].ToObject<Weight>(serializer));
            }

            if (json[GrossWeightJsonName] != null)
            {
                grossWeight = new Resolvable<Weight>(json[GrossWeightJsonName].ToObject<Weight>(serializer));
            }
            // Named arguments tie each Resolvable to its parameter; several of them share a type
            // and could be swapped silently if passed by position.
            return new Vehicle(vehicleType: type, height: height, length: length, width: width, kingpinToLastAxle: kingpinToLastAxle,
                numberOfAxles: axles, numberOfTrailers: trailers, numberOfWheels: wheels, unladenWeight: unladenWeight, grossWeight: grossWeight, loads: loads);
        }

        public override void WriteJson(JsonWriter writer, IVehicle value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(VehicleJsonName);
            // A resolved type goes through the serializer, so its settings decide how the enum is
            // written; an unresolved type writes the plain "Resolve" string.
            if (value.Type.IsResolved)
            {
                serializer.Serialize(writer, value.Type.ResolvedValue);
            }
            else
            {
                serializer.Serialize(writer, VehicleTypeResolveValue);
            }

            // When the type is unresolved, every dimension, count and weight property is skipped
            // even if it is resolved. Only "vehicle" and possibly "loads" are written, and reading
            // that JSON back leaves everything else unresolved.
            if (value.Type.IsResolved)
            {
                writer.WritePropertyName(HeightJsonName);
                if (value.Height.IsResolved)
                {
                    serializer.Serialize(writer, value.Height.ResolvedValue);
                }
                else
                {
                    // An unresolved height, length or width is written as Distance.Zero instead of
                    // being left out, so after a round trip it comes back resolved to zero.
                    serializer.Serialize(writer, Distance.Zero);
                }

                writer.WritePropertyName(LengthJsonName);
                if (value.Length.IsResolved)
                {
                    serializer.Serialize(writer, value.Length.ResolvedValue);
                }
                else
                {
                    serializer.Serialize(writer, Distance.Zero);
                }

                writer.WritePropertyName(WidthJsonName);
                if (value.Width.IsResolved)
                {
                    serializer.Serialize(writer, value.Width.ResolvedValue);
                }
                else
                {
                    serializer.Serialize(writer, Distance.Zero);
                }

                // Unlike the other dimensions, kingpinToLastAxle is left out when it is unresolved
                // instead of being written as zero, so it stays unresolved after a round trip.
                if (value.KingpinToLastAxle.IsResolved)
                {
                    writer.WritePropertyName(KingpinToLastAxleJsonName);
                    serializer.Serialize(writer, value.KingpinToLastAxle.ResolvedValue);
                }

                writer.WritePropertyName(AxlesJsonName);
                if (value.NumberOfAxles.IsResolved)
                {
                    writer.WriteValue(value.NumberOfAxles.ResolvedValue);
                }
                else
                {
                    // An unresolved axle, trailer or wheel count is written as 0, which reads back
                    // as a resolved zero.
                    writer.WriteValue(0);
                }

                writer.WritePropertyName(TrailersJsonName);
                if (value.NumberOfTrailers.IsResolved)
                {
                    writer.WriteValue(value.NumberOfTrailers.ResolvedValue);
                }
                else
                {
                    writer.WriteValue(0);
                }

                writer.WritePropertyName(WheelsJsonName);
                if (value.NumberOfWheels.IsResolved)
                {
                    writer.WriteValue(value.NumberOfWheels.ResolvedValue);
                }
                else
                {
                    writer.WriteValue(0);
                }

                writer.WritePropertyName(UnladenWeightJsonName);
                if (value.UnladenWeight.IsResolved)
                {
                    serializer.Serialize(writer, value.UnladenWeight.ResolvedValue);
                }
                else
                {
                    // An unresolved unladen weight is written as Weight.Zero and reads back
                    // resolved.
                    serializer.Serialize(writer, Weight.Zero);
                }

                writer.WritePropertyName(GrossWeightJsonName);
                if (value.GrossWeight.IsResolved)
                {
                    serializer.Serialize(writer, value.GrossWeight.ResolvedValue);
                }
                else
                {
                    // A missing gross weight is worked out in kilograms as the unladen weight plus
                    // every load's weight, with any unresolved part counted as zero. For example,
                    // an unladen 8000 kg with loads of 1500 kg and 500 kg writes 10000 kg, and
                    // with nothing resolved it writes 0 kg.
                    double calculatedGross = 0;
                    if (value.UnladenWeight.IsResolved)
                    {
                        calculatedGross += value.UnladenWeight.ResolvedValue.Kg;

                    }
                    if (value.Loads.IsResolved && value.Loads.ResolvedValue != null)
                    {
                        foreach (var loadSpec in value.Loads.ResolvedValue)
                        {
                            calculatedGross += loadSpec.Weight.Kg;
                        }
                    }
                    serializer.Serialize(writer, new Weight(Weight.Unit.Kg, calculatedGross));
                }
            }

            // Loads are written whenever they are resolved and non-empty, whatever the type's
            // state. An empty list is left out, so reading it back leaves the loads unresolved.
            if (value.Loads.IsResolved && value.Loads.ResolvedValue != null && value.Loads.ResolvedValue.Count() > 0)
            {
                writer.WritePropertyName(LoadsJsonName);
                writer.WriteStartArray();
                foreach (var loadSpec in value.Loads.ResolvedValue)
                {
                    serializer.Serialize(writer, loadSpec);
                }
                writer.WriteEndArray();
            }


            writer.WriteEndObject();
        }

        /// <summary>
        /// Determines if the json should be passed to this converter
        /// </summary>
        /// <returns>true if the json properties are a match, false otherwise</returns>
        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // The token type is checked before the string cast, so a numeric or object
                    // "vehicle" value makes the match fail without a cast. The set lookup is
                    // ordinal and case-sensitive.
                    return json[VehicleJsonName] != null && json[VehicleJsonName].Type == JTokenType.String && ValidVehicleTypes.Contains((string)json[VehicleJsonName]);
                };
            }
        }
    }
}
