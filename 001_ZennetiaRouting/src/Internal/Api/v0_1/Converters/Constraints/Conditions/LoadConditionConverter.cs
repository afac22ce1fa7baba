/*
 * Converts a load condition, which pairs a load type with a weight, to and from a JSON object
 * holding a type field, LoadType and Weight.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class LoadConditionConverter : BaseConverter<LoadCondition>
    {
        private const string LoadType = "LoadType";
        private const string Weight = "Weight";
        public override LoadCondition ReadJson(JsonReader reader, Type objectType, LoadCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            // Both names are indexed directly below, and a missing property would give a null
            // token there, so they are passed for checking before any read.
            ConverterHelper.ValidateRequiredProperties(objectType, obj, LoadType, Weight);

            // The weight is decoded through the serializer, so the converter registered for Weight
            // decides its shape.
            return new LoadCondition(obj[LoadType].ToObject<Routing.LoadType>(serializer),
                obj[Weight].ToObject<Weight>(serializer));
        }

        public override void WriteJson(JsonWriter writer, LoadCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(LoadType);
            writer.WriteValue(value.LoadType.ToString());

            writer.WritePropertyName(Weight);
            // Weight is nested through the serializer rather than written as a raw value, which
            // keeps it symmetric with the ToObject<Weight> read.
            serializer.Serialize(writer, value.Weight);

            writer.WriteEndObject();
        }
    }
}
