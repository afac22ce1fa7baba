/*
 * Handles the KingpinToEnd condition: names it and wraps the parsed distance in a
 * KingpinToEndCondition, with reading and writing done by the distance base.
 */
using System;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions.VehicleDistance
{
    public class KingpinToEndConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToEndCondition>
    {
        public override string ConditionName { get; } = "KingpinToEnd";
        protected override Func<Distance, KingpinToEndCondition> Creator { get; } = distance => new KingpinToEndCondition(distance);
    }
}
