/*
 * Handles the MinNumberOfAxles condition: names it and wraps the parsed count in a
 * MinNumberOfAxlesCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MinNumberOfAxlesConditionConverter : BaseVehicleCountConditionConverter<MinNumberOfAxlesCondition>
    {
        public override string ConditionName { get; } = "MinNumberOfAxles";
        protected override Func<int, MinNumberOfAxlesCondition> Creator { get; } = count => new MinNumberOfAxlesCondition(count);
    }
}
