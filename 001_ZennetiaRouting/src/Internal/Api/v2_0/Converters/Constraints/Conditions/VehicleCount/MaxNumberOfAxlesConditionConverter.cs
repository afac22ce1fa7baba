/*
 * Handles the MaxNumberOfAxles condition: names it and wraps the parsed count in a
 * MaxNumberOfAxlesCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MaxNumberOfAxlesConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfAxlesCondition>
    {
        public override string ConditionName { get; } = "MaxNumberOfAxles";
        protected override Func<int, MaxNumberOfAxlesCondition> Creator { get; } = count => new MaxNumberOfAxlesCondition(count);
    }
}
