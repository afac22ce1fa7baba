/*
 * Checks the route status configuration: Start begins checking, and UpdateAsync emits a boolean
 * result.
 */
using System;

namespace Zennetia.Navigation.NavMon.Configuration {
    public interface IRouteStatusConfigurationChecker
    {
        void Start();

        IObservable<bool> UpdateAsync();
    }
}
