/*
 * Draws a map inside a Xamarin.Forms view on Android by holding a GL-backed World and pushing
 * camera, route and style state into it once per frame. The render thread first calls Setup to
 * build a World for the current GL context, then calls Render for each frame; Dispose tears the
 * World down. Other threads never touch the World directly: they queue work through Invoke, and
 * Render drains that queue under the render lock before drawing. After each frame the camera state
 * is stashed, so a later Setup on a new context can restore the view and re-create the GL
 * resources of every tracked drawable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using OpenTK.Graphics.ES20;
using Zennetia.GeoBase.OpenGL;
using Xamarin.Forms;
using Color = Zennetia.GeoBase.OpenGL.Color;

namespace Zennetia.GeoBase.Mapping
{
    public class Map : ContentView
    {
        public static readonly string IsRenderingPropertyName = "IsRendering";

        /// <summary>
        /// Guards World and _isRendering, so Setup, Dispose and Render never swap or free the World
        /// while a frame is being drawn.
        /// </summary>
        private readonly object _renderLock = new object();
        /// <summary>
        /// Every icon, billboard and site made by the Create methods, kept so their GL resources
        /// can be rebuilt when Setup replaces the World.
        /// </summary>
        private readonly HashSet<IOpenGLDrawable> _openGLDrawables = new HashSet<IOpenGLDrawable>();
        private string _saveImageFile = string.Empty;
        private bool _cameraSettingsValid;
        private bool _isNightMode;

        /// <summary>
        /// The route list last uploaded to the World, compared by reference in Render to skip
        /// copying an unchanged path.
        /// </summary>
        private IList<LatLon> _routePath;
        private bool _getPNGData;
        private bool _isRendering;
        private string _style;
        private double _width;
        private double _height;
        private bool _isUnfilteredVehicleVisible;

        /// <summary>
        /// Guards both task queues. Callers add to them from any thread, and Render swaps them out.
        /// </summary>
        private readonly object _taskLock = new object();
        private List<Action> _tasks = new List<Action>();
        private List<Action<World>> _tasksWithWorld = new List<Action<World>>();

        /// <summary>
        /// Sets a blue default route colour. The World and the Vehicle are not built until Setup
        /// runs on the GL thread.
        /// </summary>
        public Map(IMapDelegate del)
        {
            Delegate = del;
            RoutePathColor = new Color(0.0f, 0.6f, 0.95f, 1);
            IsUnfilteredVehicleVisible = false;
            IsAntiAliased = false;
        }

        public bool IsAntiAliased { get; set; }

        public bool IsUnfilteredVehicleVisible
        {
            get { return _isUnfilteredVehicleVisible;}
            set
            {
                _isUnfilteredVehicleVisible = value;
                // The Vehicle only exists after the first Setup, so before that the value is just
                // stored and applied when the Vehicle is built.
                if(World != null)
                    Vehicle.UnfilteredPointIsVisible = value;
            }
        }

        public Color RoutePathColor { get; set; }

        internal World World { get; private set; }

        public IMapDelegate Delegate { get; set; }

        internal Action<string> SaveImageAction { get; set; }

        public bool IsPanning { get; set; }

        public bool IsPinching { get; set; }

        /// <summary>
        /// Queues an action to run on the render thread at the start of the next Render, under the
        /// render lock. Actions queued after Render has swapped the list wait for the following
        /// frame.
        /// </summary>
        public void Invoke(Action action)
        {
            lock (_taskLock)
            {
                _tasks.Add(action);
            }
        }

        /// <summary>
        /// Like Invoke(Action), but the action gets the current World. These run after every plain
        /// action in the same frame.
        /// </summary>
        internal void Invoke(Action<World> action)
        {
            lock (_taskLock)
            {
                _tasksWithWorld.Add(action);
            }
        }

        /// <summary>
        /// Must run on the GL thread whenever a context is (re)created, and after OnSizeAllocated,
        /// since the World is sized from _width and _height. Pending GL errors are logged before
        /// and after disposal so they are not blamed on the new World.
        /// </summary>
        internal void Setup()
        {
            var glError = GL.GetError();
            if (glError != ErrorCode.NoError) Console.WriteLine("GL error from previous GL context: {0}", glError);

            bool isRenderingWorld;
            lock (_renderLock)
            {
                isRenderingWorld = World != null;
                if (World != null)
                {
                    World.Dispose();
                    World = null;
                }
            }
            glError = GL.GetError();
            if (glError != ErrorCode.NoError) Console.WriteLine("GL error during World.Dispose(): {0}", glError);

            World = new World(StylePath, (int)_width, (int)_height, DisplayDensity);

            World.RoutePath.Color = RoutePathColor;

            // If a World already existed, the context was replaced, so tracked drawables rebuild
            // their GL objects. On first setup the Vehicle is built instead, and it is kept across
            // later setups.
            if (isRenderingWorld)
                UpdateOpenGlResources();
            else
                Vehicle = new Vehicle(this) { UnfilteredPointIsVisible = IsUnfilteredVehicleVisible };

            UpdateNightMode();

            // Restores the camera from the last rendered frame. Nothing has been stashed before
            // the first Render.
            if (_cameraSettingsValid)
                InitCameraFromStashedValues(World.Camera);
        }

        public void Dispose()
        {
            // Cleared first so that any Render waiting on the lock returns early instead of using
            // the disposed World.
            IsRendering = false;
            lock (_renderLock)
            {
                if (World != null)
                {
                    World.Dispose();
                    World = null;
                }
            }
        }

        public void CancelAnimation()
        {
            World.Camera.CancelAnimation();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Stores the size in device pixels, e.g. 360 layout units at density 2 become 720.
            // Setup and the altitude and center math use these values.
            _width = width * DisplayDensity;
            _height = height * DisplayDensity;
        }

        /// <summary>
        /// Gives the camera altitude at which the box fits in a width by height screen area. Each
        /// dimension scales the fixed base angle by its share of the full view, so half the view
        /// height halves the angle. Altitude is size / (2·tan(angle/2)). The larger of the two
        /// altitudes is used so both sides fit, e.g. 800 and 1000 give 1000, then 1200 with the
        /// default 20% buffer.
        /// </summary>
        public double GetAltitudeFor(BoundingBox boundingBox, double width, double height, double buffer = 1.2)
        {
            width *= DisplayDensity;
            height *= DisplayDensity;

            var fieldOfViewHeight = 0.9272934315845873 * height / _height;
            var aspectRatio = _width / _height;
            var fieldOfViewWidth = 0.9272934315845873 * aspectRatio * width / _width;

            var metersHeight = MathUtil.ConvertUnits(boundingBox.Height, DistanceUnit.DEGREES, DistanceUnit.METERS);
            var metersWidth = MathUtil.ConvertUnits(boundingBox.Width, DistanceUnit.DEGREES, DistanceUnit.METERS);

            var alt1 = metersHeight / (2 * Math.Tan(fieldOfViewHeight / 2));
            var alt2 = metersWidth / (2 * Math.Tan(fieldOfViewWidth / 2));
            return Math.Max(alt1, alt2) * buffer;
        }

        public void GetAltitudeAndCenterFor(BoundingBox boundingBox, Xamarin.Forms.Rectangle screenRect, out double altitude,
                                            out LatLon center, double buffer = 1.2, double rotation = 0)
        {
            altitude = GetAltitudeFor(boundingBox, screenRect.Width, screenRect.Height, buffer);
            center = GetCenterFor(screenRect.Center, altitude, boundingBox.Center, rotation);
        }

        /// <summary>
        /// Finds the camera center that puts target at visibleAreaCenter, not at the middle of the
        /// view. It briefly sets the camera to the given heading (degrees) and altitude, projects
        /// both screen points, then restores both values. Example: view middle maps to (1.0, 2.0),
        /// area center to (0.9, 2.1), target (10, 20) gives (10.1, 19.9).
        /// </summary>
        public LatLon GetCenterFor(Point visibleAreaCenter, double altitude, LatLon target, double heading)
        {
            var camera = World.Camera;
            var rotation = camera.Rotation;
            var cameraAlt = camera.Altitude;
            camera.Rotation = Math.PI * heading / 180;
            camera.Altitude = altitude;
            var screenCenterLatLon = camera.ScreenToLatLon(new Point(visibleAreaCenter.X * DisplayDensity, visibleAreaCenter.Y * DisplayDensity));
            var viewCenterLatLon = camera.ScreenToLatLon(new Point(_width / 2, _height / 2));
            camera.Rotation = rotation;
            camera.Altitude = cameraAlt;
            return new LatLon(target.Lat + viewCenterLatLon.Lat - screenCenterLatLon.Lat,
                    target.Lon + viewCenterLatLon.Lon - screenCenterLatLon.Lon);
        }

        /// <summary>
        /// Compares whole pixels so that fractional layout sizes do not trigger a resize every
        /// frame.
        /// </summary>
        private void ResizeMap()
        {
            var intWidth = (int)(Bounds.Width * DisplayDensity);
            var intHeight = (int)(Bounds.Height * DisplayDensity);
            if (intWidth != (int)World.Camera.WindowWidth() || intHeight != (int)World.Camera.WindowHeight())
                World.Resize(intWidth, intHeight);
        }

        #region Event Handling

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Runs at the end of every frame. The copies outlive the World, so Setup can put them back
        /// on a new camera.
        /// </summary>
        private void StashCameraSettings(Camera camera)
        {
            Center = camera.Center;
            Altitude = camera.Altitude;
            Tilt = camera.Tilt;
            Heading = camera.Rotation;
            _cameraSettingsValid = true;
        }

        private void InitCameraFromStashedValues(Camera camera)
        {
            camera.Center = Center;
            camera.Altitude = Altitude;
            camera.Tilt = Tilt;
            camera.Rotation = Heading;
        }

        /// <summary>
        /// Runs one frame: resize, queued tasks, delegate camera update, route sync, draw, optional
        /// snapshot, stash. Everything happens under the render lock.
        /// </summary>
        internal void Render()
        {
            lock(_renderLock)
            {
                if (!IsRendering || World == null)
                    return;
                
                ResizeMap();

                List<Action> tasks;
                lock (_taskLock)
                {
                    // Swaps in an empty list so the tasks run outside _taskLock, letting other
                    // threads keep queuing while they run.
                    tasks = Interlocked.Exchange(ref _tasks, new List<Action>());
                }
                foreach (var action in tasks)
                {
                    action();
                }

                List<Action<World>> tasksWithWorld;
                lock (_taskLock)
                {
                    tasksWithWorld = Interlocked.Exchange(ref _tasksWithWorld, new List<Action<World>>());
                }
                foreach (var action in tasksWithWorld)
                {
                    action(World);
                }

                var center = World.Camera.Center;
                var alt = World.Camera.Altitude;
                var tilt = World.Camera.Tilt;
                // The delegate works in degrees and the camera in radians, e.g. π/2 becomes 90
                // here and goes back to π/2 below.
                var rotation = 180 * World.Camera.Rotation / Math.PI;
                var width = World.Camera.WindowWidth();
                var height = World.Camera.WindowHeight();

                World.Camera.LockOnTarget(Delegate.IsFollowingVehicle, Vehicle.Location);
                Delegate.Update(ref center, ref alt, ref tilt, ref rotation, width, height, Vehicle);
                // Gestures and running animations own the camera, so the delegate's values are
                // dropped for the parts being changed. Panning or animating keeps the center, and
                // pinching keeps altitude, tilt and rotation.
                if (!IsPanning && !World.Camera.IsAnimating)
                    World.Camera.Center = center;
                if (!IsPinching)
                {
                    World.Camera.Altitude = alt;
                    World.Camera.Tilt = tilt;
                    World.Camera.Rotation = Math.PI * rotation / 180;
                }

                var newRoutePath = Delegate.RoutePath;
                // No route from the delegate clears both the drawn path and the inferred segment,
                // and resets the cached reference so any later list is uploaded.
                if (newRoutePath == null)
                {
                    World.RoutePath.Clear();
                    World.RoutePath.ClearInferredSegment();
                    _routePath = null;
                }
                else
                {
                    World.RoutePath.TurnArrow = Delegate.TurnArrow;
                    // The inferred segment is drawn only for exactly two points, passed to the
                    // World in reverse order.
                    if (Delegate.InferredRoutePath != null && Delegate.InferredRoutePath.Count == 2)
                        World.RoutePath.SetInferredSegment(Delegate.InferredRoutePath[1], Delegate.InferredRoutePath[0]);
                    else
                        World.RoutePath.ClearInferredSegment();

                    // Only a different list instance is copied to the World. Changing the same
                    // list in place is not picked up.
                    if (!ReferenceEquals(_routePath, newRoutePath))
                    {
                        World.RoutePath.Path = newRoutePath.ToArray();
                        _routePath = newRoutePath;
                    }
                }

                World.Render();

                // The snapshot is taken after World.Render so it holds the frame just drawn, and
                // it is taken only once per SaveImage call.
                if (_getPNGData)
                {
                    SaveImageAction(_saveImageFile);
                    _getPNGData = false;
                }

                StashCameraSettings(World.Camera);
            }
        }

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
        /// Only records the request. The file is written by SaveImageAction during the next Render
        /// while rendering is on.
        /// </summary>
        public void SaveImage(string filename)
        {
            _saveImageFile = filename;
            _getPNGData = true;
        }

        #endregion

        #region Rendering Accouterments

        public string StylePath
        {
            get
            {
                // An empty or unset style falls back to the bundled default path.
                if (string.IsNullOrEmpty(_style))
                    _style = "styles/Style.bcm";
                return _style;
            }
            set
            {
                var w = World;
                _style = value;
                if (w != null)
                    w.Style = value;
            }
        }

        public bool IsRendering
        {
            get { lock (_renderLock) return _isRendering; }
            set
            {
                lock (_renderLock)
                    _isRendering = value;
                // Raised on every set, even when the value is unchanged, and outside the lock.
                PropertyChanged(this, new PropertyChangedEventArgs(IsRenderingPropertyName));
            }
        }

        private void UpdateOpenGlResources()
        {
            foreach (var drawable in _openGLDrawables)
            {
                drawable.InitializeOpenGlResources();
            }
        }

        /// <summary>
        /// Frees the object's GL resources and stops tracking it, so Setup will not rebuild it.
        /// </summary>
        public void DisposeOpenGlObject(IOpenGLDrawable glObject)
        {
            glObject.DestroyOpenGlResources();
            _openGLDrawables.Remove(glObject);
        }

        /// <summary>
        /// Each Create method registers its result so Setup can rebuild its GL resources on a new
        /// context.
        /// </summary>
        public BillboardIcon CreateBillboardIcon(string texture)
        {
            var billboardIcon = new BillboardIcon(this, texture);
            _openGLDrawables.Add(billboardIcon);
            return billboardIcon;
        }

        public Icon CreateIcon(string texture)
        {
            var icon = new Icon(this, texture);
            _openGLDrawables.Add(icon);
            return icon;
        }

        public Site CreateCircleSite(LatLon location, IList<LatLon> gates, IEnumerable<IList<LatLon>> entryPaths,
                                 IEnumerable<IList<LatLon>> departurePaths, double radiusMeters)
        {
            // Circle sites pass true and a radius with no yard polygon. Polygon sites pass false,
            // a zero radius and the yard.
            var site = new Site(this, location, gates, entryPaths, departurePaths, true, radiusMeters, null);
            _openGLDrawables.Add(site);
            return site;
        }

        public Site CreatePolygonSite(LatLon location, IList<LatLon> gates, IEnumerable<IList<LatLon>> entryPaths,
                                IEnumerable<IList<LatLon>> departurePaths, IList<LatLon> yard)
        {
            var site = new Site(this, location, gates, entryPaths, departurePaths, false, 0, yard);
            _openGLDrawables.Add(site);
            return site;
        }

        public LatLon PointToLatLon(Point point)
        {
            // With no World this returns LatLon.Empty. Otherwise screen points are scaled to
            // pixels before projecting.
            return World == null ? LatLon.Empty : World.Camera.ScreenToLatLon(new Point(point.X * DisplayDensity, point.Y * DisplayDensity));
        }

        public Point LatLonToPoint(LatLon latLon)
        {
            // With no World the result is (0, 0). Otherwise pixel coordinates are scaled back to
            // layout units.
            var point = World == null ? Point.Zero : World.Camera.LatLonToScreen(latLon);
            return new Point(point.X / DisplayDensity, point.Y / DisplayDensity);
        }

        private IEnumerable<Site> Sites
        {
            get { return _openGLDrawables.OfType<Site>(); }
        }

        /// <summary>
        /// Answers fixed text queries about the map. "accessPaths" returns "True" when every site
        /// shows its paths, which includes the case of no sites.
        /// </summary>
        public string HandleOpenGLQuery(string query)
        {
            if (World == null)
                return "NULL_WORLD";

            switch(query)
            {
                case "accessPaths":
                    var state = Sites.All(site => site.ArePathsVisible);
                    return state.ToString();
                case "numberOfSites":
                    return Sites.Count().ToString();
                default:
                    return "INVALID_QUERY";
            }
        }
        #endregion

        #region OnTapping

        /// <summary>
        /// Start with empty handlers so the internal tap methods can raise them without a null
        /// check.
        /// </summary>
        public event Action<Point> OnTapped = delegate { };

        public event Action<Point> OnDoubleTapped = delegate { };

        public event Action<Point> OnLongTapped = delegate { };

        #endregion

        #region Night Mode

        public bool IsNightMode
        {
            get { return _isNightMode; }
            set
            {
                // Only a real change does anything. The style update is queued onto the render
                // thread, and when there is no World, Setup applies it.
                if (_isNightMode != value)
                {
                    _isNightMode = value;
                    if(World != null)
                        Invoke(UpdateNightMode);
                }
            }
        }

        private void UpdateNightMode()
        {
            // The "%DAY" style parameter is 1 for day and 0 for night.
            World.SetStyleParameter("%DAY", IsNightMode ? 0 : 1);
        }

        #endregion

        #region Camera Stuff

        public Vehicle Vehicle { get; private set; }

        public LatLon Center { get; private set; }
        public double Altitude { get; private set; }
        public double Tilt { get; private set; }
        public double Heading { get; private set; }

        public static double MaxAltitude
        {
            get { return Camera.MaxAltitude; }
        }

        public static double MinAltitude
        {
            get { return Camera.MinAltitude; }
        }

        #endregion

        internal static double DisplayDensity
        {
            get
            {
                // Read from the Android system display metrics. It converts layout units to pixels
                // throughout this class.
                return global::Android.Content.Res.Resources.System.DisplayMetrics.Density;
            }
        }
    }
}
