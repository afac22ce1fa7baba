namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// v0.1 knows no street links: a segment is its points and its time and distance.
    /// </summary>
    public class PathSegmentConverter : BaseConverter<PathSegment>
    {
        private const string Points = nameof(PathSegment.Points);
        private const string TimeAndDistance = nameof(PathSegment.TimeAndDistance);

        public override PathSegment ReadJson(JsonReader reader, Type objectType, PathSegment existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Both the points and the time-and-distance are required.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Points, TimeAndDistance);

            // Any property other than these two is ignored on read.
            return new PathSegment(jObject[Points].ToObject<LatLon[]>(serializer),
                                   jObject[TimeAndDistance].ToObject<TimeAndDistance>(serializer));
        }


        public override void WriteJson(JsonWriter writer, PathSegment value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Points);
            writer.WriteStartArray();
            foreach (var point in value.Points)
            {
                // Each point is handed to the serializer, so the LatLon converter in use writes
                // it.
                serializer.Serialize(writer, point);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(TimeAndDistance);
            // The time and distance are written as one nested object.
            serializer.Serialize(writer, value.TimeAndDistance);

            writer.WriteEndObject();
        }
    }
}
