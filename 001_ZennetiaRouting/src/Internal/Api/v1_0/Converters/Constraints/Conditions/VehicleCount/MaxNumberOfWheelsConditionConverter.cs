/*
 * Binds the name "MaxNumberOfWheels" to MaxNumberOfWheelsCondition, so a JSON object with that
 * name and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MaxNumberOfWheelsConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfWheelsCondition>
{
    public override string ConditionName { get; } = "MaxNumberOfWheels";
    protected override Func<int, MaxNumberOfWheelsCondition> Creator { get; } = count => new MaxNumberOfWheelsCondition( count );
}
