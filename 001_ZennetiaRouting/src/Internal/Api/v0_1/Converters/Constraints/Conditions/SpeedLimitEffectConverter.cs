/*
 * Converts a speed-limit effect to and from a JSON object holding a type field and a single
 * SpeedLimit property whose value is a Speed.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class SpeedLimitEffectConverter : BaseConverter<SpeedLimitEffect>
    {
        private const string SpeedLimit = "SpeedLimit";
        public override SpeedLimitEffect ReadJson(JsonReader reader, Type objectType, SpeedLimitEffect existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            // Without SpeedLimit, obj[SpeedLimit] would be null and the ToObject call below would
            // fail, so the name is checked first.
            ConverterHelper.ValidateRequiredProperties(objectType, obj, SpeedLimit);
            return new SpeedLimitEffect(obj[SpeedLimit].ToObject<Speed>(serializer));
        }

        public override void WriteJson(JsonWriter writer, SpeedLimitEffect value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(SpeedLimit);
            // The Speed is serialized here and read back through the serializer, so the registered
            // SpeedConverter fixes its shape on both sides.
            serializer.Serialize(writer, value.SpeedLimit);

            writer.WriteEndObject();
        }
    }
}
