namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    public class LatLonConverter : BaseConverter<LatLon>
    {
        private const string Lat = nameof(LatLon.Lat);
        private const string Lon = nameof(LatLon.Lon);

        public override LatLon ReadJson(JsonReader reader, Type objectType, LatLon existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Both coordinates are required.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Lat, Lon);

            return new LatLon((double) jObject[Lat], (double) jObject[Lon]);
        }

        public override void WriteJson(JsonWriter writer, LatLon value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Lat);
            // The values come from SerializeLat and SerializeLon. They are read back as the two
            // constructor arguments, in Lat, Lon order.
            writer.WriteValue(value.SerializeLat);

            writer.WritePropertyName(Lon);
            writer.WriteValue(value.SerializeLon);

            writer.WriteEndObject();
        }
    }
}
