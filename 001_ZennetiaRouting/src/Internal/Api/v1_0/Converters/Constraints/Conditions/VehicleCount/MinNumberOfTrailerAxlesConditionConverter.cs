/*
 * Binds the name "MinNumberOfTrailerAxles" to MinNumberOfTrailerAxlesCondition, so a JSON object
 * with that name and a count is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleCount;

using System;

using Zennetia.Routing.Constraints;

public class MinNumberOfTrailerAxlesConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfTrailerAxlesCondition>
{
    public override string ConditionName { get; } = "MinNumberOfTrailerAxles";
    protected override Func<int, MinNumberOfTrailerAxlesCondition> Creator { get; } = count => new MinNumberOfTrailerAxlesCondition( count );
}
