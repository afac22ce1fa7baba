/*
 * Binds the name "KingpinToMiddleOfLastTandem" to KingpinToMiddleOfLastTandemCondition, so a JSON
 * object with that name and a distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class KingpinToMiddleOfLastTandemConditionConverter : BaseVehicleDistanceConditionConverter<KingpinToMiddleOfLastTandemCondition>
{
    public override string ConditionName { get; } = "KingpinToMiddleOfLastTandem";
    protected override Func<Distance, KingpinToMiddleOfLastTandemCondition> Creator { get; } = distance => new KingpinToMiddleOfLastTandemCondition( distance );
}
