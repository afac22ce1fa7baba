/*
 * Wraps an Exception carried by the protocol in a one-property JSON object, exception, and unwraps
 * it on read. The exception itself is read and written by the serializer, so its JSON shape
 * depends on how the serializer handles Exception.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;
using Zennetia.Routing.Internal.Protocol;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class RemoteExceptionPayloadConverter : TypeInfererConverter<RemoteExceptionPayload>
    {
        private const string ExceptionJsonName = "exception";

        public override RemoteExceptionPayload ReadJson(JsonReader reader, Type objectType,
            RemoteExceptionPayload existingValue,
            JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            ValidateRequiredProperties(json, ExceptionJsonName);

            // The nested token is deserialized as the base Exception type before it is wrapped.
            return new RemoteExceptionPayload(json[ExceptionJsonName].ToObject<Exception>(serializer));
        }

        public override void WriteJson(JsonWriter writer, RemoteExceptionPayload value,
            JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(ExceptionJsonName);
            serializer.Serialize(writer, value.Exception);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Inference needs exactly the exception property.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(ExceptionJsonName);
    }
}
