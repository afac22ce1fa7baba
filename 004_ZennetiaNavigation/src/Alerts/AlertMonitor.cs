using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Alerts
{
    /// <summary>The kinds of alert the monitor holds.</summary>
    public enum TypeOfAlert
    {
        FleetMessage,
        AllAlerts
    }

    /// <summary>
    /// Holds the fleet alerts for the driver: fetched from the back office after sign-in and then
    /// every polling interval (preferences, seconds), newest first; the driver reads and clears them.
    /// </summary>
    public class AlertMonitor : IDisposable
    {
        readonly ITdeServer _tde;
        readonly IPreferenceService _preferences;
        readonly IEventBus _eventBus;
        readonly object _lock = new object();
        /// <summary>
        /// Read ids outlive RemoveAlerts, so an alert listed again stays read.
        /// </summary>
        readonly HashSet<string> _read = new HashSet<string>();
        List<NavigoAlert> _alerts = new List<NavigoAlert>();
        /// <summary>
        /// MinValue makes the first fetch ask for every alert.
        /// </summary>
        DateTime _fetchedUntil = DateTime.MinValue;
        Timer _timer;

        public AlertMonitor(ITdeServer tde, IPreferenceService preferences, IEventBus eventBus)
        {
            _tde = tde;
            _preferences = preferences;
            _eventBus = eventBus;
            _eventBus.Register(this);
        }

        /// <summary>Raised after the alerts changed.</summary>
        public event Action AlertsChanged;

        public IList<NavigoAlert> ActiveAlerts
        {
            // A copy, so callers can iterate without holding the lock.
            get { lock (_lock) return _alerts.ToList(); }
        }

        public int UnreadCount
        {
            get { lock (_lock) return _alerts.Count(a => !_read.Contains(a.Id)); }
        }

        /// <summary>Fetches now, then every polling interval.</summary>
        public void Start()
        {
            // The interval is at least 60 seconds: a preference of 15 polls every 60.
            var interval = TimeSpan.FromSeconds(Math.Max(60, _preferences.AlertServerPollingInterval));
            // A later Start, after each sign-in, replaces the timer, so only one ever polls.
            _timer?.Dispose();
            // Due time zero fetches at once. The callback runs on a timer thread.
            _timer = new Timer(_ => Refresh(), null, TimeSpan.Zero, interval);
        }

        [Handle]
        public void WhenSignedIn(LoginResult result)
        {
            // Only a successful sign-in starts polling.
            if (result.ResultType == LoginResultType.Succeeded) Start();
        }

        /// <summary>Asks the back office for the alerts that came since the last fetch.</summary>
        public void Refresh()
        {
            DateTime since;
            // The fetch callback may run on another thread, so the shared time is read under the
            // lock.
            lock (_lock) since = _fetchedUntil;
            // The time is taken before asking, so alerts made while the request is in flight fall
            // in the next window. Overlaps are removed by Id.
            var askedAt = DateTime.UtcNow;
            _tde.GetAlerts((sender, e) =>
            {
                // A failed fetch leaves the window as it was, so the next refresh asks from the
                // same time.
                if (e.Error != null || e.Cancelled)
                {
                    Logger.Log($"Alerts not fetched: {e.Error?.Message ?? "cancelled"}");
                    return;
                }
                lock (_lock)
                {
                    _fetchedUntil = askedAt;
                    // Fetched alerts come first, so for a repeated Id the fetched copy is kept.
                    // The list is then newest first.
                    _alerts = e.Result.Alerts.Concat(_alerts)
                        .GroupBy(a => a.Id).Select(g => g.First())
                        .OrderByDescending(a => a.Created).ToList();
                }
                Logger.Log($"{e.Result.Alerts.Count} new fleet alerts.");
                // Raised outside the lock, on the thread that ran the callback.
                AlertsChanged?.Invoke();
            }, since);
        }

        public void MarkAllRead()
        {
            lock (_lock)
            {
                foreach (var alert in _alerts) _read.Add(alert.Id);
            }
            AlertsChanged?.Invoke();
        }

        public void RemoveAlerts(TypeOfAlert type)
        {
            lock (_lock)
            {
                // Cleared alerts are first marked read.
                foreach (var alert in _alerts) _read.Add(alert.Id);
                _alerts = new List<NavigoAlert>();
            }
            AlertsChanged?.Invoke();
        }

        public void Dispose()
        {
            _timer?.Dispose();
            _eventBus.Unregister(this);
        }
    }
}
