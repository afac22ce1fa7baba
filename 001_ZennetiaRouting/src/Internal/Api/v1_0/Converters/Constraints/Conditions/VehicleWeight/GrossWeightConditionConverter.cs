/*
 * Binds the name "GrossWeight" to GrossWeightCondition, so a JSON object with that name and a
 * weight is built through its constructor.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions.VehicleWeight;

using System;

using Zennetia.Routing.Constraints;

public class GrossWeightConditionConverter : BaseVehicleWeightConditionConverter<GrossWeightCondition>
{
    public override string ConditionName { get; } = "GrossWeight";
    protected override Func<Weight, GrossWeightCondition> Creator { get; } = weight => new GrossWeightCondition( weight );
}
