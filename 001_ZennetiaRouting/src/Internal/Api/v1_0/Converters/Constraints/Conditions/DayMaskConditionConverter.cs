/*
 * Converts DayMaskCondition to and from a JSON object that has a days value plus start and end
 * times after the shared "DayMask" condition name. Reading checks all three properties, then
 * converts each one and passes them to the constructor.
 */
using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class DayMaskConditionConverter : BaseConditionConverter<DayMaskCondition>
{
    public override string ConditionName { get; } = "DayMask";
    private const string DaysJsonName = "days";
    private const string StartTimeJsonName = "startTime";
    private const string EndTimeJsonName = "endTime";

    public override DayMaskCondition ReadJson( JsonReader reader, Type objectType, DayMaskCondition existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );

        // All three properties must be present before any of them is converted, so a partial
        // object never reaches the constructor.
        ValidateRequiredProperties( tokens, DaysJsonName, StartTimeJsonName, EndTimeJsonName );

        // The days value goes through the serializer, but writing emits the enum's ToString()
        // text. Reading that text back therefore depends on the serializer accepting the same
        // form.
        var days = tokens[ DaysJsonName ].ToObject<DayMaskCondition.DaysOfWeekFlag>( serializer );
        // These are explicit TimeSpan casts on the tokens, and a token that cannot be converted
        // throws here.
        var startTime = (TimeSpan)tokens[ StartTimeJsonName ];
        var endTime = (TimeSpan)tokens[ EndTimeJsonName ];

        return new DayMaskCondition( startTime, endTime, days );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, DayMaskCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( DaysJsonName );
        writer.WriteValue( value.DayMask.ToString() );
        writer.WritePropertyName( StartTimeJsonName );
        writer.WriteValue( value.StartTime );
        writer.WritePropertyName( EndTimeJsonName );
        writer.WriteValue( value.EndTime );
    }
}
