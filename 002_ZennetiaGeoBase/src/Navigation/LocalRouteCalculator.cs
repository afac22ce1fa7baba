/*
 * Computes a route between two stops against a local map repository and publishes the result as
 * the Directions property. RecalculateRoute runs CalculateRoute with a shared cancellation token
 * and then swaps in a new token, so CancelRouteCalculation stops only the run in progress. For the
 * length of each calculation, CalculateRoute makes its own repository the calling thread's current
 * repository and puts the previous one back afterwards. The route start time falls back to the
 * current clock until a start time is assigned.
 */
using System;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
    public class LocalRouteCalculator : IRouteCalculator, IDisposable, IHasRouteStartTime
    {
        private readonly LocalRepository m_repo;
        private VehicleSpec m_VehicleSpec;

        /// <summary>
        /// Shared between RecalculateRoute and CancelRouteCalculation; reads and replacements
        /// happen under _lockCancelToken, so a cancel from another thread reaches the token the
        /// running calculation holds.
        /// </summary>
        private CancellationToken _cancellationToken = new CancellationToken();
        private object _lockCancelToken = new object();

        public LocalRouteCalculator(LocalRepository repo)
            : this(repo, null)
        {
        }

        public LocalRouteCalculator(LocalRepository repo, MessagesBundle messagesBundle)
        {
            // With no repository passed, the thread's current repository is used, but only when it
            // is a LocalRepository; otherwise construction fails with NoLocalDataException.
            if (repo == null)
            {
                if (Repository.CurrentThreadRepository is LocalRepository)
                    repo = (LocalRepository) Repository.CurrentThreadRepository;
                else
                    throw new NoLocalDataException();
            }

            m_repo = repo;
            _messagesBundle = messagesBundle;
        }

        #region IRouteCalculator Members

        public Directions Directions { get; private set; }

        public VehicleSpec VehicleSpec
        {
            get { return m_VehicleSpec; }
            set
            {
                // Any spec that has the Truck flag set passes the licence check before it is
                // stored, so a failed check leaves the previous spec in place.
                if ((value.VehicleType & VehicleType.Truck) != 0)
                    GeoBaseLicense.CheckCanUseTruckAttributes();

                m_VehicleSpec = value;
            }
        }

        private MessagesBundle _messagesBundle;

        public MessagesBundle MessagesBundle
        {
            get { return _messagesBundle; }
            set { _messagesBundle = value; }
        }

        public void UpdatePosition(Position pos)
        {
        }

        private DateTime _routeStartTime = DateTime.MinValue;

        DateTime IHasRouteStartTime.RouteStartTime
        {
            get
            {
                // DateTime.MinValue marks "never set", so until a start time is assigned each read
                // returns the current clock time.
                if (_routeStartTime == DateTime.MinValue)
                    return DateTime.Now;
                return _routeStartTime;
            }
            set { _routeStartTime = value; }
        }

        public bool RecalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy,
                                     RouteProgress routeProgress)
        {
            try
            {
                return CalculateRoute(start, dest, strategy, routeProgress, _cancellationToken);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Once a run ends, normally or by exception, the used token is replaced, so a
                // cancel that was already issued does not abort the next recalculation.
                lock (_lockCancelToken)
                {
                    _cancellationToken = new CancellationToken();
                }
            }
        }

        public bool CalculateRoute(RouteStop start, RouteStop dest, RoutingStrategy strategy,
                                   RouteProgress routeProgress, CancellationToken cancellationToken)
        {
            // The previous repository is saved so that the finally block can restore it, even when
            // GetDirections throws.
            Repository prev = Repository.CurrentRepositoryOrNull;
            Repository.CurrentThreadRepository = m_repo;
            try
            {
                // Cleared first, so Directions stays null if GetDirections throws.
                Directions = null;
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                using (var r = new Route())
                {
                    r.Start = start;
                    r.End = dest;
                    r.Strategy = strategy;
                    r.VehicleSpec = VehicleSpec;
                    r.CurrentTime = ((IHasRouteStartTime) this).RouteStartTime;
                    Directions = r.GetDirections(cancellationToken);
                    if (Directions != null)
                    {
                        Directions.MessagesBundle = _messagesBundle;
                    }
                    // True is returned whenever GetDirections returns without throwing, even if
                    // Directions came back null.
                    return true;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Repository.CurrentThreadRepository = prev;
            }
        }

        public void CancelRouteCalculation()
        {
            lock (_lockCancelToken)
            {
                // The token is cancelled only once, and a token that is already cancelled is left
                // as it is.
                if (!_cancellationToken.IsCancellationRequested)
                {
                    _cancellationToken.Cancel();
                }
            }
        }

        public void Dispose()
        {
            // Disposing only cancels a calculation that may be running; it releases nothing else.
            CancelRouteCalculation();
        }

        #endregion
    }
}
