/*
 * Collects position updates from a data source in fixed time windows and publishes each qualifying
 * window as a route status report for the current job. Start reads the interval from preferences,
 * enforces a one-second minimum, records the job ID and subscribes. Each batch must be non-empty,
 * show at least 10 m of movement, and arrive while reporting is still on; PublishUpdates then
 * builds the report and pushes it through a Subject to every subscriber. An error or completion
 * from the source leads to a fresh subscription. One lock guards the job ID, reporting flag,
 * interval and subscription, and Stop clears the flag and disposes the subscription.
 */
using System;
using System.Reactive.Subjects;
using LanguageExt;
using static LanguageExt.Prelude;
using Zennetia.GeoBase;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using System.Reactive.Linq;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.RouteReporting
{
    /// <inheritdoc />
    /// <summary>
    /// Subscribes to a <see cref="T:Zennetia.Navigation.RouteReporting.ILocationMonitorDataSource" />,
    /// converts the data into <see cref="T:Zennetia.Navigation.NavMon.CommsRequests.RouteStatusPositionsData" />
    /// </summary>
    public class LocationMonitor : ILocationMonitor
    {
        private readonly ILocationMonitorDataSource _dataSource;
        private IDisposable _dataSourceSubscription;
        /// <summary>
        /// Created once in the constructor and shared by all observers; as a plain Subject it does
        /// not replay earlier reports to late subscribers.
        /// </summary>
        private readonly Subject<RouteStatusPositionsData> _publisher;
        private readonly IPreferenceService _preferences;
        private readonly IRoutePositionEncoder _positionEncoder;
        private readonly TimeService _timeService;
        private readonly IReactiveConcurrencyProvider _reactiveConcurrencyProvider;
        /// <summary>
        /// A batch whose last point is less than this distance from the last reported point is
        /// dropped.
        /// </summary>
        private readonly Length _movingThreshold = Length.FromMeters(10);
        /// <summary>
        /// Reference point for the movement check; it is replaced only when a batch passes that
        /// check, and it is read and written outside the lock.
        /// </summary>
        private LatLon _lastReportedPosition;
        private readonly IPlatform _platform;

        // For thread safety.
        private readonly object LockObject = new object();
        /// <summary>
        /// Stays None until Start supplies a job ID.
        /// </summary>
        private Option<string> _currentJobId = None;

        /// <summary>
        /// The job ID of the route being reported.
        /// </summary>
        public Option<string> CurrentJobId
        {
            get
            {
                // Monitor locks are re-entrant, so Start and Stop can call these accessors while
                // already holding LockObject.
                lock (LockObject)
                {
                    return _currentJobId;
                }
            }
            private set
            {
                lock (LockObject)
                {
                    _currentJobId = value;
                }
            }
        }

        private bool _isReporting;

        /// <summary>
        /// True if reports are being collected/published.
        /// </summary>
        public bool IsReporting
        {
            get
            {
                lock (LockObject)
                {
                    return _isReporting;
                }
            }
            private set
            {
                lock (LockObject)
                {
                    _isReporting = value;
                }
            }
        }

        private TimeSpan _reportInterval;
        /// <summary>
        /// Floor for the buffer window; shorter intervals are raised to this value.
        /// </summary>
        private static readonly TimeSpan __MinimumReportInterval = TimeSpan.FromSeconds(1);
        
        private TimeSpan ReportInterval
        {
            get
            {
                lock (LockObject)
                {
                    return _reportInterval;
                }
            }
            set
            {
                lock (LockObject)
                {
                    // Every assignment passes through the clamp, so the buffer window is never
                    // shorter than one second.
                    _reportInterval = ClampInterval(value);
                }
            }
        }

        public LocationMonitor(ILocationMonitorDataSource dataSource, IPreferenceService preferences,
            IRoutePositionEncoder positionEncoder, TimeService timeService,
            IReactiveConcurrencyProvider reactiveConcurrencyProvider, IPlatform platform)
        {
            _dataSource = dataSource;
            _preferences = preferences;
            _positionEncoder = positionEncoder;
            _timeService = timeService;
            _reactiveConcurrencyProvider = reactiveConcurrencyProvider;
            _platform = platform;

            _publisher = new Subject<RouteStatusPositionsData>();
        }

        /// <summary>
        /// Obtain an IObserver of RouteStatusPositionsData that is subscribed to all published RouteStatusPositionsData
        /// from this LocationMonitor.
        /// </summary>
        /// <param name="observer">The subscriber.</param>
        /// <returns>An IDisposable denoting the subscription.</returns>
        public IDisposable Subscribe(IObserver<RouteStatusPositionsData> observer)
        {
            return _publisher.Subscribe(observer);
        }

        /// <summary>
        /// Begin collecting and publishing positions from the data source.
        /// </summary>
        /// <param name="jobId"></param>
        public void Start(string jobId)
        {
            lock (LockObject)
            {
                // The preference is in seconds; for example, 0.5 becomes 0.5 s and is clamped to 1
                // s, while 5 stays 5 s.
                ReportInterval = TimeSpan.FromSeconds(_preferences.RouteStatusPositionsUpdateInterval);
                Logger.Log($"Starting collection of positions. Interval: {ReportInterval.TotalSeconds}s.");
                CurrentJobId = jobId;
                IsReporting = true;
                // The job ID and flag are set before subscribing, so the first batch already sees
                // reporting as active.
                SubscribeToDataSource();
            }
        }

        private void SubscribeToDataSource()
        {
            lock (LockObject)
            {
                // Disposing the previous subscription first keeps repeated Start calls and
                // error-driven resubscriptions from stacking up handlers.
                _dataSourceSubscription?.Dispose();
                // Buffer emits a list every ReportInterval on the concurrency provider's
                // scheduler; with updates at 1 Hz and a 5 s interval, each list holds about five
                // positions.
                _dataSourceSubscription = _dataSource.GetLocationData()
                    .Buffer(ReportInterval, _reactiveConcurrencyProvider.TimeBasedOperations)
                    .Subscribe(WhenPositionBatchArrives, WhenDataSourceFails, WhenDataSourceCompletes);
                Logger.Log("Subscribed to data source.");
            }
        }

        /// <summary>
        /// Stop collecting and publishing positions and release the data source subscription.
        /// </summary>
        public void Stop()
        {
            lock (LockObject)
            {
                Logger.Log("Stopping collection of positions..");
                IsReporting = false;
                CurrentJobId = "";
                _dataSourceSubscription?.Dispose();
                _dataSourceSubscription = null;
            }
        }
        
        private void WhenPositionBatchArrives(IList<LocationMonitorData> positions)
        {
            // Buffer still emits a list for a window with no updates, and such lists are dropped
            // here.
            if (positions.Count == 0)
            {
                Logger.Log("Batch was empty. Ignoring this batch.");
                return;
            }

            // Only the last position is compared; for example, a point 6 m from the reference is
            // dropped and a point 12 m away is accepted.
            if (positions.Last().Location.DistanceTo(_lastReportedPosition, DistanceUnit.METERS) < _movingThreshold.Meters)
            {
                Logger.Log("Vehicle hasn't moved. Ignoring this batch.");
                return;
            }

            _lastReportedPosition = positions.Last().Location;

            bool isReporting = false;
            Option<string> jobId = None;

            // Both values are read under one lock so they come from the same state and not from
            // either side of a concurrent Stop.
            lock (LockObject)
            {
                isReporting = IsReporting;
                jobId = CurrentJobId;
            }

            if (!isReporting || jobId.IsNone)
            {
                // Bail out early, Stop() might have been called
                // after we started waiting for `positions` to arrive.
                Logger.Log("Dropping batch due to cancellation.");
                return;
            }

            jobId.IfSome(id => PublishUpdates(positions.ToArray(), id));
        }

        private void WhenDataSourceFails(Exception error)
        {
            Logger.LogException(error, LogSeverity.Warning, "The data source emitted an error.");
            Logger.Log("Resubscribing...");
            // This rebuilds the subscription with the current ReportInterval.
            SubscribeToDataSource();
        }

        private void WhenDataSourceCompletes()
        {
            Logger.Log("Unexpected end of data source, resubscribing...");
            SubscribeToDataSource();
        }

        private void PublishUpdates(LocationMonitorData[] positions, string jobId)
        {
            // The timestamp is taken when the batch is published, at the end of its window, not
            // from the individual positions.
            var statusData = RouteStatusPositionsData.CreateWithDefaults(jobId, _timeService.UtcNow, positions, _positionEncoder, _platform);
            
            _publisher.OnNext(statusData);
        }

        private TimeSpan ClampInterval(TimeSpan newUpdateInterval)
        {
            // A value equal to the minimum also returns the minimum; for example, 1 s gives 1 s
            // and 3 s gives 3 s.
            return newUpdateInterval > __MinimumReportInterval ? newUpdateInterval : __MinimumReportInterval;
        }
    }
}
