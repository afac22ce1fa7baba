using System;
using LanguageExt;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Event.FetchDriverSettings;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Types;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.TDE
{
    /// <summary>
    /// Answers SyncDriverSettingRequest: fetches the driver's settings (with the vehicle's) from
    /// the back office and writes them into the preferences (all of them, or the vehicle or the
    /// routing part), then replies with SyncDriverSettingsReply.
    /// </summary>
    public class DriverSettingsSyncService
    {
        static readonly TimeSpan FetchTimeout = TimeSpan.FromSeconds(30);

        readonly IEventBus _eventBus;
        readonly object _lock = new object();
        Option<RequestInfo> _fetch = None;
        SyncDriverSettingRequest _syncRequest;

        public DriverSettingsSyncService(IEventBus eventBus)
        {
            _eventBus = eventBus;
            // Registration makes the event bus deliver to the methods marked [Handle].
            _eventBus.Register(this);
        }

        [Handle]
        public void WhenSyncIsRequested(SyncDriverSettingRequest request)
        {
            lock (_lock)
            {
                // A new request replaces the pending one. Only the latest fetch is answered, and
                // an earlier requester gets no reply.
                _syncRequest = request;
                _fetch = _eventBus.Request(new FetchDriverSettings(DriverSettingFetchType.Default), FetchTimeout, this);
            }
        }

        [Handle]
        public void WhenSettingsArrive(FetchDriverSettingsResponse response)
        {
            SyncDriverSettingRequest request = null;
            lock (_lock)
            {
                // Takes the request only if the response answers the pending fetch. Clearing
                // _fetch makes any later response or timeout for it be ignored.
                EventBus.AreWeInterested(_fetch, response, info =>
                {
                    request = _syncRequest;
                    _fetch = None;
                });
            }
            // Storing and posting happen outside the lock, so slow storage does not hold up new
            // requests.
            if (request == null) return;

            var error = response.Error;
            // When there is an error or no settings, nothing is stored. The reply then carries the
            // error, which is null if the settings simply did not come.
            if (error == null && response.Settings != null)
            {
                try
                {
                    // The request type decides what is stored. Any type other than the two forced
                    // ones stores everything.
                    switch (request.Type)
                    {
                        case SyncDriverSettingRequest.SettingsType.ForceSyncVehicleSettings:
                            response.Settings.PersistVehicleSettings();
                            break;
                        case SyncDriverSettingRequest.SettingsType.ForceSyncRoutingSettings:
                            response.Settings.PersisteRoutingSettings();
                            break;
                        default:
                            response.Settings.PersistAllSettings();
                            break;
                    }
                    Logger.Log($"Driver settings synchronised ({request.Type}).");
                }
                catch (Exception e)
                {
                    // A storage failure is reported in the reply in the same way as a fetch error.
                    error = e;
                    Logger.LogException(e, LogSeverity.Warning, "The driver settings could not be stored.");
                }
            }
            _eventBus.Post(new SyncDriverSettingsReply(request, error));
        }

        [Handle]
        public void WhenFetchTimesOut(RequestTimeout timeout)
        {
            SyncDriverSettingRequest request = null;
            lock (_lock)
            {
                EventBus.AreWeInterested(_fetch, timeout, info =>
                {
                    request = _syncRequest;
                    _fetch = None;
                });
            }
            // Replies only if the fetch is still pending. Clearing it makes a response arriving
            // later be ignored.
            if (request != null) _eventBus.Post(new SyncDriverSettingsReply(request, new TimeoutException("The driver settings did not come.")));
        }
    }
}
