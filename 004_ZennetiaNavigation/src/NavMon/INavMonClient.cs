/*
 * Client for route status calls. Getting the configuration and sending a route return observables.
 * Sending an ETA or positions returns a task. A separate call turns on platform position updates.
 */
using System;
using Zennetia.Navigation.Requests;
using Zennetia.Navigation.NavMon.CommsRequests;
using System.Threading.Tasks;
using Zennetia.Navigation.RouteReporting;

namespace Zennetia.Navigation.NavMon
{
    public interface INavMonClient
    {
        IObservable<RouteStatusConfigurationResponse> GetRouteStatusConfigurationAsync();

        IObservable<SendRouteResult> SendRouteAsync(RouteGeometryData data);

        Task<SendEtaResult> SendEta(RouteStatusEtaData etaData);

        Task<SendPositionsResult> SendPositions(RouteStatusPositionsData positionsData);

        void TurnOnPlatformPositionUpdates();
    }
}
