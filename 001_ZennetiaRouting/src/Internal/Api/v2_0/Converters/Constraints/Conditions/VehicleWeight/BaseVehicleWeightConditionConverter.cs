using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    /// <summary>
    /// Shared reader and writer for conditions that carry a single Weight under "weight". Each
    /// subclass supplies the condition name and a Creator that wraps the weight in its own
    /// condition type. Reading requires the property and converts it through the serializer;
    /// writing serializes the condition's MaxWeight under the same name.
    /// </summary>
    public abstract class BaseVehicleWeightConditionConverter<T> : BaseConditionConverter<VehicleWeightCondition> where T : VehicleWeightCondition
    {
        protected abstract Func<Weight, T> Creator { get; }

        public override VehicleWeightCondition ReadJson(JsonReader reader, Type objectType, VehicleWeightCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, WeightJsonName);
            return Creator(json[WeightJsonName].ToObject<Weight>(serializer));
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, VehicleWeightCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(WeightJsonName);
            // The property is named MaxWeight on the condition but "weight" in JSON, matching what
            // the reader expects.
            serializer.Serialize(writer, value.MaxWeight);
        }

        private const string WeightJsonName = "weight";
    }
}
