/*
 * Binds the name "MaxNumberOfTrailers" to MaxNumberOfTrailersCondition, so a JSON object with that
 * name and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MaxNumberOfTrailersConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfTrailersCondition>
{
    public override string ConditionName { get; } = "MaxNumberOfTrailers";
    protected override Func<int, MaxNumberOfTrailersCondition> Creator { get; } = count => new MaxNumberOfTrailersCondition( count );
}
