/*
 * Converts a condition holding a list of vehicle types. The list is written as a nested object
 * with its own type field and a "$values" array of type names. It is read back by deserializing
 * that property as VehicleType[] through the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class VehicleTypeConditionConverter : BaseConverter<VehicleTypeCondition>
    {
        private const string VehicleTypes = "VehicleTypes";
        public override VehicleTypeCondition ReadJson(JsonReader reader, Type objectType, VehicleTypeCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            // No required-property check is made here. A missing VehicleTypes gives null through
            // ?., and the constructor receives null.
            return new VehicleTypeCondition(obj[VehicleTypes]?.ToObject<VehicleType[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, VehicleTypeCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(VehicleTypes);
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, typeof(VehicleType[]));
            writer.WritePropertyName("$values");
            writer.WriteStartArray();
            foreach (var vehicleType in value.VehicleTypes)
            {
                // Each element is written as its string name rather than a number.
                writer.WriteValue(vehicleType.ToString());
            }
            writer.WriteEndArray();
            writer.WriteEndObject();

            writer.WriteEndObject();
        }
    }
}
