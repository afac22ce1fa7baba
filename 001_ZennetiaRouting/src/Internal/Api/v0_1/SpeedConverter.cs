/*
 * Converts a speed to a JSON object with a single MetersPerSecond number, which is required on
 * read.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class SpeedConverter : BaseConverter<Speed>
    {
        private const string MetersPerSecond = nameof(Speed.MetersPerSecond);

        public override Speed ReadJson(JsonReader reader, Type objectType, Speed existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, MetersPerSecond);

            var meterPerSecond = (double) jObject[MetersPerSecond];

            // The speed is always rebuilt in metres per second; for example, {"MetersPerSecond":
            // 10} reads back as new Speed(Speed.Unit.MetersPerSecond, 10).
            return new Speed(Speed.Unit.MetersPerSecond, meterPerSecond);
        }


        public override void WriteJson(JsonWriter writer, Speed value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(MetersPerSecond);
            writer.WriteValue(value.MetersPerSecond);

            writer.WriteEndObject();
        }
    }
}
