/*
 * Drives a native map (World) from an InteractiveMapDelegate and shows the result as a
 * Xamarin.Forms view. When IsRendering turns on, it calls Update and starts a timer.
 * ScheduleUpdteMap posts EvtUpdateMap on the event bus, and the handler for that event calls
 * Update again. Each Update runs on the main thread: PerformUpdate first runs the actions queued
 * by Invoke, then pushes camera state through the delegate and redraws the route. After that,
 * ManageTraffic throttles the smart traffic rule and the traffic overlay. Style flags rebuild the
 * style URL, and zoom, pinch and pan gestures refresh the turn arrow and traffic.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Mapping;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Extensions;
using Zennetia.Navigation.Extensions.Log;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Mapping.Annotations;
using Zennetia.Navigation.Mapping.Event;
using Zennetia.Navigation.Util;
using Xamarin.Forms;
using IMap = Zennetia.Navigation.Mapping.IMap;
using LanguageExt.UnsafeValueAccess;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Zennetia.Navigation.Views
{
    public partial class MapboxMap : View, IMap, IDisposable
    {
        /// <summary>
        /// Camera and vehicle state are stored as bindable properties so bindings can observe them.
        /// PerformUpdate writes most of them through their private setters.
        /// </summary>
        public static readonly BindableProperty CenterProperty =
            BindableProperty.Create("Center", typeof(LatLon), typeof(MapboxMap));

        public static readonly BindableProperty VehicleLocationProperty =
            BindableProperty.Create("VehicleLocation", typeof(LatLon), typeof(MapboxMap));

        public static readonly BindableProperty AltitudeProperty =
            BindableProperty.Create("Altitude", typeof(double), typeof(MapboxMap));

        public static readonly BindableProperty TiltProperty = BindableProperty.Create("Tilt", typeof(double), typeof(MapboxMap));

        public static readonly BindableProperty HeadingProperty = BindableProperty.Create("Heading", typeof(double), typeof(MapboxMap));

        public static readonly BindableProperty VehicleHeadingProperty =
            BindableProperty.Create("VehicleHeading", typeof(double), typeof(MapboxMap));

        /// <summary>
        /// Defaults to true, so a new map accepts interaction unless a binding turns it off.
        /// </summary>
        public static readonly BindableProperty IsInteractiveProperty =
            BindableProperty.Create("IsInteractive", typeof(bool), typeof(MapboxMap), true);

        /// <summary>
        /// The empty default is replaced in the constructor by the URL that GetStyleUrl builds from
        /// the current flags.
        /// </summary>
        public static readonly BindableProperty StyleUrlProperty = BindableProperty.Create("StyleUrl", typeof(string), typeof(MapboxMap), string.Empty);
        private readonly IColorSchemeService _colorSchemeService;
        /// <summary>
        /// ScheduleUpdteMap posts this single instance every time instead of allocating a new
        /// event.
        /// </summary>
        private readonly EvtUpdateMap _eventUpdateMap = new EvtUpdateMap();
        private readonly IEventBus _eventBus;
        private readonly InteractiveMapDelegate _mapDelegate;
        private readonly IMapResourceManager _mapResourceManager;
        private readonly IInvoker _mainThreadInvoker;
        private readonly IPreferenceService _preferenceService;
        private readonly TimeSpan _timeSpanUpdateMap = TimeSpan.FromMilliseconds(300);

        /// <summary>
        /// Serialises reads and writes of the StyleUrl bindable value, which UpdateMapStyle and the
        /// constructor both set.
        /// </summary>
        private object _lockStyleUrl = new object();

        private bool _isDisposed;
        /// <summary>
        /// The turn arrow is drawn only while the zoom level lies in the inclusive range 14 to 20.
        /// </summary>
        private readonly int UpperZoomLevelLimitToShowTurnArrow = 20;
        private readonly int LowerZoomLevelLimitToShowTurnArrow = 14;
        /// <summary>
        /// Both timestamps start at MinValue, so the first ManageTraffic pass runs at once.
        /// Gestures and zoom calls reset the first one to MinValue to force the smart traffic rule
        /// on the next update.
        /// </summary>
        private DateTime _lastTimeCheckTrafficStatus = DateTime.MinValue;
        private DateTime _lastTimeUpdatedTraffic = DateTime.MinValue;
        /// <summary>
        /// These are throttle intervals in seconds, compared against the two timestamps above in
        /// ManageTraffic.
        /// </summary>
        private int IntervalSecondsApplySmartTrafficRule = 5;
        private int IntervalSecondsUpdteTrafficAlongRoute = 5;
        /// <summary>
        /// Volatile because the setter can run on any thread, while Update reads the flag inside a
        /// main-thread callback.
        /// </summary>
        private volatile bool _isRendering;
        private bool _isNightMode;
        private bool _isSatelliteMode;
        private bool _isTrafficEnabled = true;
        private bool _ShouldShowFastTraffic = true; //This is for parameter TrafficStyleEvent
        /// <summary>
        /// Holds the exact list reference last drawn as the route. PerformUpdate compares it by
        /// reference with Delegate.RoutePath to decide whether to rebuild.
        /// </summary>
        private LanguageExt.Option<IList<LatLon>> _routePath;
        private LanguageExt.Option<System.Timers.Timer> _timer;
        /// <summary>
        /// True only while PerformUpdate and ManageTraffic run, so timer ticks skip posting another
        /// update.
        /// </summary>
        private bool _isBusy;
        private readonly object _taskLock = new object();
        /// <summary>
        /// Actions queued by Invoke. PerformUpdate swaps this list out and runs them at the start
        /// of the next update.
        /// </summary>
        private List<Action> _tasks = new List<Action>();
        /// <summary>
        /// Deferred additions of route polylines after the first. PerformUpdate runs at most one
        /// per call.
        /// </summary>
        private List<Action> _routePathTasks = new List<Action>();
        private DateTime _timePreviousRoutePathSegmentAdded = DateTime.MinValue;
        /// <summary>
        /// Minimum gap in milliseconds between two deferred route segment additions.
        /// </summary>
        private double _intervalAddRoutePathSegment = 200;
        /// <summary>
        /// Ids of the route polyline annotations, removed together when the route changes.
        /// </summary>
        private List<Guid> _annotationRoutePaths = new List<Guid>();
        /// <summary>
        /// The last turn location accepted by UpdateTurnArrow. Zoom and gesture handlers redraw
        /// from it.
        /// </summary>
        private LatLon _turnLocation = LatLon.Empty;
        /// <summary>
        /// These hold the Guid returned by AddAnnotation for the arrow head polygon and body
        /// polyline, or null when no arrow is shown.
        /// </summary>
        private object _turnArrowArrowHead;
        private object _turnArrowArrowTail;
        /// <summary>
        /// Starts at -1, so the first zoom comparison always exceeds the 0.1 and 0.5 thresholds.
        /// </summary>
        private double _zoomLevelForTheLastTurnArrowUpdate = -1;
        /// <summary>
        /// A single traffic polyline annotation that is created once and then updated in place. It
        /// is reset by RemoveTraffics.
        /// </summary>
        private LanguageExt.Option<PolylineMapAnnotation> _trafficLayer;
        /// <summary>
        /// Ids of the traffic annotations added to the world, kept so RemoveTraffics can delete
        /// them.
        /// </summary>
        private List<object> _traffics = new List<object>();

        public MapboxMap(IMapResourceManager mapResourceManager, InteractiveMapDelegate mapDlegate, IInvoker mainThreadInvoker,
            IColorSchemeService colorSchemeService, IEventBus eventBus, IPreferenceService preferenceService)
        {
            _mapResourceManager = mapResourceManager;

            // The delegate gets its back reference to this map before anything else is wired.
            mapDlegate.Map = this;
            _mapDelegate = mapDlegate;
            _mainThreadInvoker = mainThreadInvoker;
            _colorSchemeService = colorSchemeService;
            _eventBus = eventBus;
            _preferenceService = preferenceService;
            // Registering lets the [Handle] methods below receive events. Dispose unregisters.
            _eventBus.Register(this);
            // The initial traffic flag comes from the stored preference. Later changes arrive
            // through EvtSetTrafficSupplementStatus.
            _isTrafficEnabled = preferenceService.IsMapTrafficLayerEnabled;

            _mapDelegate.OnPinched += OnPinch;
            _mapDelegate.OnPinchedEnd += OnPinchedEnd;
            _mapDelegate.OnPanned += OnPan;
            // Night and satellite flags are still false here, so the first URL reflects only the
            // traffic flags.
            StyleUrl = GetStyleUrl();
            CreateTimer();
        }

        public bool IsAntiAliased { get; set; }

        public bool IsUnfilteredVehicleVisible { get; set; }

        public LatLon Center
        {
            get => (LatLon)GetValue(CenterProperty);
            private set => SetValue(CenterProperty, value);
        }

        public LatLon VehicleLocation
        {
            get => (LatLon)GetValue(VehicleLocationProperty);
            set => SetValue(VehicleLocationProperty, value);
        }

        public double Altitude
        {
            get => (double)GetValue(AltitudeProperty);
            private set => SetValue(AltitudeProperty, value);
        }

        public double Tilt
        {
            get => (double)GetValue(TiltProperty);
            private set => SetValue(TiltProperty, value);
        }

        /// <summary>
        /// The delegate keeps tilt in radians. It is converted to degrees for the bindable
        /// property, and a change notification is raised explicitly as well.
        /// </summary>
        public void UpdateTiltFromDelegate()
        {
            Tilt = ConvertRadiansToDegree(((InteractiveMapDelegate)Delegate).TargetTilt);
            this.OnPropertyChanged("Tilt");
        }

        public double Heading
        {
            get => (double)GetValue(HeadingProperty);
            private set => SetValue(HeadingProperty, value);
        }

        public double VehicleHeading
        {
            get => (double)GetValue(VehicleHeadingProperty);
            private set => SetValue(VehicleHeadingProperty, value);
        }

        public bool IsInteractive
        {
            get => (bool)GetValue(IsInteractiveProperty);
            set => SetValue(IsInteractiveProperty, value);
        }

        public Zennetia.GeoBase.Mapping.IMapDelegate Delegate => _mapDelegate;

        public bool IsPanning { get; set; }

        public bool IsPinching { get; set; }

        public IEventBus EventBus => _eventBus;

        public LanguageExt.Option<Zennetia.Navigation.Mapping.INavWorld> World { get; set; }

        public bool IsRendering
        {
            get => _isRendering;
            set
            {
                // Acts only on a real change. Turning on draws once at once and starts the timer,
                // and turning off stops the timer.
                if (_isRendering != value)
                {
                    _isRendering = value;
                    if (_isRendering)
                    {
                        Update();
                        StartTimer();
                    }
                    else
                    {
                        StopTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the URL from the four style flags on the main thread. It stores the URL in
        /// StyleUrl and, when a world exists, hands it to the native map.
        /// </summary>
        private void UpdateMapStyle()
        {
            _mainThreadInvoker.Run(() =>
            {
                var styleUrl = GetStyleUrl();
                StyleUrl = styleUrl;
                World.IfSome(x => { x.SetStyleUrl(styleUrl); });
            });
        }

        /// <summary>
        /// A style change request and a refreshed server info both lead to a recomputed style URL.
        /// </summary>
        [Handle]
        public void WhenChangingMapStyle(ChangeMapStyleEvent evt)
        {
            UpdateMapStyle();
        }

        [Handle]
        public void Handle(EvtMapServerInfoRefreshed evt)
        {
            UpdateMapStyle();
        }

        /// <summary>
        /// This is the target of the EvtUpdateMap posted by ScheduleUpdteMap. It closes the
        /// timer-driven update loop.
        /// </summary>
        [Handle]
        public void Handle(EvtUpdateMap evt)
        {
            Update();
        }

        [Handle]
        public void Handle(SatelliteMapModeSwitchEvent evt)
        {
            IsSatelliteMode = evt.IsSatelliteMode;
        }

        [Handle]
        public void Handle(EvtSetTrafficSupplementStatus evt)
        {
            IsTrafficEnabled = evt.IsEnabled;
        }

        [Handle]
        public void Handle(EvtTrafficStyle evt)
        {
            ShouldShowFastTraffic = evt.ShouldShowFastTraffic;
        }

        /// <summary>
        /// The resource manager maps the combination of night, satellite, traffic and fast-traffic
        /// flags to a style URL.
        /// </summary>
        private string GetStyleUrl()
        {
            var args = new MapStyleArgs();
            args.IsNightMode = IsNightMode;
            args.IsSatelliteMode = IsSatelliteMode;
            args.IsTrafficEnabled = IsTrafficEnabled;
            args.ShouldShowFastTraffic = ShouldShowFastTraffic;
            return _mapResourceManager.GetStyleUrl(args);
        }

        /// <summary>
        /// The setter refreshes the style even when the value is unchanged. IsTrafficEnabled and
        /// ShouldShowFastTraffic refresh only on change.
        /// </summary>
        public bool IsNightMode
        {
            get => _isNightMode;
            set
            {
                _isNightMode = value;
                UpdateMapStyle();
            }
        }

        public bool IsSatelliteMode
        {
            get => _isSatelliteMode;
            set
            {
                _isSatelliteMode = value;
                UpdateMapStyle();
            }
        }

        // This flag is used to allow user change the flag from the setting
        public bool IsTrafficEnabled
        {
            get => _isTrafficEnabled;
            set
            {
                // Skips the style rebuild when the value is the same, so repeated settings events
                // cause no reload.
                if (_isTrafficEnabled != value)
                {
                    _isTrafficEnabled = value;
                    UpdateMapStyle();
                }
            }
        }

        // This flag is used to allow user change the flag from the setting
        public bool ShouldShowFastTraffic
        {
            get => _ShouldShowFastTraffic;
            set
            {
                if (_ShouldShowFastTraffic != value)
                {
                    _ShouldShowFastTraffic = value;
                    UpdateMapStyle();
                }
            }
        }

        public bool ShouldFilterUnnecessaryMapUpdate { get; set; }

        /// <summary>
        /// Both accessors lock on _lockStyleUrl. The private setter logs each new URL before
        /// storing it.
        /// </summary>
        public string StyleUrl
        {
            get
            {
                lock (_lockStyleUrl)
                {
                    return (string)GetValue(StyleUrlProperty);
                }
            }
            private set
            {
                lock (_lockStyleUrl)
                {
                    Logger.Log($"Set map style URL: {value}");
                    SetValue(StyleUrlProperty, value);
                }
            }
        }

        /// <summary>
        /// Resetting the smart traffic timestamp makes the next ManageTraffic apply the rule at
        /// once. The arrow and traffic are redrawn for the new zoom right away.
        /// </summary>
        public void ZoomIn()
        {
            World.IfSome(x =>
            {
                _lastTimeCheckTrafficStatus = DateTime.MinValue;
                x.ZoomIn();
                UpdateTurnArrow(_turnLocation);
                UpdateTrafficsAlongTheRouteIfNeeded();
            });
        }

        public void ZoomOut()
        {
            _lastTimeCheckTrafficStatus = DateTime.MinValue;
            World.IfSome(x =>
            {
                _lastTimeCheckTrafficStatus = DateTime.MinValue;
                x.ZoomOut();
                UpdateTurnArrow(_turnLocation);
                UpdateTrafficsAlongTheRouteIfNeeded();
            });
        }

        /// <summary>
        /// A pinch changes zoom continuously. The arrow is redrawn only once zoom has moved more
        /// than 0.1 since the last drawing.
        /// </summary>
        private void OnPinch()
        {
            UpdateTurnArrowIfNeeded();
            _lastTimeCheckTrafficStatus = DateTime.MinValue;
        }

        private void OnPinchedEnd()
        {
            UpdateTurnArrowIfNeeded();
            _lastTimeCheckTrafficStatus = DateTime.MinValue;
        }

        /// <summary>
        /// Panning changes the visible box, so traffic along the route is re-queried on the main
        /// thread without waiting for the 5 second throttle.
        /// </summary>
        private void OnPan()
        {
            // Update traffics shown on the route
            _mainThreadInvoker.Run(() =>
            {
                _lastTimeCheckTrafficStatus = DateTime.MinValue;
                UpdateTrafficsAlongTheRouteIfNeeded();
            });
        }

        public event Action<Point> OnTapped = delegate { };
        public event Action<Point> OnDoubleTapped = delegate { };
        public event Action<Point> OnLongTapped = delegate { };

        /// <summary>
        /// Detaches gesture handlers from the delegate, then runs the guarded disposal.
        /// </summary>
        public void Dispose()
        {
            _mapDelegate.OnPinched -= OnPinch;
            _mapDelegate.OnPanned -= OnPan;
            
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once: the world is disposed, rendering stops (which stops the timer), and the bus
        /// stops delivering events.
        /// </summary>
        protected void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                var option = World;
                option.IfSome(world => { world.Dispose(); });

                IsRendering = false;
                _eventBus.Unregister(this);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// The action is not run here. It is queued under _taskLock and runs on the main thread at
        /// the start of the next PerformUpdate.
        /// </summary>
        public void Invoke(Action action)
        {
            lock (_taskLock)
            {
                _tasks.Add(action);
            }
        }

        public void CancelAnimation()
        {
        }

        public double GetAltitudeFor(BoundingBox boundingBox, double width, double height, double buffer = 1.2)
        {
            return 0;
        }

        /// <summary>
        /// The altitude is the delegate's current altitude, and the center is the center of the
        /// box.
        /// </summary>
        public void GetAltitudeAndCenterFor(BoundingBox boundingBox, Rectangle screenRect, out double altitude, out LatLon center, double buffer = 1.2, double rotation = 0)
        {
            altitude = Delegate.CurrentAltitude;
            center = boundingBox.Center;
        }

        /// <summary>
        /// Shifts the target by the lat/lon offset between the screen center and showTargetAt, so
        /// the target lands at that screen point. Example: center maps to (10, 20), showTargetAt
        /// maps to (9.9, 20), target (50, 8) gives (50.1, 8). Without a world, the target is
        /// returned unchanged.
        /// </summary>
        public LatLon GetCenterFor(Point showTargetAt, double altitude, LatLon target, double heading)
        {
            return World.Some(x =>
            {
                var width = Width;
                var height = Height;
                var v1 = x.PointToLatLon(new Point(width / 2, height / 2));
                var v2 = x.PointToLatLon(showTargetAt);
                return new LatLon(target.Lat + v1.Lat - v2.Lat, target.Lon + v1.Lon - v2.Lon);
            }).None(() => target);
        }

        public string StylePath { get; set; }

        /// <summary>
        /// Appends ".png" only when the texture has no extension: "pin" becomes "pin.png", while
        /// "pin.svg" stays. It returns the boxed annotation id, or null when there is no world.
        /// </summary>
        public object CreateIcon(string texture, LatLon location, int size, double rotation = 0)
        {
            var option = World;
            var some = option.Some(world => (object)world.AddAnnotation(new ImgAnnotationArgs
            {
                Tag = AnnotationTag.PushPin,
                IconName = texture + (string.IsNullOrEmpty(Path.GetExtension(texture)) ? ".png" : string.Empty),
                Position = location,
                Size = size,
                Rotation = rotation
            }));

            return some.None(() => null);
        }

        /// <summary>
        /// Ids from CreateIcon are removed from the world. Site annotation objects are disposed
        /// instead. Nothing happens without a world.
        /// </summary>
        public void DisposeIcon(object annotation)
        {
            World.IfSome(x =>
            {
                switch (annotation)
                {
                    case Guid value:
                        x.RemoveAnnotation(value);
                        break;

                    case IDisposable disposable:
                        disposable.Dispose();
                        break;
                }
            });
        }

        /// <summary>
        /// The size is truncated to an int, so 24.9 becomes 24.
        /// </summary>
        public object CreateBillboardIcon(string texture, LatLon position, double size)
        {
            return CreateIcon(texture, position, (int)size);
        }

        /// <summary>
        /// The annotation draws itself into the world through Create. The returned object is what
        /// DisposeIcon later disposes.
        /// </summary>
        public object CreateCircleSite(string textureIconName, LatLon location, IList<LatLon> gates,
            IEnumerable<IList<LatLon>> entryPaths, IEnumerable<IList<LatLon>> departurePaths,
            double radiusMeters, bool isCurrentDestination)
        {
            var option = World;
            var some = option.Some(world =>
            {
                var annotation = new CircleSiteAnnotation(textureIconName, _colorSchemeService, world, isCurrentDestination,
                    location, radiusMeters, gates, entryPaths, departurePaths);
                annotation.Create();
                return annotation;

            });
            return some.None(() => null);
        }

        public object CreatePolygonSite(string textureIconName, LatLon location, IList<LatLon> gates,
            IEnumerable<IList<LatLon>> entryPaths, IEnumerable<IList<LatLon>> departurePaths, IList<LatLon> yard,
            bool isCurrentDestination)
        {
            var option = World;
            var some = option.Some(world =>
            {
                var annotation = new PolygonSiteAnnotation(textureIconName, _colorSchemeService, world, isCurrentDestination, location, yard,
                    gates, entryPaths, departurePaths);
                annotation.Create();
                return annotation;

            });

            return some.None(() => null);
        }

        /// <summary>
        /// Without a world these conversions return fixed fallbacks: (-180, -180) here and (0, 0)
        /// for LatLonToPoint.
        /// </summary>
        public LatLon PointToLatLon(Point point)
        {
            var option = World;
            var some = option.Some(x => x.PointToLatLon(point));
            return some.None(() => new LatLon(-180, -180));
        }

        public Point LatLonToPoint(LatLon latLon)
        {
            var option = World;
            var some = option.Some(x => x.LatLonToPoint(latLon));
            return some.None(() => new Point(0, 0));
        }

        public double GetMaxAltitude()
        {
            return 0;
        }

        public double GetMinAltitude()
        {
            return 0;
        }

        public double GetAltitude(double zoomLevel)
        {
            return 0;
        }

        /// <summary>
        /// Without a world the zoom getters fall back to 20 for maximum, 0 for minimum and 15 for
        /// current.
        /// </summary>
        public double GetMaxZoomLevel()
        {

            var option = World;
            var some = option.Some(x => x.MaxZoomLevel());

            return some.None(() => 20);
        }

        public double GetMinZoomLevel()
        {
            var option = World;
            var some = option.Some(x => x.MinZoomLevel());
            return some.None(() => 0);
        }

        public double GetZoomLevel()
        {
            var option = World;
            var some = option.Some(x => x.ZoomLevel);
            return some.None(() => 15);
        }

        /// <summary>
        /// The arrow is redrawn only when zoom moved more than 0.5 from the last drawing. Example:
        /// last 15.0, new 15.4 keeps the arrow, new 15.6 redraws.
        /// </summary>
        public void SetZoomLevel(double zoomLevel)
        {
            World.IfSome(x => x.SetZoomLevel(zoomLevel));

            if (Math.Abs(_zoomLevelForTheLastTurnArrowUpdate - zoomLevel) > 0.5)
            {
                UpdateTurnArrow(_turnLocation);
            }
        }

        public bool IsAtMaxZoomLevel()
        {
            var option = World;
            var some = option.Some(x => x.ZoomLevel >= x.MaxZoomLevel());
            return some.None(() => false);
        }

        public bool IsAtMinZoomLevel()
        {
            var option = World;
            var some = option.Some(x => x.ZoomLevel <= x.MinZoomLevel());
            return some.None(() => false);
        }

        public Rectangle GetBounds()
        {
            return Bounds;
        }

        public void SaveImage(string path)
        {
        }

        /// <summary>
        /// Platform gesture code calls these three methods to raise the public tap events.
        /// </summary>
        internal void Tapped(Point location)
        {
            OnTapped(location);
        }

        internal void DoubleTapped(Point location)
        {
            OnDoubleTapped(location);
        }

        internal void LongTapped(Point location)
        {
            OnLongTapped(location);
        }

        /// <summary>
        /// Without a world, the center of the requested bounds is returned.
        /// </summary>
        public LatLon ZoomTo(BoundingBox bounds, double tilt, double heading)
        {
            var option = World;
            var some = option.Some(x => x.ZoomTo(bounds, tilt, heading));
            return some.None(() => bounds.Center);
        }

        /// <summary>
        /// Example: 0.5 radians times 180/π gives about 28.65 degrees.
        /// </summary>
        private double ConvertRadiansToDegree(double radians)
        {
            return radians * (180.0 / Math.PI);
        }

        /// <summary>
        /// Skips posting while an update is in progress, so ticks do not queue updates behind a
        /// slow one.
        /// </summary>
        private void ScheduleUpdteMap(object sender, System.EventArgs e)
        {
            if (!_isBusy)
            {
                _eventBus.Post(_eventUpdateMap);
            }
        }

        /// <summary>
        /// Starts the timer only when it is not already running, since IsRendering can turn on
        /// repeatedly.
        /// </summary>
        private void StartTimer()
        {
            _timer.IfSome(x =>
            {
                if (!x.Enabled)
                {
                    x.Start();
                }
            });
        }

        private void StopTimer()
        {
            _timer.IfSome(x =>
            {
                x.Stop();
            });
        }

        /// <summary>
        /// All map work is marshalled to the main thread and skipped if rendering stopped
        /// meanwhile. _isBusy is cleared in finally, so an exception cannot block later ticks.
        /// </summary>
        private void Update()
        {
            _mainThreadInvoker.Run(() =>
            {
                if (_isRendering)
                {
                    _isBusy = true;
                    try
                    {
                        PerformUpdate(_mapDelegate);
                        ManageTraffic();
                    }
                    finally
                    {
                        _isBusy = false;
                    }
                }
            });
        }

        /// <summary>
        /// This gate uses the stored preference, while the route overlay below also needs the
        /// runtime IsTrafficEnabled flag. Each of the two jobs has its own 5 second throttle.
        /// </summary>
        private void ManageTraffic()
        {
            if (_preferenceService.IsMapTrafficLayerEnabled) {
                _mainThreadInvoker.Run(() =>
                {
                    DateTime now = DateTime.Now;
                    // Manage smart traffic
                    if (_preferenceService.IsSmartTrafficMgrEnabled)
                    {
                        if ((now - _lastTimeCheckTrafficStatus).TotalSeconds >= IntervalSecondsApplySmartTrafficRule)
                        {
                            _lastTimeCheckTrafficStatus = now;
                            _mapDelegate.TrafficManager?.ManageTraffic(IsTrafficEnabled);
                        }
                    }
                    // update traffics shown on the route
                    if (IsTrafficEnabled)
                    {
                        if ((now - _lastTimeUpdatedTraffic).TotalSeconds >= IntervalSecondsUpdteTrafficAlongRoute)
                        {
                            _lastTimeUpdatedTraffic = now;
                            UpdateTrafficsAlongTheRouteIfNeeded();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Removes the head and tail annotations when they hold ids and nulls them, so a second
        /// call does nothing.
        /// </summary>
        private void RemoveTurnArrow()
        {
            World.IfSome(world =>
            {
                if (_turnArrowArrowHead is Guid)
                {
                    world.RemoveAnnotation((Guid)_turnArrowArrowHead);
                    _turnArrowArrowHead = null;
                }

                if (_turnArrowArrowTail is Guid)
                {
                    world.RemoveAnnotation((Guid)_turnArrowArrowTail);
                    _turnArrowArrowTail = null;
                }
            });
        }

        /// <summary>
        /// Redraws only when a valid turn location was accepted earlier and zoom changed by more
        /// than 0.1.
        /// </summary>
        private void UpdateTurnArrowIfNeeded()
        {
            World.IfSome(world =>
            {
                var zoom = world.ZoomLevel;
                if (_turnLocation.IsValid && Math.Abs(_zoomLevelForTheLastTurnArrowUpdate - zoom) > 0.1)
                {
                    UpdateTurnArrow(_turnLocation);
                }
            });
        }

        /// <summary>
        /// Builds the turn arrow around a route vertex. The body polyline runs about 30 pixels back
        /// and 30 to 40 pixels ahead of the turn along the route, and a triangular head sits at its
        /// end. Both are sized in meters from the current meters-per-pixel.
        /// </summary>
        public void UpdateTurnArrow(LatLon latLon)
        {

            // The route list is read before hopping to the main thread. The search below uses this
            // captured list.
            var rootPath = Delegate.RoutePath;
            _mainThreadInvoker.Run(() =>
            {
                // Any old arrow is cleared first, so every early return leaves the map without an
                // arrow.
                RemoveTurnArrow();
                // invalid latlon, remove the arrow
                if (latLon.IsValid == false)
                {
                    return;
                }

                // The zoom is recorded before the checks, so zoom-based refreshes measure from
                // this call even when no arrow is drawn.
                _zoomLevelForTheLastTurnArrowUpdate = GetZoomLevel();
                // No arrow is drawn when the delegate disables it, the route has fewer than 3
                // points, or zoom lies outside 14 to 20.
                if (!latLon.IsValid ||
                    _mapDelegate.ShouldShowTurnArrow == false ||
                    Delegate.RoutePath is null ||
                    (Delegate.RoutePath is not null && Delegate.RoutePath.Count < 3) ||
                    _zoomLevelForTheLastTurnArrowUpdate > UpperZoomLevelLimitToShowTurnArrow ||
                    _zoomLevelForTheLastTurnArrowUpdate < LowerZoomLevelLimitToShowTurnArrow)
                {
                    return;
                }

                // Meters per pixel are estimated from the distance between the screen center and a
                // point 10 pixels below it, divided by 10. Example: 25 m over 10 px gives 2.5 m
                // per pixel.
                double width = Width;
                double height = Height;
                double mapCenterX = (int)(width / 2.0);
                double mapCenterY = (int)(height / 2.0);

                LatLon mapCenterLatLon = PointToLatLon(new Point(mapCenterX, mapCenterY));
                LatLon northLatLon = PointToLatLon(new Point(mapCenterX, mapCenterY + 10));
                double pixelSize = mapCenterLatLon.DistanceTo(northLatLon, DistanceUnit.METERS) / 10.0;

                // Stored only after the zoom and route checks pass, so later zoom refreshes reuse
                // the last accepted location.
                _turnLocation = latLon;

                // Search the index of latLon to be turned

                int index = 0;
                bool turnLocationExistOnRoute = false;
                // The turn must be an exact vertex of the route, matched with Equals. Nearby
                // coordinates do not match.
                for (index = 0; index < rootPath.Count; index++)
                {
                    if (rootPath[index].Equals(latLon))
                    {
                        turnLocationExistOnRoute = true;
                        break;
                    }
                }

                // The turn must not be the first vertex, because the backward walk needs a point
                // behind it.
                if (turnLocationExistOnRoute == false || index < 1 || rootPath.Count < 3)
                {
                    return;
                }

                // At least two vertices must follow the turn so the forward search has a segment
                // to measure.
                if (index < rootPath.Count - 2)
                {
                    var curvedLineLatLons = new List<LatLon>();

                    // Search length 30 pixels back from
                    int indexForReversedSearching = index;
                    double lengthOfReversedSearching = 0;
                    bool reverSearchDone = false;

                    // Search 30 pixels backward
                    var lengthRequestedReversedSearching = pixelSize * 30;
                    // Walks backward segment by segment until 30 pixels are covered, and never
                    // goes below vertex 1. Example: at 2 m per pixel that is 60 m, and segments of
                    // 25, 25 and 40 m give rest 30 on the third. The start is then placed 10 m
                    // back from the later vertex along that segment.
                    while (reverSearchDone == false && indexForReversedSearching > 1)
                    {
                        indexForReversedSearching--;
                        var start = rootPath[indexForReversedSearching];
                        var end = rootPath[indexForReversedSearching + 1];
                        var l = start.DistanceTo(end, DistanceUnit.METERS);
                        var rest = lengthOfReversedSearching + l - lengthRequestedReversedSearching;
                        if (Math.Abs(rest) < 0.1)
                        {
                            reverSearchDone = true;
                        }
                        else if (rest > 0)
                        {
                            var heading = MapUtil.NormalizeBearing(MathUtil.GetHeading(start, rootPath[indexForReversedSearching + 1]));
                            start = MathUtil.MoveAhead(rootPath[indexForReversedSearching + 1], heading, -(lengthRequestedReversedSearching - lengthOfReversedSearching), DistanceUnit.METERS);
                            reverSearchDone = true;
                        }
                        else
                        {
                            lengthOfReversedSearching += l;
                        }

                        // Inserting at the front keeps the body points in route order from the
                        // back end toward the turn.
                        curvedLineLatLons.Insert(0, start);
                    }

                    // The turn vertex itself joins the body after the backward part.
                    curvedLineLatLons.Add(rootPath[index]);

                    // Search path by path
                    double lengthOfSearching = 0;
                    bool searchDone = false;

                    LatLon arrowEndPoint = LatLon.Empty;
                    int searchStartIndex = index;
                    // The first forward segment sets the starting bearing, so its own heading
                    // difference is zero.
                    double previousBearing = MapUtil.NormalizeBearing(MathUtil.GetHeading(rootPath[searchStartIndex], rootPath[searchStartIndex + 1]));
                    var minCurvedLineLength = 30 * pixelSize;
                    var wantedCurvedLineLength = 40 * pixelSize;

                    // Walks forward while the heading stays within 10 degrees, cutting the line at
                    // 40 pixels. At a sharper bend it stops at the bend if 30 pixels are already
                    // covered. Otherwise it cuts 30 pixels into a long segment, or restarts the
                    // count on a short one.
                    for (searchStartIndex = index; searchStartIndex < rootPath.Count - 2; searchStartIndex++)
                    {
                        var start = rootPath[searchStartIndex];
                        var end = rootPath[searchStartIndex + 1];

                        var currentHeading = MapUtil.NormalizeBearing(MathUtil.GetHeading(start, end));
                        var length = start.DistanceTo(end, DistanceUnit.METERS);

                        // Near-straight continuation: once the cumulative length would reach 40
                        // pixels, the end is placed exactly at that length and the loop ends.
                        if (Math.Abs(currentHeading - previousBearing) < 10)
                        {
                            if (lengthOfSearching + length >= wantedCurvedLineLength)
                            {
                                end = MathUtil.MoveAhead(start, currentHeading, wantedCurvedLineLength - lengthOfSearching, DistanceUnit.METERS);
                                previousBearing = currentHeading;
                                arrowEndPoint = end;
                                curvedLineLatLons.Add(end);
                                break;
                            }
                        }
                        else
                        {
                            // The bend is past the minimum length, so the arrow ends at the bend.
                            // arrowEndPoint is already this vertex from the previous pass.
                            if (lengthOfSearching >= minCurvedLineLength)
                            {
                                end = start;
                                searchDone = true;
                                break;
                            }
                            else if (length >= minCurvedLineLength)
                            {
                                end = MathUtil.MoveAhead(start, currentHeading, minCurvedLineLength, DistanceUnit.METERS);
                                previousBearing = currentHeading;
                                arrowEndPoint = end;
                                curvedLineLatLons.Add(end);
                                break;
                            }
                            else
                            {
                                // A short segment after a bend restarts the length count. Its own
                                // length is added just below.
                                lengthOfSearching = 0;
                            }
                        }

                        lengthOfSearching += length;
                        previousBearing = currentHeading;
                        arrowEndPoint = end;
                        curvedLineLatLons.Add(end);
                    }

                    // The tip point is removed from the body so the line can end at the head's
                    // base instead of its tip.
                    curvedLineLatLons.Remove(arrowEndPoint);
                    var lengthBetweeenArrowTipAndHead = 20 * pixelSize;

                    // left side of arrow tip
                    var start2 = MathUtil.MoveAhead(arrowEndPoint, previousBearing + 32, -lengthBetweeenArrowTipAndHead, DistanceUnit.METERS);

                    // right side of arrow tip
                    var end2 = MathUtil.MoveAhead(arrowEndPoint, previousBearing - 32, -lengthBetweeenArrowTipAndHead, DistanceUnit.METERS);

                    // head center
                    var center = new LatLon((start2.Lat + end2.Lat) / 2, (start2.Lon + end2.Lon) / 2);
                    // The body ends at the midpoint of the head's base, so line and triangle meet
                    // without overlap at the tip.
                    curvedLineLatLons.Add(center);

                    // Draw the arrow body
                    var lineArgs = new PolylineAnnotationArgs
                    {
                        LineWidth = 10,
                        Tag = AnnotationTag.TurnArrow,
                        Points = curvedLineLatLons.ToArray(),
                        Color = ThemeHelper.FromHex(0xCE7DFF)
                    };

                    // Draw the arrow head
                    var arrowHeadLatLon = new List<LatLon>();
                    // Repeating the tip closes the triangle ring for the polygon annotation.
                    arrowHeadLatLon.Add(arrowEndPoint);
                    arrowHeadLatLon.Add(start2);
                    arrowHeadLatLon.Add(end2);
                    arrowHeadLatLon.Add(arrowEndPoint);

                    var args = new PolygonAnnotationArgs
                    {
                        Tag = AnnotationTag.TurnArrow,
                        Points = arrowHeadLatLon.ToArray(),
                        FillColor = ThemeHelper.FromHex(0xCE7DFF),
                        OutlineColor = Color.Blue,
                        FillOpacity = 1
                    };

                    // The returned ids are kept so RemoveTurnArrow can delete both parts on the
                    // next call.
                    World.IfSome(world =>
                    {
                        _turnArrowArrowHead = world.AddAnnotation(args);
                        _turnArrowArrowTail = world.AddAnnotation(lineArgs);
                    });
                }
            });
        }

        /// <summary>
        /// Projects the point to screen coordinates and tests it against the view rectangle from
        /// (0,0) to Width×Height.
        /// </summary>
        private bool IsPositionVisible(LatLon latLon)
        {
            var latLonOnWindow = LatLonToPoint(latLon);
            var vieRect = new Rectangle(0, 0, Width, Height);
            return vieRect.Contains(latLonOnWindow);
        }

        /// <summary>
        /// Unprojects the four screen corners and grows a box around them, so a rotated or tilted
        /// view is still fully covered.
        /// </summary>
        private BoundingBox GetMapBoundingBox()
        {
            double width = Width;
            double height = Height;
            var bb = new BoundingBox();
            Point[] pts = {
                new Point(0, 0),
                new Point(0, height),
                new Point(width, 0),
                new Point(width, height)
            };

            foreach (var point in pts)
            {
                var latLon = PointToLatLon(point);
                bb.Add(latLon);
            }

            return bb;
        }

        /// <summary>
        /// Rebuilds the traffic overlay for the part of the route that is on screen. For each
        /// direction section crossing the view it takes the visible points plus five on each side
        /// and queries traffic for them. It keeps only usable, matching records, projects them onto
        /// the route and colors them by speed in one shared annotation.
        /// </summary>
        public void UpdateTrafficsAlongTheRouteIfNeeded()
        {
            if (!IsTrafficEnabled)
            {
                return;
            }
            var mapDelegate = _mapDelegate;
            // The option is unwrapped directly, so an absent world arrives as null and is caught
            // by the check below.
            var world = World.ValueUnsafe();

            if (mapDelegate is null || world is null || mapDelegate.Route is null)
            {
                return;
            }


            mapDelegate.Route.Diections.IfSome(directions => {
                try
                {
                    // Get map bounding box
                    var mapBoundingBox = GetMapBoundingBox();
                    // A tiny inflation keeps points lying exactly on the screen edge inside the
                    // box.
                    mapBoundingBox.Inflate(0.00001);

                    List<PolyLineFeature> trafficFeatures = new List<PolyLineFeature>();
                    foreach (var directionSection in directions)
                    {
                        var dirPointStr = directionSection.Value.GetPointsString();
                        if (directionSection.Value.BoundingBox.Intersects(mapBoundingBox))
                        {
                            // Get the list of points in map bouding box
                            var polylineRouteLinkInfoPoints = directionSection.Value.Points.ToList();
                            // First and last points inside the view. Both stay -1 when the section
                            // crosses the box but has no vertex inside it.
                            int startIndex = -1, endIndex = -1;
                            for (int i = 0; i < polylineRouteLinkInfoPoints.Count; i++)
                            {
                                if (mapBoundingBox.Contains(polylineRouteLinkInfoPoints[i]))
                                {
                                    startIndex = i; break;
                                }
                            }

                            for (int i = polylineRouteLinkInfoPoints.Count - 1; i >= 0; i--)
                            {
                                if (mapBoundingBox.Contains(polylineRouteLinkInfoPoints[i]))
                                {
                                    endIndex = i; break;
                                }
                            }

                            if (startIndex != -1 && endIndex != -1)
                            {
                                // Extends the window five points each way, clamped to the list.
                                // Example: 40 points with visible indices 12 to 20 give indices 7
                                // to 25, which is 19 points.
                                startIndex = Math.Max(0, startIndex - 5);
                                endIndex = Math.Min(polylineRouteLinkInfoPoints.Count - 1, endIndex + 5);

                                var searchRouteLinkInfoLatLons = polylineRouteLinkInfoPoints.GetRange(startIndex, endIndex - startIndex + 1).ToArray();
                                // A traffic query needs at least one segment, so two points are
                                // required.
                                if (searchRouteLinkInfoLatLons.Length >= 2)
                                {
                                    // only get points in the bounding box and five points around the greater and lower than the index of first strcut and last points found
                                    string displayRoad = directionSection.Value.Road;
                                    var trafficList = world.QueryTrafficInfo(searchRouteLinkInfoLatLons, displayRoad);

                                    foreach (var traffic in trafficList)
                                    {
                                        // Medium speed records are never drawn.
                                        if (traffic.TrafficSpeed == TrafficSpeedType.Medium)
                                        {
                                            continue;
                                        }
                                        // A named record is skipped when the section has a road
                                        // name that does not contain the record's name. Records
                                        // named "ramp" in any casing are kept.
                                        if (displayRoad != null &&
                                        !string.IsNullOrWhiteSpace(displayRoad) &&
                                        !string.IsNullOrWhiteSpace(traffic.Name) &&
                                        displayRoad.Contains(traffic.Name) == false &&
                                        string.Compare(traffic.Name.ToLower(), "ramp") != 0)
                                        {
                                            continue;
                                        }
                                        if (traffic.Points.Count < 1)
                                        {
                                            continue;
                                        }

                                        // The traffic geometry is matched against the route
                                        // points, and results with fewer than two points are
                                        // dropped since they cannot form a line.
                                        ImmutableList<LatLon> points = TrafficUtil.GetTrafficAlongRoute(searchRouteLinkInfoLatLons, traffic);

                                        if (points.Count <= 1)
                                        {
                                            continue;
                                        }

                                        PolyLineFeature feature = new PolyLineFeature();
                                        feature.Points = points.ToArray();
                                        // The category string must match a key in ColorsOnCategory
                                        // below. An unlisted speed leaves the feature without a
                                        // category.
                                        switch (traffic.TrafficSpeed)
                                        {
                                            case TrafficSpeedType.Fast:
                                                feature.Attributes["trafficSpeed"] = "Fast";
                                                break;
                                            case TrafficSpeedType.Moderate:
                                                feature.Attributes["trafficSpeed"] = "Moderate";
                                                break;
                                            case TrafficSpeedType.Slow:
                                                feature.Attributes["trafficSpeed"] = "Slow";
                                                break;
                                            case TrafficSpeedType.VerySlow:
                                                feature.Attributes["trafficSpeed"] = "Very Slow";
                                                break;
                                            default:
                                                break;
                                        }
                                        trafficFeatures.Add(feature);
                                    }
                                }
                            }
                        }
                    }

                    // All features share one annotation that is colored by the trafficSpeed
                    // attribute.
                    var trafficAnnotationArgs = new PolylineAnnotationArgs
                    {
                        Tag = AnnotationTag.TrafficLine,
                        ColorCategory = "trafficSpeed"
                    };
                    // Fast traffic gets the transparent color, so only slower categories are
                    // visible.
                    trafficAnnotationArgs.ColorsOnCategory.Add("Fast", Color.Transparent);
                    trafficAnnotationArgs.ColorsOnCategory.Add("Moderate", ThemeHelper.FromHex(0xFFCC00FF));
                    trafficAnnotationArgs.ColorsOnCategory.Add("Slow", ThemeHelper.FromHex(0xEF6600FF));
                    trafficAnnotationArgs.ColorsOnCategory.Add("Very Slow", ThemeHelper.FromHex(0xDE0000FF));
                    // The semicolon-separated pairs are parsed by MapUtil.GetLineAttributes into
                    // the width-per-zoom table.
                    trafficAnnotationArgs.WidthsOnZoomLevel = MapUtil.GetLineAttributes("13,5;14,6;15,8;16,9;17,10;18,11;19,12;20,13;21,14");
                    trafficAnnotationArgs.PolyLineFeatures = trafficFeatures.ToArray();

                    // The existing layer is updated in place. Only the first call adds an
                    // annotation, records its id and keeps the annotation for later updates.
                    _trafficLayer.Match(x => x.Update(trafficAnnotationArgs), () =>
                    {
                        var id = world.AddAnnotation(trafficAnnotationArgs);
                        _traffics.Add(id);
                        _trafficLayer = world.GetAnnotation(id) as PolylineMapAnnotation;
                    });
                }
                catch(Exception e)
                {
                    // Any failure while querying or drawing is logged by message, and the overlay
                    // stays as it was.
                    Logger.Log(e.Message);
                }
            });
        }

        /// <summary>
        /// Deletes every traffic annotation and clears the layer, so the next traffic update
        /// creates a fresh one.
        /// </summary>
        private void RemoveTraffics()
        {
            World.IfSome(world =>
            {
                foreach (var item in _traffics)
                {
                    world.RemoveAnnotation((Guid)item);
                }

                _traffics.Clear();
                _trafficLayer = default;
            });
        }

        /// <summary>
        /// The per-update step on the main thread: it runs queued Invoke actions, and once the
        /// style is loaded it updates the camera properties through the delegate. It then either
        /// adds one deferred route segment or rebuilds route, arrow and traffic when the route list
        /// changed.
        /// </summary>
        private void PerformUpdate(InteractiveMapDelegate mapDelegate)
        {
            List<Action> badam;

            lock (_taskLock)
            {
                // The queue is swapped for a new list, so actions queued while these run wait for
                // the next update.
                badam = Interlocked.Exchange(ref _tasks, new List<Action>());
            }

            foreach (var item in badam)
            {
                item.Invoke();
            }

            World.IfSome(world =>
            {
                // Camera and annotation work waits until the native style has finished loading.
                if (!world.IsStyleLoaded())
                {
                    return;
                }

                // While panning, the world's own center is used so the user's pan is not pulled
                // back to the vehicle.
                var loc = IsPanning ? world.GetCenter() : mapDelegate.CurrentLocation;
                var tilt = mapDelegate.TargetTilt;
                var heading = world.GetHeading();
                var alt = mapDelegate.TargetAltitude;
                // The delegate may adjust the location, altitude, tilt and heading passed by
                // reference. Only tilt, location and heading are used afterward.
                Delegate.Update(ref loc, ref alt, ref tilt, ref heading, Width, Height, null);
                VehicleLocation = mapDelegate.VehicleLocation;
                Tilt = ConvertRadiansToDegree(tilt);
                // While the delegate locks center updates, Center and Heading keep their old
                // values, though tilt and vehicle data still change.
                if (!mapDelegate.IsCenterUpdateLocked)
                {
                    Center = loc;
                    Heading = heading;
                }

                // The vehicle heading becomes relative to the map: its heading minus the map
                // heading, normalized by MapUtil.NormalizeBearing.
                VehicleHeading = MapUtil.NormalizeBearing(mapDelegate.VehicleHeading - Heading);
                // The test is true when the stored route is a different list object from the
                // delegate's, or when none is stored and the delegate's route is non-empty. The
                // true case leads to the rebuild branch below.
                var option = _routePath.Some(x => x != Delegate.RoutePath);
                if (!option.None(() => Delegate.RoutePath.Count > 0))
                {
                    // The route is unchanged, so pending segments are drawn one per update at
                    // least 200 ms apart.
                    if (_routePathTasks.Count > 0)
                    {
                        if ((DateTime.UtcNow - _timePreviousRoutePathSegmentAdded).TotalMilliseconds >= _intervalAddRoutePathSegment)
                        {
                            _timePreviousRoutePathSegmentAdded = DateTime.UtcNow;
                            var routePathTask = _routePathTasks[0];
                            _routePathTasks.RemoveAt(0);
                            // Clearing the timestamp when the queue empties lets the first
                            // deferred segment of the next route go out without waiting.
                            if (_routePathTasks.Count == 0)
                            {
                                _timePreviousRoutePathSegmentAdded = DateTime.MinValue;
                            }
                            routePathTask.Invoke();
                        }
                    }
                }
                else
                {
                    // A new or removed route clears the arrow, traffic, pending segments and drawn
                    // route lines before anything is redrawn.
                    RemoveTurnArrow();
                    RemoveTraffics();
                    _routePathTasks.Clear();

                    foreach (var item in _annotationRoutePaths)
                    {
                        world.RemoveAnnotation(item);
                    }

                    _annotationRoutePaths.Clear();

                    // Reset to None so that an empty or null new route leaves nothing stored.
                    _routePath = LanguageExt.Prelude.None;

                    if (Delegate.RoutePath != null && Delegate.RoutePath.Count > 0)
                    {
                        _routePath = LanguageExt.Option<IList<LatLon>>.Some(Delegate.RoutePath);
                        var list = Delegate.RoutePath.ToList();
                        // separate to several polylines
                        var segment = 1000;
                        // The route is split into pieces of 1000 points, and each piece after the
                        // first starts one point earlier so neighbouring lines share a vertex.
                        // Example: 2500 points gives 3 pieces covering indices 0–999, 999–1999 and
                        // 1999–2499.
                        var segmentCount = (list.Count + segment - 1) / segment;
                        var polylines = new List<List<LatLon>>();

                        for (int i = 0; i < segmentCount; i++)
                        {
                            List<LatLon> tempList;
                            if (i != segmentCount - 1)
                            {
                                tempList = list.GetRange(Math.Max(0, i * segment - 1), segment + ((i > 0) ? 1 : 0));
                                polylines.Add(tempList);
                            }
                            else
                            {
                                tempList = list.GetRange(Math.Max(0, i * segment - 1), list.Count - i * segment + ((i > 0) ? 1 : 0));
                                polylines.Add(tempList);
                            }
                        }

                        // Route lines are drawn wider than traffic lines, using the same parsed
                        // pair format as the traffic widths.
                        var lineAttributes = "13,10;14,11;15,13;16,14;17,15;18,16;19,17;20,18;21,19";
                        bool isFirstLine = true;
                        foreach (var polyline in polylines)
                        {
                            var routePathAnnotation = new PolylineAnnotationArgs
                            {
                                Color = _colorSchemeService.CurrentScheme.RoutePath,
                                Points = polyline,
                                Tag = AnnotationTag.RouteLine,
                                WidthsOnZoomLevel = MapUtil.GetLineAttributes(lineAttributes)
                            };

                            // Only the first piece is added at once. Later pieces are queued and
                            // appear over later updates.
                            if (isFirstLine)
                            {
                                isFirstLine = false;
                                _annotationRoutePaths.Add(world.AddAnnotation(routePathAnnotation));
                            }
                            else
                            {
                                _routePathTasks.Add(() =>
                                {
                                    _annotationRoutePaths.Add(world.AddAnnotation(routePathAnnotation));
                                });
                            }
                        }

                        // Traffic is drawn for the new route right away, outside the 5 second
                        // throttle.
                        UpdateTrafficsAlongTheRouteIfNeeded();
                    }
                }
            });
        }
    }
}
