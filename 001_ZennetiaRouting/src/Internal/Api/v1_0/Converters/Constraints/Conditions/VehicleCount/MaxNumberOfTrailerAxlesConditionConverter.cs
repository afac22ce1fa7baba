/*
 * Binds the name "MaxNumberOfTrailerAxles" to MaxNumberOfTrailerAxlesCondition, so a JSON object
 * with that name and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MaxNumberOfTrailerAxlesConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfTrailerAxlesCondition>
{
    public override string ConditionName { get; } = "MaxNumberOfTrailerAxles";
    protected override Func<int, MaxNumberOfTrailerAxlesCondition> Creator { get; } = count => new MaxNumberOfTrailerAxlesCondition( count );
}
