/*
 * Binds the name "Length" to LengthCondition, so a JSON object with that name and a distance is
 * built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class LengthConditionConverter : BaseVehicleDistanceConditionConverter<LengthCondition>
{
    public override string ConditionName { get; } = "Length";
    protected override Func<Distance, LengthCondition> Creator { get; } = distance => new LengthCondition( distance );
}
