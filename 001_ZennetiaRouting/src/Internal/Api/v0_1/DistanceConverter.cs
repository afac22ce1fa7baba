namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class DistanceConverter : BaseConverter<Distance>
    {
        private const string Meters = nameof(Distance.Meters);

        public override Distance ReadJson(JsonReader reader, Type objectType, Distance existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Meters);

            // The value is always read back in meters. For example, "Meters": 1500 gives 1500
            // meters, whatever unit the distance was made in.
            return new Distance(Distance.Unit.Meters, (double) jObject[Meters]);
        }


        public override void WriteJson(JsonWriter writer, Distance value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Meters);
            // Only meters are written.
            writer.WriteValue(value.Meters);

            writer.WriteEndObject();
        }
    }
}
