/*
 * Binds the name "Width" to WidthCondition, so a JSON object with that name and a distance is
 * built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class WidthConditionConverter : BaseVehicleDistanceConditionConverter<WidthCondition>
{
    public override string ConditionName { get; } = "Width";
    protected override Func<Distance, WidthCondition> Creator { get; } = distance => new WidthCondition( distance );
}
