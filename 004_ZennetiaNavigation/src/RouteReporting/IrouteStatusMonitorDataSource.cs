/*
 * Streams route status monitor data, and separately streams distance-driven updates as optional
 * UnitsNet lengths.
 */
using System;
using LanguageExt;
using UnitsNet;

namespace Zennetia.Navigation.RouteReporting
{
    public interface IRouteStatusMonitorDataSource
    {
        IObservable<RouteStatusMonitorData> GetRouteStatusMonitorDataStream();

        IObservable<Option<Length>> GetDistanceDrivenUpdates();
    }
}
