/*
 * Binds the name "Height" to HeightCondition, so a JSON object with that name and a distance is
 * built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class HeightConditionConverter : BaseVehicleDistanceConditionConverter<HeightCondition>
{
    public override string ConditionName { get; } = "Height";
    protected override Func<Distance, HeightCondition> Creator { get; } = distance => new HeightCondition( distance );
}
