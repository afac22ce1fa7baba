/*
 * Binds the name "TractorLength" to TractorLengthCondition, so a JSON object with that name and a
 * distance is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleDistance;

using System;

using Zennetia.Routing.Constraints;

public class TractorLengthConditionConverter : BaseVehicleDistanceConditionConverter<TractorLengthCondition>
{
    public override string ConditionName { get; } = "TractorLength";
    protected override Func<Distance, TractorLengthCondition> Creator { get; } = distance => new TractorLengthCondition( distance );
}
