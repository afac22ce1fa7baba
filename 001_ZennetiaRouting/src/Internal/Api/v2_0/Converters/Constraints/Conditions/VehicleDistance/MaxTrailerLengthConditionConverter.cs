/*
 * Handles the MaxTrailerLength condition: names it and wraps the parsed distance in a
 * MaxTrailerLengthCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class MaxTrailerLengthConditionConverter : BaseVehicleDistanceConditionConverter<MaxTrailerLengthCondition>
    {
        public override string ConditionName { get; } = "MaxTrailerLength";
        protected override Func<Distance, MaxTrailerLengthCondition> Creator { get; } = distance => new MaxTrailerLengthCondition(distance);
    }
}
