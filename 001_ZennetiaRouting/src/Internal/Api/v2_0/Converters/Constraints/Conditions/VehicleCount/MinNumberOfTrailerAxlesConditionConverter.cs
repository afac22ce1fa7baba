/*
 * Handles the MinNumberOfTrailerAxles condition: names it and wraps the parsed count in a
 * MinNumberOfTrailerAxlesCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MinNumberOfTrailerAxlesConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfTrailerAxlesCondition>
    {
        public override string ConditionName { get; } = "MinNumberOfTrailerAxles";
        protected override Func<int, MinNumberOfTrailerAxlesCondition> Creator { get; } = count => new MinNumberOfTrailerAxlesCondition(count);
    }
}
