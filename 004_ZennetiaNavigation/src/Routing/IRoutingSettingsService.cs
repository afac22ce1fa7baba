/*
 * Returns the routing settings through the RoutingSettings alias.
 */
using RoutingSettings = Zennetia.Navigation.Settings.RouteSettingsData;

namespace Zennetia.Navigation.Routing
{
    public interface IRoutingSettingsService
    {
        RoutingSettings GetRoutingSettings();
    }
}
