/*
 * Handles the GrossWeight condition: names it and wraps the parsed weight in a
 * GrossWeightCondition, with reading and writing done by the weight base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    public class GrossWeightConditionConverter : BaseVehicleWeightConditionConverter<GrossWeightCondition>
    {
        public override string ConditionName { get; } = "GrossWeight";
        protected override Func<Weight, GrossWeightCondition> Creator { get; } = weight => new GrossWeightCondition(weight);
    }
}
