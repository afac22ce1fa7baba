/*
 * Handles the ExtremeAxleLength condition: names it and wraps the parsed distance in an
 * ExtremeAxleLengthCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class ExtremeAxleLengthConditionConverter : BaseVehicleDistanceConditionConverter<ExtremeAxleLengthCondition>
    {
        public override string ConditionName { get; } = "ExtremeAxleLength";
        protected override Func<Distance, ExtremeAxleLengthCondition> Creator { get; } = distance => new ExtremeAxleLengthCondition(distance);
    }
}
