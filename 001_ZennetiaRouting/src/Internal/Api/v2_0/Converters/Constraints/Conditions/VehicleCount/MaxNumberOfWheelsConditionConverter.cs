/*
 * Handles the MaxNumberOfWheels condition: names it and wraps the parsed count in a
 * MaxNumberOfWheelsCondition, with reading and writing done by the count base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleCount
{
    public class MaxNumberOfWheelsConditionConverter : BaseVehicleCountConditionConverter<MaxNumberOfWheelsCondition>
    {
        public override string ConditionName { get; } = "MaxNumberOfWheels";
        protected override Func<int, MaxNumberOfWheelsCondition> Creator { get; } = count => new MaxNumberOfWheelsCondition(count);
    }
}
