/*
 * Handles the KingpinToMiddleOfLastTandem condition: names it and wraps the parsed distance in a
 * KingpinToMiddleOfLastTandemCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class KingpinToMiddleOfLastTandemConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToMiddleOfLastTandemCondition>
    {
        public override string ConditionName { get; } = "KingpinToMiddleOfLastTandem";
        protected override Func<Distance, KingpinToMiddleOfLastTandemCondition> Creator { get; } = distance => new KingpinToMiddleOfLastTandemCondition(distance);
    }
}
