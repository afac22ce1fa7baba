/*
 * Converts a remote exception payload to and from a JSON object with a single "exception"
 * property. The exception passes through the calling serializer in both directions as a plain
 * Exception, and reading passes that property name to ValidateRequiredProperties before it is
 * read.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Protocol;

    public class RemoteExceptionPayloadConverter : TypeInfererConverter<RemoteExceptionPayload>
    {
        private const string ExceptionJsonName = "exception";

        public override RemoteExceptionPayload ReadJson(JsonReader reader, Type objectType, RemoteExceptionPayload existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, ExceptionJsonName);

            return new RemoteExceptionPayload(json[ExceptionJsonName].ToObject<Exception>(serializer));
        }

        public override void WriteJson(JsonWriter writer, RemoteExceptionPayload value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(ExceptionJsonName);
            // Serializing through the calling serializer, rather than writing a value directly,
            // lets whatever converter or settings handle Exception shape the nested object.
            serializer.Serialize(writer, value.Exception);

            writer.WriteEndObject();
        }

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // The inferer checks the object's whole set of property names against this one
                    // name, not only whether "exception" is present.
                    return json.PropertyNames().ContainsExactly(ExceptionJsonName);
                };
            }
        }
    }
}
