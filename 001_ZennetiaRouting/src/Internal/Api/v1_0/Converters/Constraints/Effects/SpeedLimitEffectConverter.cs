/*
 * Converts SpeedLimitEffect to and from JSON under the effect name "SpeedLimit". It contributes a
 * required "speed" property whose Speed value is converted by the serializer in both directions.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Effects;

using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class SpeedLimitEffectConverter : BaseEffectConverter<SpeedLimitEffect>
{
    public override string EffectName { get; } = "SpeedLimit";
    private const string SpeedJsonName = "speed";

    public override SpeedLimitEffect ReadJson( JsonReader reader, Type objectType, SpeedLimitEffect existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        // The speed property is checked for presence before it is converted into a Speed for the
        // constructor.
        ValidateRequiredProperties( tokens, SpeedJsonName );
        return new SpeedLimitEffect( tokens[ SpeedJsonName ].ToObject<Speed>( serializer ) );
    }

    public override void WriteEffectSpecificJson( JsonWriter writer, SpeedLimitEffect value, JsonSerializer serializer )
    {
        writer.WritePropertyName( SpeedJsonName );
        serializer.Serialize( writer, value.SpeedLimit );
    }
}
