namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Converts a point to its latitude and longitude in degrees.
    /// </summary>
    public class LatLonConverter : TypeInfererConverter<LatLon>
    {
        private const string LatJsonName = "lat";
        private const string LonJsonName = "lon";

        public override LatLon ReadJson(JsonReader reader, System.Type objectType, LatLon existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, LatJsonName, LonJsonName);

            // The constructor takes latitude first and then longitude, matching the lat and lon
            // keys.
            return new LatLon((double)json[LatJsonName], (double)json[LonJsonName]);
        }

        public override void WriteJson(JsonWriter writer, LatLon value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(LatJsonName);
            // A round trip depends on SerializeLat and SerializeLon giving values that the
            // constructor accepts back as latitude and longitude.
            writer.WriteValue(value.SerializeLat);

            writer.WritePropertyName(LonJsonName);
            writer.WriteValue(value.SerializeLon);

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(LatJsonName, LonJsonName);
    }
}
