/*
 * Binds the name "MinTrailerLength" to MinTrailerLengthCondition, so a JSON object with that name
 * and a distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class MinTrailerLengthConditionConverter : BaseVehicleDistanceConditionConverter<MinTrailerLengthCondition>
{
    public override string ConditionName { get; } = "MinTrailerLength";
    protected override Func<Distance, MinTrailerLengthCondition> Creator { get; } = distance => new MinTrailerLengthCondition( distance );
}
