/*
 * Shared reader and writer for conditions that carry one integer under "count". Each subclass
 * supplies the condition name and a Creator that wraps the count in its own condition type.
 * Reading requires the property, casts it to int and hands it to Creator; writing emits
 * value.Count.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public abstract class BaseVehicleCountConditionConverter<T> : BaseConditionConverter<VehicleCountCondition> where T : VehicleCountCondition
    {
        protected abstract Func<int, T> Creator { get; }

        public override VehicleCountCondition ReadJson(JsonReader reader, Type objectType, VehicleCountCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, CountJsonName);
            // The explicit int cast throws on a token that cannot be converted, such as a
            // non-numeric string.
            return Creator((int)json[CountJsonName]);
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, VehicleCountCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(CountJsonName);
            writer.WriteValue(value.Count);
        }

        private const string CountJsonName = "count";
    }
}
