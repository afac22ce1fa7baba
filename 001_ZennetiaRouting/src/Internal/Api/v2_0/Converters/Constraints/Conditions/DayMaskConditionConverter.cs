/*
 * Converts a DayMask condition to and from JSON with days, startTime and endTime properties.
 * Reading checks that all three are present before converting them, and WriteConditionSpecificJson
 * writes the same three properties under the same names.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class DayMaskConditionConverter : BaseConditionConverter<DayMaskCondition>
    {
        public override string ConditionName { get; } = "DayMask";

        public override DayMaskCondition ReadJson(JsonReader reader, Type objectType, DayMaskCondition existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, DaysJsonName, StartTimeJsonName, EndTimeJsonName);
            // The writer emits DayMask.ToString(), so reading relies on the serializer's enum
            // handling to parse that text back into the flag type.
            var days = json[DaysJsonName].ToObject<DayMaskCondition.DaysOfWeekFlag>(serializer);
            // Casting a token to TimeSpan parses a string such as "08:30:00", which is the form
            // WriteValue produces for a TimeSpan.
            var startTime = (TimeSpan)json[StartTimeJsonName];
            var endTime = (TimeSpan)json[EndTimeJsonName];
            // The constructor takes start, end and days, which is not the order of the JSON
            // properties.
            return new DayMaskCondition(startTime, endTime, days);
        }

        public override void WriteConditionSpecificJson(JsonWriter writer, DayMaskCondition value, JsonSerializer serializer)
        {
            writer.WritePropertyName(DaysJsonName);
            writer.WriteValue(value.DayMask.ToString());
            writer.WritePropertyName(StartTimeJsonName);
            writer.WriteValue(value.StartTime);
            writer.WritePropertyName(EndTimeJsonName);
            writer.WriteValue(value.EndTime);
        }

        private const string DaysJsonName = "days";
        private const string StartTimeJsonName = "startTime";
        private const string EndTimeJsonName = "endTime";
    }
}
