/*
 * Observable source of position data. It is started for a job id and ended by Stop.
 */
using System;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.RouteReporting
{
    public interface ILocationMonitor : IObservable<RouteStatusPositionsData>
    {
        void Start(string jobId);

        void Stop();
    }
}
