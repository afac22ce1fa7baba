/*
 * Converts a protocol Response to and from JSON: the identifier of the request it answers, under
 * response, plus an untyped payload.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;
using Zennetia.Routing.Internal.Protocol;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class ResponseConverter : TypeInfererConverter<Response>
    {
        private const string ResponseJsonName = "response";
        private const string PayloadJsonName = "payload";

        public override Response ReadJson(JsonReader reader, Type objectType, Response existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, ResponseJsonName, PayloadJsonName);

            var guid = (string) json[ResponseJsonName];
            // As with requests, the payload is requested as a plain object and its concrete type
            // rests on the serializer.
            var payload = json[PayloadJsonName].ToObject<object>(serializer);
            return new Response(guid, payload);
        }

        public override void WriteJson(JsonWriter writer, Response value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(ResponseJsonName);
            writer.WriteValue(value.Guid);
            writer.WritePropertyName(PayloadJsonName);
            serializer.Serialize(writer, value.Payload);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Inference only checks that a response key is present, so any such object is taken as a
        /// Response. ReadJson enforces payload only later.
        /// </summary>
        public override TypeInfererDelegate TypeInferer => json => json[ResponseJsonName] != null;
    }
}
