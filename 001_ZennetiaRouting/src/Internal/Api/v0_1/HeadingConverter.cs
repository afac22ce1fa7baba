namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class HeadingConverter : BaseConverter<Heading>
    {
        private const string Degrees = nameof(Heading.Degrees);

        public override Heading ReadJson(JsonReader reader, Type objectType, Heading existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Degrees);

            // The value is always read back in degrees. For example, "Degrees": 90 gives a heading
            // of 90 degrees.
            return new Heading(Heading.Unit.Degrees, (double) jObject[Degrees]);
        }


        public override void WriteJson(JsonWriter writer, Heading value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Degrees);
            // Only degrees are written, the one unit the read accepts.
            writer.WriteValue(value.Degrees);

            writer.WriteEndObject();
        }
    }
}
