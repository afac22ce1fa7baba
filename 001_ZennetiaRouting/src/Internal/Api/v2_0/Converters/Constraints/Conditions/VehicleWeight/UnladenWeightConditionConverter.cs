/*
 * Handles the UnladenWeight condition: names it and wraps the parsed weight in an
 * UnladenWeightCondition, with reading and writing done by the weight base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleWeight
{
    public class UnladenWeightConditionConverter : BaseVehicleWeightConditionConverter<UnladenWeightCondition>
    {
        public override string ConditionName { get; } = "UnladenWeight";
        protected override Func<Weight, UnladenWeightCondition> Creator { get; } = weight => new UnladenWeightCondition(weight);
    }
}
