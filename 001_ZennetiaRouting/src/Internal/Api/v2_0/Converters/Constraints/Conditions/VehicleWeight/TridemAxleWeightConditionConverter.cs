/*
 * Handles the TridemAxleWeight condition: names it and wraps the parsed weight in a
 * TridemAxleWeightCondition, with reading and writing done by the weight base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    public class TridemAxleWeightConditionConverter : BaseVehicleWeightConditionConverter<TridemAxleWeightCondition>
    {
        public override string ConditionName { get; } = "TridemAxleWeight";
        protected override Func<Weight, TridemAxleWeightCondition> Creator { get; } = weight => new TridemAxleWeightCondition(weight);
    }
}
