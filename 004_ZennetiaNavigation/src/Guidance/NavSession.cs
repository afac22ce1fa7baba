using System;
using System.Linq;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Event.Navigator;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Types;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// One route being driven: a navigator routing from the vehicle (or the departure site) to the
    /// destination, its events posted on the event bus for the navigation manager, its status
    /// (where the vehicle is, the road it is on, how far and long to go) kept up with each GPS
    /// update, and the turns, site notes and arrival announced.
    /// </summary>
    public class NavSession : INavSession
    {
        readonly IVehicleStatus _vehicleStatus;
        readonly Func<bool> _silentMode;
        readonly Func<IGps, Navigator> _createNavigator;
        readonly IEventBus _eventBus;
        readonly INavAnnouncer _announcer;
        readonly StreetAnalyzer _streetAnalyzer;
        readonly INotificationCoordinator _notificationCoordinator;
        readonly IPreferenceService _preferences;
        /// <summary>
        /// Guards swapping and disposing the navigator against Stop.
        /// </summary>
        readonly object _lock = new object();
        Navigator _navigator;
        IGps _gps;
        RouteArgs _routeArgs;
        bool _stopped;

        public NavSession(Guid id, IVehicleStatus vehicleStatus, Func<bool> silentMode, Func<IGps, Navigator> createNavigator,
            IEventBus eventBus, INavAnnouncer announcer, StreetAnalyzer streetAnalyzer,
            INotificationCoordinator notificationCoordinator, IPreferenceService preferences)
        {
            Id = id;
            _vehicleStatus = vehicleStatus;
            _silentMode = silentMode;
            _createNavigator = createNavigator;
            _eventBus = eventBus;
            _announcer = announcer;
            _streetAnalyzer = streetAnalyzer;
            _notificationCoordinator = notificationCoordinator;
            _preferences = preferences;
        }

        public Guid Id { get; }

        public NavStatus NavStatus { get; private set; }

        /// <summary>The navigator the session drives (none before Navigate).</summary>
        public Navigator Navigator => _navigator;

        public IGps Gps
        {
            get => _gps;
            set
            {
                // Unhooks the old GPS before hooking the new one, so updates are never handled
                // twice; null just detaches.
                if (_gps != null) _gps.Update -= OnGpsUpdate;
                _gps = value;
                if (_gps != null) _gps.Update += OnGpsUpdate;
                // Keeps the navigator on the same GPS as the session.
                if (_navigator != null) _navigator.Gps = value;
            }
        }

        public void Initialize()
        {
            _notificationCoordinator.ReloadDistanceAndTimeToTurnPolicy();
        }

        /// <summary>
        /// Starts routing to the destination. The route is calculated as soon as the GPS has a good
        /// fix (from the departure site while the vehicle is in its yard).
        /// </summary>
        public NavStartPointState Navigate(RouteArgs routeArgs)
        {
            // Kept for the destination's arrival notes.
            _routeArgs = routeArgs;
            var navigator = _createNavigator(Gps);
            navigator.VehicleSpec = routeArgs.VehicleSpec;
            if (routeArgs.Strategy != null) navigator.OnboardStrategy = routeArgs.Strategy;
            navigator.AllowUTurns = !_preferences.RouteAvoidUTurns;
            // The same threshold is given for both arguments.
            navigator.SetDeviationThreshold(DistanceUnit.METERS, _preferences.RouteOorThreshold, _preferences.RouteOorThreshold);
            navigator.ThresholdMinIntervalBetweenSpeechTurnAnnounce = _preferences.MinIntervalBetweenSpeechTurnAnnouncePolicy;
            navigator.RouteStartTime = DateTime.Now;
            if (routeArgs.Departure != null)
            {
                navigator.Departure = new NavigationStop(routeArgs.Departure.ToGeoBaseRouteStop(), routeArgs.Departure);
            }
            // Every handler posts through Post, so nothing reaches the bus once the session is
            // stopped.
            navigator.RouteCalculating += (sender, e) => Post(new RouteCalculating(Id));
            navigator.RouteChanged += (sender, e) => Post(new NavigatorRouteChanged(Id, navigator.NavDirections, navigator.Points,
                MathUtil.ConvertUnits(navigator.TotalDistanceRadians, DistanceUnit.RADIANS, DistanceUnit.METERS), navigator.TotalTime));
            navigator.MovementListChanged += (sender, e) => Post(new NavigatorMovementsChanged(Id, GetMovementList()));
            navigator.OnCourse += (sender, e) => Post(new NavigatorEvent(Id, NavEventType.OnCourse));
            navigator.OffCourse += (sender, e) => Post(new NavigatorEvent(Id, NavEventType.OffCourse));
            navigator.OffCourseInYard += (sender, e) => Post(new NavigatorEvent(Id, NavEventType.OffCourseInYard));
            navigator.InferredSegmentChanged += (sender, e) => Post(new NavigatorInferredSegmentChanged(Id, navigator.InferredSegment));
            navigator.Arrived += (sender, e) => OnArrived();
            navigator.RouteFailed += error => Post(new NavigatorEvent(Id, NavEventType.RouteFailed, error));
            navigator.AddNotification(new TurnAnnouncementNotification((sender, e) => AnnounceCurrentInstruction(), _notificationCoordinator));
            navigator.AddNotification(new NoteNotification((sender, e) => AnnounceNote(e)));
            // Published before UpdateNavStatus, which reads the field rather than the local.
            lock (_lock) _navigator = navigator;
            // The road the vehicle starts on is known before the route is (its start address).
            UpdateNavStatus();

            // Set last, once every handler is attached, so events raised from here on are posted.
            navigator.Destination = new NavigationStop(routeArgs.Destination.ToGeoBaseRouteStop(), routeArgs.Destination);
            var position = Gps?.Position ?? new Position();
            // A good fix starts from the current point, else a valid last location, else routing
            // waits for the GPS.
            return position.IsGoodFix ? NavStartPointState.CurrentGpsPoint
                : routeArgs.LastKnownLocation.IsValid ? NavStartPointState.OldGpsPoint : NavStartPointState.WaitingForGps;
        }

        public void Stop()
        {
            lock (_lock)
            {
                _stopped = true;
                // Cancelled under the lock so Dispose cannot null the navigator in between.
                _navigator?.CancelRouteCalculation();
            }
        }

        /// <summary>
        /// 0 before Navigate or after Dispose.
        /// </summary>
        public double GetTotalDistanceRemaining(DistanceUnit distanceUnit) => _navigator?.GetTotalDistanceRemaining(distanceUnit) ?? 0;

        /// <summary>The step the vehicle drives towards and the next, with the distance and time to each.</summary>
        public NavMovementList GetMovementList()
        {
            // A local copy, so Dispose nulling the field mid-call does not break it.
            var navigator = _navigator;
            // Before a route exists both movements are null.
            if (navigator?.Directions == null) return new NavMovementList(null, null);
            return new NavMovementList(Movement(navigator.CurrentNavDirection, navigator.CurrentNavigationEvent),
                Movement(navigator.NextNavDirection, navigator.NextNavigationEvent));
        }

        static INavMovementEvent Movement(NavDirection direction, NavigationEvent navigationEvent)
        {
            // A step without its event, or the reverse, gives no movement.
            return direction == null || navigationEvent == null ? null
                : new NavMovementEvent(direction, navigationEvent.Distance, navigationEvent.Time);
        }

        /// <summary>Takes the vehicle's place, speed and road, and the distance and time left, from the navigator.</summary>
        public void UpdateNavStatus()
        {
            var navigator = _navigator;
            // Status freezes once the session is stopped.
            if (navigator == null || _stopped) return;
            var position = navigator.Position;
            // Prefers the navigator's location and falls back to the raw GPS one when it is
            // invalid.
            _vehicleStatus.Location = navigator.Location.IsValid ? navigator.Location : position.location;
            _vehicleStatus.Heading = navigator.Heading;
            _vehicleStatus.VehicleSpeed = position.speed;
            _vehicleStatus.VehicleSpeedUnit = position.units;
            UpdateRoad(_vehicleStatus.Location);
            NavStatus = new NavStatus(_vehicleStatus, navigator.GetTotalDistanceRemaining(DistanceUnit.RADIANS), navigator.TotalTimeRemaining);
        }

        /// <summary>The road the vehicle is on (its nearest), and its speed limit.</summary>
        void UpdateRoad(LatLon location)
        {
            _streetAnalyzer.Analyze(location);
            var road = _streetAnalyzer.NearestRoad;
            _vehicleStatus.NearestRoad = road;
            if (road != null) _vehicleStatus.LastKnownRoad = road;
            // Off-road is judged from the raw position against the nearest road, which may be
            // null.
            _vehicleStatus.IsOffRoad = new VehiclePosition(_navigator.Position, new VehiclePositionConfiguration()).IsOffRoad(road);
            var limit = _streetAnalyzer.SpeedLimit?.Speed;
            // No known limit gives 0 and Unknown, which MotionManager treats as no road limit.
            _vehicleStatus.SpeedLimit = limit?.Value ?? 0;
            _vehicleStatus.SpeedLimitUnit = limit?.Units ?? SpeedUnit.Unknown;
        }

        void OnGpsUpdate(object sender, EventArgs e)
        {
            // GPS updates after Stop are ignored.
            if (_stopped) return;
            UpdateNavStatus();
            Post(new NavigatorEvent(Id, NavEventType.NavigationStatusUpdated));
        }

        void OnArrived()
        {
            // The notes are spoken before Arrived is posted.
            if (!string.IsNullOrWhiteSpace(_routeArgs?.Destination?.ArrivalNotes)) Say(_routeArgs.Destination.ArrivalNotes);
            Post(new Arrived(Id));
        }

        public void AnnounceCurrentInstruction()
        {
            var movements = GetMovementList();
            Announce(movements.CurrentMovementEvent);
        }

        public void AnnounceNextInstruction()
        {
            Announce(GetMovementList().NextMovementEvent);
        }

        /// <summary>Reads the destination's notes again.</summary>
        public void AnnouncePendingSiteNote()
        {
            var notes = _routeArgs?.Destination?.ArrivalNotes;
            if (!string.IsNullOrWhiteSpace(notes)) Say(notes);
        }

        /// <summary>"In 400 m, turn left onto Oak St": the step's spoken text after the distance to it.</summary>
        void Announce(INavMovementEvent movement)
        {
            var text = movement?.Direction?.NavMovementName;
            if (string.IsNullOrWhiteSpace(text)) return;
            var distance = new Helpers.DistanceFormatter(true).Format(movement.RemainingDistanceInRadians);
            // Under 30 m, or at the arrival, only the text is said; at 400 m the distance comes
            // first.
            Say(movement.Direction.IsArrival || movement.GetRemainingDistance(DistanceUnit.METERS) < 30
                ? text
                : string.Format(Platform.Translate("phrase/in_distance_then"), distance, text));
        }

        void AnnounceNote(NavigationEvent navigationEvent)
        {
            // Only a Movement's first tag is read, and only when it is a string; the event is
            // marked so the note counts as announced.
            if (navigationEvent?.Dir is Movement movement && movement.GetTags().FirstOrDefault()?.Tag is string notes)
            {
                navigationEvent.IsNoteAnnounced = true;
                Say(notes);
            }
        }

        void Say(string text)
        {
            // Silent mode is checked on each phrase, so it applies at once.
            if (!_silentMode()) _announcer.Say(text);
        }

        void Post(NavigatorEvent navigatorEvent)
        {
            if (!_stopped) _eventBus.Post(navigatorEvent);
        }

        public void Dispose()
        {
            // Stops first so nothing posts during teardown; clearing Gps unhooks the update
            // handler.
            Stop();
            Gps = null;
            lock (_lock)
            {
                _navigator?.Dispose();
                _navigator = null;
            }
        }
    }
}
