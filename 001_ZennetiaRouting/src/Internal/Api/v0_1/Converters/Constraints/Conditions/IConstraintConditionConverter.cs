/*
 * Reads any constraint condition by taking the concrete type from the JSON type field and
 * deserializing the buffered object as that type, so a registered converter such as
 * DayMaskConditionConverter does the read. Writing goes through ConverterHelper with type
 * information.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class IConstraintConditionConverter : BaseConverter<IConstraintCondition>
    {
        public override IConstraintCondition ReadJson(JsonReader reader, Type objectType, IConstraintCondition existingValue, JsonSerializer serializer)
        {
            JToken js = (JObject)JToken.ReadFrom(reader);
            var type = ConverterHelper.GetTypeFromJsonTypeField(js);
            // The as cast yields null when the resolved type does not implement
            // IConstraintCondition.
            return js.ToObject(type, serializer) as IConstraintCondition;
        }

        public override void WriteJson(JsonWriter writer, IConstraintCondition value, JsonSerializer serializer)
        {
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value);
        }
    }
}
