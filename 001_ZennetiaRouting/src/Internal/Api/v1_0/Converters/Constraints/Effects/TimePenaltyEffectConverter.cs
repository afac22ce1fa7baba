/*
 * Converts TimePenaltyEffect to and from JSON under the effect name "TimePenalty". It contributes
 * a required "time" property that holds the penalty as a TimeSpan.
 */
using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Effects;

public class TimePenaltyEffectConverter : BaseEffectConverter<TimePenaltyEffect>
{
    public override string EffectName { get; } = "TimePenalty";
    private const string TimeJsonName = "time";

    public override TimePenaltyEffect ReadJson( JsonReader reader, Type objectType, TimePenaltyEffect existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        ValidateRequiredProperties( tokens, TimeJsonName );
        // Reading uses the explicit TimeSpan cast on the token, while writing goes through the
        // serializer. Both must agree on the text form, for example "00:05:00" for five minutes.
        return new TimePenaltyEffect( (TimeSpan)tokens[ TimeJsonName ] );
    }

    public override void WriteEffectSpecificJson( JsonWriter writer, TimePenaltyEffect value, JsonSerializer serializer )
    {
        writer.WritePropertyName( TimeJsonName );
        serializer.Serialize( writer, value.TimePenalty );
    }
}
