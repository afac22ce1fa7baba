/*
 * Binds the name "TridemAxleWeight" to TridemAxleWeightCondition, so a JSON object with that name
 * and a weight is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

public class TridemAxleWeightConditionConverter : BaseVehicleWeightConditionConverter<TridemAxleWeightCondition>
{
    public override string ConditionName { get; } = "TridemAxleWeight";
    protected override Func<Weight, TridemAxleWeightCondition> Creator { get; } = weight => new TridemAxleWeightCondition( weight );
}
