/*
 * Converts a protocol Request to and from JSON under request, procedure and payload: an identifier
 * string, a RoutingProcedure and an untyped payload.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;
using Zennetia.Routing.Internal.Protocol;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class RequestConverter : TypeInfererConverter<Request>
    {
        private const string RequestJsonName = "request";
        private const string ProcedureJsonName = "procedure";
        private const string PayloadJsonName = "payload";

        public override Request ReadJson(JsonReader reader, Type objectType, Request existingValue,
            JsonSerializer serializer)
        {
            // JObject.Load reads the token directly as an object and fails if the reader is not at
            // one.
            var json = JObject.Load(reader);

            ValidateRequiredProperties(json, RequestJsonName, ProcedureJsonName, PayloadJsonName);

            // The request identifier is kept as a string and is not parsed here.
            var guid = (string) json[RequestJsonName];
            var remoteProcedure = json[ProcedureJsonName].ToObject<RoutingProcedure>(serializer);
            // The payload is requested as a plain object, so its concrete type comes from the
            // serializer's settings and converters.
            var payload = json[PayloadJsonName].ToObject<object>(serializer);
            return new Request(guid, remoteProcedure, payload);
        }

        public override void WriteJson(JsonWriter writer, Request value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(RequestJsonName);
            writer.WriteValue(value.Guid);
            writer.WritePropertyName(ProcedureJsonName);
            // The procedure is written as its enum name and read back through the serializer.
            writer.WriteValue(value.RemoteProcedure.ToString());
            writer.WritePropertyName(PayloadJsonName);
            serializer.Serialize(writer, value.Payload);
            writer.WriteEndObject();
        }

        /// <summary>
        /// All three names must be present, and extra properties do not prevent a match.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(RequestJsonName, ProcedureJsonName, PayloadJsonName);
    }
}
