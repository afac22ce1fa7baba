/*
 * Handles the RestrictedRoute condition through the basic condition converter, giving its name and
 * a factory returning default(RestrictedRouteCondition).
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class RestrictedRouteConditionConverter : BasicConditionConverter<RestrictedRouteCondition>
    {
        public RestrictedRouteConditionConverter() : base("RestrictedRoute", () => default(RestrictedRouteCondition)) { }
    }
}
