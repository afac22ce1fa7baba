namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// v1 knows no street links: a segment is its points and its time and distance.
    /// </summary>
    public class PathSegmentConverter : TypeInfererConverter<PathSegment>
    {
        private const string PointsJsonName = "points";
        private const string TimeAndDistanceJsonName = "timeAndDistance";

        public override PathSegment ReadJson(JsonReader reader, Type objectType, PathSegment existingValue, JsonSerializer serializer)
        {
            // A token that is not a JSON object makes this cast throw before validation runs.
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, PointsJsonName, TimeAndDistanceJsonName);

            // Points keep their array order, so a round trip preserves the geometry.
            return new PathSegment(
                json[PointsJsonName].ToObject<LatLon[]>(serializer),
                json[TimeAndDistanceJsonName].ToObject<TimeAndDistance>(serializer));
        }

        public override void WriteJson(JsonWriter writer, PathSegment value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(PointsJsonName);
            writer.WriteStartArray();
            foreach (var point in value.Points)
            {
                serializer.Serialize(writer, point);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(TimeAndDistanceJsonName);
            serializer.Serialize(writer, value.TimeAndDistance);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Exact match: an object with any key beyond these two is not taken as a v1 segment.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(PointsJsonName, TimeAndDistanceJsonName);
    }
}
