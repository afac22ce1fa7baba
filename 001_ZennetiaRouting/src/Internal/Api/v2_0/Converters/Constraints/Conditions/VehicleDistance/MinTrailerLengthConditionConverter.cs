/*
 * Handles the MinTrailerLength condition: names it and wraps the parsed distance in a
 * MinTrailerLengthCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class MinTrailerLengthConditionConverter : BaseVehicleDistanceConditionConverter<MinTrailerLengthCondition>
    {
        public override string ConditionName { get; } = "MinTrailerLength";
        protected override Func<Distance, MinTrailerLengthCondition> Creator { get; } = distance => new MinTrailerLengthCondition(distance);
    }
}
