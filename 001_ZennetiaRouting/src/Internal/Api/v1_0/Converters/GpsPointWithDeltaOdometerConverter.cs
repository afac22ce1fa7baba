namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;
    using static GpsPointConverter;

    /// <summary>
    /// Converts a GPS fix with the distance driven since the previous fix.
    /// </summary>
    public class GpsPointWithDeltaOdometerConverter : TypeInfererConverter<GpsPointWithDeltaOdometer>
    {
        public override GpsPointWithDeltaOdometer ReadJson(JsonReader reader, Type objectType, GpsPointWithDeltaOdometer existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            // All four keys are required. Heading alone stays optional.
            ValidateRequiredProperties(json, LocationJsonName, TimestampJsonName, SpeedJsonName, DeltaOdometerJsonName);

            return new GpsPointWithDeltaOdometer(
                json[LocationJsonName].ToObject<LatLon>(serializer),
                (DateTimeOffset)json[TimestampJsonName],
                json[HeadingJsonName]?.ToObject<Heading>(serializer),
                json[SpeedJsonName].ToObject<Speed>(serializer),
                json[DeltaOdometerJsonName].ToObject<Distance>(serializer));
        }

        public override void WriteJson(JsonWriter writer, GpsPointWithDeltaOdometer value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The shared properties come first, and deltaOdometer is added inside the same object
            // before it is closed.
            WriteGpsPointProperties(writer, value, serializer);

            writer.WritePropertyName(DeltaOdometerJsonName);
            serializer.Serialize(writer, value.DeltaOdometer);

            writer.WriteEndObject();
        }

        /// <summary>
        /// GpsPointConverter rejects objects that have deltaOdometer, so the two inferers never
        /// claim the same point.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(LocationJsonName, TimestampJsonName, SpeedJsonName, DeltaOdometerJsonName);
    }
}
