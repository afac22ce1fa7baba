/*
 * Converts the family of distance-based vehicle conditions, all sharing a type field plus one
 * Distance property. On read, objectType selects a constructor from a table. On write, the type
 * field comes from the value's runtime type, so a subclass round-trips only while it has an entry
 * here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class VehicleDistanceConditionConverter : BaseConverter<VehicleDistanceCondition>
    {
        /// <summary>
        /// Each factory wraps the decoded Distance in one subclass. For example, objectType
        /// HeightCondition calls new HeightCondition(distance).
        /// </summary>
        private readonly static Dictionary<Type, Func<Distance, VehicleDistanceCondition>> Creators = new Dictionary<Type, Func<Distance, VehicleDistanceCondition>>
        {
            {typeof(ExtremeAxleLengthCondition), distance=>new ExtremeAxleLengthCondition(distance)},
            {typeof(HeightCondition), distance=>new HeightCondition(distance)},
            {typeof(KingpinToEndCondition), distance=>new KingpinToEndCondition(distance)},
            {typeof(KingpinToLastAxleCondition), distance=>new KingpinToLastAxleCondition(distance)},
            {typeof(KingpinToMiddleOfLastTandemCondition), distance=>new KingpinToMiddleOfLastTandemCondition(distance)},
            {typeof(LengthCondition), distance=>new LengthCondition(distance)},
            {typeof(MaxTrailerLengthCondition), distance=>new MaxTrailerLengthCondition(distance)},
            {typeof(MinTrailerLengthCondition), distance=>new MinTrailerLengthCondition(distance)},
            {typeof(TractorLengthCondition), distance=>new TractorLengthCondition(distance)},
            {typeof(WidthCondition), distance=>new WidthCondition(distance)},
        };

        /// <summary>
        /// In type positions such as ToObject&lt;Distance&gt; and Func&lt;Distance, ...&gt;, C#
        /// looks up only types, so this constant does not hide the Distance type.
        /// </summary>
        private const string Distance = "Distance";
        public override VehicleDistanceCondition ReadJson(JsonReader reader, Type objectType, VehicleDistanceCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject) JToken.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, obj, Distance);
            // A type missing from Creators makes the indexer throw KeyNotFoundException. The
            // distance is decoded through the serializer, so the converter registered for Distance
            // shapes it on read as well as on write.
            return Creators[objectType]?.Invoke(obj[Distance].ToObject<Distance>(serializer));
        }

        public override void WriteJson(JsonWriter writer, VehicleDistanceCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(Distance);
            serializer.Serialize(writer, value.Distance);

            writer.WriteEndObject();
        }
    }
}
