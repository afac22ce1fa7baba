/*
 * Converts the family of count-based vehicle conditions, which share one JSON shape: a type field
 * plus an integer Count. Reading picks the concrete class by the requested objectType from a table
 * of constructors. Writing takes the type field from the value's runtime type, so the subclass
 * name is what reaches the wire.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class VehicleCountConditionConverter : BaseConverter<VehicleCountCondition>
    {
        /// <summary>
        /// One factory per concrete subclass. objectType is the subclass the serializer asked for,
        /// which reaches this converter through the resolver's base-class walk.
        /// </summary>
        private readonly static Dictionary<Type, Func<int, VehicleCountCondition>> Creators = new Dictionary<Type, Func<int, VehicleCountCondition>>
        {
            {typeof(MaxNumberOfAxlesCondition), count=>new MaxNumberOfAxlesCondition(count)},
            {typeof(MaxNumberOfTrailerAxlesCondition), count=>new MaxNumberOfTrailerAxlesCondition(count)},
            {typeof(MaxNumberOfTrailersCondition), count=>new MaxNumberOfTrailersCondition(count)},
            {typeof(MaxNumberOfWheelsCondition), count=>new MaxNumberOfWheelsCondition(count)},
            {typeof(MinNumberOfAxlesCondition), count=>new MinNumberOfAxlesCondition(count)},
            {typeof(MinNumberOfTrailerAxlesCondition), count=>new MinNumberOfTrailerAxlesCondition(count)},
            {typeof(MinNumberOfTrailersCondition), count=>new MinNumberOfTrailersCondition(count)},
        };

        private const string Count = "Count";
        public override VehicleCountCondition ReadJson(JsonReader reader, Type objectType, VehicleCountCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, obj, Count);
            // The dictionary indexer throws KeyNotFoundException for any type missing from
            // Creators, VehicleCountCondition itself included, so a new subclass needs an entry.
            // For example, MinNumberOfTrailersCondition with Count 2 calls new
            // MinNumberOfTrailersCondition(2).
            return Creators[objectType]?.Invoke((int)obj[Count]);
        }

        public override void WriteJson(JsonWriter writer, VehicleCountCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(Count);
            writer.WriteValue(value.Count);

            writer.WriteEndObject();
        }
    }
}
