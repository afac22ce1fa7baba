/*
 * Handles the MaxNumberOfTrailers condition: names it and wraps the parsed count in a
 * MaxNumberOfTrailersCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MaxNumberOfTrailersConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfTrailersCondition>
    {
        public override string ConditionName { get; } = "MaxNumberOfTrailers";
        protected override Func<int, MaxNumberOfTrailersCondition> Creator { get; } = count => new MaxNumberOfTrailersCondition(count);
    }
}
