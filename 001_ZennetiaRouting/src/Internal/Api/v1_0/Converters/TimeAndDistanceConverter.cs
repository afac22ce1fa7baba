/*
 * Converts TimeAndDistance to a JSON object with "distance" and "time". The distance is nested
 * through the calling serializer, so its own converter shapes it. The time is written directly as
 * a TimeSpan value and read back with an explicit TimeSpan cast.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    public class TimeAndDistanceConverter : TypeInfererConverter<TimeAndDistance>
    {
        private const string DistanceJsonName = "distance";
        private const string TimeJsonName = "time";

        public override TimeAndDistance ReadJson(JsonReader reader, Type objectType, TimeAndDistance existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, DistanceJsonName, TimeJsonName);

            var distance = json[DistanceJsonName].ToObject<Distance>(serializer);
            // The explicit cast parses the string form that WriteJson produces for the TimeSpan.
            var time = (TimeSpan)json[TimeJsonName];

            return new TimeAndDistance(distance, time);
        }

        public override void WriteJson(JsonWriter writer, TimeAndDistance value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(DistanceJsonName);
            serializer.Serialize(writer, value.Distance);

            writer.WritePropertyName(TimeJsonName);
            // Newtonsoft writes a TimeSpan as invariant text in the constant format, for example
            // "01:30:00" for ninety minutes, and the cast on read parses that text.
            writer.WriteValue(value.Time);

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // The inferer compares the property names against exactly "distance" and
                    // "time".
                    return json.PropertyNames().ContainsExactly(DistanceJsonName, TimeJsonName);
                };
            }
        }
    }
}
