/*
 * Binds the name "WeightPerAxle" to WeightPerAxleCondition, so a JSON object with that name and a
 * weight is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

public class WeightPerAxleConditionConverter : BaseVehicleWeightConditionConverter<WeightPerAxleCondition>
{
    public override string ConditionName { get; } = "WeightPerAxle";
    protected override Func<Weight, WeightPerAxleCondition> Creator { get; } = weight => new WeightPerAxleCondition( weight );
}
