namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using System.Linq;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Converts a GPS fix; a null heading is left out.
    /// </summary>
    public class GpsPointConverter : TypeInfererConverter<GpsPoint>
    {
        /// <summary>
        /// These are internal so the delta-odometer converter reads and writes the same names.
        /// Renaming one changes both wire formats.
        /// </summary>
        internal const string LocationJsonName = "location";
        internal const string TimestampJsonName = "timestamp";
        internal const string HeadingJsonName = "heading";
        internal const string SpeedJsonName = "speed";
        internal const string DeltaOdometerJsonName = "deltaOdometer";

        public override GpsPoint ReadJson(JsonReader reader, Type objectType, GpsPoint existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            // Heading is not required, so a fix read without one gets a null heading. That is the
            // shape WriteGpsPointProperties produces when the heading is null.
            ValidateRequiredProperties(json, LocationJsonName, TimestampJsonName, SpeedJsonName);

            return new GpsPoint(
                json[LocationJsonName].ToObject<LatLon>(serializer),
                (DateTimeOffset)json[TimestampJsonName],
                json[HeadingJsonName]?.ToObject<Heading>(serializer),
                json[SpeedJsonName].ToObject<Speed>(serializer));
        }

        public override void WriteJson(JsonWriter writer, GpsPoint value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            WriteGpsPointProperties(writer, value, serializer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Writes only the properties, without the object start or end, so
        /// GpsPointWithDeltaOdometerConverter can add its own property inside the same object.
        /// </summary>
        internal static void WriteGpsPointProperties(JsonWriter writer, IGpsPoint value, JsonSerializer serializer)
        {
            writer.WritePropertyName(LocationJsonName);
            serializer.Serialize(writer, value.Location);

            writer.WritePropertyName(TimestampJsonName);
            writer.WriteValue(value.Timestamp);

            if (value.Heading != null)
            {
                writer.WritePropertyName(HeadingJsonName);
                serializer.Serialize(writer, value.Heading);
            }

            writer.WritePropertyName(SpeedJsonName);
            serializer.Serialize(writer, value.Speed);
        }

        /// <summary>
        /// A point with a delta odometer belongs to <see cref="GpsPointWithDeltaOdometerConverter"/>.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(LocationJsonName, TimestampJsonName, SpeedJsonName)
                    && !json.PropertyNames().Contains(DeltaOdometerJsonName);
    }
}
