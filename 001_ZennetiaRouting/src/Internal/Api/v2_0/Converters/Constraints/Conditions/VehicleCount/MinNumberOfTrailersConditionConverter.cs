/*
 * Handles the MinNumberOfTrailers condition: names it and wraps the parsed count in a
 * MinNumberOfTrailersCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MinNumberOfTrailersConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfTrailersCondition>
    {
        public override string ConditionName { get; } = "MinNumberOfTrailers";
        protected override Func<int, MinNumberOfTrailersCondition> Creator { get; } = count => new MinNumberOfTrailersCondition(count);
    }
}
