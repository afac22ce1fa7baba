/*
 * Shared reader and writer for conditions that carry a single Distance under "distance". Each
 * subclass supplies the condition name and a Creator that wraps the distance in its own condition
 * type. The distance is both read and written through the serializer, so whatever converter is
 * registered for Distance decides its JSON shape.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public abstract class BaseVehicleDistanceConditionConverter<T> : BaseConditionConverter<VehicleDistanceCondition> where T : VehicleDistanceCondition
    {
        protected abstract Func<Distance, T> Creator { get; }

        public override VehicleDistanceCondition ReadJson(JsonReader reader, Type objectType, VehicleDistanceCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            // A missing "distance" property fails validation before Creator is called.
            ValidateRequiredProperties(json, DistanceJsonName);
            return Creator(json[DistanceJsonName].ToObject<Distance>(serializer));
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, VehicleDistanceCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(DistanceJsonName);
            serializer.Serialize(writer, value.Distance);
        }

        private const string DistanceJsonName = "distance";
    }
}
