/*
 * Converts a Load condition to and from JSON with a type and a weight. Reading requires both
 * properties and converts each one through the serializer. Writing emits the type as its enum name
 * and passes the weight to the serializer, so whatever converter is registered for Weight shapes
 * it both ways.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class LoadConditionConverter : BaseConditionConverter<LoadCondition>
    {
        public override string ConditionName { get; } = "Load";
        private const string TypeJsonName = "type";
        private const string WeightJsonName = "weight";

        public override LoadCondition ReadJson(JsonReader reader, Type objectType, LoadCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, TypeJsonName, WeightJsonName);

            // Both values go through the serializer, so the enum name written below is parsed back
            // by the same enum handling.
            return new LoadCondition(json[TypeJsonName].ToObject<LoadType>(serializer), json[WeightJsonName].ToObject<Weight>(serializer));
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, LoadCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(TypeJsonName);
            writer.WriteValue(value.LoadType.ToString());

            writer.WritePropertyName(WeightJsonName);
            serializer.Serialize(writer, value.Weight);
        }
    }
}
