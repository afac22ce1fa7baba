/*
 * Binds the name "KingpinToLastAxle" to KingpinToLastAxleCondition, so a JSON object with that
 * name and a distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class KingpinToLastAxleConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToLastAxleCondition>
{
    public override string ConditionName { get; } = "KingpinToLastAxle";
    protected override Func<Distance, KingpinToLastAxleCondition> Creator { get; } = distance => new KingpinToLastAxleCondition( distance );
}
