/*
 * Converts a response to a JSON object holding its Guid and a payload written with type
 * information. Reading requires both properties and uses that type information to rebuild the
 * payload's type.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Routing.Internal.Protocol;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class ResponseConverter : BaseConverter<Response>
    {
        private const string Guid = nameof(Response.Guid);
        private const string Payload = nameof(Response.Payload);

        public override Response ReadJson(JsonReader reader, Type objectType, Response existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);

            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Guid);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Payload);

            var guid = (string) jObject[Guid];

            // Without a type field the payload is read as a string, whereas request payloads fall
            // back to object.
            var payloadType = ConverterHelper.GetTypeFromJsonTypeField(jObject[Payload]) ?? typeof(string);
            var payload = jObject[Payload].ToObject(payloadType, serializer);

            return new Response(guid, payload);
        }


        public override void WriteJson(JsonWriter writer, Response value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Guid);
            // The Guid is written as a raw value and read back with a string cast.
            writer.WriteValue(value.Guid);

            writer.WritePropertyName(Payload);
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value.Payload);

            writer.WriteEndObject();
        }
    }
}
