/*
 * Observable source of ETA data. Start takes a basis ETA record, and Stop ends monitoring.
 */
using System;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.RouteReporting
{
    public interface IEtaMonitor : IObservable<RouteStatusEtaData>
    {
        void Start(RouteStatusEtaData basis);

        void Stop();
    }
}
