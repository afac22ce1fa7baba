/*
 * Produces pairs of routing strategy and strategy info for a trip, using its distance in
 * kilometers, the routing settings and the route start time.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Routing;

using RoutingSettings = Zennetia.Navigation.Settings.RouteSettingsData;

namespace Zennetia.Navigation.Routing
{
    public interface ITrafficConfiguration
    {
        List<Tuple<RoutingStrategy, RoutingStrategyInfo>> ConfigureTraffic(double distanceInKm, RoutingSettings routingSettings, DateTime routeStartTime);
    }
}
