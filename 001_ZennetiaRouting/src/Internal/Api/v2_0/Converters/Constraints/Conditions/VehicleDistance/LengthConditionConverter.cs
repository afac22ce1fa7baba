/*
 * Handles the Length condition: names it and wraps the parsed distance in a LengthCondition, with
 * reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class LengthConditionConverter : BaseVehicleDistanceConditionConverter<LengthCondition>
    {
        public override string ConditionName { get; } = "Length";
        protected override Func<Distance, LengthCondition> Creator { get; } = distance => new LengthCondition(distance);
    }
}
