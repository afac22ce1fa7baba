/*
 * Binds the name "MinNumberOfAxles" to MinNumberOfAxlesCondition, so a JSON object with that name
 * and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MinNumberOfAxlesConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfAxlesCondition>
{
    public override string ConditionName { get; } = "MinNumberOfAxles";
    protected override Func<int, MinNumberOfAxlesCondition> Creator { get; } = count => new MinNumberOfAxlesCondition( count );
}
