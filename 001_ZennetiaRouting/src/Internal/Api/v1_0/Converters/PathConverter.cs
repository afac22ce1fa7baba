using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    /// <summary>
    /// A path is an ordered array of stop-to-stop segments plus the time the path starts.
    /// </summary>
    public class PathConverter : TypeInfererConverter<Path>
    {
        private const string StopToStopSegmentsJsonName = "stopToStopSegments";
        private const string StartTimestampJsonName = "startTimestamp";

        public override Path ReadJson(JsonReader reader, Type objectType, Path existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, StopToStopSegmentsJsonName, StartTimestampJsonName);

            // Each element is handed back to the serializer, so segment conversion is delegated to
            // whichever converter it picks for PathSegment.
            var stopToStopSegments = json[StopToStopSegmentsJsonName].ToObject<PathSegment[]>(serializer);
            var startTimestamp = (DateTimeOffset) json[StartTimestampJsonName];

            return new Path(stopToStopSegments, startTimestamp);
        }

        public override void WriteJson(JsonWriter writer, Path value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(StopToStopSegmentsJsonName);
            writer.WriteStartArray();
            // Segments are written one by one in enumeration order; reading keeps array order, so
            // a round trip preserves the sequence.
            foreach (var segment in value.StopToStopSegments)
            {
                serializer.Serialize(writer, segment);
            }
            writer.WriteEndArray();
            writer.WritePropertyName(StartTimestampJsonName);
            writer.WriteValue(value.StartTimestamp);
            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json =>
                json.PropertyNames()
                    .ContainsExactly(StopToStopSegmentsJsonName, StartTimestampJsonName);
    }
}
