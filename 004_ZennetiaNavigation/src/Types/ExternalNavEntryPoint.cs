/*
 * Where external navigation starts: the route overview or guidance, each with a Description key
 * string.
 */
using System.ComponentModel;

namespace Zennetia.Navigation.Types
{
    public enum ExternalNavEntryPoint
    {
        [Description("settings/driver/enter_route_overview")]
        RouteOverview, 

        [Description("settings/driver/enter_guidance")]
        Guidance
    }
}
