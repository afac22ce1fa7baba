namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    /// <summary>
    /// Converts a heading in degrees.
    /// </summary>
    public class HeadingConverter : TypeInfererConverter<Heading>
    {
        private const string DegreesJsonName = "degrees";

        public override Heading ReadJson(JsonReader reader, System.Type objectType, Heading existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, DegreesJsonName);

            // The value is always taken as degrees.
            return new Heading(Heading.Unit.Degrees, (double)json[DegreesJsonName]);
        }

        public override void WriteJson(JsonWriter writer, Heading value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(DegreesJsonName);
            // The heading is written in degrees whatever unit it was made with, which matches the
            // unit ReadJson assumes.
            writer.WriteValue(value.Degrees);

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(DegreesJsonName);
    }
}
