/*
 * Maps RestrictedRouteCondition to and from a JSON object that holds only its condition name,
 * "RestrictedRoute".
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v1_0.Converters.Constraints.Conditions;

public class RestrictedRouteConditionConverter : BasicConditionConverter<RestrictedRouteCondition>
{
    public RestrictedRouteConditionConverter()
        : base( "RestrictedRoute", () => new() )
    {
    }
}
