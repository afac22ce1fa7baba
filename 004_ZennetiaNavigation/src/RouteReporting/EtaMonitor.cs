/*
 * Publishes periodic ETA updates for an active route to Rx subscribers. Start stores the route
 * data, arms a worker-thread timer with the preferred interval (at least one second) and sends a
 * first update at once. Each timer tick asks the data source for fresh distance and duration,
 * merges them into the latest route data and pushes the result through a Subject. Stop halts the
 * timer and clears the route data, and ticks that arrive afterwards are ignored. LockObject guards
 * the interval, the updating flag and the current route data across the caller's thread and the
 * timer thread.
 */
using System;
using System.Reactive.Subjects;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.Util;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.RouteReporting
{
    public class EtaMonitor : IEtaMonitor, IObservable<RouteStatusEtaData>
    {
        private readonly Subject<RouteStatusEtaData> _dataPublisher;
        private readonly IEtaMonitorDataSource _dataSource;
        private readonly IWorkerThreadTimer _updateTimer;
        private readonly IPreferenceService _preferences;
        private readonly TimeService _timeService;
        private readonly IPlatform _platform;

        /// <summary>
        /// Shared by the public methods and the timer callback. C# locks are re-entrant, so Start
        /// can call Stop and SendEtaUpdate while already holding it.
        /// </summary>
        private readonly object LockObject = new object();

        /// <summary>
        /// True between Start and Stop. The timer callback checks it, so a tick that arrives after
        /// Stop does nothing.
        /// </summary>
        private bool _isUpdating;

        public TimeSpan TimeBetweenUpdates
        {
            get
            {
                lock (LockObject)
                {
                    return _timeBetweenUpdates;
                }
            }
            private set
            {
                lock (LockObject)
                {
                    _timeBetweenUpdates = ClampInterval(value);
                }
            }
        }

        /// <summary>
        /// Lower bound applied by ClampInterval, which keeps a zero or tiny preference from driving
        /// updates faster than once a second.
        /// </summary>
        private static readonly TimeSpan __MinimumTimeBetweenUpdates = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Holds the latest route data, not just the value given to Start. Each update replaces it,
        /// so every tick builds on the previously published value.
        /// </summary>
        private LanguageExt.Option<RouteStatusEtaData> _currentRouteData = None;

        private TimeSpan _timeBetweenUpdates;

        public EtaMonitor(
            IEtaMonitorDataSource dataSource,
            TimeService timeService,
            IPreferenceService preferences,
            IWorkerThreadTimer timer,
            IPlatform platform)
        {
            _dataSource = dataSource;
            _updateTimer = timer;
            _updateTimer.Elapsed += WhenUpdateTimerElapses;

            _timeService = timeService;
            _preferences = preferences;

            _platform = platform;
            _dataPublisher = new Subject<RouteStatusEtaData>();
        }

        /// <summary>
        /// A plain Subject does not replay earlier values, so an observer only receives updates
        /// published after it subscribes.
        /// </summary>
        public IDisposable Subscribe(IObserver<RouteStatusEtaData> observer)
        {
            return _dataPublisher.Subscribe(observer);
        }

        public void Start(RouteStatusEtaData routeData)
        {
            lock (LockObject)
            {
                if (_isUpdating)
                {
                    Stop();
                }

                _currentRouteData = routeData;
                // The preference is read in seconds. For example, 0 or 1 both become one second
                // through ClampInterval, while 30 stays 30 seconds.
                TimeBetweenUpdates = TimeSpan.FromSeconds(_preferences.RouteStatusEtaUpdateInterval);

                Logger.Log($"Starting ETA monitoring. Update interval is {TimeBetweenUpdates}.");

                // Stop comes before Start so the timer is re-armed with the newly read interval.
                _updateTimer.Stop();
                _updateTimer.Start(TimeBetweenUpdates);

                _isUpdating = true;

                Logger.Log("Automatically sending the first update...");

                var maybeEtaData = _dataSource.GetEtaMonitorData();

                // When no ETA is available yet, nothing is published now, and the first update
                // waits for the next timer tick.
                maybeEtaData.Some(data => SendEtaUpdate(data, routeData)).None(() =>
                {
                    Logger.Log("No reliable ETA information is available yet, I'll try again later.");
                });
            }
        }

        public void Stop()
        {
            lock (LockObject)
            {
                Logger.Log("Stopping ETA monitoring...");

                _updateTimer.Stop();
                _isUpdating = false;

                _currentRouteData = None;
            }
        }

        private void WhenUpdateTimerElapses(object sender, EventArgs e)
        {
            lock (LockObject)
            {
                if (!_isUpdating)
                {
                    Logger.Log("WARNING: Timer elapsed after Stop()!");
                    return;
                }

                // The route data can only be None here if ticks continue while the flag is set but
                // no route is held, which is logged instead of published.
                _currentRouteData.Some(currentRouteData =>
                {
                    var maybeEtaData = _dataSource.GetEtaMonitorData();

                    maybeEtaData.Some(newEtaData => SendEtaUpdate(newEtaData, currentRouteData))
                        .None(() => { Logger.Log("Failure to retrieve new ETA data."); });
                }).None(() => { Logger.Log("Timer is running with no 'current' data!."); });
            }
        }

        private void SendEtaUpdate(EtaMonitorData newEtaData, RouteStatusEtaData currentRouteData)
        {
            Logger.Log("Sending ETA update.");

            // The timestamp comes from the time service, so each published value records when this
            // update was built.
            var nextRouteData = currentRouteData.WithNewDistanceAndDuration(
                newEtaData.EtaDistanceRadians,
                newEtaData.EtaDuration,
                _timeService.UtcNow,
                _platform);

            // The new data is stored before publishing, so the next tick starts from what
            // subscribers have just seen.
            lock (LockObject)
            {
                _currentRouteData = nextRouteData;
            }

            _dataPublisher.OnNext(nextRouteData);
        }

        /// <summary>
        /// Values at or below one second return the minimum, so 500 ms gives 1 s and 5 s passes
        /// through unchanged.
        /// </summary>
        private TimeSpan ClampInterval(TimeSpan newUpdateInterval)
        {
            return newUpdateInterval > __MinimumTimeBetweenUpdates ? newUpdateInterval : __MinimumTimeBetweenUpdates;
        }
    }
}
