namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Converts a point to its latitude and longitude in degrees, and its Z level when it has one.
    /// </summary>
    public class LatLonConverter : TypeInfererConverter<LatLon>
    {
        private const string LatJsonName = "lat";
        private const string LonJsonName = "lon";
        private const string ZJsonName = "z";

        public override LatLon ReadJson(JsonReader reader, System.Type objectType, LatLon existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, LatJsonName, LonJsonName);

            // A missing z reads as level 0.
            return new LatLon((double)json[LatJsonName], (double)json[LonJsonName], (uint?)json[ZJsonName] ?? 0);
        }

        public override void WriteJson(JsonWriter writer, LatLon value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(LatJsonName);
            writer.WriteValue(value.SerializeLat);

            writer.WritePropertyName(LonJsonName);
            writer.WriteValue(value.SerializeLon);

            // Level 0 is left out, so it round-trips as a missing z.
            if (value.ZLevel != 0)
            {
                writer.WritePropertyName(ZJsonName);
                writer.WriteValue(value.ZLevel);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// Only lat and lon are accepted, with z optional; any other property means the object is
        /// not inferred as a point.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(LatJsonName, LonJsonName)
                    || json.PropertyNames().ContainsExactly(LatJsonName, LonJsonName, ZJsonName);
    }
}
