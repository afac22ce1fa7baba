/*
 * Supplies location monitor data as an observable stream.
 */
using System;

namespace Zennetia.Navigation.RouteReporting
{
    public interface ILocationMonitorDataSource
    {
        IObservable<LocationMonitorData> GetLocationData();
    }
}
