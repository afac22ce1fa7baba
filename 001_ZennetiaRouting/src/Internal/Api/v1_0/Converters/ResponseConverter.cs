/*
 * Converts a Response to a JSON object with "response" (its Guid) and "payload", and back again.
 * The payload goes through the calling serializer in both directions, so the converter that
 * handles its own type shapes it.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Protocol;

    public class ResponseConverter : TypeInfererConverter<Response>
    {
        private const string ResponseJsonName = "response";
        private const string PayloadJsonName = "payload";

        public override Response ReadJson(JsonReader reader, Type objectType, Response existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, ResponseJsonName, PayloadJsonName);

            string guid = (string)json[ResponseJsonName];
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

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // Only a non-null "response" token is checked here, so a missing "payload" is
                    // left to ReadJson's required-property call.
                    return json[ResponseJsonName] != null;
                };
            }
        }
    }
}
