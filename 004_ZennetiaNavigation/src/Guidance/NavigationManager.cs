using System;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Event.Navigator;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using static LanguageExt.Prelude;
using static Zennetia.Navigation.Guidance.NavigatorStateAutomata;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// The app's navigation: it takes the destination the driver picks (keeping it among the
    /// recent places and for a resume after a restart), drives one navigation session to it,
    /// follows the session's navigator events through the state automata, and tells the guidance
    /// of the route, the steps, the state and the vehicle's status; the route status of a job is
    /// reported while it is driven, and each status is checked against the speed limits.
    /// </summary>
    public class NavigationManager : INavigationManager
    {
        readonly NavSessionFactory _sessionFactory;
        readonly Func<IGps> _gps;
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly Func<INavSitePersistence> _places;
        readonly IVehicleSpecSource _vehicleSpecSource;
        readonly RouteStatusMonitor _routeStatusMonitor;
        readonly IMotionManager _motionManager;
        readonly NavigatorStateAutomata _automata = new NavigatorStateAutomata();
        readonly object _lock = new object();
        INavSession _session;
        /// <summary>
        /// An empty list, not null, so GetMovementList and the handlers always get an object.
        /// </summary>
        NavMovementList _movements = new NavMovementList(null, null);

        public NavigationManager(NavSessionFactory sessionFactory, Func<IGps> gps, IEventBus eventBus, IPreferenceService preferences,
            Func<INavSitePersistence> places, IVehicleSpecSource vehicleSpecSource, RouteStatusMonitor routeStatusMonitor,
            IMotionManager motionManager)
        {
            _sessionFactory = sessionFactory;
            _gps = gps;
            _eventBus = eventBus;
            _preferences = preferences;
            _places = places;
            _vehicleSpecSource = vehicleSpecSource;
            _routeStatusMonitor = routeStatusMonitor;
            _motionManager = motionManager;
            Route = RouteChangedEventArgs.Empty;
        }

        public event Action<NavigatorStatusEventArgs> NavStatusChanged = status => { };
        public event Action<NavMovementList> MovementListChanged = movements => { };
        public event Action<RouteChangedEventArgs> RouteChanged = route => { };
        public event Action<StateChangedEventArgs> StateChanged = state => { };
        public event Action<InferredSegmentChangedEventArgs> InferredSegmentChanged = segment => { };

        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Registers with the bus once; later calls do nothing.
        /// </summary>
        public void Initialize()
        {
            if (IsInitialized) return;
            _eventBus.Register(this);
            IsInitialized = true;
        }

        public Option<INavSite> RouteStart { get; private set; } = None;

        public string NextRouteType { get; set; }

        public Option<INavSite> Destination { get; set; } = None;

        /// <summary>
        /// False with no destination or with no valid location.
        /// </summary>
        public bool IsNearDestination =>
            Destination.Match(d => VehicleStatus.Location.IsValid && d.IsNear(VehicleStatus.Location), () => false);

        public bool SilentMode { get; set; }

        public RouteChangedEventArgs Route { get; private set; }

        public State State => _automata.Current;

        public NavStatus NavStatus => _session?.NavStatus;

        public VehicleSpec VehicleSpec => _vehicleSpecSource.GetVehicleSpec();

        public IVehicleStatus VehicleStatus { get; } = new VehicleStatus();

        public bool IsNavigating { get; set; }

        public IGps Gps => _gps();

        public DateTime RouteStartTime { get; private set; }

        /// <summary>
        /// Goes to the destination (None: stops). It becomes a recent place; the route starts from
        /// where the vehicle is (or keeps the start of the route driven, when asked).
        /// </summary>
        public void QueueSetDestination(Option<INavSite> destination, Option<string> vehicleId, bool keepStart = false)
        {
            lock (_lock)
            {
                // The old session goes first. Each session has its own new id, so any event its
                // navigator still sends fails the id check in WhenNavigatorReports and is dropped.
                EndSession();
                if (destination.IsNone)
                {
                    Stopped();
                    return;
                }
                var site = destination.MatchUnsafe(d => d, () => null);
                Destination = destination;
                if (!keepStart) RouteStart = None;
                // Runs before SaveDestination. A place already in the store takes its stored id
                // here, and a new one gets its id when it is saved, so the saved destination
                // points at the stored row.
                KeepAsRecentPlace(site);

                var id = Guid.NewGuid();
                var session = _sessionFactory(id, VehicleStatus, () => SilentMode);
                session.Gps = Gps;
                session.Initialize();
                // Set before Navigate, so events raised while routing already match this session's
                // id.
                _session = session;
                IsNavigating = true;
                RouteStartTime = DateTime.UtcNow;
                // A destination without a job goes as the developer's fake job, when one is set.
                if (string.IsNullOrEmpty(site.JobId) && !string.IsNullOrEmpty(_preferences.FakeJobId)) site.JobId = _preferences.FakeJobId;
                // A site without a job is saved with an empty job id.
                _preferences.SaveDestination((int)site.Id, site.JobId ?? string.Empty);
                if (!string.IsNullOrEmpty(site.JobId)) _routeStatusMonitor?.Start(site.JobId);
                // A null Departure routes from LastKnownLocation. RouteStart is None unless
                // keepStart kept it.
                var state = session.Navigate(new RouteArgs
                {
                    Departure = RouteStart.MatchUnsafe(s => s, () => null),
                    Destination = site,
                    LastKnownLocation = VehicleStatus.Location,
                    VehicleSpec = VehicleSpec,
                });
                Logger.Log($"Navigating to {site.FirstLine} ({state}).");
            }
        }

        /// <summary>The destination is kept (as a recent place) in the place store.</summary>
        void KeepAsRecentPlace(INavSite site)
        {
            if (!(site is NavSite navSite)) return;
            try
            {
                var places = _places();
                if (navSite.Id == 0 && places.TryFindNavSite(navSite.Address, out var kept) && kept.Position.Equals(navSite.Position))
                {
                    navSite.Id = kept.Id;
                    navSite.IsFavourite = kept.IsFavourite;
                }
                navSite.IsRecentPlace = true;
                navSite.LastUpdated = DateTime.UtcNow;
                places.Save(navSite);
            }
            catch (Exception e)
            {
                Logger.LogException(e, LogSeverity.Warning, "The destination was not kept among the recent places.");
            }
        }

        public void QueueStop()
        {
            lock (_lock)
            {
                EndSession();
                Stopped();
            }
        }

        /// <summary>The driver is done with the destination reached: navigation ends.</summary>
        public void FinalizeArrival() => QueueStop();

        /// <summary>
        /// Disposes only; it raises no event. Callers follow it with Stopped or a new session.
        /// </summary>
        void EndSession()
        {
            _session?.Dispose();
            _session = null;
        }

        /// <summary>
        /// Clears the route and movements before the state changes. StateChanged is raised only if
        /// the automata really left another state.
        /// </summary>
        void Stopped()
        {
            IsNavigating = false;
            Destination = None;
            _routeStatusMonitor?.Stop();
            _preferences.ClearDestination();
            _movements = new NavMovementList(null, null);
            Route = RouteChangedEventArgs.Empty;
            RouteChanged(Route);
            MovementListChanged(_movements);
            if (_automata.Stop()) StateChanged(new StateChangedEventArgs(State));
        }

        public void Suspend()
        {
            // Stops the session but keeps it, the destination and IsNavigating, so Unsuspend can
            // route again.
            lock (_lock) _session?.Stop();
        }

        /// <summary>Navigation goes on to the destination after a suspension (a fresh route).</summary>
        public void Unsuspend()
        {
            var destination = Destination;
            // After Arrived, IsNavigating is false, so no new route is started.
            if (IsNavigating && destination.IsSome) QueueSetDestination(destination, None, true);
        }

        public NavMovementList GetMovementList() => _movements;

        public void AnnounceCurrentInstruction() => _session?.AnnounceCurrentInstruction();

        public void AnnounceNextInstruction() => _session?.AnnounceNextInstruction();

        public void AnnouncePendingSiteNote() => _session?.AnnouncePendingSiteNote();

        /// <summary>What the session's navigator reports, for the session being driven only.</summary>
        [Handle]
        public void WhenNavigatorReports(NavigatorEvent navigatorEvent)
        {
            INavSession session;
            // Only the reference is taken under the lock. Handlers run outside it, so a handler
            // can call QueueStop without waiting on itself.
            lock (_lock) session = _session;
            if (session == null || navigatorEvent.RouteId != session.Id) return;

            switch (navigatorEvent)
            {
                case NavigatorRouteChanged route:
                    Route = new RouteChangedEventArgs(session.Id, IsNavigating, Destination, Optional(VehicleStatus.NearestRoad),
                        Optional(route.Directions), route.Points, route.TotalDistanceMeters, route.TotalTime);
                    RouteChanged(Route);
                    break;
                case NavigatorMovementsChanged movements:
                    _movements = movements.Movements;
                    MovementListChanged(_movements);
                    break;
                case NavigatorInferredSegmentChanged segment:
                    InferredSegmentChanged(new InferredSegmentChangedEventArgs(segment.Segment));
                    break;
            }
            // The status is raised before this event's transition, so it carries the state from
            // before the event.
            if (navigatorEvent.EventType == NavEventType.NavigationStatusUpdated)
            {
                // A NavSession's own list is newer than the last one sent by event; any other
                // session keeps the last one.
                _movements = (session as NavSession)?.GetMovementList() ?? _movements;
                NavStatusChanged(new NavigatorStatusEventArgs(State, session.NavStatus, Optional(_movements)));
                if (session.NavStatus?.VehicleStatus != null) _motionManager?.CheckSpeed(session.NavStatus.VehicleStatus);
            }
            if (_automata.Input(navigatorEvent.EventType))
            {
                StateChanged(new StateChangedEventArgs(State, navigatorEvent.Error));
            }
            // Navigation ends, but Destination, the route and the session stay until
            // FinalizeArrival, so IsNearDestination still works.
            if (navigatorEvent.EventType == NavEventType.Arrived)
            {
                IsNavigating = false;
                _routeStatusMonitor?.Stop();
                _preferences.ClearDestination();
            }
        }

        public void Dispose()
        {
            // Unregisters first, so no event reaches the session while it is being disposed.
            _eventBus.Unregister(this);
            EndSession();
        }
    }
}
