/*
 * Handles the Height condition: names it and wraps the parsed distance in a HeightCondition, with
 * reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class HeightConditionConverter : BaseVehicleDistanceConditionConverter<HeightCondition>
    {
        public override string ConditionName { get; } = "Height";
        protected override Func<Distance, HeightCondition> Creator { get; } = distance => new HeightCondition(distance);
    }
}
