/*
 * Handles the PreferredRoute condition through the basic condition converter, giving its name and
 * a factory returning default(PreferredRouteCondition).
 */
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
    public class PreferredRouteConditionConverter : BasicConditionConverter<PreferredRouteCondition>
    {
        public PreferredRouteConditionConverter() : base("PreferredRoute", () => default(PreferredRouteCondition)) { }
    }
}
