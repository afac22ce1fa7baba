/*
 * Binds the name "TandemAxleWeight" to TandemAxleWeightCondition, so a JSON object with that name
 * and a weight is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

public class TandemAxleWeightConditionConverter : BaseVehicleWeightConditionConverter<TandemAxleWeightCondition>
{
    public override string ConditionName { get; } = "TandemAxleWeight";
    protected override Func<Weight, TandemAxleWeightCondition> Creator { get; } = weight => new TandemAxleWeightCondition( weight );
}
