/*
 * Converts a request to a JSON object holding its Guid, remote procedure and payload. The payload
 * is written with type information so that ReadJson can rebuild its concrete type. All three
 * properties must be present when reading.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Routing.Internal.Protocol;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class RequestConverter : BaseConverter<Request>
    {
        private const string Guid = nameof(Request.Guid);
        private const string RemoteProcedure = nameof(Request.RemoteProcedure);
        private const string Payload = nameof(Request.Payload);

        public override Request ReadJson(JsonReader reader, Type objectType, Request existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);

            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Guid, RemoteProcedure, Payload);
            var guid = (string) jObject[Guid];

            var remoteProcedure = jObject[RemoteProcedure].ToObject<RoutingProcedure>(serializer);

            // When the payload has no type field, the lookup gives null and the payload is read as
            // a plain object, which Json.NET returns as untyped JSON rather than a concrete class.
            var payloadType = ConverterHelper.GetTypeFromJsonTypeField(jObject[Payload]) ?? typeof(object);
            var payload = jObject[Payload].ToObject(payloadType, serializer);

            return new Request(guid, remoteProcedure, payload);
        }


        public override void WriteJson(JsonWriter writer, Request value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Guid);
            writer.WriteValue(value.Guid);

            writer.WritePropertyName(RemoteProcedure);
            // The procedure is written as its ToString text and read back through the serializer
            // as a RoutingProcedure, so the two forms must agree.
            writer.WriteValue(value.RemoteProcedure.ToString());

            writer.WritePropertyName(Payload);
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value.Payload);

            writer.WriteEndObject();
        }
    }
}
