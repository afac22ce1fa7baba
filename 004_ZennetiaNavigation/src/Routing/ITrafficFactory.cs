/*
 * Builds traffic for a routing strategy and a start time using an aggregate provider. The Option
 * is empty when no traffic is produced.
 */
using LanguageExt;
using Zennetia.GeoBase.Routing;
using TrafficClass = Zennetia.GeoBase.Traffic.Traffic;

namespace Zennetia.Navigation.Routing
{
    public interface ITrafficFactory
    {
        Option<TrafficClass> GetTraffic(IAggregateTrafficProvider trafficProvider, RoutingStrategyInfo routingInfo, System.DateTime routeStartTime);
    }
}
