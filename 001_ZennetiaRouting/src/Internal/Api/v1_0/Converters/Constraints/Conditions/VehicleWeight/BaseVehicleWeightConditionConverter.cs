/*
 * Provides shared conversion for conditions that hold one Weight. Reading requires "weight",
 * converts it through the serializer and passes it to the subclass Creator. Writing serializes the
 * condition's MaxWeight under that same property name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class BaseVehicleWeightConditionConverter<T> : BaseConditionConverter<VehicleWeightCondition>
    where T : VehicleWeightCondition
{
    private const string WeightJsonName = "weight";

    public override VehicleWeightCondition ReadJson( JsonReader reader, Type objectType, VehicleWeightCondition? existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        ValidateRequiredProperties( tokens, WeightJsonName );
        return Creator( tokens[ WeightJsonName ].ToObject<Weight>( serializer ) );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, VehicleWeightCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( WeightJsonName );
        // MaxWeight is written under "weight", and on reading that value becomes the Creator
        // argument.
        serializer.Serialize( writer, value.MaxWeight );
    }

    protected abstract Func<Weight, T> Creator { get; }
}
