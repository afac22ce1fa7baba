/*
 * Converts a weight to a JSON object with one required Kg number, and always rebuilds the weight
 * in kilograms.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class WeightConverter : BaseConverter<Weight>
    {
        private const string Kg = nameof(Weight.Kg);

        public override Weight ReadJson(JsonReader reader, Type objectType, Weight existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Kg);

            // The double cast accepts integer and floating-point tokens; for example, {"Kg": 1500}
            // reads as new Weight(Weight.Unit.Kg, 1500.0).
            var kg = (double) jObject[Kg];
            
            return new Weight(Weight.Unit.Kg, kg);
        }


        public override void WriteJson(JsonWriter writer, Weight value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Kg);
            writer.WriteValue(value.Kg);
            
            writer.WriteEndObject();
        }
    }
}
