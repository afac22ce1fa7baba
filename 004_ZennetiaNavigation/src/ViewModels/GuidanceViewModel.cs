/*
 * Turns navigation-manager callbacks and event-bus messages into bindable guidance state: current
 * and next maneuver text, turn icons, distances, ETA, road name, route, inferred segment and the
 * header colour near a maneuver. Manager events are moved onto the main thread through the
 * IInvoker, while turn-arrow and route changes on the InteractiveMapDelegate go through the
 * map-thread action. The constructor calls Subscribe, which attaches the handlers, registers with
 * the event bus and seeds state from the manager's current route, movements and status. Dispose
 * detaches them and Reset clears everything. Status refreshes are throttled to one per 300 ms, and
 * closeness to a maneuver is rechecked at most every two seconds and posted as
 * ClosenessToManeuverChanged.
 */
using System;
using System.ComponentModel;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Event;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Event.Navigator;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Gen;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Guidance.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.RouteReporting.NavMon;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Util;
using UnitsNet;
using Xamarin.Forms;
using static LanguageExt.Prelude;
using LanguageExt.UnsafeValueAccess;
using DistanceUnit = Zennetia.GeoBase.DistanceUnit;
using Point = Xamarin.Forms.Point;
using SpeedUnit = Zennetia.GeoBase.SpeedUnit;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// Binds the guidance screens to the navigation manager. It is built once with all its
    /// collaborators and must be disposed to detach from the manager and the event bus.
    /// </summary>
    public class GuidanceViewModel : NavigationViewModel, IDisposable
    {
        /// <summary>
        /// The chosen view is persisted as its int value under Preferences.PreferredGuidanceView,
        /// so reordering these members changes what stored values mean.
        /// </summary>
        public enum GuidanceViewType
        {
            MapView,
            SafetyView
        }
        
        /// <summary>
        /// Earliest UTC time at which UpdateNavigationStatus may refresh the derived fields again.
        /// It starts at construction time so the first status is processed, and moves 300 ms ahead
        /// after each processed status.
        /// </summary>
        private DateTime _earliestNextUpdate;
        /// <summary>
        /// Seconds that must pass between two spoken route-info messages in SpeakRouteInfoMessage;
        /// the check is strictly greater than this value.
        /// </summary>
        private const int _MINIMUM_SECONDS_BETWEEN_SPOKEN_ROUTEINFO = 60;
        /// <summary>
        /// MinValue means never spoken, so the next SpeakRouteInfoMessage call speaks at once;
        /// WhenRouteMessageIsUpdated resets it to this.
        /// </summary>
        private DateTime _routeInfoLastSpoken = DateTime.MinValue;
        private IInvoker _mainThreadInvoker;
        /// <summary>
        /// Throttle window used by UpdateNavigationStatus.
        /// </summary>
        private const int UpdateDelayMilliseconds = 300;

        /// <summary>
        /// Stays None unless the enhanced-turn setting was on at construction.
        /// </summary>
        private Option<Zennetia.Navigation.Guidance.EnhancedTurnNotificationAlerts> _enhancedTurnNotificationAlerts = None;
        /// <summary>
        /// Set by UpdateMovements when the current maneuver is at least
        /// LongRouteSegementThresholdInMeters away, so the long-segment name is shown.
        /// UpdateNavigationStatus swaps back to the normal name once the remaining distance falls
        /// to the threshold.
        /// </summary>
        private bool _isInLongRouteSegement;
        /// <summary>
        /// Runs an action on the thread that owns the map; the turn arrow and route on MapDelegate
        /// are changed through it.
        /// </summary>
        private Action<Action> _mapThreadInvoker;
        private readonly IImageSourceFactory _imageSourceFactory;
        public string RouteInfoMessage { get; private set; }
        public InteractiveMapDelegate MapDelegate { get; private set; }
        private readonly RouteDetailsViewModel _routeDetailsViewModel;
        private readonly INavigationManager _navigationManager;
        private INavAnnouncer _navAnnouncer;
        private IEventBus _eventBus;
        private IPreferenceService _preferenceService;
        private readonly Func<IFeedbackModelFactory> _funcFeedbackModelFactory;
        private readonly IColorSchemeService _colorSchemeService;
        private readonly Lazy<IRouteFeedback> _routeFeedback;
        private readonly IPlatform _platform;
        /// <summary>
        /// Last time the two-second closeness and traffic check in UpdateNavigationStatus ran;
        /// MinValue lets the first eligible status run it.
        /// </summary>
        DateTime _lastTimeDetectDistanceToManeuver = DateTime.MinValue;
        /// <summary>
        /// True while DetectApproachingManeuver last found the current maneuver under 400 m away;
        /// it drives HeaderBackground.
        /// </summary>
        private bool _closeToManeuver;
        /// <summary>
        /// Set when a navigating route arrives and cleared by the first closeness check that
        /// changes or confirms closeness, so a route that starts already close to a maneuver still
        /// posts ClosenessToManeuverChanged.
        /// </summary>
        private bool _isNewRoute;
        /// <summary>
        /// Stays as set until the next route change. It gates the automatic last-mile satellite
        /// switch, and while it is false in guidance view the satellite view is kept off.
        /// </summary>
        private bool _newRouteGenerated;
        private ITranslator _translator;
        private ITrafficManager _trafficManager;
        private ISolicitedSurveyManager _solicitedSurveyManager;
        public bool IsFeedbackSentFromGuidanceView { get; set; }
        
        //for satellite view
        private bool _isInGuidanceView;
        private bool _isSatelliteViewEnabled;
        /// <summary>
        /// Id of the last route seen by OnRouteChanged, or Guid.Empty when that route is null.
        /// </summary>
        public Guid RouteId;

        public bool IsInGuidanceView
        {
            get => _isInGuidanceView;
            set => _isInGuidanceView = value;
        }

        /// <summary>
        /// Every assignment, even of the same value, re-raises ShouldEnableToggleSatViewButton and
        /// posts SatelliteMapModeSwitchEvent with the new value.
        /// </summary>
        public bool IsSatelliteViewEnabled
        {
            get => _isSatelliteViewEnabled;
            set
            {
                SetProperty(ref _isSatelliteViewEnabled, value);
                OnPropertyChanged(nameof(ShouldEnableToggleSatViewButton));
                _eventBus.Post(new SatelliteMapModeSwitchEvent(IsSatelliteViewEnabled));
            }
        }
        
        /// <summary>
        /// Seeded from the IsMuted preference in the constructor.
        /// </summary>
        private bool _isSilent;

        private string _currentRoadName = String.Empty;

        public string CurrentRoadName
        {
            get => _currentRoadName;
            set => SetProperty(ref _currentRoadName, value);
        }

        /// <summary>
        /// The toggle is offered only while the last-mile satellite preference is on and satellite
        /// view is already active.
        /// </summary>
        public bool ShouldEnableToggleSatViewButton =>
            _preferenceService.EnableLastMileSatelliteMapView && IsSatelliteViewEnabled;

        public IImageSourceFactory ImageSourceFactory => _imageSourceFactory;

        public RouteDetailsViewModel RouteDetailsViewModel => _routeDetailsViewModel;

        /// <summary>
        /// Falls back to default(Country) when the vehicle has no nearest road.
        /// </summary>
        public Country Country =>
            _navigationManager.NavStatus.VehicleStatus.NearestRoad?.Address.Country ?? default(Country);

        /// <summary>
        /// True when sound is on and the turn icon is drawn with the palette's transparent opacity.
        /// </summary>
        public bool ShouldClick => !IsSilent && TurnIconOpacity == CurrentPalette.TurnIconTransparent;

        public bool IsTtsBusy => _navAnnouncer.IsTtsBusy();

        /// <summary>
        /// Seeded from the stored preferred guidance view in the constructor.
        /// </summary>
        private bool _inSafetyGuidance;
        /// <summary>
        /// Created eagerly so Destination can read and write its NavSite without a null check.
        /// </summary>
        private NavSiteViewModel _destinationNavSiteViewModel = new NavSiteViewModel();
        private bool _isAtDestination;
        private TimeSpan _timeRemaining;
        public const string TimeRemainingPropertyName = "TimeRemaining";
        private double _distanceRemaining;
        public const string DistanceRemainingPropertyName = "DistanceRemaining";
        public const string CurrentTurnIconNamePropertyName = "CurrentTurnIconName";
        private string _currentTurnIconName;
        public const string CurrentTurnIconSourcePropertyName = "CurrentTurnIconSource";
        private ImageSource _currentTurnIconSource;
        private string _currentStreet;
        public const string CurrentStreetPropertyName = "CurrentStreet";
        private double _currentDistance;
        public const string CurrentDistancePropertyName = "CurrentDistance";
        private INavMovementEvent _currentEvent;
        public const string CurrentEventPropertyName = "CurrentEvent";
        public const string NextTurnIconNamePropertyName = "NextTurnIconName";
        private string _nextTurnIconName;
        public const string NextTurnIconSourcePropertyName = "NextTurnIconSource";
        private ImageSource _nextTurnIconSource;
        private string _nextStreet;
        public const string NextStreetPropertyName = "NextStreet";
        private double _nextDistance;
        public const string NextDistancePropertyName = "NextDistance";
        private INavMovementEvent _nextEvent;
        public const string NextEventPropertyName = "NextEvent";
        public const string HasNextManeuverProperty = "HasNextManeuver";
        private bool _hasNextManeuver;
        public const string NavigationStatusProperty = "NavigationStatus";
        private NavigatorStatusEventArgs _navigationStatus;
        public const string RoutePropertyName = "Route";
        private RouteChangedEventArgs _route;
        public const string InferredSegmentPropertyName = "InferredSegment";
        private InferredSegmentChangedEventArgs _inferredSegment;
        public const string LoadTypeViewModelPropertyName = "LoadTypeViewModel";
        private LoadTypeViewModel _loadTypeViewModel;
        private Command _repeatArrivalNotesCommand;

        /// <summary>
        /// Each event starts with an empty handler, so the property setters can Invoke them without
        /// a null check.
        /// </summary>
        public event Action<RouteChangedEventArgs> RouteChanged = delegate { };
        public event Action<InferredSegmentChangedEventArgs> InferredSegmentChanged = delegate { };
        public event Action<INavMovementEvent> RouteSegmentChanged = delegate { };
        public event GPSUpdateEventHandler GPSUpdate = delegate { };
        public bool IsTurnIndicatorOpacityUsual = true;
        public bool _isTurnIndicatorOpacityUsual = true;
        public delegate void GPSUpdateEventHandler(Orientation orientation);

        /// <summary>
        /// All fields are assigned before Subscribe, because Subscribe and the setters it triggers
        /// use the manager, the event bus, the invokers, the palette and the map delegate.
        /// </summary>
        public GuidanceViewModel
        (
           IInvoker threadInvoker,
           LoadTypeViewModel loadTypeViewModel,
           InteractiveMapDelegate mapDelegate,
           Action<Action> mapThreadInvoker,
           IImageSourceFactory imageSourceFactory,
           RouteDetailsViewModel routeDetailsViewModel,
           INavigationManager navigationManager,
           IEventBus eventBus,
           INavAnnouncer navAnnouncer,
           IColorSchemeService colorSchemeService,
           IReactiveConcurrencyProvider concurrencyProvider,
           IPreferenceService preferenceService,
           Lazy<IRouteFeedback> routeFeedback,
           Func<IFeedbackModelFactory> funcFeedbackModelFactory,
           IPlatform platform, 
           ITranslator translator,
           ITrafficManager trafficManager,
           ISolicitedSurveyManager solicitedSurveyManager
        ) 
        {
            MapDelegate = mapDelegate;
            _earliestNextUpdate = DateTime.UtcNow;
            _mainThreadInvoker = threadInvoker;
            _mapThreadInvoker = mapThreadInvoker;
            _loadTypeViewModel = loadTypeViewModel;
            _imageSourceFactory = imageSourceFactory;
            _routeDetailsViewModel = routeDetailsViewModel;
            _navigationManager = navigationManager;
            _eventBus = eventBus;
            _navAnnouncer = navAnnouncer;
            _colorSchemeService = colorSchemeService;
            _preferenceService = preferenceService;
            _platform = platform;
            _routeFeedback = routeFeedback;
            _funcFeedbackModelFactory = funcFeedbackModelFactory;
            // The preferred view is stored as an int and cast back, defaulting to MapView when
            // nothing is stored.
            var preferredGuidanceView =
                (GuidanceViewType) Preferences.Get(Preferences.PreferredGuidanceView, (int) GuidanceViewType.MapView); 
            _isSilent = _preferenceService.Get<bool>(Preferences.IsMuted);
            _inSafetyGuidance = preferredGuidanceView == GuidanceViewType.SafetyView;
            this._translator = translator;
            _trafficManager = trafficManager;
            _solicitedSurveyManager = solicitedSurveyManager;
            // Sets the starting opacity from the current palette before any binding reads
            // TurnIconOpacity.
            SetTurnIconOpacityToUsual();

            // Attaches the manager handlers, registers on the event bus and seeds state; the
            // palette handler attached below is not yet in place during this call.
            Subscribe();
            
            // The route details view shares this palette, and the handler below keeps it in step
            // and refreshes HeaderBackground whenever the palette changes.
            _routeDetailsViewModel.CurrentPalette = CurrentPalette;
            PropertyChanged += delegate(object sender, PropertyChangedEventArgs args)
            {
                if (args.PropertyName==nameof(CurrentPalette))
                {
                    _routeDetailsViewModel.CurrentPalette = CurrentPalette;
                    OnPropertyChanged(nameof(HeaderBackground));
                }
            };

            RepeatArrivalNotesCommand = new Command(RepeatArrivalNotes);
            // Enhanced turn notifications exist only when this setting is on. The type is
            // unregistered from the bus first, as Subscribe does for this class, and the instance
            // is disposed in Dispose.
            if (_preferenceService.Get<bool>("com.zennetia.navglobal.settings.EnhancedTurnNotifs"))
            {
                _eventBus.Unregister(typeof(EnhancedTurnNotificationAlerts));
                _enhancedTurnNotificationAlerts = Some(new EnhancedTurnNotificationAlerts(this, _eventBus, _preferenceService));
            }
        }

        /// <summary>
        /// Each call builds a new feedback view model with a fresh model from the factory; the
        /// caller's action closes the feedback UI.
        /// </summary>
        public PositiveRouteFeedbackViewModel CreatePositiveRouteFeedbackViewModel(Action actionCloseRouteFeedback)
        {
            var ret = new PositiveRouteFeedbackViewModel(this, actionCloseRouteFeedback,
                _routeFeedback, _funcFeedbackModelFactory(),
                _eventBus, _navigationManager, _preferenceService, _platform);
            return ret;
        }

        public NegativeRouteFeedbackViewModel CreateNegativeRouteFeedbackViewModel(Action actionCloseRouteFeedback)
        {
            var ret = new NegativeRouteFeedbackViewModel(this, actionCloseRouteFeedback, 
                _routeFeedback, _funcFeedbackModelFactory(), _eventBus, _navigationManager, _preferenceService, _platform);
            return ret;
        }

        /// <summary>
        /// Disposes the route details view model and any enhanced-notification instance, leaves the
        /// event bus, then detaches the manager handlers and queues Reset on the main thread.
        /// </summary>
        public void Dispose()
        {
            _routeDetailsViewModel.Dispose();
            _enhancedTurnNotificationAlerts.IfSome(x=>x.Dispose());
            _eventBus.Unregister(this);
            UnsubscribeAndClear();
        }

        /// <summary>
        /// C# events keep duplicate handlers, so calling this again without UnsubscribeAndClear
        /// makes each manager event run its handler twice.
        /// </summary>
        public void Subscribe()
        {
            var navManager = _navigationManager;

            navManager.StateChanged += OnStateChanged;
            navManager.RouteChanged += OnRouteChanged;
            navManager.InferredSegmentChanged += OnInferredSegmentChanged;
            navManager.MovementListChanged += UpdateMovements;
            navManager.NavStatusChanged += UpdateNavigationStatus;
            PropertyChanged += OnPropertiesChanged;

            // The bus is asked to drop registrations of this type before this instance registers
            // itself.
            _eventBus.Unregister(typeof(GuidanceViewModel));
            _eventBus.Register(this);

            //Might need to do this on different thread
            UpdateRoutePath(Route);

            // Seeds the current and next maneuver from the manager's present list; UpdateMovements
            // ignores a null list.
            UpdateMovements(navManager.GetMovementList());

            // A status is seeded only when the manager already has one, and UpdateNavigationStatus
            // still drops it unless its route is generated.
            if (navManager.NavStatus != null)
            {
                UpdateNavigationStatus(new NavigatorStatusEventArgs(navManager.State, navManager.NavStatus, None));
            }
        }

        /// <summary>
        /// Detaches the same handlers Subscribe attached, then clears all displayed state on the
        /// main thread, since Reset raises property changes for bound views.
        /// </summary>
        private void UnsubscribeAndClear()
        {
            var navManager = _navigationManager;

            navManager.RouteChanged -= OnRouteChanged;
            navManager.MovementListChanged -= UpdateMovements;
            navManager.NavStatusChanged -= UpdateNavigationStatus;
            navManager.InferredSegmentChanged -= OnInferredSegmentChanged;
            navManager.StateChanged -= OnStateChanged;
            PropertyChanged -= OnPropertiesChanged;

            _mainThreadInvoker.Run(() => { Reset(); }, LogSeverity.Warning);
        }

        private void OnPropertiesChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.CurrentPalette):
                    UpdateTurnIcons();
                    break;
            }
        }

        /// <summary>
        /// Stopped state changes are ignored entirely, so State keeps its previous value.
        /// Calculating clears both maneuvers before State is set, so no stale maneuver shows during
        /// recalculation.
        /// </summary>
        protected void OnStateChanged(StateChangedEventArgs stateChangedEventArgs)
        {
            var tempState = stateChangedEventArgs.State;
            if (tempState == Guidance.NavigatorStateAutomata.State.Stopped) return;
            _mainThreadInvoker.Run(() =>
            {
                if (tempState == NavigatorStateAutomata.State.Calculating)
                {
                    NextEvent = null;
                    CurrentEvent = null;
                }
                State = stateChangedEventArgs;
            }, LogSeverity.Warning);
        }
        
        /// <summary>
        /// Runs entirely on the main thread. It fills the current and then the next maneuver
        /// fields, resets and recomputes closeness, logs maneuvers that lack an icon and reports
        /// the segment to traffic management.
        /// </summary>
        private void UpdateMovements(NavMovementList events)
        {
            if (events == null)
            {
                return;
            }
            
            _mainThreadInvoker.Run(() =>
            {
                // Cleared first so that a list with no current event never keeps the long-segment
                // naming.
                _isInLongRouteSegement = false;
                CurrentEvent = events.CurrentMovementEvent;

                if (CurrentEvent == null)
                {
                    _mapThreadInvoker(() =>
                    {
                        MapDelegate.TurnArrow = LatLon.Empty;
                    });
                    CurrentTurnIconName = string.Empty;
                    CurrentStreet = string.Empty;
                    CurrentDistance = 0.0;
                }
                else
                { 
                    // Example: with a threshold of 5000 m and 6200 m left, the segment is long and
                    // the long-segment name is shown. UpdateNavigationStatus restores the normal
                    // name once 5000 m or less remain.
                    var remainingDistanceCurrentMovement = CurrentEvent.GetRemainingDistance(DistanceUnit.METERS);
                    var isLongRouteSegment = remainingDistanceCurrentMovement >=
                                             _preferenceService.LongRouteSegementThresholdInMeters;
                    _isInLongRouteSegement = isLongRouteSegment;
                    _mapThreadInvoker(() =>
                    {
                        // The arrow is placed only once the map holds a route path.
                        if (MapDelegate.RoutePath.Count > 0)
                        {
                            MapDelegate.TurnArrow = events.CurrentMovementEvent.Direction.Location;
                        }
                    });
                    CurrentTurnIconName = GetTurnIconName(CurrentEvent, true);
                    CurrentDistance = CurrentEvent.RemainingDistanceInRadians;
                    CurrentStreet = MovementName(CurrentEvent, isLongRouteSegment);
                    // For a departure with a heading, the street gets the translated and-head
                    // phrase appended, as ParseStreet shows.
                    CurrentStreet = ParseStreet(CurrentStreet,
                        RoadNameFormatter.GetHighwayName(CurrentEvent.Direction),
                        CurrentEvent.Direction);
                }

                NextEvent = events.NextMovementEvent;

                if (NextEvent == null)
                {
                    NextTurnIconName = string.Empty;
                    NextStreet = string.Empty;
                    NextDistance = 0.0;
                }
                else
                {
                    NextTurnIconName = GetTurnIconName(NextEvent, true);
                    NextDistance = NextEvent.RemainingDistanceInRadians;
                    NextStreet = MovementName(NextEvent, false);
                    NextStreet = ParseStreet(NextStreet,
                        RoadNameFormatter.GetHighwayName(events.NextMovementEvent.Direction),
                        events.NextMovementEvent.Direction);
                }

                //Update close to maneuver state/palette
                StopEnhancedTurnNotification(); //Stopping it in case of ongoing close to maneuver
                // Closeness is first forced to false and posted, so DetectApproachingManeuver sees
                // a change and reposts true if the new current maneuver is still under 400 m away.
                // Outside guidance view it stays false.
                if (_isInGuidanceView)
                    DetectApproachingManeuver(CurrentEvent, NextEvent);

                if (string.IsNullOrWhiteSpace(CurrentTurnIconName) && !string.IsNullOrWhiteSpace(CurrentStreet))
                    Logger.Log($"Not turn icon for {CurrentStreet}");
                if (string.IsNullOrWhiteSpace(NextTurnIconName) && !string.IsNullOrWhiteSpace(NextStreet))
                    Logger.Log($"Not turn icon for {NextStreet}");
                
                //Traffic things...
                if (string.IsNullOrEmpty(CurrentStreet))
                {
                    // An empty current street, which includes the case of no current event, tells
                    // traffic management that routing has stopped.
                    _trafficManager?.OnRoutingStopped();
                }
                else if (CurrentEvent != null)
                {
                    // Otherwise the segment's names, remaining metres and remaining time are
                    // forwarded.
                    _trafficManager?.RouteSegmentChanged(
                        CurrentStreet,
                        NextStreet, 
                        CurrentEvent.GetRemainingDistance(DistanceUnit.METERS),
                        CurrentEvent.RemainingTime
                    );
                }
            }, LogSeverity.Warning);
        }

        /// <summary>
        /// Example: "Main St" on a departure with a heading becomes "Main St", a space, the
        /// translations of word/and and word/head, and the heading string, separated by spaces. A
        /// non-departure, a null direction or an empty heading returns the name unchanged.
        /// </summary>
        private string ParseStreet(string streetName, string nextRoadName, NavDirection navDirection)
        {

            if (navDirection != null && navDirection.IsDeparture && navDirection.HeadingString.Length > 0)
            {
                streetName = streetName + " " + _translator.Translate("word/and") + " " + _translator.Translate("word/head") + " " + navDirection.HeadingString;
            }

            return streetName;
        }

        /// <summary>
        /// Rebuilds both icon names against the current palette; it runs when the palette changes.
        /// </summary>
        private void UpdateTurnIcons()
        {
            CurrentTurnIconName = GetTurnIconName(CurrentEvent, true);
            NextTurnIconName = GetTurnIconName(NextEvent, false);
        }
        /// <summary>
        /// Returns the generated icon name for the palette foreground, with the next maneuver's
        /// foreground alpha scaled by 0.85. A null event, or one with no generated icons, gives an
        /// empty name, which clears the icon source.
        /// </summary>
        private string GetTurnIconName(INavMovementEvent movmentEvt, bool isCurrent)
        {
            if (movmentEvt != null)
            {
                var mergedIcons =
                    new TurnIconNameGenerator().Generate(movmentEvt);
                if (mergedIcons != null)
                {
                    var foreground = isCurrent
                        ? CurrentPalette.MajorViewForeground
                        : CurrentPalette.MajorViewForeground.MultiplyAlpha(0.85);
                    return mergedIcons.GetNameForForeground(foreground);
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// All on the main thread: stores the route, derives RouteId and the new-route flags,
        /// clears the turn arrow and closeness, and for a non-empty route notifies survey and
        /// traffic management.
        /// </summary>
        private void OnRouteChanged(RouteChangedEventArgs route)
        {
            _mainThreadInvoker.Run(() =>
            {
//We will get 2 route changed event after ending navigation without confirmation dialog showing up
//Log may be INSUFFICIENT_ROUTE_SEGMENT in that case
                Logger.Log("Route changed...");
                Route = route;
                // A null route, like the empty one, has no id and is not navigating.
                RouteId = Route?.RouteId ?? Guid.Empty;
                // Only a navigating route counts as new. It arms both the one-time closeness post
                // and the last-mile satellite switch.
                _isNewRoute = Route?.IsNavigating ?? false;
                _newRouteGenerated = _isNewRoute;
                _mapThreadInvoker(() => { MapDelegate.TurnArrow = LatLon.Empty; });

                StopEnhancedTurnNotification();
                if (route != null && !route.IsEmpty())
                {
                    _solicitedSurveyManager?.OnRouteGenerated();
                    // ValueUnsafe reads the options without a check, so this relies on a non-empty
                    // route carrying its start geocode, destination and directions. The start is
                    // given as the first of its address names.
                    _trafficManager?.OnRouteGenerated(route.StartAddressGeocodeFull.ValueUnsafe().Address.Names[0],
                        route.Destination.ValueUnsafe().Address, route.TotalDistance / 100, route.TotalTime,
                        route.Diections.ValueUnsafe().Count);
                }
            }, LogSeverity.Warning);
        }

        /// <summary>
        /// A null route leaves the map route as it is; the arrow is cleared either way.
        /// </summary>
        private void UpdateRoutePath(RouteChangedEventArgs route)
        {
            _mapThreadInvoker(() =>
            {
                if (route != null)
                {
                    MapDelegate.Route = route;
                }
                MapDelegate.TurnArrow = LatLon.Empty;
            });
        }

        /// <summary>
        /// Unlike the other manager handlers, this sets InferredSegment on the map thread, so
        /// InferredSegmentChanged and the property notification are raised there too.
        /// </summary>
        private void OnInferredSegmentChanged(InferredSegmentChangedEventArgs inferredSegment)
        {
            _mapThreadInvoker(() =>
            {
                InferredSegment = inferredSegment;
            });
        }


        /// <summary>
        /// A status without a generated route is dropped before reaching the main thread. There,
        /// NavigationStatus is stored for every status, but the rest runs only once the 300 ms
        /// window has passed. With a run at t=0, a status at t=0.1 s only updates NavigationStatus
        /// and one at t=0.35 s runs fully.
        /// </summary>
        private void UpdateNavigationStatus(NavigatorStatusEventArgs status)
        {
            // Throttle UI updates, since they can be fired at irregular intervals from multiple threads.
            if (status == null || !status.IsRouteGenerated) return;

            _mainThreadInvoker.Run(() =>
            {
                NavigationStatus = status;
                var now = DateTime.UtcNow;
                if (now < _earliestNextUpdate) return;

                // The road name prefers a highway name as ParseAddress builds it. It is reassigned
                // only when it differs ignoring case, and cleared when no nearest-road address is
                // known.
                if (NavigationStatus?.VehicleStatus?.NearestRoad?.Address !=null)
                {
                    var address = NavigationStatus.VehicleStatus.NearestRoad.Address;
                    string parsedAddress = ParseAddress(address);
                    // With a null direction, ParseStreet returns the name unchanged.
                    parsedAddress = ParseStreet(parsedAddress, "", null);
                    
                    if (!String.Equals(CurrentRoadName, parsedAddress, StringComparison.OrdinalIgnoreCase))
                    {
                        CurrentRoadName = parsedAddress;
                    }
                }
                else
                {
                    CurrentRoadName = string.Empty;
                }
                // The next full refresh is allowed 300 ms from now.
                _earliestNextUpdate = now + TimeSpan.FromMilliseconds(UpdateDelayMilliseconds);
                TimeRemaining = status.EtaTime;
                DistanceRemaining = status.EtaDistanceRadians;
                CurrentDistance = status.CurrentDistanceRadians;
                NextDistance = status.NextDistanceRadians;
                // Raised on the main thread with the vehicle's location and heading.
                GPSUpdate(new Orientation(status.VehicleStatus.Location, status.VehicleStatus.Heading));
                var distanceRemainingInMeter = MathUtil.DistToUnits(DistanceRemaining, DistanceUnit.METERS);
                
                // A long segment shown with its long-segment name switches to the regular name
                // once CurrentDistance, converted to metres, is at or below the threshold.
                if (_isInLongRouteSegement)
                {
                    var currentRadians = MathUtil.DistToUnits(CurrentDistance, DistanceUnit.METERS);
                    if (currentRadians <= _preferenceService.LongRouteSegementThresholdInMeters)
                    {
                        CurrentStreet = MovementName(CurrentEvent, false);
                    }
                }

                // The automatic satellite switch needs the preference on, satellite view not yet
                // active, the destination closer than the last-mile threshold but not reached,
                // guidance on screen and a route that arrived while navigating. It turns satellite
                // on only while the network is connected.
                if (_preferenceService.EnableLastMileSatelliteMapView && !IsSatelliteViewEnabled 
                                                                      && distanceRemainingInMeter > 0
                                                                      && distanceRemainingInMeter <
                                                                      _preferenceService.LastMileSatelliteViewThresholdInMeters
                                                                      && _isInGuidanceView && _newRouteGenerated)
                {
                    if (NetworkStatusMonitor.IsConnected && !IsSatelliteViewEnabled)
                    {
                        IsSatelliteViewEnabled = true;
                    } else if (!NetworkStatusMonitor.IsConnected && IsSatelliteViewEnabled)
                    {
                        IsSatelliteViewEnabled = false;
                    }
                }

                // In guidance view without a newly generated navigating route, satellite view is
                // forced off on every processed status.
                if (_preferenceService.EnableLastMileSatelliteMapView 
                    && _isInGuidanceView && !_newRouteGenerated)
                {
                    IsSatelliteViewEnabled = false;
                }
                
                // Closeness and traffic status are refreshed at most every two seconds, and not
                // while the current maneuver is the departure.
                if (_isInGuidanceView 
                    && CurrentEvent != null 
                    && CurrentEvent.Direction != null
                    && !CurrentEvent.Direction.IsDeparture)
                {
                    if ((now - _lastTimeDetectDistanceToManeuver).TotalSeconds >= 2)
                    {
                        _lastTimeDetectDistanceToManeuver = now;
                        DetectApproachingManeuver(CurrentEvent, NextEvent);
                        
                        // A speed limit with an unknown unit is reported as 0 mph; the vehicle
                        // speed is converted from its own unit.
                        double currentSpeedInMilesPerHour = status.VehicleStatus.SpeedLimitUnit == SpeedUnit.Unknown ? 0 : 
                            MathUtil.ConvertUnits(status.VehicleStatus.SpeedLimit, status.VehicleStatus.SpeedLimitUnit, SpeedUnit.MilesPerHour);
                        double currentVehicleSpeedInMilePerHour = MathUtil.ConvertUnits(status.VehicleStatus.VehicleSpeed, status.VehicleStatus.VehicleSpeedUnit, SpeedUnit.MilesPerHour);
                        
                        // These repeat the assignments above from the same status.
                        DistanceRemaining = status.EtaDistanceRadians;
                        CurrentDistance = status.CurrentDistanceRadians;
                        double distanceRemainingToDestinationInMeter = MathUtil.DistToUnits(DistanceRemaining, DistanceUnit.METERS);
                        double distanceRemainingToCurrentRoadInMeter = MathUtil.DistToUnits(CurrentDistance, DistanceUnit.METERS);
                        double currentEventDistance = CurrentEvent.Direction.Distance.Value;
                        
                        _trafficManager?.UpdateStatus(currentSpeedInMilesPerHour, currentVehicleSpeedInMilePerHour, 
                            distanceRemainingToDestinationInMeter, status.EtaTime, currentEventDistance, 
                            CurrentEvent.GetRemainingDistance(DistanceUnit.METERS), CurrentEvent.RemainingTime);
                    }
                }
            }, LogSeverity.Warning);
        }

        /// <summary>
        /// Returns the first highway-named entry in ExtendedNameInfo. It is returned alone when it
        /// matches PrimaryName ignoring case; otherwise the two are joined as highway/primary, so
        /// "I-5" and "Main St" give "I-5/Main St". Without a highway entry the primary name is
        /// returned.
        /// </summary>
        private string ParseAddress(Zennetia.GeoBase.Address address)
        {
            for (int index = 0; index < address.ExtendedNameInfo.Length; index++)
            {
                if (address.ExtendedNameInfo[index].IsHighwayName)
                {
                    if (String.Equals(address.ExtendedNameInfo[index].Name, address.PrimaryName, StringComparison.OrdinalIgnoreCase))
                    {
                        return address.ExtendedNameInfo[index].Name;
                    }
                    else {
                        return address.ExtendedNameInfo[index].Name + "/" + address.PrimaryName;
                    }
                }
            }
        
            return address.PrimaryName;
        }

        /// <summary>
        /// Event-bus handler; marks arrival so the view can show it.
        /// </summary>
        [Handle]
        public void WhenArrived(Arrived args)
        {
            IsAtDestination = true;
        }

        /// <summary>
        /// A new calculation clears the arrival flag and tells traffic management.
        /// </summary>
        [Handle]
        public void WhenRouteCalculating(Zennetia.Navigation.Event.RouteCalculating args)
        {
            IsAtDestination = false;
            _trafficManager?.OnCalculateRoute();
        }

        /// <summary>
        /// A message without content clears RouteInfoMessage. Any new message resets the
        /// last-spoken time so it can be spoken at once.
        /// </summary>
        [Handle]
        public void WhenRouteMessageIsUpdated(Zennetia.Navigation.Event.RouteInfoAvailable args)
        {
            RouteInfoMessage = args.HasContent ?_translator.Translate(args.RouteInfoMessageKey): String.Empty;
            _routeInfoLastSpoken = DateTime.MinValue;
        }

        /// <summary>
        /// Speaks at most once per 60 s. After speaking at t=0, a call at t=45 s stays silent
        /// because 45 is not over 60, while one at t=61 s speaks and restarts the window.
        /// </summary>
        public void SpeakRouteInfoMessage()
        {
            if (!string.IsNullOrWhiteSpace(RouteInfoMessage) && (DateTime.UtcNow - _routeInfoLastSpoken).TotalSeconds > _MINIMUM_SECONDS_BETWEEN_SPOKEN_ROUTEINFO)
            {
                _navAnnouncer?.Say(RouteInfoMessage);
                _routeInfoLastSpoken = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// An arrival shows the destination's first line when a destination is set. Other maneuvers
        /// use the long-segment name only when it is asked for and non-blank. An empty result falls
        /// back to the translated unnamed-street phrase, and navEvent itself must not be null.
        /// </summary>
        private string MovementName(INavMovementEvent navEvent, bool isLongRouteSegment = false)
        {
            string movementName = string.Empty;

            if (navEvent.Direction != null)
            {
                if (navEvent.Direction.IsArrival)
                {
                    _navigationManager.Destination.IfSome(x => movementName = x.FirstLine);
                }
                else
                {
                    movementName = isLongRouteSegment
                        && !string.IsNullOrWhiteSpace(navEvent.Direction.NavMovementNameLongSegment) ?
                            navEvent.Direction.NavMovementNameLongSegment : navEvent.Direction.NavMovementName;//General way to get movement name
                }

                if (!String.IsNullOrEmpty(movementName)){
                    return movementName;
                }
                 
                return _translator.Translate("phrase/unnamed_street"); 
            }
            
            // Without a direction there is no name either, so the unnamed-street phrase is used.
            return _translator.Translate("phrase/unnamed_street");
        }

        /// <summary>
        /// The setter persists the mute state under the IsMuted key through the callback given to
        /// SetProperty.
        /// </summary>
        public bool IsSilent
        {
            get { return _isSilent; }
            set {
                SetProperty(ref _isSilent, value, Preferences.IsMuted, () => {
                    _preferenceService.Set(Preferences.IsMuted, value);
                }); }
        }

        /// <summary>
        /// Every set writes the preferred view to Preferences, so the next construction restores
        /// it; no property change is raised.
        /// </summary>
        public bool InSafetyGuidance
        {

            get { return _inSafetyGuidance; }
            set
            {
                _inSafetyGuidance = value;

                Preferences.Set(Preferences.PreferredGuidanceView, _inSafetyGuidance?(int)GuidanceViewType.SafetyView:(int)GuidanceViewType.MapView);
            }
        }

        public NavSiteViewModel DestinationNavSiteViewModel
        {
            get { return _destinationNavSiteViewModel; }
        }

        /// <summary>
        /// Reads and writes through the destination NavSiteViewModel.
        /// </summary>
        public Zennetia.Navigation.Guidance.NavSite Destination
        {
            get { return _destinationNavSiteViewModel.NavSite; }
            set { _destinationNavSiteViewModel.NavSite = value; }
        }

        public bool IsAtDestination
        {
            get { return _isAtDestination; }
            set { SetProperty(ref _isAtDestination, value); }
        }

        public TimeSpan TimeRemaining
        {
            get { return _timeRemaining; }
            set { SetProperty(ref _timeRemaining, value, TimeRemainingPropertyName); }
        }

        public double DistanceRemaining
        {
            get { return _distanceRemaining; }
            set { SetProperty(ref _distanceRemaining, value, DistanceRemainingPropertyName); }
        }

        /// <summary>
        /// The image source is rebuilt only when the name changes; a blank name sets a default
        /// image source.
        /// </summary>
        public string CurrentTurnIconName
        {
            get { return _currentTurnIconName; }
            set
            {
                if (_currentTurnIconName != value)
                {
                    SetProperty(ref _currentTurnIconName, value, CurrentTurnIconNamePropertyName);
                    CurrentTurnIconSource = String.IsNullOrWhiteSpace(value) ? default(ImageSource) : _imageSourceFactory.GetImageSource(value);

                }
            }
        }

        public ImageSource CurrentTurnIconSource
        {
            get { return _currentTurnIconSource; }
            set { SetProperty(ref _currentTurnIconSource, value, CurrentTurnIconSourcePropertyName); }
        }

        /// <summary>
        /// The getter trims, so the emptiness checks and the traffic report see the trimmed name;
        /// null stays null.
        /// </summary>
        public string CurrentStreet
        {
            get { return _currentStreet==null?_currentStreet:_currentStreet.Trim(); }
            set { SetProperty(ref _currentStreet, value, CurrentStreetPropertyName); }
        }

        public double CurrentDistance
        {
            get { return _currentDistance; }
            set { SetProperty(ref _currentDistance, value, CurrentDistancePropertyName); }
        }

        /// <summary>
        /// Each assignment, even a repeated one, is also pushed to MapDelegate.CurrentEvent and
        /// raised through RouteSegmentChanged on the calling thread.
        /// </summary>
        public INavMovementEvent CurrentEvent
        {
            get { return _currentEvent; }
            set
            {
                SetProperty(ref _currentEvent, value, CurrentEventPropertyName);
                MapDelegate.CurrentEvent = value;
                RouteSegmentChanged.Invoke(value);
            }
        }

        /// <summary>
        /// The name is stored without its own change notification. Bindings follow
        /// NextTurnIconSource, which is rebuilt only when the name changes.
        /// </summary>
        public string NextTurnIconName
        {
            get { return _nextTurnIconName; }
            set
            {
                if (_nextTurnIconName != value)
                {
                    _nextTurnIconName = value;
                    NextTurnIconSource = string.IsNullOrWhiteSpace(value) ? String.Empty : _imageSourceFactory.GetImageSource(value);
                }
            }
        }

        public ImageSource NextTurnIconSource
        {
            get { return _nextTurnIconSource; }
            set { SetProperty(ref _nextTurnIconSource, value, NextTurnIconSourcePropertyName); }
        }

        public string NextStreet
        {
            get { return _nextStreet == null?_nextStreet:_nextStreet.Trim(); }
            set { SetProperty(ref _nextStreet, value, NextStreetPropertyName); }
        }

        public double NextDistance
        {
            get { return _nextDistance; }
            set { SetProperty(ref _nextDistance, value, NextDistancePropertyName); }
        }

        /// <summary>
        /// HasNextManeuver follows every assignment, and it feeds the closeness value posted by
        /// DetectApproachingManeuver.
        /// </summary>
        public INavMovementEvent NextEvent
        {
            get { return _nextEvent; }
            set
            {
                SetProperty(ref _nextEvent, value, NextEventPropertyName);
                HasNextManeuver = _nextEvent != null;
            }
        }

        public bool HasNextManeuver
        {
            get { return _hasNextManeuver; }
            set { SetProperty(ref _hasNextManeuver, value, HasNextManeuverProperty); }
        }
       
        public NavigatorStatusEventArgs NavigationStatus
        {
            get { return _navigationStatus; }
            set { SetProperty(ref _navigationStatus, value, NavigationStatusProperty); }
        }

        /// <summary>
        /// Every assignment also raises RouteChanged with the new value, including null from
        /// ClearRoutePath.
        /// </summary>
        public RouteChangedEventArgs Route
        {
            get { return _route; }
            set
            {
                SetProperty(ref _route, value, RoutePropertyName);
                RouteChanged.Invoke(value);
            }
        }

        public InferredSegmentChangedEventArgs InferredSegment
        {
            get { return _inferredSegment; }
            set
            {
                SetProperty(ref _inferredSegment, value, InferredSegmentPropertyName);
                InferredSegmentChanged.Invoke(_inferredSegment);
            }
        }

        public LoadTypeViewModel LoadTypeViewModel
        {
            get { return _loadTypeViewModel; }
            set { SetProperty(ref _loadTypeViewModel, value, LoadTypeViewModelPropertyName); }
        }

        public Command RepeatArrivalNotesCommand
        {
            get { return _repeatArrivalNotesCommand; }
            set { SetProperty(ref _repeatArrivalNotesCommand, value); }
        }

        #region Reset

        /// <summary>
        /// Runs the base reset, then clears the status, both maneuvers, the route, the inferred
        /// segment and the turn arrow. Clearing CurrentEvent and Route also raises
        /// RouteSegmentChanged and RouteChanged with null.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();
            NavigationStatus = null;
            ClearMovementInfo();
            ClearRoutePath();
            _mapThreadInvoker(() => { MapDelegate.TurnArrow = LatLon.Empty; });
        }

        private void ClearMovementInfo()
        {
            CurrentEvent = null;
            CurrentTurnIconName = String.Empty;
            CurrentStreet = String.Empty;
            CurrentDistance = 0.0;

            NextEvent = null;
            NextTurnIconName = String.Empty;
            NextStreet = String.Empty;
            NextDistance = 0.0;
        }

        private void ClearRoutePath()
        {
            Route = null;
            InferredSegment = null;
        }

        #endregion

        /// <summary>
        /// Reads the destination's arrival notes aloud when a destination is set.
        /// </summary>
        private void RepeatArrivalNotes()
        {
            if (Destination != null)
            {
                _navAnnouncer?.Say(Destination.ArrivalNotes);
            }
        }

        /// <summary>
        /// Uses the visual turn notification colour only while enhanced turn notifications are
        /// enabled and the vehicle is close to a maneuver. It is re-read when palette or closeness
        /// changes raise it.
        /// </summary>
        public Color HeaderBackground
        {
            get
            {
                if (_preferenceService.EnhancedTurnNotifs && _closeToManeuver)
                {
                    return CurrentPalette.VisualTurnNotificationBackground;
                }

                return CurrentPalette.NavigationBarBackground;
            }
        }
        
        
        
        /// <summary>
        /// Gives the opacity that a tap should switch to: transparent unless the icon is already
        /// transparent, and otherwise the palette's usual opacity.
        /// </summary>
        public double ToggleTurnIconOpacity
        {
            get
            {
                if (this.TurnIconOpacity != CurrentPalette.TurnIconTransparent)
                {
                    return CurrentPalette.TurnIconTransparent;
                }

                return CurrentPalette.TurnIconOpacity;
            }
        }
        
        private double _turnIconOpacity;
        public double TurnIconOpacity
        {
            get => _turnIconOpacity;
            set => SetProperty(ref _turnIconOpacity, value);
        }
        
        /// <summary>
        /// Closeness means under 400 m to the current maneuver, with both events present. Going
        /// from 420 m to 350 m left flips it to true, refreshes HeaderBackground and posts
        /// ClosenessToManeuverChanged(true) when a next maneuver exists. Without both events, a set
        /// flag is cleared and false is posted.
        /// </summary>
        public void DetectApproachingManeuver(INavMovementEvent currentMovementEvent, INavMovementEvent nextMovementEvent)
        {
            if (currentMovementEvent != null && nextMovementEvent != null)
            {
                var isCloseToManeuver = currentMovementEvent.GetRemainingDistance(DistanceUnit.METERS) < 400;
                if (_closeToManeuver != isCloseToManeuver)
                {
                    if (_isNewRoute)
                    {
                        _isNewRoute = false;
                    }

                    _closeToManeuver = isCloseToManeuver;
                    OnPropertyChanged(nameof(HeaderBackground));
                    _eventBus.Post(
                        new ClosenessToManeuverChanged(_closeToManeuver && HasNextManeuver));
                }
                else if (_isNewRoute && _closeToManeuver)
                {
                    // A new route that starts already close posts once more, since no change was
                    // seen to trigger it.
                    _isNewRoute = false;
                    _eventBus.Post(new ClosenessToManeuverChanged(_closeToManeuver && HasNextManeuver));
                    OnPropertyChanged(nameof(HeaderBackground));
                }
            }
            else if (_closeToManeuver)
            {
                _closeToManeuver = false;
                _eventBus.Post(new ClosenessToManeuverChanged(false));
            }
        }

        /// <summary>
        /// Restores the opacity from the current palette.
        /// </summary>
        public void SetTurnIconOpacityToUsual()
        {
            this.TurnIconOpacity = CurrentPalette.TurnIconOpacity;
        }

        /// <summary>
        /// Posts false and refreshes the header on every call, even when closeness was already
        /// false.
        /// </summary>
        public void StopEnhancedTurnNotification()
        {
            _closeToManeuver = false;
            _eventBus.Post(new ClosenessToManeuverChanged(false));
            OnPropertyChanged(nameof(HeaderBackground));
        }

        /// <summary>
        /// Entering guidance view also turns satellite view off, which posts the mode-switch event.
        /// </summary>
        [Handle]
        public void Handle(GuidanceStarted evt)
        {
            _isInGuidanceView = true;
            IsSatelliteViewEnabled = false;
        }

        /// <summary>
        /// Leaving guidance view stops closeness detection and the satellite switching in
        /// UpdateMovements and UpdateNavigationStatus.
        /// </summary>
        [Handle]
        public void Handle(GuidanceComplete evt)
        {
            _isInGuidanceView = false;
        }
    }
}
