/*
 * Converts a remote-exception payload to and from a JSON object whose single property, named after
 * the payload's Exception member, holds the serialised exception. Reading rejects objects that
 * lack that property before it deserialises anything.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Routing.Internal.Protocol;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class RemoteExceptionPayloadConverter : BaseConverter<RemoteExceptionPayload>
    {
        private const string Exception = nameof(RemoteExceptionPayload.Exception);

        public override RemoteExceptionPayload ReadJson(JsonReader reader,
                                                        Type objectType,
                                                        RemoteExceptionPayload existingValue,
                                                        JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Exception);

            // The nested exception goes back through the same serializer, so its JSON shape
            // depends on that serializer's settings and registered converters.
            return new RemoteExceptionPayload(jObject[Exception].ToObject<System.Exception>(serializer));
        }


        public override void WriteJson(JsonWriter writer, RemoteExceptionPayload value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Exception);
            serializer.Serialize(writer, value.Exception);

            writer.WriteEndObject();
        }
    }
}
