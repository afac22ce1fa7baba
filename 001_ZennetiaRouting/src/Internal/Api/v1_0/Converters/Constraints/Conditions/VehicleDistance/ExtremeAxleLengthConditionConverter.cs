/*
 * Binds the name "ExtremeAxleLength" to ExtremeAxleLengthCondition, so a JSON object with that
 * name and a distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class ExtremeAxleLengthConditionConverter : BaseVehicleDistanceConditionConverter<ExtremeAxleLengthCondition>
{
    public override string ConditionName { get; } = "ExtremeAxleLength";
    protected override Func<Distance, ExtremeAxleLengthCondition> Creator { get; } = distance => new ExtremeAxleLengthCondition( distance );
}
