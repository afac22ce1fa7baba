/*
 * Maps PreferredRouteCondition to and from a JSON object that holds only its condition name,
 * "PreferredRoute".
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class PreferredRouteConditionConverter : BasicConditionConverter<PreferredRouteCondition>
{
    public PreferredRouteConditionConverter()
        : base( "PreferredRoute", () => new() )
    {
    }
}
