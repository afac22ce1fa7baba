/*
 * Binds the name "MinNumberOfTrailers" to MinNumberOfTrailersCondition, so a JSON object with that
 * name and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MinNumberOfTrailersConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfTrailersCondition>
{
    public override string ConditionName { get; } = "MinNumberOfTrailers";
    protected override Func<int, MinNumberOfTrailersCondition> Creator { get; } = count => new MinNumberOfTrailersCondition( count );
}
