namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class PathConverter : BaseConverter<Path>
    {
        private const string StopToStopSegments = nameof(Path.StopToStopSegments);
        private const string StartTimestamp = nameof(Path.StartTimestamp);

        public override Path ReadJson(JsonReader reader, Type objectType, Path existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // The segments and the start timestamp are both required. An empty segment array is
            // allowed.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, StopToStopSegments, StartTimestamp);

            return new Path(jObject[StopToStopSegments].ToObject<PathSegment[]>(serializer),
                            (DateTimeOffset) jObject[StartTimestamp]);
        }


        public override void WriteJson(JsonWriter writer, Path value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(StopToStopSegments);
            writer.WriteStartArray();
            foreach (var segment in value.StopToStopSegments)
            {
                // Segments are written without type fields and read back as PathSegment[].
                serializer.Serialize(writer, segment);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(StartTimestamp);
            writer.WriteValue(value.StartTimestamp);

            writer.WriteEndObject();
        }
    }
}
