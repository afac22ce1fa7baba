namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// The heading may be null and is then left out.
    /// </summary>
    public class GpsPointConverter : BaseConverter<GpsPoint>
    {
        private const string Location = nameof(GpsPoint.Location);
        private const string Timestamp = nameof(GpsPoint.Timestamp);
        private const string Heading = nameof(GpsPoint.Heading);
        private const string Speed = nameof(GpsPoint.Speed);

        public override GpsPoint ReadJson(JsonReader reader, Type objectType, GpsPoint existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Location, Timestamp and Speed are required. Heading is optional and reads as null
            // when absent.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Location, Timestamp, Speed);

            return new GpsPoint(jObject[Location].ToObject<LatLon>(serializer),
                                (DateTimeOffset) jObject[Timestamp],
                                jObject[Heading]?.ToObject<Heading>(serializer),
                                jObject[Speed].ToObject<Speed>(serializer));
        }


        public override void WriteJson(JsonWriter writer, GpsPoint value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Location);
            serializer.Serialize(writer, value.Location);

            writer.WritePropertyName(Timestamp);
            writer.WriteValue(value.Timestamp);

            if (value.Heading != null)
            {
                // The heading is written through the serializer as an object, not as a bare
                // number.
                writer.WritePropertyName(Heading);
                serializer.Serialize(writer, value.Heading);
            }

            // Speed is always written, because the read requires it.
            writer.WritePropertyName(Speed);
            serializer.Serialize(writer, value.Speed);

            writer.WriteEndObject();
        }
    }
}
