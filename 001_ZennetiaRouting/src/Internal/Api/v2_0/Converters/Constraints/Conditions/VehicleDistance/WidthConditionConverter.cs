/*
 * Handles the Width condition: names it and wraps the parsed distance in a WidthCondition, with
 * reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class WidthConditionConverter : BaseVehicleDistanceConditionConverter<WidthCondition>
    {
        public override string ConditionName { get; } = "Width";
        protected override Func<Distance, WidthCondition> Creator { get; } = distance => new WidthCondition(distance);
    }
}
