/*
 * Converts a VehicleType condition to and from JSON with a types array. Writing emits each vehicle
 * type as its enum name inside a JSON array, and reading converts that array back through the
 * serializer's enum handling.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class VehicleTypeConditionConverter : BaseConditionConverter<VehicleTypeCondition>
    {
        public override string ConditionName { get; } = "VehicleType";
        private const string TypesJsonName = "types";

        public override VehicleTypeCondition ReadJson(JsonReader reader, Type objectType, VehicleTypeCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            // There is no ValidateRequiredProperties call, so a missing "types" property does not
            // fail; the null-conditional operator passes null to the constructor instead.
            return new VehicleTypeCondition(json[TypesJsonName]?.ToObject<VehicleType[]>(serializer));
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, VehicleTypeCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(TypesJsonName);
            writer.WriteStartArray();
            foreach (var vehicleType in value.VehicleTypes)
            {
                writer.WriteValue(vehicleType.ToString());
            }
            writer.WriteEndArray();
        }
    }
}
