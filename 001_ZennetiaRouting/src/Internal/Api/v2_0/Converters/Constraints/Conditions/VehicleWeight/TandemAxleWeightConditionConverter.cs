/*
 * Handles the TandemAxleWeight condition: names it and wraps the parsed weight in a
 * TandemAxleWeightCondition, with reading and writing done by the weight base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    public class TandemAxleWeightConditionConverter : BaseVehicleWeightConditionConverter<TandemAxleWeightCondition>
    {
        public override string ConditionName { get; } = "TandemAxleWeight";
        protected override Func<Weight, TandemAxleWeightCondition> Creator { get; } = weight => new TandemAxleWeightCondition(weight);
    }
}
