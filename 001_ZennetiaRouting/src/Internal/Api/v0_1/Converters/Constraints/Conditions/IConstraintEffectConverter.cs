/*
 * Reads any constraint effect the way conditions are read: the JSON type field picks the concrete
 * type, and the buffered object is deserialized as it. Writing hands the value back to the
 * serializer with IConstraintEffect as the declared type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class IConstraintEffectConverter : BaseConverter<IConstraintEffect>
    {
        public override IConstraintEffect ReadJson(JsonReader reader, Type objectType, IConstraintEffect existingValue, JsonSerializer serializer)
        {
            JToken js = (JObject)JToken.ReadFrom(reader);
            var type = ConverterHelper.GetTypeFromJsonTypeField(js);
            // A resolved type that is not an IConstraintEffect makes the cast return null.
            return js.ToObject(type, serializer) as IConstraintEffect;
        }

        public override void WriteJson(JsonWriter writer, IConstraintEffect value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value, typeof(IConstraintEffect));
        }
    }
}
