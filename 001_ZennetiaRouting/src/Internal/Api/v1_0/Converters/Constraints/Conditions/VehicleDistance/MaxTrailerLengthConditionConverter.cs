/*
 * Binds the name "MaxTrailerLength" to MaxTrailerLengthCondition, so a JSON object with that name
 * and a distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class MaxTrailerLengthConditionConverter : BaseVehicleDistanceConditionConverter<MaxTrailerLengthCondition>
{
    public override string ConditionName { get; } = "MaxTrailerLength";
    protected override Func<Distance, MaxTrailerLengthCondition> Creator { get; } = distance => new MaxTrailerLengthCondition( distance );
}
