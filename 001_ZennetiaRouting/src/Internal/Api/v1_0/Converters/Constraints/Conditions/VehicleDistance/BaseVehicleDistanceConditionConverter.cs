/*
 * Provides shared conversion for conditions that hold one Distance. Reading requires a "distance"
 * property, converts it with the serializer and passes it to the subclass Creator. Writing
 * serializes Distance after the condition name.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public abstract class BaseVehicleDistanceConditionConverter<T> : BaseConditionConverter<VehicleDistanceCondition>
    where T : VehicleDistanceCondition
{
    private const string DistanceJsonName = "distance";

    public override VehicleDistanceCondition ReadJson( JsonReader reader, Type objectType, VehicleDistanceCondition? existingValue, JsonSerializer serializer )
    {
        var tokens = (JObject)JToken.ReadFrom( reader );
        ValidateRequiredProperties( tokens, DistanceJsonName );
        // Using the serializer in both directions lets any Distance conversion it knows define the
        // nested JSON shape.
        return Creator( tokens[ DistanceJsonName ].ToObject<Distance>( serializer ) );
    }

    public override void WriteConditionSpecificJson( JsonWriter writer, VehicleDistanceCondition value, JsonSerializer serializer )
    {
        writer.WritePropertyName( DistanceJsonName );
        serializer.Serialize( writer, value.Distance );
    }

    protected abstract Func<Distance, T> Creator { get; }
}
