/*
 * Binds the name "UnladenWeight" to UnladenWeightCondition, so a JSON object with that name and a
 * weight is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

public class UnladenWeightConditionConverter : BaseVehicleWeightConditionConverter<UnladenWeightCondition>
{
    public override string ConditionName { get; } = "UnladenWeight";
    protected override Func<Weight, UnladenWeightCondition> Creator { get; } = weight => new UnladenWeightCondition( weight );
}
