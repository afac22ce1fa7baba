namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Converts a distance with its unit; output is always in meters.
    /// </summary>
    public class DistanceConverter : TypeInfererConverter<Distance>
    {
        private const string DistanceValueJsonName = "distanceValue";
        private const string UnitsJsonName = "units";

        public override Distance ReadJson(JsonReader reader, System.Type objectType, Distance existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, DistanceValueJsonName, UnitsJsonName);

            // The number is read as a double, so integer JSON values are accepted too.
            double value = (double)json[DistanceValueJsonName];
            return new Distance(json[UnitsJsonName].ToObject<Distance.Unit>(serializer), value);
        }

        public override void WriteJson(JsonWriter writer, Distance value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(DistanceValueJsonName);
            // The value is always written in meters with the unit fixed to Meters, so a distance
            // read in another unit comes back converted, not in the unit it was given in.
            writer.WriteValue(value.Meters);

            writer.WritePropertyName(UnitsJsonName);
            writer.WriteValue(Distance.Unit.Meters.ToString());

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(DistanceValueJsonName, UnitsJsonName);
    }
}
