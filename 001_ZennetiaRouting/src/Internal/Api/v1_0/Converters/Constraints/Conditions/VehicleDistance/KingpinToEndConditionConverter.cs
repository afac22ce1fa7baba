/*
 * Binds the name "KingpinToEnd" to KingpinToEndCondition, so a JSON object with that name and a
 * distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class KingpinToEndConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToEndCondition>
{
    public override string ConditionName { get; } = "KingpinToEnd";
    protected override Func<Distance, KingpinToEndCondition> Creator { get; } = distance => new KingpinToEndCondition( distance );
}
