/*
 * Maps a Request to a JSON object with "request" (its Guid), "procedure" and "payload", and back
 * again. Reading passes all three names to ValidateRequiredProperties, then reads the procedure as
 * RoutingProcedure and the payload as an untyped object through the same serializer, so any nested
 * converters still apply.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using Protocol;

    public class RequestConverter : TypeInfererConverter<Request>
    {
        private const string RequestJsonName = "request";
        private const string ProcedureJsonName = "procedure";
        private const string PayloadJsonName = "payload";

        public override Request ReadJson(JsonReader reader, Type objectType, Request existingValue, JsonSerializer serializer)
        {
            var json = JObject.Load(reader);

            ValidateRequiredProperties(json, RequestJsonName, ProcedureJsonName, PayloadJsonName);

            string guid = (string)json[RequestJsonName];
            var procedure = json[ProcedureJsonName].ToObject<RoutingProcedure>(serializer);
            var payload = json[PayloadJsonName].ToObject<object>(serializer);

            return new Request(guid, procedure, payload);
        }
        public override void WriteJson(JsonWriter writer, Request value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(RequestJsonName);
            writer.WriteValue(value.Guid);

            writer.WritePropertyName(ProcedureJsonName);
            // The procedure is written as its ToString text, so a round trip depends on
            // ToObject<RoutingProcedure> accepting that text on read.
            writer.WriteValue(value.RemoteProcedure.ToString());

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
                    // The inferer checks the same three names that ReadJson validates.
                    return json.PropertyNames().ContainsAllOf(RequestJsonName, ProcedureJsonName, PayloadJsonName);
                };
            }
        }
    }
}
