/*
 * Follows a vehicle along a calculated route. GPS updates pass through OnGpsUpdate and
 * UpdatePosition into AddRoutePoint. That call either starts a background route calculation or
 * snaps the fix to the route, updates remaining distance and time, advances turn events, checks
 * for rerouting and arrival, and sends announcements. A finished calculation goes in through
 * BeginNewRoute and the Directions setter, which rebuild a cumulative time/distance table per
 * route point and a linked list of direction steps, with synthetic turn steps where the geometry
 * shows an unlisted turn. Shared state is guarded by the re-entrant _padlock, because GPS
 * callbacks, calculation continuations and reroute checks run on different threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Immutable;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation;
using System.Globalization;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using System.Text;

namespace Zennetia.Navigation {
    /// <summary>
    /// Holds at most one route at a time. The Directions setter installs it, AddRoutePoint consumes
    /// it on each positioned update, and clearing Directions or Destination drops it.
    /// </summary>
    public class Navigator : IDisposable {

        /// <summary>
        /// Guards state shared by the GPS callback, the route calculation continuation and the
        /// reroute check task. C# lock is re-entrant, so nested paths work under the same lock,
        /// such as the Destination setter calling UpdatePosition and CheckArrival setting
        /// Destination.
        /// </summary>
        private readonly object _padlock = new object();
        /// <summary>
        /// Remote routing timeout given to every FailoverRouteCalculator built in
        /// CreateRouteCalculator. It is fixed at construction.
        /// </summary>
        private readonly System.TimeSpan _routingRemoteTimeout;

        private GeoStreamRepository _gsRepo;                            // online geostream direct database
        private LocalRepository _localRepo;                                 // offline geobase export
        
        /// <summary>
        /// Passed to CalculateRoute in PerformRouteCalc on the calculation thread, so it is read
        /// and written only through the locked RouteProgress property.
        /// </summary>
        private Zennetia.GeoBase.Routing.RouteProgress _routeProgress;

        /// <summary>
        /// Navigation events are raised through FireNotification with the current navigation event
        /// as argument, which is null while no route is active. Some fire from the calculation task
        /// rather than the GPS thread.
        /// </summary>
        public event NotificationDelegate OnCourse;
        public event NotificationDelegate OffCourse;
        public event NotificationDelegate RouteCalculating;
        public event NotificationDelegate RouteChanged;
        public event NotificationDelegate InferredSegmentChanged;
        public event NotificationDelegate OffCourseInYard;
        public event NotificationDelegate NewRoute;
        public event NotificationDelegate MovementListChanged;
        public event NotificationDelegate GpsQuality;
        public event NotificationDelegate Arrived;
        /// <summary>
        /// Receives the exception for every failed calculation: no destination, already at the
        /// destination, a calculator refusal, a calculation error, or an error while installing the
        /// new route.
        /// </summary>
        public event ExceptionHandler RouteFailed;

        /// <summary>
        /// Set by CancelRouteCalculation. While it is true, AddRoutePoint starts no calculation and
        /// a finishing calculation's result is dropped by the continuation.
        /// </summary>
        private bool _isCancelled;
        /// <summary>
        /// Non-null while a calculation is in flight. AddRoutePoint starts another only when this
        /// is null, and the continuation's finally block resets it.
        /// </summary>
        private Task _taskRouteCalculation;

        /// <summary>
        /// Asks for a fresh route on the next update that reaches AddRoutePoint. The Destination
        /// setter, RecalculateRoute and the reroute check set it, and AddRoutePoint clears it when
        /// it acts on it.
        /// </summary>
        private bool _forceRecalc;
        /// <summary>
        /// True while a background reroute check is running, so CheckIfNeedRecalculateRoute queues
        /// at most one check at a time.
        /// </summary>
        private bool _checkingForceRecalc;

        private MessagesBundle _messagesBundle;
        private ITranslator _translator;

        /// <summary>
        /// Start stop of the last calculation. It is reset to an empty stop on each forced
        /// recalculation, so GetStartLocation rebuilds it from the current fix.
        /// </summary>
        private NavigationStop _start = new NavigationStop();

        /// <summary>
        /// Rebuilt by SetDeviationThreshold. Each new VehiclePosition in UpdatePosition is wrapped
        /// with it.
        /// </summary>
        private VehiclePositionConfiguration _vehiclePositionConfiguration = new VehiclePositionConfiguration();
        /// <summary>
        /// Deviation distances in metres used to localize the vehicle and to create blank route
        /// points. SetDeviationThreshold replaces it.
        /// </summary>
        private VehicleRoutePointConfiguration _vehicleRoutePointConfiguration = new VehicleRoutePointConfiguration();

        /// <summary>
        /// Length of the whole route in radians, fixed when the route is installed. The shrinking
        /// figure is _radiansRemaining, exposed through GetTotalDistanceRemaining.
        /// </summary>
        public double TotalDistanceRadians
        {
            get { return _totalDistanceRadians; }
        }

        /// <summary>
        /// Whole-route estimate set when the route is installed. TotalTimeRemaining gives the part
        /// still ahead.
        /// </summary>
        public TimeSpan TotalTime
        {
            get { return TimeSpan.FromSeconds(_totalTimeSeconds); }
        }

        /// <summary>
        /// Setting this also recomputes _arrivalRadians, so the two stay in step (default 20 m).
        /// Other thresholds scale from it: arrival uses 3× or 5×, the reroute jump test 2×, and
        /// reroute checks inside the destination yard stop within 3×.
        /// </summary>
        public double ArrivalDistanceInMeters
        {
            get { return _arrivalMetres; }
            set {
                _arrivalMetres = value;
                _arrivalRadians = MathUtil.UnitsToRadians(_arrivalMetres, DistanceUnit.METERS);
            }
        }

        /// <summary>
        /// Set only while a calculation is being started or is running. The calculation
        /// continuation disposes it and sets it back to null.
        /// </summary>
        private FailoverRouteCalculator RouteCalculator { get; set; }

        public PathServiceConnection PathServiceConnection { get; set; }

        public DateTime RouteStartTime { get; set; }

        /// <summary>
        /// DateTime.MinValue stands for "no start time". The value is copied into each new
        /// FailoverRouteCalculator.
        /// </summary>
        public void ClearRouteStartTime()
        {
            RouteStartTime = DateTime.MinValue;
        }

        /// <summary>
        /// Latest localization result. AddRoutePoint replaces it at the end of each update, and it
        /// is reset to a blank point when the route is cleared or the vehicle arrives.
        /// </summary>
        private VehicleRoutePoint _vehicleRoutePoint = new VehicleRoutePoint(new VehicleRoutePointConfiguration());

        /// <summary>
        /// Never returns null: both getter and setter substitute an empty NavigationStop.
        /// </summary>
        public NavigationStop Departure
        {
            get { return _departure ?? new NavigationStop(); }
            set { _departure = value ?? new NavigationStop(); }
        }

        /// <summary>
        /// Comes from the latest localization, so it changes with each positioned update and when a
        /// route is installed or cleared.
        /// </summary>
        public LatLon[] InferredSegment
        {
            get { return _vehicleRoutePoint.InferredSegment; }
        }

        /// <summary>
        /// Locked because PerformRouteCalc reads it on the calculation thread while callers may
        /// replace it.
        /// </summary>
        public RouteProgress RouteProgress
        {
            get
            {
                lock (_padlock)
                {
                    return _routeProgress;
                }
            }
            
            set
            {
                lock (_padlock)
                {
                    _routeProgress = value;
                }
            }
        }

        /// <summary>
        /// Copies the delegate before the null check, so an unsubscribe on another thread cannot
        /// null it between the check and the call.
        /// </summary>
        private void FireRouteFailed(Exception ex)
        {
            var ef = RouteFailed;
            if (ef != null)
            {
                ef(ex);
            }
        }

        public MessagesBundle MessagesBundle
        {
            get { return _messagesBundle; }
            set
            {
                _messagesBundle = value;
            }
        }

        /// <summary>
        /// Route geometry indexed in step with _pointToPointTimeAndDistanceInfomation. After any
        /// Directions assignment it is an array, empty rather than null when there is no route.
        /// </summary>
        private LatLon[] _points;

        public LatLon[] Points
        {
            get { return _points; }
        }

        public Directions Directions
        {
            get { return _directions; }
            // Only a different object counts, by reference, so reassigning the same Directions
            // does nothing. Installing rebuilds the derived state in dependency order: points, the
            // time/distance table, totals, direction steps, then the localizer, which needs the
            // points. Clearing resets the same state. RouteChanged fires in both cases, after
            // NewRoute when installing.
            private set
            {
                lock(_padlock)
                {
                    if (!ReferenceEquals(_directions, value))
                    {
                        _directions = value;
                        _points = _directions == null ? new LatLon[0] : _directions.Points;
                        if (_points == null)
                        {
                            _points = new LatLon[0];
                        }

                        if (_directions != null)
                        {
                            // Kept as a field because InitializePointToPointDistancesAndTimes
                            // reads it, and FixPointToPointTime rewrites entries of it in place.
                            _pointToPointTimes = _directions.PointToPointTime;
                            InitializePointToPointDistancesAndTimes(_directions);

                            // Totals are read at the last point relative to the current
                            // _distanceFromStart and clamped at zero, since the table holds
                            // cumulative values from the route start.
                            _totalDistanceRadians = Math.Max(0, GetArrivalDistanceRadians(_points.Length - 1));
                            _radiansRemaining = _totalDistanceRadians;
                            _totalTimeSeconds = Math.Max(0, GetArrivalSeconds(_points.Length - 1));
                            _secondsRemaining = _totalTimeSeconds;

                            PreprocessDirectionSteps(_directions, _points, TimeSpan.FromSeconds(_totalTimeSeconds), _totalDistanceRadians);

                            FireNotification(NewRoute);
                            // A fresh localizer is built per route from its points and both stops,
                            // then the vehicle is localized at once so IsOffCourse and
                            // InferredSegment describe the new route.
                            _vehicleLocalizer = new VehicleLocalizer(_points, Departure, _destination);
                            _vehicleRoutePoint = LocalizeVehicle();
                        }
                        else
                        {
                            _directionSteps.Clear();
                            _directionNode = null;
                            _totalDistanceRadians = 0;
                            _radiansRemaining = 0;
                            _totalTimeSeconds = 0;
                            _secondsRemaining = 0;
                            _pointToPointTimes = null;
                            _currentNavEvent = null;
                            _currentNavDirection = null;
                            
                            _nextNavEvent = null;
                            _nextNavDirection = null;
                            _pointToPointTimeAndDistanceInfomation = null;

                            // A blank point built with the configured deviation distances; its
                            // default state is what IsOffCourse reports while no route exists.
                            _vehicleRoutePoint = new VehicleRoutePoint(_vehicleRoutePointConfiguration);
                        }
                        FireNotification(RouteChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilt by PreprocessDirectionSteps on every route install or clear.
        /// </summary>
        public NavDirections NavDirections
        {
            get { return _navDirections; }
            private set { _navDirections = value; }
        }

        /// <summary>
        /// Time to wait for an unaligned vehicle to move back on the route before declaring rerouting.
        /// </summary>
        public TimeSpan UnalignedDeviationGraceTime { get; set; }

        /// <summary>
        /// Time to wait for an aligned vehicle to move back on the route before declaring rerouting.
        /// </summary>
        public TimeSpan DeviationGraceTime { get; set; }

        /// <summary>
        /// To avoid fluctuating off-course, the concept of deviation grace distance has been introduced.
        /// When an OOR event is detected, system wrills check the distance to the location of previous OOR event.
        /// If the distance is smaller than deviation grace distance, OOR detection will be supressed.
        /// Default is 20 meters.
        /// </summary>
        public double DeviationGraceDistance { get; set; }

        /// <summary>
        /// When driver gets off route (reroute needed, off the road or getting far away from the route),
        /// system detects too many "off-route" GPS samples.
        /// Rerouting should not be triggered unless off-route GPS samples are stopped.
        /// </summary>
        public int DeviationGraceSamplesCount { get; set; } = 10;

        /// <summary>
        /// Reflects the latest localization, which is replaced on each positioned update and reset
        /// when the route is cleared.
        /// </summary>
        public bool IsOffCourse
        {
            get { return _vehicleRoutePoint.IsOffRoute; }
        }

        public RoutingStrategy OnboardStrategy { get; set; }

        /// <summary>
        /// Read only when a calculator is built, so a change applies from the next calculation.
        /// </summary>
        private bool _canDoLocalAndRemoteCalculationAtSameTime = true;

        private RoutingStrategy _offboardRoutingStrategy;
        public RoutingStrategy OffboardStrategy
        {
            get { return _offboardRoutingStrategy; }
            set
            {
                _offboardRoutingStrategy = value;
            }
        }

        public bool CanDoLocalAndRemoteCalculationAtSameTime
        {
            get { return _canDoLocalAndRemoteCalculationAtSameTime; }
            set { _canDoLocalAndRemoteCalculationAtSameTime = value; }
        }
        
        /// <summary>
        /// Like the flag above, passed to the FailoverRouteCalculator built for each calculation.
        /// </summary>
        private bool _doNotTryLocalRouteIfRemoteRouteEnabled;

        public bool DoNotTryLocalRouteIfRemoteRouteEnabled
        {
            get { return _doNotTryLocalRouteIfRemoteRouteEnabled; }
            set { _doNotTryLocalRouteIfRemoteRouteEnabled = value; }
        }

        private NavigationStop _destination = new NavigationStop();
        public NavigationStop Destination
        {
            get { return _destination; }
            // The GPS position is read outside the lock, then under the lock the current and next
            // events are dropped, recalculation is forced, and that position is replayed. Passing
            // the departure's route stop lets UpdatePosition reach AddRoutePoint even without a
            // good fix. A null destination therefore clears Directions whenever that replay runs.
            set
            {
                var canUsePosition = false;
                var position = new Position();
                if (Gps != null)
                {
                    position = Gps.Position;
                    canUsePosition = true;
                }
                lock (_padlock)
                {
                    _destination = value;
                    _currentNavEvent = null;
                    _nextNavEvent = null;
                    _currentNavDirection = null;
                    _nextNavDirection = null;
                    _forceRecalc = true;
                    if (canUsePosition)
                    {
                        // Replays the position at once, so an install, a clear or a calculation
                        // start happens now rather than on the next GPS fix.
                        UpdatePosition(position, _departure.RouteStop);
                    }
                    // Checked after the replay, so it looks at the localization that the new
                    // destination produced.
                    if (_vehicleRoutePoint.IsOnInferredSegment)
                    {
                        Logger.Log("Fire Offcourse Notification when destination set");
                        FireNotification(OffCourseInYard);
                    }
                }
            }
        }
        
        public string ArrivalNotes { get; set; }

        private IGps _gps;   // information about the position of the device

        /// <summary>
        /// Replacing the source moves both event subscriptions under the lock, so updates never
        /// arrive from two sources at once.
        /// </summary>
        public IGps Gps
        {
            get { return _gps; }
            set
            {
                // The position is read before taking the lock, the same pattern as the Destination
                // setter.
                var isGoodPosition = false;
                var position = new Position();
                if (value != null)
                {
                    isGoodPosition = true;
                    position = value.Position;
                }
                lock (_padlock)
                {
                    if (_gps != null)
                    {
                        _gps.Update -= OnGpsUpdate;
                        _gps.GPSException -= OnGpsException;
                    }
                    _gps = value;
                    Logger.Log("Gps set to {0}", value == null ? "<null>" : value.GetType().Name);
                    if (_gps != null)
                    {
                        // set the initial position before subscribing to update events, if it is usable at the moment.
                        if (isGoodPosition && position.location.IsValid && position.units != SpeedUnit.Unknown)
                        {
                            _location = position.location;
                            _heading = position.heading;
                        }
                        _gps.Update += OnGpsUpdate;
                        _gps.GPSException += OnGpsException;
                    }
                }
            }
        }

        /// <summary>
        /// Handed to both route calculators when they are built, so a change applies from the next
        /// calculation.
        /// </summary>
        private VehicleSpec _vehicleSpec;

        public VehicleSpec VehicleSpec
        {
            get { return _vehicleSpec; }
            set { _vehicleSpec = value; }
        }

        public NavigationEvent CurrentNavigationEvent
        {
            get { return _currentNavEvent; }
        }

        public NavigationEvent NextNavigationEvent
        {
            get { return _nextNavEvent; }
        }

        private NavDirections _navDirections;
        public NavDirection CurrentNavDirection
        {
            get { return _currentNavDirection; }
        }

        public NavDirection NextNavDirection
        {
            get { return _nextNavDirection; }
        }

        /// <summary>
        /// Speed threshold in mph given to AddVehicleHeadingIfValid and ToDepartureSite when the
        /// start stop is built from the current fix.
        /// </summary>
        private const double _movingThresholdMph = 5;
        /// <summary>
        /// Metres the vehicle must cover before the first event may advance. AdvanceEventIfAtTurn
        /// lowers it to the distance of the next event's point when that is shorter.
        /// </summary>
        private const double DistanceThresholdLeftStartLocation = 50;

        // location information
        private LatLon _location;     // a cached lookup of Position.Location
        /// <summary>
        /// Route-snapped position when localized on the route, otherwise the raw GPS location. It
        /// is updated on every positioned update.
        /// </summary>
        public LatLon Location
        {
            get { return _location; }
        }

        public Position Position
        {
            get { return _vehiclePosition.Position; }
        }

        private double _heading;      // a cached lookup of Position.Heading
        /// <summary>
        /// Route heading when on the route and aligned with it, otherwise the GPS heading.
        /// </summary>
        public double Heading
        {
            get { return _heading; }
        }

        /// <summary>
        /// The getter reads only the onboard strategy, while the setter writes both strategies, so
        /// the two agree after any set.
        /// </summary>
        public Boolean AllowUTurns
        {
            get { return OnboardStrategy.AllowUTurns; }
            set
            {
                OnboardStrategy.AllowUTurns = value;
                OffboardStrategy.AllowUTurns = value;
            }
        }

        private bool _disposed;

        /// <summary>
        /// Announcement rules. They are added and removed under _padlock and iterated under it in
        /// SendNotifications and AddFollowPoint.
        /// </summary>
        private List<Notification> _notifications = new List<Notification>();
        /// <summary>
        /// Default 15 seconds. It is copied into the cooldown context when SetRepositories builds
        /// it and again whenever the property changes.
        /// </summary>
        private System.TimeSpan _minOffboardRgcInterval = System.TimeSpan.FromSeconds(15);
        /// <summary>
        /// Wraps _repositoryExecutionContext with the minimum offboard interval. Both are rebuilt
        /// by SetRepositories.
        /// </summary>
        private OffboardCooldownRepositoryExecutionContext _rgcCooldownRepositoryExecutionContext;
        /// <summary>
        /// GetTurnType runs the movement categorizer through this context.
        /// </summary>
        private RepositoryExecutionContext _repositoryExecutionContext;

        public TimeSpan TotalTimeRemaining
        {
            get { return TimeSpan.FromSeconds(_secondsRemaining); }
        }

        public void AddNotification(Notification n)
        {
            lock (_padlock)
            {
                _notifications.Add(n);
            }
        }

        public void RemoveNotification(Notification n)
        {
            lock (_padlock)
            {
                _notifications.Remove(n);
            }
        }

        public void ClearNotifications()
        {
            lock (_padlock)
            {
                _notifications.Clear();
            }
        }

        /// <summary>
        /// Updates a live cooldown context too. If none exists yet, the value is picked up when
        /// SetRepositories creates one.
        /// </summary>
        public TimeSpan MinOffboardRgcInterval
        {
            get { return _minOffboardRgcInterval; }
            set
            {
                _minOffboardRgcInterval = value;
                if (_rgcCooldownRepositoryExecutionContext != null)
                {
                    _rgcCooldownRepositoryExecutionContext.MinOffboardInterval = _minOffboardRgcInterval;
                }
            }
        }

        /// <summary>
        /// Null repositories are filtered out, so the execution context holds one, two or no
        /// repositories. The repository fields are swapped under the lock so a calculation start
        /// reads a matching pair. Calls after Dispose throw.
        /// </summary>
        public void SetRepositories(GeoStreamRepository gsRepo, LocalRepository localRepo)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException("Navigator has already been disposed");
            }
            var repos = new List<Repository>{ gsRepo, localRepo };
            repos = repos.Where(repo => repo != null).ToList();
            _repositoryExecutionContext = new RepositoryExecutionContext(repos);
            _rgcCooldownRepositoryExecutionContext = new OffboardCooldownRepositoryExecutionContext(_repositoryExecutionContext, MinOffboardRgcInterval);
            lock (_padlock)
            {
                _gsRepo = gsRepo;
                _localRepo = localRepo;
            }
        }

        /// <summary>
        /// Converts both amounts to metres, so 0.1 km becomes 100 m. The position configuration
        /// takes only the unaligned amount. The current position is re-wrapped so the next checks
        /// already use the new distances. Nothing here takes the lock.
        /// </summary>
        public void SetDeviationThreshold(DistanceUnit unit, double unalignedAmount, double alignedAmount)
        {
            _vehicleRoutePointConfiguration = new VehicleRoutePointConfiguration(
                    MathUtil.ConvertUnits(unalignedAmount, unit, DistanceUnit.METERS), 
                    MathUtil.ConvertUnits(alignedAmount, unit, DistanceUnit.METERS));
            _vehiclePositionConfiguration = new VehiclePositionConfiguration(_vehicleRoutePointConfiguration.UnalignedDeviationMeters);
            _vehiclePosition = new VehiclePosition(_vehiclePosition.Position, _vehiclePositionConfiguration);
        }

        /// <summary>
        /// The order matters: Gps is set first to seed location and heading and subscribe, then
        /// _vehiclePosition is built from gps.Position, so gps must be non-null. SetRepositories
        /// runs last because it needs MinOffboardRgcInterval.
        /// </summary>
        public Navigator(IGps gps, CultureInfo culture, GeoStreamRepository gsRepo, LocalRepository localRepo,
            ITranslator translator, System.TimeSpan routingRemoteTimeout) {
            Logger.Debug("Create New Navigator");
            OnboardStrategy = new RoutingStrategyFastest();
            OffboardStrategy = new RoutingStrategyFastest();
            UnalignedDeviationGraceTime = TimeSpan.FromSeconds(0.5);
            DeviationGraceTime = TimeSpan.FromSeconds(1.5);
            DeviationGraceDistance = 20;
            Gps = gps;
            _vehiclePosition = new VehiclePosition(Gps.Position, _vehiclePositionConfiguration);
            _destination = new NavigationStop();
            _translator = translator;
            _routingRemoteTimeout = routingRemoteTimeout;
            SetRepositories(gsRepo, localRepo);
        }

        /// <summary>
        /// GPS errors are only logged. They do not change route state.
        /// </summary>
        private static void OnGpsException(Exception ex)
        {
            Log.LogException(ex);
        }

        /// <summary>
        /// Called for each calculation, so each one gets calculators carrying the current
        /// strategies, vehicle spec, messages bundle and flags.
        /// </summary>
        private FailoverRouteCalculator CreateRouteCalculator(LocalRepository localRepo, RoutingStrategy onboardStrategy,
                GeoStreamRepository gsRepo, RoutingStrategy offboardStrategy, VehicleSpec vehicleSpec, MessagesBundle messagesBundle)
        {
            var geoStreamCalculator = CreateGeoStreamRouteCalculator(gsRepo, messagesBundle, vehicleSpec);
            // The same geostream calculator fills two slots. The local slot is null when there is
            // no local map data, which leaves only remote routing.
            return new FailoverRouteCalculator(onboardStrategy, offboardStrategy,
                _routingRemoteTimeout,
                CanDoLocalAndRemoteCalculationAtSameTime, _doNotTryLocalRouteIfRemoteRouteEnabled,
                CreateLocalRouteCalculator(localRepo, messagesBundle, vehicleSpec),
                geoStreamCalculator,
                geoStreamCalculator) { RouteStartTime = RouteStartTime };
        }

        /// <summary>
        /// Counts as local data only a MultiRepository with at least one bounding box whose name
        /// does not contain "roadEdits", case-insensitive. Any other repository type, or null,
        /// gives false.
        /// </summary>
        private bool HasLocalData(LocalRepository gsRepo)
        {
            var repo = gsRepo as MultiRepository;
            if (repo != null)
            {
                return repo.BoundingBoxData.Where(x => !x.Name.Contains("roadEdits", StringComparison.OrdinalIgnoreCase)).Count() > 0;
            }
            return false;
        }

        /// <summary>Makes the onboard calculator over the installed map data.</summary>
        internal static Func<LocalRepository, IRouteCalculator> LocalRouteCalculatorFactory = repo => new LocalRouteCalculator(repo);

        /// <summary>
        /// Uses the static factory, so a replacement set on LocalRouteCalculatorFactory affects
        /// every Navigator.
        /// </summary>
        private IRouteCalculator CreateLocalRouteCalculator(LocalRepository gsRepo, MessagesBundle messagesBundle, VehicleSpec vehicleSpec)
        {
            if (HasLocalData(gsRepo))
            {
                var calculator = LocalRouteCalculatorFactory(gsRepo);
                calculator.MessagesBundle = messagesBundle;
                calculator.VehicleSpec = vehicleSpec;
                return calculator;
            }

            return null;
        }

        /// <summary>
        /// Returns null when there is no geostream repository.
        /// </summary>
        private GeoStreamRouteCalculator CreateGeoStreamRouteCalculator(GeoStreamRepository repo, MessagesBundle messagesBundle, VehicleSpec vehicleSpec)
        {
            return repo != null ? new GeoStreamRouteCalculator(repo) { MessagesBundle = messagesBundle, VehicleSpec = vehicleSpec } : null;
        }

        /// <summary>
        /// The position comes from the sender, so a sender that is not an IGps produces no update.
        /// The disposed check guards against events that arrive after Dispose has unsubscribed.
        /// </summary>
        private void OnGpsUpdate(object sender, EventArgs e)
        {
            var position = new Position();
            var goodPosition = false;
            var gps = sender as IGps;
            if (gps != null)
            {
                goodPosition = true;
                position = gps.Position;
            }
            if (_disposed)
            {
                //this will get called after the object has been disposed
                // when the gps is cancelled aysnchrously.
                Logger.Debug("Navigator has been disposed, ignore the GPS update event");
                return;
            }
            if (goodPosition)
            {
                UpdatePosition(position);
            }
        }

        /// <summary>
        /// Runs under the lock for the whole update. Any exception is logged and swallowed so a bad
        /// fix cannot break the GPS event chain.
        /// </summary>
        private void UpdatePosition(Position position, RouteStop departure = null)
        {
            lock (_padlock)
            {
                try
                {
                    var previousVehiclePosition = _vehiclePosition;
                    _vehiclePosition = new VehiclePosition(position, _vehiclePositionConfiguration);
                    // Stamped before route handling. CheckOffCourse and BeginNewRoute copy this
                    // time into _lastTimeOnCourse, which the reroute grace time is measured from.
                    _lastUpdateTime = DateTime.UtcNow;
                    UpdateGpsQuality();
                    // Without a good fix the route logic is skipped unless a departure stop was
                    // passed, as the Destination setter does.
                    if (_vehiclePosition.Position.IsGoodFix || departure != null)
                    {
                        // False means there is no destination or no route yet, and a calculation
                        // may just have started. The vehicle is then shown in plain map-follow
                        // mode.
                        if (!AddRoutePoint(previousVehiclePosition, _vehiclePosition))
                        {
                            AddFollowPoint();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(ex.ToString(), "update position");
                }
            }
        }

        /// <summary>
        /// Only sets the flag. The recalculation starts on the next update that reaches
        /// AddRoutePoint.
        /// </summary>
        public void RecalculateRoute()
        {
            lock (_padlock)
            {
                _forceRecalc = true;
            }
        }

        /// <summary>
        /// Fire GPS quality notification if there is a change in GPS quality
        /// </summary>
        private void UpdateGpsQuality()
        {
            // Quality is remembered only while a GpsQuality handler exists, so the first update
            // after subscribing compares against an older value.
            NotificationDelegate ef = this.GpsQuality;
            if (ef != null && !_lastQuality.Equals(_vehiclePosition.Position.quality))
            {
                ef(this, _currentNavEvent);
                _lastQuality = _vehiclePosition.Position.quality;
            }
        }

        /// <summary>
        /// Without a route, remaining distance and time read zero and events are cleared. Each
        /// distinct handler that wants a map-follow update is called once, with a null event.
        /// </summary>
        private void AddFollowPoint()
        {
            _location = _vehiclePosition.Position.location;
            _heading = _vehiclePosition.Position.heading;
            _radiansRemaining = 0;
            _secondsRemaining = 0;
            _currentNavEvent = null;
            _nextNavEvent = null;
            var notificationMap = new System.Collections.Generic.HashSet<NotificationDelegate>();
            foreach (var n in _notifications)
            {
                if (!notificationMap.Contains(n.Handler) && n.ShouldRaiseMapFollow(_vehiclePosition.Position, _location))
                {
                    notificationMap.Add(n.Handler);
                    n.Handler(this, null);
                }
            }
        }

        /// <summary>
        /// Converts from radians. _radiansRemaining is refreshed by CheckArrival on each routed
        /// update and zeroed in follow mode.
        /// </summary>
        public double GetTotalDistanceRemaining(DistanceUnit unit)
        {
            return MathUtil.ConvertUnits(_radiansRemaining, DistanceUnit.RADIANS, unit);
        }

        /// <summary>
        /// Advances current event to the next if there's one free and
        /// bumps 'at_last_block' flag.
        /// </summary>
        private void AdvanceEvent()
        {
            // Resetting the announcement time lets SendNotifications announce the new current
            // event at once, ignoring the minimum interval. The new next event is looked up from
            // _directionNode, the step that produced the previous next event.
            if (Directions != null && _nextNavEvent != null)
            {
                _timeLastNotificationForCurrentRouteSegment = DateTime.MinValue;
                _currentNavEvent = _nextNavEvent;
                _currentNavDirection = _nextNavDirection;

                _nextNavEvent = null;
                _nextNavDirection = null;

                // No lookahead past the arrival step, so after arrival becomes current the next
                // event stays null.
                if (_currentNavDirection != null && !_currentNavDirection.IsArrival && _directionNode != null)
                {
                    var result = GetNextNavEvent(_directionNode);
                    _directionNode = result.Item3;
                    _nextNavEvent = result.Item1;
                    if (_nextNavEvent != null)
                    {
                        _nextNavDirection = result.Item2;
                        // Next-event distance and time run from the new current event's point to
                        // its own, read from the cumulative table.
                        _nextNavEvent.Distance = GetDistanceRadians(_currentNavDirection.DirectionPointIndex, _nextNavDirection.DirectionPointIndex);
                        _nextNavEvent.Time = GetTime(_currentNavDirection.DirectionPointIndex, _nextNavDirection.DirectionPointIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan of the step list by reference. Returns null when the direction is not found
        /// or is the first step.
        /// </summary>
        public Direction GetPrevDirection(Direction direction)
        {
            LinkedListNode<DirectionStepItem> current = _directionSteps.First;
            while (current != null)
            {
                if (ReferenceEquals(current.Value.Direction, direction))
                {
                    if (current.Previous == null)
                    {
                        return null;
                    }
                    return current.Previous.Value.Direction;
                }
                current = current.Next;
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetPrevDirection. Returns null for an unknown direction or the last step.
        /// </summary>
        public Direction GetNextDirection(Direction direction)
        {
            LinkedListNode<DirectionStepItem> current = _directionSteps.First;
            while (current != null)
            {
                if (ReferenceEquals(current.Value.Direction, direction))
                {
                    if (current.Next == null)
                    {
                        return null;
                    }
                    return current.Next.Value.Direction;
                }
                current = current.Next;
            }
            return null;
        }

        /// <summary>
        /// Matches the lazily built NavDirection by reference, which forces each step's Lazy value
        /// as it scans.
        /// </summary>
        public NavDirection GetPrevNavDirection(NavDirection navDirection)
        {
            LinkedListNode<DirectionStepItem> current = _directionSteps.First;
            while (current != null)
            {
                if (ReferenceEquals(current.Value.NavDirection.Value, navDirection))
                {
                    if (current.Previous == null)
                    {
                        return null;
                    }
                    return current.Previous.Value.NavDirection.Value;
                }
                current = current.Next;
            }
            return null;
        }

        /// <summary>
        /// Mirror of GetPrevNavDirection. Returns null for the last step or an unknown value.
        /// </summary>
        public NavDirection GetNextNavDirection(NavDirection navDirection)
        {
            LinkedListNode<DirectionStepItem> current = _directionSteps.First;
            while (current != null)
            {
                if (ReferenceEquals(current.Value.NavDirection.Value, navDirection))
                {
                    if (current.Next == null)
                    {
                        return null;
                    }
                    return current.Next.Value.NavDirection.Value;
                }
                current = current.Next;
            }
            return null;
        }

        /// <summary>
        /// Measures from the previous step's point to this one, or from the route start if there is
        /// no previous step or navDirection is unknown. For example, previous point cumulative 500
        /// m and this point 1,700 m give 1,200 m, returned in radians.
        /// </summary>
        public NavigationEvent CreateNavigationEvent(NavDirection navDirection)
        {
            var prevNavDirection = GetPrevNavDirection(navDirection);
            int startDirectionPointIndex = prevNavDirection != null ? prevNavDirection.DirectionPointIndex : 0;
            int endDirectionPointIndex = navDirection.DirectionPointIndex;
            return new NavigationEvent(navDirection.Direction, _messagesBundle)
            {
                Distance = GetDistanceRadians(startDirectionPointIndex, endDirectionPointIndex),
                Time = GetTime(startDirectionPointIndex, endDirectionPointIndex)
            };
        }

        /// <summary>
        /// Walks forward from the given node and returns the first later step as an event with its
        /// NavDirection and node. A step with a Direction wraps it; an inserted step gets a turn
        /// computed from the geometry at its point. No later step gives three nulls.
        /// </summary>
        private (NavigationEvent, NavDirection, LinkedListNode<DirectionStepItem>) GetNextNavEvent(LinkedListNode<DirectionStepItem> currentDirectionNode)
        {
            var node = currentDirectionNode;
            while (node != null && node.Next != null)
            {
                node = node.Next;
                var direction = node.Value.Direction;
                int directionPointIndex = node.Value.NavDirection.Value.DirectionPointIndex;
                if (direction != null)
                {
                    return (CreateNavEvent(direction), node.Value.NavDirection.Value, node);
                }
                else if (node.Value.IsInserted)
                {
                    var turnType = DirectionsUtil.GetTurnTypeAtPoint(_points, directionPointIndex);
                    return (new NavigationEvent(turnType.Item1, turnType.Item2, directionPointIndex, _messagesBundle),
                        node.Value.NavDirection.Value, node);
                }
            }
            return (null, null, null);
        }

        /// <summary>
        /// Unlike the public overload, distance and time come from the step's own NavDirection:
        /// Distance.Value is converted from metres to radians and Time is copied.
        /// </summary>
        private NavigationEvent CreateNavigationEvent(LinkedListNode<DirectionStepItem> directionNode)
        {
            var direction = directionNode.Value.Direction;
            NavDirection navDirection = directionNode.Value.NavDirection.Value;
            int directionPointIndex = navDirection.DirectionPointIndex;
            NavigationEvent result = null;
            if (direction != null)
            {
                result = CreateNavEvent(direction);
            }
            else if (directionNode.Value.IsInserted)
            {
                var turnType = DirectionsUtil.GetTurnTypeAtPoint(_points, directionPointIndex);
                result = new NavigationEvent(turnType.Item1, turnType.Item2, directionPointIndex, _messagesBundle);
            }
            if (result != null)
            {
                result.Distance = MathUtil.ConvertUnits(navDirection.Distance.Value, DistanceUnit.METERS, DistanceUnit.RADIANS);
                result.Time = navDirection.Time;
            }
            return result;
        }

        /// <summary>
        /// Returns null when navDirection is not one of the current steps.
        /// </summary>
        public NavigationEvent GetNavigationEvent(NavDirection navDirection)
        {
            LinkedListNode<DirectionStepItem> current = _directionSteps.First;
            while (current != null)
            {
                if (ReferenceEquals(current.Value.NavDirection.Value, navDirection))
                {
                    return CreateNavigationEvent(current);
                }
                current = current.Next;
            }
            return null;
        }

        /// <summary>
        /// DisplayNameFunc reads DisplayNameMode when it is called, so a later change of the mode
        /// shows up in events already created.
        /// </summary>
        private NavigationEvent CreateNavEvent(Direction direction)
        {
            return new NavigationEvent(direction, _messagesBundle)
            {
                DisplayNameFunc = () => DisplayNameMode
            };
        }

        /// <summary>
        /// Sets the cancel flag before asking the running calculator to stop, so its result is
        /// ignored even if the calculation still completes.
        /// </summary>
        public void CancelRouteCalculation() {
            Logger.Log("CancelRouteCalculation");
            lock (_padlock)
            {
                _isCancelled = true;
                var calc = RouteCalculator;
                if (calc != null)
                {
                    calc.CancelRouteCalculation();
                }
            }
        }

        /// <summary>
        /// Builds one entry per route point: the point's time value and the cumulative metres from
        /// the first point. For points 0, 1 and 2 spaced 100 m and 50 m apart, distances are 0, 100
        /// and 150. Needs at least one point, and _pointToPointTimes at least as long as _points.
        /// Runs of equal times are then spread out.
        /// </summary>
        private void InitializePointToPointDistancesAndTimes(Directions dirs)
        {
            _pointToPointTimeAndDistanceInfomation = new List<Pair<double, double>>();
            double distance = 0;
            LatLon lastPoint = _points[0];
            for (var i = 0; i < _points.Length; i++)
            {
                distance += lastPoint.DistanceTo(_points[i], DistanceUnit.METERS);
                _pointToPointTimeAndDistanceInfomation.Add(new Pair<double, double>(_pointToPointTimes[i], distance));
                lastPoint = _points[i];
            }
            FixPointToPointTime();
        }

        /// <summary>
        /// Returns false while there is nothing to follow. Otherwise it runs the per-fix steps in
        /// order: localize, off-course check, yard counting, reroute check, location, remaining
        /// time and distance, events, arrival, announcements. Each step reads what the one before
        /// it set.
        /// </summary>
        private bool AddRoutePoint(VehiclePosition previousVehiclePosition, VehiclePosition vehiclePosition)
        {
            if (_destination == null || _destination.RouteStop == null)
            {
                Directions = null;
                return false;
            }
            VehicleRoutePoint vehicleRoutePoint;
            lock (_padlock)
            {
                // A missing route or a forced recalculation both end here. The update only
                // schedules a calculation and the vehicle stays in follow mode.
                if (Directions == null || _forceRecalc)
                {
                    if (_forceRecalc)
                    {
                        _countSampledDetectedInArrivalYard = 0;
                        _timeDetectedInArrivalYard = DateTime.MaxValue;
                        _start = new NavigationStop();
                        _forceRecalc = false;
                    }
                    // Directions is cleared before the calculation starts, so the old route stops
                    // driving events while the new one is computed.
                    if (!_isCancelled && _taskRouteCalculation == null)
                    {
                        Directions = null;

                        FailoverRouteCalculator routeCalculator = null;
                        Exception refusal = null;
                        try
                        {
                            routeCalculator = CreateRouteCalculator(_localRepo, OnboardStrategy, 
                                _gsRepo, OffboardStrategy, _vehicleSpec, _messagesBundle);
                        }
                        catch (Exception ex)
                        {
                            // A calculator that refuses the vehicle (its licence) fails the calculation.
                            refusal = ex;
                        }
                        RouteCalculator = routeCalculator;

                        var startLocation = GetStartLocation();
                        var destination = _destination;
                        // The caller still holds _padlock, and the continuation locks it before
                        // resetting this field, so that reset cannot run before the assignment.
                        _taskRouteCalculation = StartRouteCalculation(routeCalculator, startLocation, destination, refusal);
                    }
                    return false;
                }
                vehicleRoutePoint = LocalizeVehicle();

                CheckOffCourse(vehicleRoutePoint, _vehicleRoutePoint);
                // The first sample inside the yard stamps the entry time. Leaving resets both
                // values, so the 30-second rule in CheckArrival needs an unbroken stay in the
                // yard.
                bool isInsideYard = _destination.IsInsideYard(vehiclePosition.Position.location);
                if (isInsideYard)
                {
                    if (_countSampledDetectedInArrivalYard == 0)
                    {
                        _timeDetectedInArrivalYard = DateTime.UtcNow;
                    }
                    
                    _countSampledDetectedInArrivalYard++;
                }
                else
                {
                    _countSampledDetectedInArrivalYard = 0;
                    _timeDetectedInArrivalYard = DateTime.MaxValue;
                }
                
                var distanceToDestination = vehiclePosition.Position.location.DistanceTo(_destination.Location, DistanceUnit.METERS);
                // Reroute checks are skipped only inside the destination yard within three arrival
                // distances of it, 60 m by default.
                if (!isInsideYard
                    ||
                    (isInsideYard && distanceToDestination >= _arrivalMetres * 3))
                {
                    CheckIfNeedRecalculateRoute(previousVehiclePosition, vehiclePosition, vehicleRoutePoint);
                }
                UpdateVehicleLocation(vehicleRoutePoint);

                // Must run before UpdateEvents and CheckArrival, which measure against the
                // _distanceFromStart and _timeFromStart it sets.
                CalculateTimeAndDistance(vehicleRoutePoint);
                UpdateEvents(vehicleRoutePoint);
                // Passed by ref so an arrival can replace the point with a blank one before it is
                // stored below.
                CheckArrival(isInsideYard, ref vehicleRoutePoint);
                SendNotifications();
                _vehicleRoutePoint = vehicleRoutePoint;
                return true;
            }
        }

        /// <summary>
        /// The calculation runs on a pool thread. The continuation installs the result under the
        /// lock unless cancelled. An exception while installing clears both route and destination
        /// and is rethrown to the outer handler, which reports it through RouteFailed. The finally
        /// block always frees the slot and disposes the calculator.
        /// </summary>
        private Task StartRouteCalculation(FailoverRouteCalculator routeCalculator, NavigationStop startLocation, NavigationStop destination, Exception refusal)
        {
            return Task<Directions>.Factory.StartNew(() => PerformRouteCalc(routeCalculator, startLocation, destination, refusal)).ContinueWith(task =>
            {
                try
                {
                    lock (_padlock)
                    {
                        if (!_isCancelled)
                        {
                            var dirs = task.Result;
                            if (dirs != null)
                            {
                                DirectionsAnnotator.AddSiteNotes(dirs, Departure, _destination);
                                try
                                {
                                    BeginNewRoute(dirs);
                                }
                                catch (Exception ex)
                                {
                                    Directions = null;
                                    // Going through the setter replays the last position, which
                                    // clears Directions again while the lock is held.
                                    Destination = null;
                                    Logger.Log($"Exception starting route: {ex}");
                                    throw;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {

                    //Let's not let exceptions get into unobserved task exceptions.
                    try
                    {
                        // Exceptions from RouteFailed handlers are swallowed here, so none escape
                        // as an unobserved task exception.
                        FireRouteFailed(ex);
                    }
                    catch
                    {
                        //We already covered any possible exceptions thrown in FireRouteFailed
                    }
                }
                finally
                {
                    lock (_padlock)
                    {
                        _taskRouteCalculation = null;
                        RouteCalculator?.Dispose();
                        RouteCalculator = null;
                    }
                }
            });
        }

        /// <summary>
        /// Runs at most one check at a time. The jump distance is measured on the calling thread,
        /// while the sample counting and the reroute decision run in a task that reports back
        /// through _forceRecalc.
        /// </summary>
        private void CheckIfNeedRecalculateRoute(VehiclePosition previousVehiclePosition, VehiclePosition vehiclePosition,
            VehicleRoutePoint vehicleRoutePoint)
        {
            if (!_checkingForceRecalc && !_forceRecalc)
            {
                _checkingForceRecalc = true;
                var isVeryFarToPreviousVehiclePosition = false;
                if (previousVehiclePosition != null && vehiclePosition != null)
                {
                    var position = vehiclePosition.Position;
                    // Compares consecutive fixes. With the default 20 m arrival distance, a jump
                    // of more than 40 m counts as very far.
                    isVeryFarToPreviousVehiclePosition = position.location.DistanceTo(previousVehiclePosition.Position.location,
                        DistanceUnit.METERS) > _arrivalMetres * 2;
                }
                // Perform DB I/O on a background thread to free main UI thread
                Task.Factory.StartNew(() =>
                {
                    var shouldForceRecalc = false;
                    try
                    {
                        var outOfRoute = !vehicleRoutePoint.IsOnRoute;
                        if (outOfRoute)
                        {
                            _countOORSamples++;
                            // && binds tighter than ||, so a very far jump alone forces a reroute.
                            // Otherwise it needs DeviationGraceSamplesCount off-route samples (10
                            // by default), a position at least DeviationGraceDistance from the
                            // last reroute spot, and an expired grace time.
                            if (isVeryFarToPreviousVehiclePosition || _countOORSamples >= DeviationGraceSamplesCount
                                && !IsNearToPreviousRerouteLocation(_lastRerouteVehiclePosition, _vehiclePosition)
                                && !IsWithinOORGraceTime(vehicleRoutePoint, _lastTimeOnCourse, DateTime.UtcNow))
                            {
                                _countOORSamples = 0;
                                _lastRerouteVehiclePosition = vehiclePosition;
                                shouldForceRecalc = true;
                                Log.Info("OOR is detected, reroute...");
                            }
                        }
                        else
                        {
                            // Each on-route sample takes one off-route sample back, so brief
                            // off-route moments fade out instead of adding up.
                            if (_countOORSamples > 0 && !outOfRoute)
                            {
                                _countOORSamples--;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug($"Exception in Navigator shouldForceRecalc task: {ex}");
                    }
                    finally
                    {
                        lock (_padlock)
                        {
                            // Written in finally, so the checking flag is released even after an
                            // exception, and the result is seen on the next update.
                            _forceRecalc = shouldForceRecalc;
                            _checkingForceRecalc = false;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// A route with no first movement is treated as no route. Assigning Directions first builds
        /// the steps and the distance table that the event setup below reads.
        /// </summary>
        private void BeginNewRoute(Directions dirs)
        {
            var firstMovement = dirs.GetFirstMovement();
            if (firstMovement == null)
            {
                Directions = null;
                return;
            }

            Directions = dirs;

            _currentNavEvent = CreateNavEvent(firstMovement);
            // The first step node becomes the anchor for GetNextNavEvent, and then advances to the
            // node of the next event.
            _directionNode = _directionSteps.First;
            _currentNavDirection = _directionNode.Value.NavDirection.Value;
            // The current event covers the stretch from the route start (point 0) to its own
            // direction point.
            _currentNavEvent.Distance = GetDistanceRadians(0, _currentNavDirection.DirectionPointIndex);
            _currentNavEvent.Time = GetTime(0, _currentNavDirection.DirectionPointIndex);

            var navEventResult = GetNextNavEvent(_directionNode);
            _directionNode = navEventResult.Item3;
            _nextNavEvent = navEventResult.Item1;
            _nextNavDirection = navEventResult.Item2;
            _nextNavEvent.Distance = GetDistanceRadians(_currentNavDirection.DirectionPointIndex, _nextNavDirection.DirectionPointIndex);
            _nextNavEvent.Time = GetTime(_currentNavDirection.DirectionPointIndex, _nextNavDirection.DirectionPointIndex);

            // Restarts the reroute grace timer from the last fix, so a new route is not rejected
            // at once as off course.
            _lastTimeOnCourse = _lastUpdateTime;
            _vehicleRoutePoint.ResetPointIndex();
            _distanceSinceLastInstruction.ClearFull();

            // Fired in this order so listeners see the route, then the movement list, before any
            // announcement.
            FireNotification(OnCourse);
            FireNotification(MovementListChanged);
            SendNotifications();
        }

        /// <summary>
        /// Refreshes the current event's remaining distance and time on each routed update, clamped
        /// at zero once its point is passed. The distance meter then adds the snapped position.
        /// </summary>
        private void UpdateEvents(VehicleRoutePoint newVehicleRoutePoint)
        {
            if (_currentNavEvent != null) 
            {
                if (AdvanceEventIfAtTurn())
                {
                    FireNotification(MovementListChanged);
                }
                int directionPointIndex = _currentNavEvent.DirectionPointIndex;
                _currentNavEvent.Distance = Math.Max(0, GetArrivalDistanceRadians(directionPointIndex));
                // Time to the event point is the smaller of the route-table estimate and
                // straight-line distance divided by the current speed.
                _currentNavEvent.Time = TimeSpan.FromSeconds(Math.Max(0, EstimateTimeToPointSeconds(directionPointIndex)));
                _currentNavEvent.GpsQuality = _vehiclePosition.Position.quality;
            }

            _distanceSinceLastInstruction.Add(newVehicleRoutePoint.PositionOnRoute);
        }

        /// <summary>
        /// An event advances once the vehicle has reached its point, meaning its cumulative
        /// distance is not greater than the distance covered. The first event (point 0) also needs
        /// a minimum distance covered, so the route start is not treated as reached at once.
        /// </summary>
        private bool AdvanceEventIfAtTurn()
        {
            var isDepartedStartLocationEnough = true;
            if (_currentNavEvent.DirectionPointIndex == 0)
            {
                // The wait is the smaller of the next event's cumulative metres and 50 m. If the
                // next event is 30 m in, the vehicle must cover 30 m.
                var waitDistanceThresh = Math.Min(_pointToPointTimeAndDistanceInfomation[_nextNavEvent.DirectionPointIndex].second, DistanceThresholdLeftStartLocation);
                isDepartedStartLocationEnough = _distanceFromStart >= waitDistanceThresh;
            }
            if (isDepartedStartLocationEnough && GetArrivalDistanceRadians(_currentNavEvent.DirectionPointIndex) <= 0.0)
            {
                AdvanceEvent();
                _distanceSinceLastInstruction.ClearFull();
                return true;
            }
            return false;
        }

        /// <summary>
        /// DateTime.MaxValue means not in the yard, so the elapsed-time test in CheckArrival stays
        /// negative.
        /// </summary>
        private DateTime _timeDetectedInArrivalYard = DateTime.MaxValue;
        private int _countSampledDetectedInArrivalYard;
        private double _arrivalMetres = 20;
        /// <summary>
        /// Kept in step with _arrivalMetres by ArrivalDistanceInMeters. The initial 20 matches
        /// _arrivalMetres.
        /// </summary>
        private double _arrivalRadians = MathUtil.UnitsToRadians(20, DistanceUnit.METERS);
        private NavigationStop _departure = new NavigationStop();
        /// <summary>
        /// Per route point: first is cumulative time in hundredths of a second (GetTime divides by
        /// 100), second is cumulative metres from the first point.
        /// </summary>
        private List<Pair<double, double>> _pointToPointTimeAndDistanceInfomation = new List<Pair<double, double>>();

        /// <summary>
        /// Refreshes remaining distance and time to the last point, then decides arrival. Arrival
        /// needs remaining distance within the arrival radius, or being inside the yard for 30
        /// seconds, or being inside the yard within 3× (on route) or 5× (off route) the arrival
        /// distance. With the default 20 m that is 60 m or 100 m.
        /// </summary>
        private void CheckArrival(bool isInsideYard, ref VehicleRoutePoint point)
        {
            _radiansRemaining = Math.Max(0, GetArrivalDistanceRadians(_points.Length - 1));
            _secondsRemaining = Math.Max(0, GetArrivalSeconds(_points.Length - 1));
            var distanceThresh = point.IsOnRoute ? _arrivalMetres * 3 : _arrivalMetres * 5;
            if (_radiansRemaining <= _arrivalRadians ||
                (isInsideYard 
                 &&((DateTime.UtcNow - _timeDetectedInArrivalYard).TotalSeconds >= 30
                        ||_vehiclePosition.Position.location.QuickDistanceTo(_destination.Location, DistanceUnit.METERS) <= distanceThresh)))
            {
                var destination = Destination.RouteStop;
                Zennetia.Navigation.Logging.Logger.Debug("Arrived");
                FireNotification(Arrived);
                // If an Arrived handler already set a new destination, it is kept and only the
                // original destination is cleared.
                if (ReferenceEquals(Destination.RouteStop, destination))
                {
                    Destination = null;
                    point = new VehicleRoutePoint(_vehicleRoutePointConfiguration);
                }
            }
        }
        
        /// <summary>
        /// Interpolates along the current link by link progress and truncates to uint. For example,
        /// cumulative 100 m at the last point, 200 m at the next and progress 0.25 give 125 m;
        /// times are blended the same way.
        /// </summary>
        private void CalculateTimeAndDistance(VehicleRoutePoint best)
        {
            var lastPointIndex = best.LastPointIndex;
            var lastLinkProgress = GetLinkProgress(lastPointIndex, best.PositionOnRoute);
            var it1 = _pointToPointTimeAndDistanceInfomation[lastPointIndex];
            var lastDistanceFromStart = (uint)it1.second;
            var lastTimeFromStart = (uint)it1.first;
            var it2 = _pointToPointTimeAndDistanceInfomation[lastPointIndex+1];
            var nextDistanceFromStart = (uint)it2.second;
            var nextTimeFromStart = (uint)it2.first;
            _distanceFromStart = (uint)(lastDistanceFromStart * (1 - lastLinkProgress) + nextDistanceFromStart * lastLinkProgress);
            _timeFromStart = (uint)(lastTimeFromStart * (1 - lastLinkProgress) + nextTimeFromStart * lastLinkProgress);
        }

        /// <summary>
        /// Truncated to whole units: metres for distance, hundredths of a second for time, both
        /// counted from the route start.
        /// </summary>
        private uint _timeFromStart;
        private uint _distanceFromStart;

        /// <summary>
        /// Cast to long first so a passed point gives a negative result instead of wrapping. Table
        /// time 5,000 with _timeFromStart 2,000 gives 30 seconds.
        /// </summary>
        private double GetArrivalSeconds(int pointTimeAndDistanceIndex)
        {
            return ((long) _pointToPointTimeAndDistanceInfomation[pointTimeAndDistanceIndex].first - _timeFromStart) / 100.0;
        }

        /// <summary>
        /// A moving vehicle can make the estimate shorter but never longer. For example, 200 m at
        /// 10 m/s gives 20 s, which wins over a 30 s table estimate.
        /// </summary>
        private double EstimateTimeToPointSeconds(int pointIndex)
        {
            var arrivalSeconds = GetArrivalSeconds(pointIndex);
            var position = Position;
            if (position.speed > 0)
            {
                double distanceToPoint = position.location.DistanceTo(_points[pointIndex], DistanceUnit.METERS);
                double arrivalToPoint = distanceToPoint / MathUtil.ConvertUnits(position.speed, position.units, SpeedUnit.MetersPerSecond);
                if (arrivalToPoint < arrivalSeconds)
                {
                    return arrivalToPoint;
                }
            }
            return arrivalSeconds;
        }

        /// <summary>
        /// Negative once the point is behind the vehicle; callers clamp at zero or test for &lt;= 0
        /// to detect a passed point.
        /// </summary>
        private double GetArrivalDistanceRadians(int pointTimeAndDistanceIndex)
        {
            return MathUtil.UnitsToRadians(
                (long) _pointToPointTimeAndDistanceInfomation[pointTimeAndDistanceIndex].second - _distanceFromStart,
                DistanceUnit.METERS);
        }

        /// <summary>
        /// Returns the share of the link already covered, estimated from the distances to both
        /// ends. 30 m from the last point and 90 m from the next gives 0.25. When both distances
        /// are zero it returns 1.
        /// </summary>
        private double GetLinkProgress(int lastPointToPointDistanceAndTimeIndex, LatLon location)
        {
            var lastPoint = _points[lastPointToPointDistanceAndTimeIndex];
            var nextPoint = _points[lastPointToPointDistanceAndTimeIndex + 1];
            var distanceToLastPoint = location.DistanceTo(lastPoint, DistanceUnit.METERS);
            var distanceToNextPoint = location.DistanceTo(nextPoint, DistanceUnit.METERS);
            if (distanceToLastPoint + distanceToNextPoint >= double.Epsilon)
            {
                return distanceToLastPoint /(distanceToLastPoint + distanceToNextPoint);
            }
            return 1;
        }

        /// <summary>
        /// Snaps to the route only when localized on it, and takes the route heading only when also
        /// aligned with it.
        /// </summary>
        private void UpdateVehicleLocation(VehicleRoutePoint point)
        {
            _location = point.IsOnRoute ? point.PositionOnRoute : _vehiclePosition.Position.location;
            _heading = point.IsOnRouteAndAligned ? point.RouteHeading : _vehiclePosition.Position.heading;
        }

        /// <summary>
        /// Records the last on-course time used by the reroute grace check, and notifies only on a
        /// change between on and off route.
        /// </summary>
        private void CheckOffCourse(VehicleRoutePoint newPoint,VehicleRoutePoint previousPoint)
        {
            if (newPoint.IsOnRoute)
            {
                _lastTimeOnCourse = _lastUpdateTime;
            }

            if (previousPoint.IsOnRoute != newPoint.IsOnRoute)
            {
                FireNotification(newPoint.IsOnRoute ? OnCourse : OffCourse);
            }
        }

        /// <summary>
        /// Aligned vehicles get DeviationGraceTime (1.5 s by default), unaligned ones
        /// UnalignedDeviationGraceTime (0.5 s by default).
        /// </summary>
        private bool IsWithinOORGraceTime(VehicleRoutePoint candidate, DateTime lastTimeOnCourse, DateTime now)
        {
            return now - lastTimeOnCourse < (candidate.IsAligned ? DeviationGraceTime : UnalignedDeviationGraceTime);
        }

        /// <summary>
        /// Checks if the vehicle has moved some DeviationGraceDistance away from the last rerouting location.
        /// Thereafter, suppress OOR, if the vehicle is still within the DeviationGraceDistance from previous location (OOR).
        /// Otherwise, there is a brand new vehicle position (fresh OOR) and rerouting is fired-up.
        /// </summary>
        private bool IsNearToPreviousRerouteLocation(VehiclePosition lastOORVehiclePosition, VehiclePosition VehiclePosition)
        {
            // With no earlier reroute the vehicle is never near one, so a reroute is not held back
            // by distance.
            bool isNearToPreviousRerouteLocation = false;
            if (lastOORVehiclePosition != null)
            {
                //calculate the distance between the current location and previous reroute location
                var previousLocation = lastOORVehiclePosition.Position;
                double distanceSinceLastReroute = previousLocation.location.DistanceTo(VehiclePosition.Position.location, DistanceUnit.METERS);
                isNearToPreviousRerouteLocation = distanceSinceLastReroute < DeviationGraceDistance;

            }
            return isNearToPreviousRerouteLocation;
        }

        /// <summary>
        /// Every notification sent through here carries the current event, which is null while no
        /// route is active.
        /// </summary>
        private void FireNotification(NotificationDelegate del)
        {
            del?.Invoke(this, _currentNavEvent);
        }

        /// <summary>
        /// Stamped on each announcement and reset to MinValue by AdvanceEvent, so a new event can
        /// be announced immediately.
        /// </summary>
        private DateTime _timeLastNotificationForCurrentRouteSegment = DateTime.MinValue;
        private LinkedList<DirectionStepItem> _directionSteps = new LinkedList<DirectionStepItem>();
        /// <summary>
        /// Step node that produced the latest next event. GetNextNavEvent searches forward from it.
        /// </summary>
        private LinkedListNode<DirectionStepItem> _directionNode;
        /// <summary>
        /// Tracks movement since the last instruction. It is cleared when a route starts and when
        /// an event advances, and passed to the rules in SendNotifications.
        /// </summary>
        private DistanceMeter _distanceSinceLastInstruction = new DistanceMeter();

        /// <summary>
        /// Segments whose distance value is at least this get a "continue on ..., then ..." prefix
        /// in ToNavDirection. The default Double.MaxValue leaves the prefix off.
        /// </summary>
        public double ThresholdMetersLongRouteSegment = Double.MaxValue;
        /// <summary>
        /// Minimum seconds between two announcements, default 10, compared in SendNotifications.
        /// </summary>
        public int ThresholdMinIntervalBetweenSpeechTurnAnnounce = 10;

        /// <summary>
        /// Captures a delegate, sender and event so the call can be made later through Invoke.
        /// </summary>
        private class NotificationInvocation
        {
            private readonly NotificationDelegate _del;
            private readonly object _obj;
            private readonly NavigationEvent _ev;

            public NotificationInvocation(NotificationDelegate del, object obj, NavigationEvent ev)
            {
                _del = del;
                _obj = obj;
                _ev = ev;
            }

            public void Invoke()
            {
                _del(_obj, _ev);
            }
        }

        /// <summary>
        /// Skips when there is no current event or when fewer than the minimum seconds have passed
        /// since the last announcement. Each distinct handler is called at most once per update,
        /// even if several rules share it.
        /// </summary>
        private void SendNotifications()
        {
            if(_currentNavEvent == null)
            {
                return;
            }
            if((DateTime.Now - _timeLastNotificationForCurrentRouteSegment).TotalSeconds < ThresholdMinIntervalBetweenSpeechTurnAnnounce)
            {
                return;
            }
            var notificationMap = new System.Collections.Generic.HashSet<NotificationDelegate>();
            foreach(var n in _notifications)
            {
                if (!notificationMap.Contains(n.Handler) 
                     && n.ShouldRaise(_currentNavEvent, _vehiclePosition.Position, _location,
                    _distanceSinceLastInstruction))
                {
                    Logger.Log($"Turn Announce: ThresholdMinIntervalBetweenSpeechTurnAnnounce:{ThresholdMinIntervalBetweenSpeechTurnAnnounce}");
                    Logger.Log($"Turn Announce: type:{_currentNavEvent.DirectionType}, notificationType:{n.GetType().Name}, secondsFromLastNotification:{(DateTime.Now - _timeLastNotificationForCurrentRouteSegment).TotalSeconds}");

                    _timeLastNotificationForCurrentRouteSegment = DateTime.Now;

                    // The sender passed to the handler is the Notification rule itself, not this
                    // Navigator.
                    n.Handler(n, _currentNavEvent);

                    notificationMap.Add(n.Handler);
                }
            }
        }

        public DisplayNameMode DisplayNameMode { get; set; }

        /// <summary>
        /// Holds the lock so disposal cannot interleave with a GPS update or a calculation
        /// continuation.
        /// </summary>
        public void Dispose()
        {
            lock (_padlock)
            {
                Dispose(true);
            }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through _disposed. Only the explicit path detaches the GPS, cancels a running
        /// calculation and drops strategies and repositories. The finalizer path only marks the
        /// object disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            Logger.Log("Dispose navigator");
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (disposing)
            {
                if (_gps != null)
                {
                    _gps.Update -= OnGpsUpdate;
                    _gps.GPSException -= OnGpsException;
                }

                if (RouteCalculator != null)
                {
                    // Re-enters _padlock, which the caller already holds.
                    CancelRouteCalculation();
                    RouteCalculator = null;
                }

                OnboardStrategy = null;
                OffboardStrategy = null;

                _gsRepo = null;
                _localRepo = null;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and leaves GPS subscriptions untouched.
        /// </summary>
        ~Navigator()
        {
            Dispose(false);
        }

        private VehicleLocalizer _vehicleLocalizer;

        /// <summary>
        /// Needs _vehicleLocalizer, which the Directions setter creates. It localizes against the
        /// previous point, fires OffCourseInYard on entering an inferred segment, and fires
        /// InferredSegmentChanged on any entry or exit.
        /// </summary>
        private VehicleRoutePoint LocalizeVehicle()
        {
            var result = _vehicleLocalizer.Localize(_vehiclePosition, _vehicleRoutePointConfiguration, _vehicleRoutePoint);
            if(result.IsOnInferredSegment && !_vehicleRoutePoint.IsOnInferredSegment)
            {
                Logger.Debug("Fire Notification: Off Course In Yard");
                FireNotification(OffCourseInYard);
            }
            if(result.IsOnInferredSegment != _vehicleRoutePoint.IsOnInferredSegment)
            {
                FireNotification(InferredSegmentChanged);
            }
            return result;
        }

        private GpsQuality _lastQuality;

        /// <summary>
        /// Time of the latest GPS update handled by UpdatePosition, UTC.
        /// </summary>
        private DateTime _lastUpdateTime;

        /// <summary>
        /// Last time the vehicle was on the route. IsWithinOORGraceTime measures against it.
        /// </summary>
        private DateTime _lastTimeOnCourse;

        /// <summary>
        /// Position at the last triggered reroute, used by IsNearToPreviousRerouteLocation.
        /// </summary>
        private VehiclePosition _lastRerouteVehiclePosition;

        /// <summary>
        /// Net off-route sample count. It rises per off-route sample, falls per on-route sample,
        /// and goes back to zero when a reroute fires.
        /// </summary>
        private int _countOORSamples;

        // point info for current position
        private VehiclePosition _vehiclePosition;

        /// <summary>
        /// Totals for the installed route, fixed until the next route install or clear.
        /// </summary>
        private double _totalDistanceRadians;
        private double _totalTimeSeconds;

        // track GPS and distance change for faster calculations
        private double _radiansRemaining; // estimated distance remaining from current position to destination
        private double _secondsRemaining; // estimated time remaining from current position to destination

        // track current navigation event
        private NavigationEvent _currentNavEvent;
        private NavigationEvent _nextNavEvent;
        private NavDirection _currentNavDirection;
        private NavDirection _nextNavDirection;

        private Directions _directions;

        /// <summary>
        /// Per-point time values from the directions. FixPointToPointTime rewrites spread-out
        /// entries here as well as in the table.
        /// </summary>
        private uint[] _pointToPointTimes;

        /// <summary>
        /// Runs on a background thread, so RouteCalculating and RouteFailed handlers are raised off
        /// the caller's thread. On failure the destination is cleared and null is returned. A null
        /// calculator also gives null, which the continuation treats as no route. A refusal met
        /// while making the calculator is such a failure.
        /// </summary>
        private Directions PerformRouteCalc(FailoverRouteCalculator routeCalculator, NavigationStop startLocation, NavigationStop destination, Exception refusal)
        {
            // Checked again here because the destination may change between scheduling and
            // running.
            if (destination == null || destination.RouteStop == null)
            {
                FireRouteFailed(new Exception("No Destination available"));
                return null;
            }
            FireNotification(RouteCalculating);
            try
            {
                Directions dirs = null;
                // A refusal recorded while building the calculator is thrown inside the try, so it
                // takes the same failure path as a calculation error.
                if (refusal != null) throw refusal;
                if (routeCalculator != null)
                {
                    routeCalculator.PathServiceConnection = PathServiceConnection;
                    // A null calculator leaves dirs null, so the continuation installs nothing.
                    dirs = routeCalculator.CalculateRoute(startLocation.RouteStop, destination.RouteStop, RouteProgress);
                }
                return dirs;
            }
            catch (Exception ex)
            {
                lock (_padlock)
                {
                    _destination = null;
                }
                Logger.LogException(ex, LogSeverity.Warning, null, null);
                FireRouteFailed(ex);
                return null;
            }
        }

        /// <summary>
        /// With a good fix the start is rebuilt from the current position when there is no start
        /// yet or it equals the destination, then turned into a departure site. Without a good fix
        /// the configured departure stop is used. Returns null, clears the destination and reports
        /// failure when the fix is already on the destination.
        /// </summary>
        private NavigationStop GetStartLocation()
        {
            // if good fix, start at current location
            if (_vehiclePosition.Position.IsGoodFix)
            {
                // Otherwise the previous start stop is reused, as when _forceRecalc did not reset
                // it.
                if (_start.RouteStop == null || _start.RouteStop.Location == _destination.RouteStop.Location)
                {
                    _start = new NavigationStop(_vehiclePosition.Position.location);
                    this._start.AddVehicleHeadingIfValid(_vehiclePosition, _movingThresholdMph);
                    if (_start.RouteStop.Location.EqualsNoZ(_destination.RouteStop.Location))
                    {
                        this._destination = new NavigationStop();
                        this.FireRouteFailed(new Exception("Already at destination"));
                        return null;
                    }
                }
                _start = Departure.ToDepartureSite(
                    _start,
                    _vehiclePosition,
                    _movingThresholdMph
                );
            }
            else
            {
                _start = _departure;
            }
            return _start;
        }



        #region Navigation

        /// <summary>
        /// Spreads runs of four or more points that share one time value, using the time per metre
        /// up to the next different time. Times 0,0,0,0,400 at 0,10,20,30,40 m become
        /// 0,100,200,300,400. Shorter runs, and a run reaching the last point, stay unchanged.
        /// </summary>
        private void FixPointToPointTime()
        {
            int lastIndex = 0;
            int mLastFixedTimeIndex = 0;

            for (int i = 1; i < _points.Length; ++i)
            {
                if (_pointToPointTimes[i] != _pointToPointTimes[lastIndex])
                {
                    // mLastFixedTimeIndex greater than lastIndex + 2 means at least four equal
                    // entries, from lastIndex through mLastFixedTimeIndex.
                    if (mLastFixedTimeIndex > lastIndex + 2)
                    {
                        var last = _pointToPointTimeAndDistanceInfomation[lastIndex];
                        var current = _pointToPointTimeAndDistanceInfomation[i];
                        double time_diff = current.first - last.first;
                        double dist_diff = current.second - last.second;
                        // Zero distance across the run gives no rate, so those times are left as
                        // they are.
                        if (dist_diff > 0)
                        {
                            double time_per_dist = time_diff / dist_diff;
                            var last_time = (uint)last.first;
                            for (int j = lastIndex + 1; j <= mLastFixedTimeIndex; ++j)
                            {
                                var point = _pointToPointTimeAndDistanceInfomation[j];
                                var last_dist = _pointToPointTimeAndDistanceInfomation[j - 1].second;
                                last_time += (uint)(time_per_dist * (point.second - last_dist));
                                point.first = last_time;
                                _pointToPointTimes[j] = (uint)point.first;
                            }
                        }
                    }
                    lastIndex = i;
                    mLastFixedTimeIndex = i;
                }
                else
                {
                    mLastFixedTimeIndex = i;
                }
            }
        }

        #endregion

        /// <summary>
        /// Builds the linked step list and NavDirections from the directions. Country comes from
        /// the latest Movement, and Notes are skipped except NameChangeNote. A name change is
        /// dropped when the next kept direction has the same street and is a Movement without a
        /// left, right or U-turn component. Turn points the geometry shows between steps are
        /// checked, and location-specific steps may be inserted.
        /// </summary>
        private void PreprocessDirectionSteps(Directions directions, LatLon[] routePoints, TimeSpan totalTime, double totalDistanceRadians)
        {
            _directionSteps.Clear();

            if (directions != null)
            {
                Country country = Country.Unknown;

                var updatedSteps = new LinkedList<DirectionStepItem>();
                // Route point of the last step emitted. It starts at -1, so the first step's slice
                // and distance begin at no point.
                var lastPointIndex = -1;
                var lastHighway = "";
                for (var i = 0; i < directions.Count; i++)
                {
                    Direction dir = (Direction)directions[i];
                    Country curCountry = country;
                    var movement = dir as Movement;
                    if (movement != null)
                    {
                        curCountry = movement.Country;
                        country = curCountry;
                    }
                    //Skip all Note except NameChangeNote type.
                    else if (dir is Note && !(dir is NameChangeNote))
                    {
                        continue;
                    }

                    var currentHighway = DirectionsUtil.GetHighwayInfoFromDirection(dir);

                    Direction nextDirection = null;
                    // Finds the next direction that would also be kept, for the name-change test
                    // below.
                    for (int j = i + 1; j < directions.Count; j++)
                    {
                        if (directions[j] is Note && (!(directions[j] is NameChangeNote)))
                        {
                            continue;
                        }

                        nextDirection = (Direction)directions[j];
                        break;
                    }

                    if (dir is NameChangeNote && nextDirection != null && dir.Street == nextDirection.Street)
                    {
                        var nameChangeMovement = nextDirection as Movement;
                        if (nameChangeMovement != null
                            && (nameChangeMovement.MovementType & (MovementType.Left | MovementType.Right | MovementType.UTurn)) == 0)
                        {
                            continue;
                        }
                    }

                    var indexOfDirectionPoint = dir.Dir.directionPointIndex;

                    if (i > 0)
                    {
                        var movementA = dir as Movement;
                        if (movementA != null && !(dir is NameChangeNote))
                        {
                            // Looks for a turn between the previous step's point and this
                            // movement's point. If its side matches the movement's left/right
                            // type, the movement is moved to that point; otherwise a synthetic
                            // turn step ends there.
                            if (DirectionsUtil.FindMissingTurnPoint(routePoints, lastPointIndex, indexOfDirectionPoint, out var indexMissingTurnPoint)
                                && indexMissingTurnPoint > 0 && indexMissingTurnPoint != lastPointIndex)
                            {
                                string turnType = DirectionsUtil.GetTurnTypeStingAtPoint(routePoints, indexMissingTurnPoint);

                                MovementType joinFreewayType = DirectionsUtil.GetTurnTypeAtPoint(routePoints, indexMissingTurnPoint).Item1 switch
                                {
                                    TurnDirection.Left => MovementType.Left,
                                    TurnDirection.Right => MovementType.Right,
                                    _ => 0
                                };
                                if(joinFreewayType != 0 && (joinFreewayType & movementA.MovementType) != 0)
                                {
                                    indexOfDirectionPoint = indexMissingTurnPoint;
                                }
                                else
                                {
                                    // The inserted step covers the points from the previous step
                                    // through the turn point, and its distance is the sum of those
                                    // segments.
                                    var subPoints = routePoints.ToImmutableList().GetRange(lastPointIndex, indexMissingTurnPoint - lastPointIndex + 1).ToArray();
                                    string tts = "";
                                    string tmpDirectionInstructions = "";
                                    bool isRampMovement = dir is RampMovement;
                                    if (isRampMovement)
                                    {
                                        tts = dir.Instructions;
                                        tmpDirectionInstructions = dir.Instructions;
                                    }
                                    else
                                    {
                                        tts = _translator.Translate(joinFreewayType == MovementType.Left ? "phrase/turn_left" : "phrase/turn_right");
                                        tmpDirectionInstructions = tts;
                                    }
                                    var rslinks = new List<NavRouteSectionLink>();
                                    var navDirectionInserted = new NavDirection(curCountry, dir.Street, dir.HeadingString,
                                        tmpDirectionInstructions, CalculateDistance(subPoints), dir.Duration, dir
                                    .Time,
                                        dir.IsArrival, dir.IsDeparture, routePoints[indexMissingTurnPoint], turnType, string.Empty, string.Empty,
                                        tts, string.Empty, subPoints, rslinks);
                                    lastPointIndex = indexMissingTurnPoint;
                                    navDirectionInserted.DirectionPointIndex = indexMissingTurnPoint;
                                    navDirectionInserted.OriginalDirectionPointIndex = indexMissingTurnPoint;

                                    // A ramp keeps its Direction on the inserted step and its own
                                    // instructions, and the original ramp step is skipped. Other
                                    // movements follow the inserted turn as their own step.
                                    updatedSteps.AddLast(new DirectionStepItem(isRampMovement ? dir : null, new Lazy<NavDirection>(() => navDirectionInserted), true));
                                    if (isRampMovement)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                    // The step's geometry runs from the previous step's point to its possibly
                    // moved point, while nextPointIndex keeps the direction's own point for
                    // comparison in ToNavDirection.
                    var previousPointIndex = lastPointIndex;
                    lastPointIndex = indexOfDirectionPoint;
                    var nextPointIndex = dir.Dir.directionPointIndex;
                    var navDirection = ToNavDirection(directions, dir, curCountry, routePoints, previousPointIndex,
                        indexOfDirectionPoint, nextPointIndex, currentStreet: lastHighway);
                    // The highway number, or the reformatted street, is passed to the next step as
                    // currentStreet for the long-segment prefix.
                    lastHighway = currentHighway != null ? currentHighway.HighwayNumber : RoadNameFormatter.ReformatHighwayRoad(dir.Street);

                    Lazy<NavDirection> navDirectionLazy = new Lazy<NavDirection>(() => navDirection);
                    // Special case tied to one fixed coordinate and target street: the exit
                    // instruction's street text is replaced by fixed text, and a merge step is
                    // inserted up to a fixed later route point when that point is on the route.
                    if (dir.Dir.location == new LatLon("43.6592199599278, -79.3543399485552") && dir.Dir.TargetStreet == "Eastern Ave")
                    {
                        string directionInstructions = _messagesBundle.GetString("Directions",
                        "gb_take_exit_toward", dir);
                        if (string.IsNullOrWhiteSpace(directionInstructions))
                        {
                            directionInstructions = dir.Instructions;
                        }
                        directionInstructions = directionInstructions.Replace("Eastern Ave", "Richmond St / Downtown");
                        navDirection.NavMovementName = directionInstructions;
                        navDirection.Instructions = directionInstructions;

                        updatedSteps.AddLast(new DirectionStepItem(dir, navDirectionLazy));
                        lastPointIndex = indexOfDirectionPoint;
                        var insertedLastPointIndex = indexOfDirectionPoint;
                        var targetPoint = new LatLon("43.6561501715273,-79.3541602405405");
                        // Scans forward for an exact coordinate match. With no match the index
                        // ends at Points.Count and nothing is inserted.
                        while (++insertedLastPointIndex < this.Points.Count())
                        {
                            if (Points[insertedLastPointIndex] == targetPoint)
                            {
                                break;
                            }
                        }
                        if (insertedLastPointIndex < this.Points.Count())
                        {
                            indexOfDirectionPoint = insertedLastPointIndex;
                            var subPoints = routePoints.ToImmutableList().GetRange(lastPointIndex, indexOfDirectionPoint - lastPointIndex + 1).ToArray();
                            var turnType = DirectionsUtil.GetTurnTypeStingAtPoint(routePoints, indexOfDirectionPoint);
                            var rslinks = new List<NavRouteSectionLink>();
                            directionInstructions = $"{_messagesBundle.GetString("TTSAnnouncements", "gb_merge_onto", null)} Eastern Ave";
                            var navDirectionInserted = new NavDirection(curCountry, directionInstructions, dir.HeadingString,
                                directionInstructions, CalculateDistance(subPoints), dir.Duration, dir
                        .Time,
                                dir.IsArrival, dir.IsDeparture, routePoints[indexOfDirectionPoint], turnType, string.Empty, string.Empty,
                                directionInstructions, string.Empty, subPoints, rslinks);
                            navDirectionInserted.DirectionPointIndex = indexOfDirectionPoint;
                            navDirectionInserted.OriginalDirectionPointIndex = indexOfDirectionPoint;
                            updatedSteps.AddLast(new DirectionStepItem(null, new Lazy<NavDirection>(() => navDirectionInserted), true));
                            lastPointIndex = indexOfDirectionPoint;
                        }
                    }
                    else
                    {
                        updatedSteps.AddLast(new DirectionStepItem(dir, navDirectionLazy));
                        lastPointIndex = indexOfDirectionPoint;
                        // Special case for one fixed route point on a right ramp: a merge step
                        // with fixed street text is inserted up to a fixed later point if the
                        // route passes it.
                        if (Points[indexOfDirectionPoint] == new LatLon("25.7732098265415, -80.3868295482892"))
                        {
                            if (dir is Movement movement1 && (movement1.MovementType & MovementType.Right) == MovementType.Right
                                && movement1 is RampMovement)
                            {
                                var insertedLastPointIndex = indexOfDirectionPoint;
                                var targetPoint = new LatLon("25.761490,-80.386390");
                                while (++insertedLastPointIndex < this.Points.Count())
                                {
                                    if (Points[insertedLastPointIndex] == targetPoint)
                                    {
                                        break;
                                    }
                                }
                                if (insertedLastPointIndex < this.Points.Count())
                                {
                                    string directionInstructions = $"{_messagesBundle.GetString("TTSAnnouncements", "gb_merge_onto", null)} US-41 W / SW 8th St";
                                    lastPointIndex = indexOfDirectionPoint;
                                    indexOfDirectionPoint = insertedLastPointIndex;
                                    var subPoints = routePoints.ToImmutableList().GetRange(lastPointIndex, indexOfDirectionPoint - lastPointIndex + 1).ToArray();
                                    var turnType = DirectionsUtil.GetTurnTypeStingAtPoint(routePoints, indexOfDirectionPoint);
                                    var rslinks = new List<NavRouteSectionLink>();
                                    var navDirectionInserted = new NavDirection(curCountry, "US-41 W / SW 8th St", dir.HeadingString,
                                        directionInstructions, CalculateDistance(subPoints), dir.Duration, dir
                                .Time,
                                        dir.IsArrival, dir.IsDeparture, routePoints[indexOfDirectionPoint], turnType, string.Empty, string.Empty,
                                        directionInstructions, string.Empty, subPoints, rslinks);
                                    navDirectionInserted.DirectionPointIndex = insertedLastPointIndex;
                                    navDirectionInserted.OriginalDirectionPointIndex = insertedLastPointIndex;
                                    updatedSteps.AddLast(new DirectionStepItem(null, new Lazy<NavDirection>(() => navDirectionInserted), true));
                                    lastPointIndex = indexOfDirectionPoint;
                                }
                            }
                        }
                    }
                }
                // The step list is swapped in whole. NavDirections keeps the lazy NavDirection
                // values and the remote flag of the installed Directions.
                _directionSteps = updatedSteps;
                _navDirections = new NavDirections(Directions.Remote, _directionSteps.Select(x => x.NavDirection).ToList(), routePoints, totalDistanceRadians, DistanceUnit.RADIANS, totalTime);
            }
            else
            {
                _navDirections = new NavDirections();
            }
        }

        /// <summary>
        /// Turns one direction into a NavDirection: highway details, a point slice, section links,
        /// turn icon, spoken text, distance and exit number. The turn icon comes from the direction
        /// only when its point was not moved; otherwise it is read from the geometry at the new end
        /// point.
        /// </summary>
        private NavDirection ToNavDirection(Directions directions, Direction direction, Country country, LatLon[] routePoints,
            int startPointIndex, int endPointIndex, int originalDirectionPointIndex, string currentStreet = null)
        {
            var highwayNumber = string.Empty;
            var primaryName = string.Empty;
            if ((direction.Dir.LastLinkStreetNameDetails != null)
                && (direction.Dir.LastLinkStreetNameDetails.HighwayNames != null)
                && (direction.Dir.LastLinkStreetNameDetails.HighwayNames.Length > 0))
            {
                highwayNumber = direction.Dir.LastLinkStreetNameDetails.HighwayNames[0];
                primaryName = direction.Dir.LastLinkStreetNameDetails.PrimaryName;
            }

            // An invalid or empty index range leaves the slice empty instead of throwing.
            LatLon[] subpoints = new List<LatLon>().ToArray();
            if (startPointIndex >= 0
                && endPointIndex > startPointIndex
                && startPointIndex < routePoints.Length
                && endPointIndex < routePoints.Length)
            {
                subpoints = routePoints.ToImmutableList().GetRange(startPointIndex, endPointIndex - startPointIndex + 1).ToArray();
            }

            var rslinks = GetRouteSectionLinks(direction, routePoints);
            LatLon endPoint = routePoints[endPointIndex];
            var turnType = endPointIndex == originalDirectionPointIndex ? GetTurnType(routePoints, direction) : DirectionsUtil.GetTurnTypeStingAtPoint(routePoints, endPointIndex);
            string tts = string.Empty;
            
            string directionInstructions = direction.Instructions;
            // Ramps use a localized exit or ramp phrase from the messages bundle for both display
            // and speech. The ramp's own instructions are the fallback when that phrase is blank.
            if (direction is RampMovement rampMovement)
            {
                if (direction is FSRampMovement)
                {
                    tts = _messagesBundle.GetString("Directions", "gb_take_exit", direction);
                    directionInstructions = tts;
                }
                else if (direction is SFRampMovement)
                {
                    tts = _messagesBundle.GetString("Directions", "gb_take_ramp", direction);
                    directionInstructions = tts;
                }
                else if (direction is FFRampMovement)
                {
                    tts = _messagesBundle.GetString("Directions", "gb_take_exit", direction);
                    directionInstructions = tts;
                }
                if (string.IsNullOrWhiteSpace(tts))
                {
                    tts = rampMovement.Instructions;
                }
            }
            else if (direction is SplitMovement)
            {
                tts = direction.Instructions;
            }
            else if (direction is NameChangeNote)
            {
                tts = direction.Instructions;
            }
            else if (direction is DepartureMovement)
            {
                tts = direction.Instructions;
            }
            else if (direction is ArrivalMovement arrivalDir)
            {
                tts = arrivalDir.Destination;
            }
            else if (direction is TurnMovement)
            {
                // Turns speak the target street unless it is blank or literally "ramp", otherwise
                // the instructions.
                tts = !string.IsNullOrWhiteSpace(direction.Dir.TargetStreet) && !direction.Dir.TargetStreet.Equals("ramp", StringComparison.OrdinalIgnoreCase) ? direction.Dir.TargetStreet : direction.Instructions;
            }
            else if (direction is RoundAboutMovement)
            {
                tts = direction.Instructions;
            }
            // Any type that picked no text falls back to the direction's instructions.
            if (string.IsNullOrWhiteSpace(tts))
            {
                tts = direction.Instructions;
            }

            if (string.IsNullOrWhiteSpace(tts))
            {
                if (direction is TurnMovement turnMovement 
                    && !string.IsNullOrWhiteSpace(turnMovement.CurrentStreet))
                {
                    tts = turnMovement.CurrentStreet;
                }
                else
                {
                    tts = direction.Instructions;
                }
            }

            tts = RoadNameFormatter.ReformatInstruction(highwayNumber, primaryName, tts, direction.Street);
            directionInstructions = RoadNameFormatter.ReformatInstruction(highwayNumber, primaryName, directionInstructions, direction.Street);

            var distance = GetDistance(startPointIndex, endPointIndex);

            tts = RetrieveAbbrStreetName(tts);

            string tts2 = string.Empty;
            // Builds "continue on <street>, then <instruction>" for long segments. Arrival steps
            // and steps with no previous street are left alone.
            if (distance.Value >= ThresholdMetersLongRouteSegment
                && !direction.IsArrival && !string.IsNullOrWhiteSpace(currentStreet))
            {
                var newTts = _messagesBundle.GetString("Directions", "gb_continue_on", null);
                var prefixTtsThen = _messagesBundle.GetString("Directions", "gb_then", null);
                newTts = $"{newTts} {RetrieveAbbrStreetName(currentStreet)}";
                // When a comma appears after the first two characters, only the text after it is
                // spoken after "then", with distance words removed and the first letter lowered.
                var position = directionInstructions.IndexOf(",");
                string playText1;
                if (position > 1)
                {
                    playText1 = directionInstructions.Substring(position + 1);
                }
                else
                {
                    playText1 = directionInstructions;
                }
                playText1 = RemoveDistanceInfoFromInstruction(playText1);
                playText1 = ConvertFirstLetterToLowerCase(playText1);
                tts2 = $"{newTts}, {prefixTtsThen} {playText1}";
                directionInstructions = $"{newTts}, {prefixTtsThen} {ConvertFirstLetterToLowerCase(directionInstructions)}";
            }

            // Location-specific rewording for one fixed coordinate and target street, applied to
            // display and both spoken texts.
            if (direction.Location == new LatLon("25.781580,-80.357630"))
            {
                var targetTextStreet = "SW 8th St [Tamiami Trl/Us-41 W/Sr-90 W]";
                if (direction.Dir.TargetStreet == targetTextStreet)
                {
                    directionInstructions = directionInstructions.Replace("to", "toward");
                    tts = tts.Replace("to", "toward");
                    tts2 = tts2.Replace("to", "toward");
                }
            }

            var navDirection = new NavDirection(country, direction.Street, direction.HeadingString, directionInstructions,
                distance, direction.Duration, direction.Time,
                direction.IsArrival, direction.IsDeparture, endPoint, turnType, highwayNumber, primaryName,
                tts, tts2, subpoints, rslinks);
            navDirection.Direction = direction;
            if (direction is FSRampMovement fsrampMovement)
            {
                navDirection.ExitNumber = fsrampMovement.ExitNumber;
            }
            else if (direction is FFRampMovement fframpMovement)
            {
                navDirection.ExitNumber = fframpMovement.ExitNumber;
            }
            // DirectionPointIndex is the possibly moved point used for distances and event
            // advance; the original index is kept alongside.
            navDirection.DirectionPointIndex = endPointIndex;
            navDirection.OriginalDirectionPointIndex = originalDirectionPointIndex;
            return navDirection;
        }

        /// <summary>
        /// ToLower uses the current culture.
        /// </summary>
        private string ConvertFirstLetterToLowerCase(string data)
        {
            if(!string.IsNullOrWhiteSpace(data))
            {
                return data.Substring(0, 1).ToLower() + data.Substring(1);
            }
            return data;
        }

        /// <summary>
        /// Removes a distance phrase: for the first unit found, it cuts from the space before the
        /// word ahead of the number through the unit. "Turn right in 2 km onto Main" becomes "Turn
        /// right onto Main". Returns the input when no unit or too few words come before it.
        /// </summary>
        private string RemoveDistanceInfoFromInstruction(string instruction)
        {
            string[] keyWords = new string[] { " km ", " m ", " mi ", " ft " };
            int searchIndex = 0;
            foreach (var keyWord in keyWords)
            {
                searchIndex = instruction.IndexOf(keyWord, StringComparison.OrdinalIgnoreCase);
                if (searchIndex > 0)
                {
                    int countNumberCharacter = 0;
                    int foundIndex = searchIndex;
                    int removeLength = searchIndex + keyWord.Length - 2;
                    bool findStart = false;
                    for (int i = searchIndex - 1; i > 0; --i)
                    {
                        if (instruction[i] == ' ')
                        {
                            if (findStart)
                            {
                                ++countNumberCharacter;
                                findStart = false;
                            }
                        }
                        else
                        {
                            if (!findStart)
                            {
                                findStart = true;
                                // The count reaches 2 at the first letter of the word two words
                                // before the unit, so the cut starts at the space that follows
                                // that letter's word.
                                if (countNumberCharacter == 2)
                                {
                                    foundIndex = i + 1;
                                    return instruction.Remove(foundIndex, removeLength - foundIndex + 1);
                                }
                            }
                        }
                    }
                }
            }
            return instruction;
        }

        /// <summary>
        /// Removes the span from the last '[' to the first ']' and trims. "Main St [Abc]" gives
        /// "Main St". A result of three characters or fewer is upper-cased.
        /// </summary>
        private string RetrieveAbbrStreetName(string streetName)
        {
            int beginIndex = streetName.LastIndexOf("[");
            int lastIndexSignal = streetName.IndexOf("]");
            if(beginIndex >= 0 && lastIndexSignal > beginIndex)
            {
                var result = streetName.Remove(beginIndex, lastIndexSignal - beginIndex + 1).Trim();
                if(result.Length <= 3)
                {
                    result = result.ToUpper();
                }
                return result;
            }
            return streetName;
        }

        /// <summary>
        /// Builds one link per route-section entry of the direction. Each link runs from its point
        /// to the next route point, and the last one to the route's final point. A direction with
        /// no Dir produces no links, because the nullable comparison is false.
        /// </summary>
        private List<NavRouteSectionLink> GetRouteSectionLinks(Direction direction, LatLon[] directionsPoints)
        {
            var NavrouteSectionLnks = new List<NavRouteSectionLink>();
            if (direction != null)
            {
                for (int rsLinkIndex = 0; rsLinkIndex < (direction.Dir?.DrivingEventRouteSectionLinks.Length); rsLinkIndex++)
                {
                    NavRouteSectionLink navrouteSectionLnk = null;

                    uint rSPointIndex = (uint)direction.Dir.DrivingEventRouteSectionLinks[rsLinkIndex].PointIndex;

                    if (rsLinkIndex < (direction?.Dir?.DrivingEventRouteSectionLinks.Length - 1))
                    {
                        navrouteSectionLnk = new NavRouteSectionLink(
                            (int)direction.Dir.DrivingEventRouteSectionLinks[rsLinkIndex].LinkId,
                            directionsPoints[rSPointIndex],
                            directionsPoints[rSPointIndex + 1]);
                    }
                    else
                    {
                        navrouteSectionLnk = new NavRouteSectionLink(
                            (int)direction.Dir.DrivingEventRouteSectionLinks[rsLinkIndex].LinkId,
                            directionsPoints[rSPointIndex],
                            directionsPoints[directionsPoints.Length - 1]);
                    }
                    NavrouteSectionLnks.Add(navrouteSectionLnk);
                }
            }
            return NavrouteSectionLnks;
        }

        /// <summary>
        /// Sums segment lengths in radians and wraps them as a metric DistanceValue. Fewer than two
        /// points give zero.
        /// </summary>
        private DistanceValue CalculateDistance(LatLon[] points)
        {
            double rad = 0;
            for (int i = 0; i < points.Length - 1; i++)
            {
                rad += points[i].DistanceTo(points[i + 1], DistanceUnit.RADIANS);
            }
            return new DistanceValue(rad, UnitSystem.Metric);
        }

        /// <summary>
        /// Sums metres from startPoint up to endPoint, clamped to the array. A negative start gives
        /// zero.
        /// </summary>
        private double CalculateDistance(LatLon[] points, int startPoint, int endPoint) 
        {
            var result = 0.0;
            if (startPoint >= 0)
            {
                for (int i = Math.Max(0, startPoint); i < Math.Min(endPoint, points.Length - 1); ++i)
                {
                    result += points[i].DistanceTo(points[i + 1], DistanceUnit.METERS);
                }
            }
            return result;
        }

        public DistanceValue GetDistance(int startPointIndex, int endPointIndex)
        {
            double distanceRadians = GetDistanceRadians(startPointIndex, endPointIndex);
            var result = new DistanceValue(distanceRadians, UnitSystem.Metric);
            return result;
        }

        /// <summary>
        /// Reads the difference of cumulative metres and converts it to radians. An index outside
        /// the table gives zero.
        /// </summary>
        public double GetDistanceRadians(int startPointIndex, int endPointIndex)
        {
            double distance = 0;

            if (startPointIndex >= 0 && endPointIndex >= 0
                       && startPointIndex < _pointToPointTimeAndDistanceInfomation.Count
                       && endPointIndex < _pointToPointTimeAndDistanceInfomation.Count)
            {
                distance = _pointToPointTimeAndDistanceInfomation[endPointIndex].second - _pointToPointTimeAndDistanceInfomation[startPointIndex].second;
                distance = MathUtil.ConvertUnits(distance, DistanceUnit.METERS, DistanceUnit.RADIANS);
            }

            return distance;
        }

        /// <summary>
        /// Cumulative times are hundredths of a second: entries 0 and 1,250 give 12.5 seconds. An
        /// index outside the table gives zero.
        /// </summary>
        public TimeSpan GetTime(int startPointIndex, int endPointIndex)
        {
            double seconds = 0;

            if (startPointIndex >= 0 && endPointIndex >= 0
                        && startPointIndex < _pointToPointTimeAndDistanceInfomation.Count
                        && endPointIndex < _pointToPointTimeAndDistanceInfomation.Count)
            {
                seconds = (_pointToPointTimeAndDistanceInfomation[endPointIndex].first - _pointToPointTimeAndDistanceInfomation[startPointIndex].first) / 100.0;
            }

            return TimeSpan.FromSeconds(seconds);
        }

        private const string StraightTurnIconType = "straight";

        /// <summary>
        /// Name changes take their icon from the geometry at their point, movements from
        /// GetTurnType(Movement), everything else shows straight.
        /// </summary>
        protected string GetTurnType(LatLon[] routePoints, Direction direction)
        {
            if (direction is NameChangeNote namechange)
            {
                return DirectionsUtil.GetTurnTypeAtNameChangePoint(routePoints,
                    direction.Dir.directionPointIndex, direction.Dir.heading);
            }
            else if (direction is Movement movement)
            {
                return GetTurnType(movement);
            }

            return StraightTurnIconType;
        }

        /// <summary>
        /// Freeway joins get a fixed enter-left or enter-right icon. Other movements go through the
        /// categorizer with a null messages bundle.
        /// </summary>
        protected string GetTurnType(Movement movement)
        {
            if((movement.MovementType & MovementType.JoinFreeway) != 0)
            {
                return GetTurnTypeJoinFreeway(movement);
            }
            return GetTurnType(new NavigationEvent(movement, null));
        }

        /// <summary>
        /// Left wins over right when both bits are set, and neither gives straight. The decision is
        /// logged for diagnosis.
        /// </summary>
        private string GetTurnTypeJoinFreeway(Movement movement)
        {
            var result = StraightTurnIconType;
            if ((movement.MovementType & MovementType.Left) != 0)
            {
                result = "fwy_enter_l";
            }
            else if ((movement.MovementType & MovementType.Right) != 0)
            {
                result = "fwy_enter_r";
            }
            var logBuilder = new StringBuilder();
            logBuilder.AppendLine("\n------------------------------------------------------------");
            logBuilder.AppendLine("Get Turn Type for the step to join freeway");
            logBuilder.AppendLine($"Movement type: {movement.MovementType}");
            logBuilder.AppendLine($"Instruction: {movement.Instructions}");
            logBuilder.AppendLine($"Location: {movement.Location}");
            logBuilder.AppendLine($"RampExitTurnAngle: {movement.Dir.RampExitTurnAngle}");
            logBuilder.AppendLine($"Result:{result}");
            logBuilder.AppendLine("------------------------------------------------------------");
            Logger.Log(logBuilder.ToString());
            return result;
        }

        /// <summary>
        /// Departure and destination events always show straight. Others are categorized through
        /// the repository execution context, a "container" result is shown as straight, and
        /// exceptions are logged with the straight icon kept.
        /// </summary>
        protected string GetTurnType(NavigationEvent navEvent)
        {
            string imageName = StraightTurnIconType;
            if (navEvent != null)
            {
                DirectionType type = navEvent.DirectionType;
                if (!navEvent.Dir.IsDeparture
                    && type != DirectionType.Departure
                    && type != DirectionType.Destination)
                {
                    try
                    {
                        var analyse = new MovementCategorizer();
                        imageName = _repositoryExecutionContext.Execute(() => analyse.GetImageName(navEvent));
                        if (imageName == "container")
                        {
                            imageName = StraightTurnIconType;
                        }
                    } 
                    catch(Exception ex)
                    {
                        Logger.LogException(ex, LogSeverity.Error, "GetTurnType", null);
                    }
                }                
            }
            return imageName;
        }
    }
}
