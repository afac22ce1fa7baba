/*
 * Converts routing strategies in both directions between the service's IRoutingStrategy and the
 * engine's strategy type. ToGeoBase reads each resolved value onto a new engine strategy.
 * FromGeoBase rebuilds a service strategy from the engine's fields. The two are not exact
 * inverses: road-crossing, U-turn and ferry settings can come back changed after a round trip.
 */
using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Routing;

namespace Zennetia.Routing.GeoBase.Internal
{
    public class RoutingStrategyMarshaller
    {
        public Zennetia.GeoBase.Routing.RoutingStrategy ToGeoBase(IRoutingStrategy routingStrategy)
        {
            // The result is always the fastest-route variant, because nothing read from the input
            // selects another kind.
            var gbRoutingStrategy = new RoutingStrategyFastest();
            // True maps to Forbidden; false maps to Allowed, so Discouraged is never produced
            // here.
            if (routingStrategy.SameSideRouting.ResolvedValue)
                gbRoutingStrategy.RoadCrossingBehavior = Zennetia.GeoBase.Routing.RoadCrossingBehavior.Forbidden;
            else
                gbRoutingStrategy.RoadCrossingBehavior = Zennetia.GeoBase.Routing.RoadCrossingBehavior.Allowed;
            gbRoutingStrategy.AllowUTurns = routingStrategy.AllowUTurns.ResolvedValue;
            gbRoutingStrategy.UseTollRoads = routingStrategy.UseTollRoads.ResolvedValue;
            // When the keys are unresolved they fall back to an empty sequence, so nothing is
            // added.
            gbRoutingStrategy.CustomRoutingAccessKeys.AddRange(routingStrategy.CustomRoutingAccessKeys.GetResolvedValueOrDefault(Enumerable.Empty<string>()));
            return gbRoutingStrategy;
        }

        public IRoutingStrategy FromGeoBase(Zennetia.GeoBase.Routing.RoutingStrategy gbRoutingStrategy)
        {
            // Discouraged and Forbidden both count as same-side routing, so Discouraged does
            // not survive a round trip.
            var sameSideRouting = gbRoutingStrategy.RoadCrossingBehavior == Zennetia.GeoBase.Routing.RoadCrossingBehavior.Discouraged ||
                    gbRoutingStrategy.RoadCrossingBehavior == Zennetia.GeoBase.Routing.RoadCrossingBehavior.Forbidden;
            // U-turns are reported only when same-side routing is off. For example, Forbidden with
            // AllowUTurns true comes back with allowUTurns false, although ToGeoBase writes both
            // values independently.
            var allowUTurns = (!sameSideRouting) && gbRoutingStrategy.AllowUTurns;
            var useTollRoads = gbRoutingStrategy.UseTollRoads;
            // ToArray copies the keys, so the result does not follow later changes to the engine's
            // collection.
            var customRoutingAccessKeys = gbRoutingStrategy.CustomRoutingAccessKeys.ToArray();

            // Ferries are always reported as disallowed, since no engine field is read for them.
            return new Zennetia.Routing.RoutingStrategy(
                sameSideRouting: new Resolvable<bool>(sameSideRouting),
                allowUTurns: new Resolvable<bool>(allowUTurns),
                useTollRoads: new Resolvable<bool>(useTollRoads),
                allowFerries: new Resolvable<bool>(false),
                customRoutingAccessKeys: new Resolvable<System.Collections.Generic.IEnumerable<string>>(customRoutingAccessKeys));
        }
    }
}
