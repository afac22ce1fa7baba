/*
 * Handles the TractorLength condition: names it and wraps the parsed distance in a
 * TractorLengthCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class TractorLengthConditionConverter : BaseVehicleDistanceConditionConverter<TractorLengthCondition>
    {
        public override string ConditionName { get; } = "TractorLength";
        protected override Func<Distance, TractorLengthCondition> Creator { get; } = distance => new TractorLengthCondition(distance);
    }
}
