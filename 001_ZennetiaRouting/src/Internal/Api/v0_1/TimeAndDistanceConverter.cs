/*
 * Converts a time-and-distance pair to a JSON object. Distance goes through the serializer and
 * Time is written as a raw TimeSpan value, and both properties are required on read.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class TimeAndDistanceConverter : BaseConverter<TimeAndDistance>
    {
        private const string Distance = nameof(TimeAndDistance.Distance);
        private const string Time = nameof(TimeAndDistance.Time);

        public override TimeAndDistance ReadJson(JsonReader reader, Type objectType, TimeAndDistance existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Distance, Time);

            var distance = jObject[Distance].ToObject<Distance>(serializer);
            // The explicit TimeSpan cast relies on Json.NET's token conversion, so Time must be in
            // a form it can parse as a TimeSpan, such as the string that WriteValue produces.
            var time = (TimeSpan) jObject[Time];

            return new TimeAndDistance(distance, time);
        }


        public override void WriteJson(JsonWriter writer, TimeAndDistance value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Distance);
            serializer.Serialize(writer, value.Distance);

            writer.WritePropertyName(Time);
            writer.WriteValue(value.Time);

            writer.WriteEndObject();
        }
    }
}
