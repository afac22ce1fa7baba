/*
 * Handles the MaxNumberOfTrailerAxles condition: names it and wraps the parsed count in a
 * MaxNumberOfTrailerAxlesCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MaxNumberOfTrailerAxlesConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfTrailerAxlesCondition>
    {
        public override string ConditionName { get; } = "MaxNumberOfTrailerAxles";
        protected override Func<int, MaxNumberOfTrailerAxlesCondition> Creator { get; } = count => new MaxNumberOfTrailerAxlesCondition(count);
    }
}
