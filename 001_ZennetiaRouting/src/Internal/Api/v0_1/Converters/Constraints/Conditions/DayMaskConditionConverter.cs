/*
 * Converts a day-of-week time-window condition to and from a JSON object with a type field,
 * DayMask, StartTime and EndTime.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
    public class DayMaskConditionConverter : BaseConverter<DayMaskCondition>
    {
        /// <summary>
        /// ReadJson and WriteJson share these three names, so renaming one changes both sides of
        /// the wire format together.
        /// </summary>
        private const string DayMask = "DayMask";
        private const string StartTime = "StartTime";
        private const string EndTime = "EndTime";

        public override DayMaskCondition ReadJson(JsonReader reader, Type objectType, DayMaskCondition existingValue, JsonSerializer serializer)
        {
            JObject obj = (JObject)JToken.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, obj, DayMask, StartTime, EndTime);

            // The mask is read through the serializer. If its type is an enum, the resolver's
            // StringEnumConverter parses the name string that WriteJson produced with ToString.
            var daysOfTheWeek = obj[DayMask].ToObject<DayMaskCondition.DaysOfWeekFlag>(serializer);
            // TimeSpan values round-trip as text. For example, 8h30 is written as "08:30:00", and
            // this explicit JToken conversion parses it back.
            var start = (TimeSpan)obj[StartTime];
            var end = (TimeSpan)obj[EndTime];
            return new DayMaskCondition(start, end, daysOfTheWeek);
        }

        public override void WriteJson(JsonWriter writer, DayMaskCondition value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(DayMask);
            writer.WriteValue(value.DayMask.ToString());

            writer.WritePropertyName(StartTime);
            writer.WriteValue(value.StartTime);

            writer.WritePropertyName(EndTime);
            writer.WriteValue(value.EndTime);

            writer.WriteEndObject();
        }
    }
}
