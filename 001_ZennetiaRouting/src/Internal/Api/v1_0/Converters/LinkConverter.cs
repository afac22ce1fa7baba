using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    /// <summary>
    /// Reads and writes a link as an object holding only its id; the inferer claims a JSON object
    /// only when "linkId" is its sole property.
    /// </summary>
    public class LinkConverter : TypeInfererConverter<Link>
    {
        private const string LinkIdJsonName = "linkId";

        public override Link ReadJson(JsonReader reader, Type objectType, Link existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            ValidateRequiredProperties(json, LinkIdJsonName);
            // The explicit cast fails for a negative or non-integer id, since the target is
            // unsigned.
            return new Link((ulong) json[LinkIdJsonName]);
        }

        public override void WriteJson(JsonWriter writer, Link value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(LinkIdJsonName);
            writer.WriteValue(value.LinkId);
            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(LinkIdJsonName);
    }
}
