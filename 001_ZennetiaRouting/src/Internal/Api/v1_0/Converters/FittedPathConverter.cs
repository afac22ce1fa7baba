namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Converts a fitted path: its points, start time, totals and the on and off street distances.
    /// </summary>
    public class FittedPathConverter : TypeInfererConverter<FittedPath>
    {
        private const string PointsJsonName = "points";
        private const string StartTimestampJsonName = "startTimestamp";
        private const string TimeAndDistanceJsonName = "timeAndDistance";
        private const string OffStreetDistanceJsonName = "offStreetDistance";
        private const string OnStreetDistanceJsonName = "onStreetDistance";

        public override FittedPath ReadJson(JsonReader reader, Type objectType, FittedPath existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, PointsJsonName, StartTimestampJsonName, TimeAndDistanceJsonName, OffStreetDistanceJsonName, OnStreetDistanceJsonName);

            // The off street distance comes before the on street one in the constructor. Both are
            // Distance values, so swapping them still compiles and silently exchanges the two.
            return new FittedPath(
                json[PointsJsonName].ToObject<LatLon[]>(serializer),
                (DateTimeOffset)json[StartTimestampJsonName],
                json[TimeAndDistanceJsonName].ToObject<TimeAndDistance>(serializer),
                json[OffStreetDistanceJsonName].ToObject<Distance>(serializer),
                json[OnStreetDistanceJsonName].ToObject<Distance>(serializer));
        }

        public override void WriteJson(JsonWriter writer, FittedPath value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(PointsJsonName);
            writer.WriteStartArray();
            foreach (var point in value.Points)
            {
                serializer.Serialize(writer, point);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(StartTimestampJsonName);
            writer.WriteValue(value.StartTimestamp);

            writer.WritePropertyName(TimeAndDistanceJsonName);
            serializer.Serialize(writer, value.TotalTimeAndDistance);

            writer.WritePropertyName(OffStreetDistanceJsonName);
            // The distances go through the serializer, so their converter writes them in meters.
            serializer.Serialize(writer, value.TotalOffstreetDistance);

            writer.WritePropertyName(OnStreetDistanceJsonName);
            serializer.Serialize(writer, value.TotalOnstreetDistance);

            writer.WriteEndObject();
        }

        /// <summary>
        /// These five keys must match exactly. An extra key on a fitted path stops this inferer
        /// from claiming it.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(PointsJsonName, StartTimestampJsonName, TimeAndDistanceJsonName, OffStreetDistanceJsonName, OnStreetDistanceJsonName);
    }
}
