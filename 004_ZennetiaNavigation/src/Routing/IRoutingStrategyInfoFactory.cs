/*
 * Builds routing strategy info from the trip distance in kilometers and the routing settings.
 */
using Zennetia.GeoBase.Routing;

using RoutingSettings = Zennetia.Navigation.Settings.RouteSettingsData;

namespace Zennetia.Navigation.Routing
{
    public interface IRoutingStrategyInfoFactory
    {
        RoutingStrategyInfo CreateRouteStrategy ( double distanceInKm, RoutingSettings routingSettings );
    }
}
