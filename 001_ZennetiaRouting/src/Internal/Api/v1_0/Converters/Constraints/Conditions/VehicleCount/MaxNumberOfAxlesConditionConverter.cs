/*
 * Binds the name "MaxNumberOfAxles" to MaxNumberOfAxlesCondition, so a JSON object with that name
 * and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MaxNumberOfAxlesConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfAxlesCondition>
{
    public override string ConditionName { get; } = "MaxNumberOfAxles";
    protected override Func<int, MaxNumberOfAxlesCondition> Creator { get; } = count => new MaxNumberOfAxlesCondition( count );
}
