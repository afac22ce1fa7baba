/*
 * Handles the WeightPerAxle condition: names it and wraps the parsed weight in a
 * WeightPerAxleCondition, with reading and writing done by the weight base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    public class WeightPerAxleConditionConverter : BaseVehicleWeightConditionConverter<WeightPerAxleCondition>
    {
        public override string ConditionName { get; } = "WeightPerAxle";
        protected override Func<Weight, WeightPerAxleCondition> Creator { get; } = weight => new WeightPerAxleCondition(weight);
    }
}
