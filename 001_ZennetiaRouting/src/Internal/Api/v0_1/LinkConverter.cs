namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class LinkConverter : BaseConverter<Link>
    {
        private const string LinkId = nameof(Link.LinkId);

        public override Link ReadJson(JsonReader reader, Type objectType, Link existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, LinkId);

            // The id is cast to ulong, so a negative value fails the conversion.
            return new Link((ulong) jObject[LinkId]);
        }


        public override void WriteJson(JsonWriter writer, Link value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(LinkId);
            // The id is written as a bare number under the same property name that is read above.
            writer.WriteValue(value.LinkId);

            writer.WriteEndObject();
        }
    }
}
