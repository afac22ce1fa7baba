/*
 * Start takes a route id, a location source and a destination. Subscribers receive RouteBack with
 * a Guid and an INavSite, or FinallizeArrival with a Guid alone.
 */
using System;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Guidance
{
    public interface IArrivalRouteBackService
    {
        event Action<Guid, INavSite> RouteBack;

        event Action<Guid> FinallizeArrival;

        void Start(Guid routeId, ILocationSource locationSource, INavSite destination);

        void Stop();

        void FireFinalizeArrival();

        bool IsRunning { get; }
    }
}
