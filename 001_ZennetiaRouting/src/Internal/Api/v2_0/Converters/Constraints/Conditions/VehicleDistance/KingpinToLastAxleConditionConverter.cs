/*
 * Handles the KingpinToLastAxle condition: names it and wraps the parsed distance in a
 * KingpinToLastAxleCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class KingpinToLastAxleConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToLastAxleCondition>
    {
        public override string ConditionName { get; } = "KingpinToLastAxle";
        protected override Func<Distance, KingpinToLastAxleCondition> Creator { get; } = distance => new KingpinToLastAxleCondition(distance);
    }
}
