/*
 * Provides shared conversion for conditions that hold a single integer count. Reading requires a
 * "count" property and hands its value to the subclass's Creator, and writing emits Count after
 * the condition name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class BaseVehicleCountConditionConverter<T> : BaseConditionConverter<VehicleCountCondition>
    where T : VehicleCountCondition
{
    private const string CountJsonName = "count";

    public override VehicleCountCondition ReadJson( JsonReader reader, Type objectType, VehicleCountCondition? existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        ValidateRequiredProperties( tokens, CountJsonName );
        // The int cast throws if count cannot be converted. For example, a count of 5 yields
        // Creator(5).
        return Creator( (int)tokens[ CountJsonName ] );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, VehicleCountCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( CountJsonName );
        writer.WriteValue( value.Count );
    }

    /// <summary>
    /// Each subclass supplies the factory that turns the parsed count into its own concrete
    /// condition type.
    /// </summary>
    protected abstract Func<int, T> Creator { get; }
}
