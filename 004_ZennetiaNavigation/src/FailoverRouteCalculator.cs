using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation
{
    /// <summary>
    /// Calculates a route with the online (GeoStream) calculator and, when that fails or does not
    /// answer within the remote timeout, with the onboard one (unless told not to while the online
    /// one is on). With both allowed at the same time, the onboard calculation starts alongside the
    /// online one and its route is taken when the online one gives none. The first route found
    /// wins; when every calculator fails, the last failure is thrown.
    /// </summary>
    public class FailoverRouteCalculator : IDisposable
    {
        readonly RoutingStrategy _onboardStrategy;
        readonly RoutingStrategy _offboardStrategy;
        readonly TimeSpan _remoteTimeout;
        readonly bool _canDoLocalAndRemoteAtSameTime;
        readonly bool _doNotTryLocalIfRemoteEnabled;
        readonly IRouteCalculator _local;
        readonly IRouteCalculator _remote;
        readonly IRouteCalculator _pathService;
        /// <summary>
        /// Shared by every calculation of this instance. This class only cancels it and never makes
        /// a new one.
        /// </summary>
        readonly GeoBase.Concurrency.CancellationToken _cancellation = new GeoBase.Concurrency.CancellationToken();

        public FailoverRouteCalculator(RoutingStrategy onboardStrategy, RoutingStrategy offboardStrategy, TimeSpan remoteTimeout,
            bool canDoLocalAndRemoteAtSameTime, bool doNotTryLocalIfRemoteEnabled,
            IRouteCalculator local, IRouteCalculator remote, IRouteCalculator pathService)
        {
            _onboardStrategy = onboardStrategy;
            _offboardStrategy = offboardStrategy;
            _remoteTimeout = remoteTimeout;
            _canDoLocalAndRemoteAtSameTime = canDoLocalAndRemoteAtSameTime;
            _doNotTryLocalIfRemoteEnabled = doNotTryLocalIfRemoteEnabled;
            _local = local;
            _remote = remote;
            _pathService = pathService;
        }

        /// <summary>
        /// DateTime.MinValue means unset; the calculators then get no start time from here.
        /// </summary>
        public DateTime RouteStartTime { get; set; }

        /// <summary>Handed to the online calculator that routes through the path service.</summary>
        public PathServiceConnection PathServiceConnection
        {
            set
            {
                // Only a path service calculator that takes a connection gets the value; otherwise
                // it is dropped.
                if (_pathService is IHasPathServiceConnector connector) connector.PathServiceConnection = value;
            }
        }

        public Directions CalculateRoute(RouteStop start, RouteStop destination, RouteProgress routeProgress)
        {
            if (start == null || destination == null) throw new ArgumentNullException(start == null ? nameof(start) : nameof(destination));
            // _remote is preferred; the path service is used only when there is no _remote.
            var remote = _remote ?? _pathService;
            // Onboard is used unless an online calculator exists and onboard is barred while
            // online is on. For example, with local, remote and _doNotTryLocalIfRemoteEnabled all
            // set, only online runs.
            var useLocal = _local != null && !(remote != null && _doNotTryLocalIfRemoteEnabled);
            // There is nothing to calculate with: no online calculator and no allowed onboard one.
            if (remote == null && !useLocal) throw new NoLocalDataException();

            Task<Directions> local = null;
            // Onboard starts now only when it is the sole calculator or may run alongside;
            // otherwise it waits for the online outcome.
            if (useLocal && (remote == null || _canDoLocalAndRemoteAtSameTime))
            {
                local = Task.Run(() => Calculate(_local, start, destination, _onboardStrategy, routeProgress));
            }
            Exception failure = null;
            if (remote != null)
            {
                var online = Task.Run(() => Calculate(remote, start, destination, _offboardStrategy, routeProgress));
                try
                {
                    // Wait gives false on timeout, and a null route counts as no route; both fall
                    // through.
                    if (online.Wait(_remoteTimeout) && online.Result != null) return online.Result;
                    Logger.Log("The online route calculation gave no route in time; the onboard one is used.");
                    // The late online calculation is cancelled so it does not keep running.
                    remote.CancelRouteCalculation();
                }
                catch (AggregateException e)
                {
                    // Wait and Result wrap the calculator's exception; the inner one is kept to
                    // throw if no onboard route is allowed.
                    failure = e.InnerException;
                    Logger.Log($"The online route calculation failed: {failure.Message}");
                }
            }
            if (!useLocal)
            {
                // There is no onboard fallback, so the online failure is thrown, or a
                // TimeoutException when there was none.
                throw failure ?? new TimeoutException("The online route calculation did not answer in time.");
            }
            // Onboard starts here if it was not started alongside the online one.
            local = local ?? Task.Run(() => Calculate(_local, start, destination, _onboardStrategy, routeProgress));
            try
            {
                return local.Result;
            }
            catch (AggregateException e)
            {
                // Unwrapped so callers get the calculator's own exception rather than an
                // AggregateException.
                throw e.InnerException;
            }
        }

        Directions Calculate(IRouteCalculator calculator, RouteStop start, RouteStop destination, RoutingStrategy strategy, RouteProgress routeProgress)
        {
            // Only calculators that take a start time get it, and only once one was set.
            if (calculator is IHasRouteStartTime timed && RouteStartTime != DateTime.MinValue) timed.RouteStartTime = RouteStartTime;
            calculator.CalculateRoute(start, destination, strategy, routeProgress, _cancellation);
            // CalculateRoute returns nothing; the route is read from the calculator afterwards.
            return calculator.Directions;
        }

        public void CancelRouteCalculation()
        {
            // Cancel is called only once.
            if (!_cancellation.IsCancellationRequested) _cancellation.Cancel();
            // The set drops duplicates (for example, _remote and _pathService being the same
            // object) and null is skipped, so each calculator is cancelled once.
            foreach (var calculator in new HashSet<IRouteCalculator> { _local, _remote, _pathService })
            {
                calculator?.CancelRouteCalculation();
            }
        }

        public void Dispose()
        {
            // As in CancelRouteCalculation, each distinct calculator is disposed once.
            foreach (var calculator in new HashSet<IRouteCalculator> { _local, _remote, _pathService })
            {
                calculator?.Dispose();
            }
        }
    }
}
