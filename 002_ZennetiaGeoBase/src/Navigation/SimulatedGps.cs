/*
 * Simulates a GPS receiver that moves a vehicle along a list of LatLon points and publishes a new
 * Position after each step. Speed comes from a speed-limit delegate, by default a reverse geocode
 * of the street at the current location, scaled by SpeedMultiplier. Step advances simulated time,
 * uses up any pause, moves along the path and raises Update. It can be called directly, or a
 * background thread started by SyncGpsThread calls it TickRate times per second, each time moving
 * TimeMultiplier/TickRate seconds of simulated time. All mutable state is shared with that thread
 * and guarded by lock(this), and threads are joined outside the lock because the tick loop takes
 * the same lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Navigation
{
    public class SimulatedGps : ISimulatedGps, IGps, IDisposable
    {
        private readonly AutoResetEvent _sleepInterruptEvent;
        /// <summary>
        /// Index passed to each new Position; it is incremented once per UpdatePosition.
        /// </summary>
        private int _ix;
        private DateTime _time;
        private LatLon _currentLocation;
        private double _currentHeading;
        private double _previousSegmentHeading;
        private double _currentSpeedMPS;
        /// <summary>
        /// Fraction, from 0 up to but below 1, of the way from _path[0] to _path[1]; the vehicle is
        /// always on the first segment of _path.
        /// </summary>
        private double _segmentProgress;
        /// <summary>
        /// Ticks per second of the background thread; 1 by default.
        /// </summary>
        private double _tickRate;
        private double _turningRadiusMeters;
        private List<LatLon> _path;
        /// <summary>
        /// Remaining pause. While it is positive, Step advances time but keeps the speed at zero.
        /// </summary>
        private TimeSpan _pause;
        private SimulationMode _mode;
        private Thread _gpsThread;
        private Position _currentPosition;
        private readonly SpeedLimitProviderMPS _speedLimitProviderMPS;

        /// <summary>Delegate signature for implementing simulated speed limit provider</summary>
        /// <param name="loc">Geographic location of the vehicle</param>
        /// <param name="heading">
        /// Heading of the vehicle.
        /// NaN means <paramref name="loc"/> is an estimated location not close to any road.
        /// </param>
        /// <returns>Speed limit in meters per second</returns>
        internal delegate double SpeedLimitProviderMPS(LatLon loc, double heading);

        /// <summary>
        /// Fallback speed when the reverse geocode finds no street link: 15 mph expressed in metres
        /// per second.
        /// </summary>
        private static readonly double DefaultSpeedLimitInMetersPerSecond =
            MathUtil.ConvertUnits(15, SpeedUnit.MilesPerHour, SpeedUnit.MetersPerSecond);

        private static double ReverseGeoCodeSpeedProviderMPS(LatLon loc, double heading)
        {
            double result;
            // The heading is passed so that the geocoder can pick the street link in the direction
            // of travel.
            var rg = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(loc) {Heading = heading});
            if (rg != null && rg.StreetLink != null)
            {
                var f = rg.StreetLink.Flags;
                // The street's implied limit is converted from the unit its flags give into metres
                // per second.
                result = MathUtil.ConvertUnits(f.ImpliedSpeedLimit, f.SPEED_UNITS, SpeedUnit.MetersPerSecond);
            }
            else
            {
                result = DefaultSpeedLimitInMetersPerSecond;
            }
            return result;
        }

        public SimulatedGps(LatLon startLocation)
            : this(SimulationMode.Automatic, startLocation, null)
        {
        }
        
        /// <summary>Test-friendly constructor bypassing GeoCoder</summary>
        /// <param name="startLocation">Initial location</param>
        /// <param name="speedLimitProvider">A test-friendly delegate replacing GeoCoder</param>
        internal SimulatedGps(LatLon startLocation, SpeedLimitProviderMPS speedLimitProvider)
            : this(SimulationMode.Automatic, startLocation, speedLimitProvider)
        {
        }

        /// <summary>
        /// The first point doubles as the start location, so an empty array throws
        /// IndexOutOfRangeException here.
        /// </summary>
        public SimulatedGps(LatLon[] path)
            : this(SimulationMode.Automatic, path[0], null, path)
        {
        }

        public SimulatedGps(LatLon startLocation, LatLon[] path)
            : this(SimulationMode.Automatic, startLocation, null, path)
        {
        }

        public SimulatedGps(double tickRate, LatLon[] path)
            : this(SimulationMode.Manual, path[0], null, path)
        {
            // The object is built in Manual mode so that the tick rate is in place before the
            // switch to Automatic makes SyncGpsThread decide whether to start the thread.
            TickRate = tickRate;
            Mode = SimulationMode.Automatic;
        }

        public SimulatedGps(SimulationMode mode, LatLon startLocation)
            : this(mode, startLocation, null)
        {
        }

        public SimulatedGps(SimulationMode mode, params LatLon[] path)
            : this(mode, path[0], null, path)
        {
        }

        /// <summary>
        /// The path is stored as given, without SetPath, so the heading starts at 0 and the start
        /// location may differ from the first point.
        /// </summary>
        private SimulatedGps(
            SimulationMode mode,
            LatLon startLocation,
            SpeedLimitProviderMPS speedLimitProviderMPS,
            params LatLon[] points)
        {
            _currentLocation = startLocation;
            _time = DateTime.Now;
            _path = new List<LatLon>(points);
            _sleepInterruptEvent = new AutoResetEvent(false);
            _tickRate = 1;
            _mode = mode;
            // With no delegate given, speed comes from the reverse geocoder.
            _speedLimitProviderMPS = speedLimitProviderMPS ?? ReverseGeoCodeSpeedProviderMPS;

            // Field initialisers have already run at this point, so _speedMultiplier is 1 and
            // _isRunning is true even though they are declared further down.
            UpdateVehicleSpeed();
            // Placeholder with no fix. Its TickCount, taken from Environment.TickCount, is the
            // base that every later simulated TickCount adds to.
            _currentPosition = new Position
            {
                TickCount = Environment.TickCount,
                time = _time,
                quality =
                    new GpsQuality
                    {
                        indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
                        NumSats = 0,
                        Mode = GpsFixType.FixNone
                    },
                units = SpeedUnit.MilesPerHour
            };

            // A zero-length step replaces the placeholder with the first fixed Position (index 1,
            // 10 satellites, 3D fix), because _isRunning is already true.
            Step(TimeSpan.Zero);
            SyncGpsThread();
        }

        ~SimulatedGps()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose stops the thread: it detaches _gpsThread, which is the tick
        /// loop's exit signal, and sets the event to wake it from its wait. The finalizer path does
        /// nothing.
        /// </summary>
        protected void Dispose(Boolean disposing)
        {
            Thread gpsThreadToJoin = null;
            lock (this)
            {
                if (disposing && _gpsThread != null)
                {
                    gpsThreadToJoin = _gpsThread;
                    _gpsThread = null;
                    _sleepInterruptEvent.Set();
                }
            }
            // Just in case gpsThread is waiting on a long sleep.
            // Wait outside lock() because gpsThread may be trying to lock()
            if (gpsThreadToJoin != null)
                gpsThreadToJoin.Join();
        }

        public IList<LatLon> Path
        {
            // A copy is returned, so callers cannot change the live path without taking the lock.
            get { lock (this) return new List<LatLon>(_path); }
            set { lock (this) SetPath(value); }
        }

        public bool HasPath
        {
            get { lock (this) return _path.Count > 0; }
        }

        public TimeSpan Pause
        {
            get { lock (this) return _pause; }
            set { lock (this) _pause = value; }
        }

        public SimulationMode Mode
        {
            get { lock (this) return _mode; }
            set
            {
                lock (this) _mode = value;
                SyncGpsThread();
            }
        }

        public void SetLocation(LatLon location)
        {
            // The heading of the current Position is kept.
            SetLocation(location, Position.heading);
        }

        public void SetLocation(LatLon location, double heading)
        {
            lock (this)
            {
                ClearPath();
                _currentLocation = location;
                // Both headings are set, so turn smoothing does not blend from an older segment's
                // heading.
                _previousSegmentHeading = _currentHeading = heading;
                UpdateVehicleSpeed();
                // With the path cleared, this step sets the speed to zero and publishes the new
                // location at once.
                Step(TimeSpan.Zero);
            }
        }

        public void ClearPath()
        {
            lock (this)
            {
                _path = new List<LatLon>();
            }
        }

        public void SetPath(IEnumerable<LatLon> path)
        {
            lock (this)
            {
                // The path is copied and progress restarts at the first point, so the vehicle
                // jumps to _path[0].
                _path = new List<LatLon>(path);
                _segmentProgress = 0;
                if (_path.Count > 0)
                {
                    _currentLocation = _path[0];
                    UpdateVehicleSpeed();
                    // Iterate the path to find the initial heading.
                    foreach (var pos in _path)
                    {
                        // Leading points that equal the first one are skipped. If every point is
                        // the same, the heading is left unchanged.
                        if (pos != _currentLocation)
                        {
                            _previousSegmentHeading = _currentHeading = MathUtil.GetHeading(_currentLocation, pos);
                            break;
                        }
                    }
                }
                Step(TimeSpan.Zero);
            }
        }

        public void BeginNavigation(IEnumerable<LatLon> path)
        {
            // Navigation start and end move the vehicle only when Mode has the FollowNavigation
            // flag.
            if ((Mode & SimulationMode.FollowNavigation) != 0)
            {
                SetPath(path);
            }
        }

        public void EndNavigation()
        {
            if ((Mode & SimulationMode.FollowNavigation) != 0)
            {
                ClearPath();
            }
        }

        public DateTime Time
        {
            get { lock (this) return _time; }
            set { lock (this) _time = value; }
        }

        public double SpeedMultiplier
        {
            get { lock (this) return _speedMultiplier; }
            set { lock (this) _speedMultiplier = value; }
        }

        public double TimeMultiplier
        {
            get { lock (this) return _timeMultiplier; }
            set { lock (this) _timeMultiplier = value; }
        }

        public double TickRate
        {
            get { lock (this) return _tickRate; }
            set
            {
                lock (this)
                {
                    // An unchanged rate returns early, so the thread is not woken for no reason.
                    if (_tickRate == value)
                        return;
                    _tickRate = value;
                }
                SyncGpsThread();
            }
        }

        private void SyncGpsThread()
        {
            // Called after a change to the relevant properties.
            // Create or kill the gpsThread according to those properties.
            Thread gpsThreadToJoin = null;
            lock (this)
            {
                // A thread is wanted only when the tick rate is positive, the device is powered up
                // and Mode has TickAutomatically. Changing any of these three calls this method.
                bool timerDesired = _tickRate > 0 && _isRunning && (_mode & SimulationMode.TickAutomatically) != 0;
                bool timerRunning = _gpsThread != null;
                if (timerRunning)
                {
                    if (!timerDesired)
                    {
                        gpsThreadToJoin = _gpsThread;
                        _gpsThread = null;
                    }
                }
                else
                {
                    if (timerDesired)
                    {
                        _gpsThread = GBThread.CreateThread(TickLoop,
                                                           Repository.CurrentRepositoryOrNull,
                                                           "SimulatedGps Thread",
                                                           ThreadPriority.Normal);
                        _gpsThread.Start();
                    }
                }
                // Always signalled. A thread that is still wanted wakes without stepping and
                // recomputes its wait from the new settings, and a detached thread wakes and
                // exits.
                _sleepInterruptEvent.Set();
            }
            // Just in case gpsThread is waiting on a long sleep.
            // Wait outside lock() because gpsThread may be trying to lock()
            if (gpsThreadToJoin != null)
                gpsThreadToJoin.Join();
        }

        private void TickLoop()
        {
            while (true)
            {
                int waitDuration;
                double stepDurationSeconds;
                lock (this)
                {
                    // This replaces _gpsThread with null, so that loop exits.
                    if (_gpsThread != Thread.CurrentThread)
                        break;
                    // +ve => run the GPS thread this often...except:
                    // ...-ve => runs continuously, one Step() immediately after another, never sleeps
                    if (_tickRate > 0)
                    {
                        // Example: a tick rate of 2 with a time multiplier of 10 waits 500 ms and
                        // then steps 5 simulated seconds.
                        waitDuration = (int) (1000/_tickRate);
                        stepDurationSeconds = _timeMultiplier/_tickRate;
                    }
                    else
                    {
                        // Wait(-ve) => no timeout, stop sleeping, don't look for SyncGpsThread()
                        waitDuration = -1;
                        // An infinite wait returns only when the event is signalled, and a
                        // signalled wait never steps, so in this state the loop only re-checks
                        // whether it has been detached.
                        stepDurationSeconds = 0;
                    }
                }

                // No lock ~ Don't block SyncGpsThread()
                if (!_sleepInterruptEvent.WaitOne(waitDuration, false))
                {
                    // Nothing to do if stepDurationSeconds reduced to zero by SyncGpsThread()
                    if (stepDurationSeconds > 0)
                    {
                        lock (this)
                        {
                            // Exit if SyncGpsThread() killed this gpsThread...
                            // ...otherwise this gpsThread calls Step()
                            if (_gpsThread != Thread.CurrentThread)
                                break;
                        }
                        Step(TimeSpan.FromSeconds(stepDurationSeconds));
                    }
                }
            }
        }

        /// <summary>
        /// Public entry point, used by the tick loop and for manual stepping; the duration is
        /// simulated time.
        /// </summary>
        public void Step(TimeSpan duration)
        {
            EventHandler handler = null;
            lock (this)
            {
                // While powered down, time is frozen and Update is not raised.
                if (!_isRunning)
                    return;
                duration = CheckPauseDuration(duration);

                if (_path.Count > 0 && _pause <= TimeSpan.Zero)
                {
                    StepAlongPath(duration);
                }
                else
                {
                    // With no path or an active pause the vehicle stands still, but time and the
                    // Position still advance.
                    _currentSpeedMPS = 0;
                }

                UpdatePosition(duration);

                // The handler is read under the lock and called after it is released, with null
                // event arguments.
                handler = Update;
            }
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void UpdatePosition(TimeSpan duration)
        {
            _time += duration;

            // TickCount moves in simulated time from the previous Position: for example, 1000 plus
            // a 0.5 s step gives 1500.
            _currentPosition = new Position(++_ix)
            {
                heading = _currentHeading,
                location = _currentLocation,
                speed = MathUtil.ConvertUnits(_currentSpeedMPS, SpeedUnit.MetersPerSecond, SpeedUnit.MilesPerHour),
                units = SpeedUnit.MilesPerHour,
                TickCount = _currentPosition.TickCount + (int) duration.TotalMilliseconds,
                time = _time,
                quality =
                    new GpsQuality
                    {
                        indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
                        NumSats = 10,
                        Mode = GpsFixType.FixType3d
                    }
            };
        }


        /// <summary>
        /// Example: with a 2 s pause and a 3 s step, the pause goes to -1 s, and Step receives the
        /// 1 s left over, with speed refreshed for moving again. With a 2 s pause and a 1 s step, 1
        /// s of pause remains and the full second is returned, so time advances while the vehicle
        /// stays put.
        /// </summary>
        private TimeSpan CheckPauseDuration(TimeSpan duration)
        {
            if (_pause > TimeSpan.Zero)
            {
                _pause -= duration;
                if (_pause <= TimeSpan.Zero)
                {
                    // Only do part of the expected duration
                    duration = TimeSpan.Zero - _pause;
                    _pause = TimeSpan.Zero;
                    UpdateVehicleSpeed();
                }
            }
            return duration;
        }

        public void SetTurningRadius(double value, DistanceUnit units)
        {
            _turningRadiusMeters = MathUtil.ConvertUnits(value, units, DistanceUnit.METERS);
        }

        public double GetTurningRadius(DistanceUnit units)
        {
            return MathUtil.ConvertUnits(_turningRadiusMeters, DistanceUnit.METERS, units);
        }

        private void UpdateHeading()
        {
            // Callers guarantee at least two points on the path.
            var distanceToNextSegment = _currentLocation.DistanceTo(_path[1], DistanceUnit.METERS);
            var distanceSinceLastSegment = _currentLocation.DistanceTo(_path[0], DistanceUnit.METERS);

            var newHeading = MathUtil.GetHeading(_path[0], _path[1]);

            // First, smooth out the end of the current segment
            if (distanceSinceLastSegment < _turningRadiusMeters)
            {
                // Interpolate heading 
                var headingDiff = MathUtil.HeadingDiff(_previousSegmentHeading, newHeading);

                // The blend fraction rises from 0.5 at the vertex to 1 at one radius past it.
                // Example: with R = 10 m and 5 m past the vertex, the heading is 0.75 of the way
                // from the previous heading to the new one.
                _currentHeading = _previousSegmentHeading +
                    (headingDiff * ((distanceSinceLastSegment + _turningRadiusMeters) / (_turningRadiusMeters * 2)));

                return;
            }

            // Next, smooth out the beginning of the next segment, if there is one
            if (distanceToNextSegment < _turningRadiusMeters && _path.Count > 2)
            {
                // Interpolate heading
                var nextHeading = MathUtil.GetHeading(_path[1], _path[2]);
                var adjustedHeadingDiff = MathUtil.HeadingDiff(newHeading, nextHeading);

                // The blend fraction rises from 0 at one radius before the next vertex to 0.5 at
                // the vertex, which matches the value the segment after it starts from.
                _currentHeading = newHeading +
                    (adjustedHeadingDiff * ((_turningRadiusMeters - distanceToNextSegment) / (_turningRadiusMeters * 2)));

                return;
            }

            _currentHeading = newHeading;
        }

        private void UpdateVehicleSpeed()
        {
            // The speed is fixed at this point and stays until the next refresh: on construction,
            // a new location or path, the end of a pause, or reaching a vertex.
            _currentSpeedMPS = _speedLimitProviderMPS(_currentLocation, _currentHeading) * _speedMultiplier;
        }

        private void StepAlongPath(TimeSpan duration)
        {
            // Add speed
            var deltaMeters = duration.TotalSeconds*_currentSpeedMPS;

            do
            {
                // Fewer than two points means the end has been reached; the path is cleared and
                // the location stays where it is.
                if (_path.Count < 2)
                {
                    _path.Clear();
                    return;
                }

                var segmentLengthMeters = _path[0].DistanceTo(_path[1], DistanceUnit.METERS);

                // Remove zero-length segments
                if (segmentLengthMeters <= 0)
                {
                    _path.RemoveAt(0);
                    continue;
                }

                // Example: on a 100 m segment at progress 0.4, moving 80 m gives 1.2. That passes
                // the vertex with 20 m left over, which carries into the next segment.
                _segmentProgress += deltaMeters/segmentLengthMeters;
                if (_segmentProgress < 1)
                {
                    _currentLocation = MathUtil.Interpolate(_path[0], _path[1], _segmentProgress);
                    UpdateHeading();
                    return;
                }

                // How far did we go past the end?
                deltaMeters = segmentLengthMeters*(_segmentProgress - 1);
                _segmentProgress = 0;
                // The heading of the finished segment is recorded for smoothing at the start of
                // the next one.
                _previousSegmentHeading = MathUtil.GetHeading(_path[0], _path[1]);
                _path.RemoveAt(0);
                _currentLocation = _path[0];
                // The leftover distance above was still computed at the old speed; the new speed
                // applies from the next step.
                UpdateVehicleSpeed();
                if (_path.Count == 1)
                {
                    // A single point left means the vehicle is at the final point, so the path is
                    // emptied and later steps stop moving.
                    _path.Clear();
                }
            } while (_path.Count > 0);
        }

        public void PowerUp()
        {
            lock (this)
            {
                _isRunning = true;
            }
            // Powering up or down also starts or stops the tick thread through SyncGpsThread.
            SyncGpsThread();
        }

        public void PowerDown()
        {
            lock (this)
            {
                _isRunning = false;
            }
            SyncGpsThread();
        }

        public bool PoweredUp
        {
            // Read without the lock, unlike the other properties.
            get { return _isRunning; }
        }

        private double _speedMultiplier = 1d;
        private double _timeMultiplier = 1d;
        private bool _isRunning = true;

        public event EventHandler Update;

        #region IGps Members

        public event Action<Exception> GPSException
        {
            add { }
            remove { }
        }

        public Position Position
        {
            // Returns the Position built by the latest Step, or the placeholder before the first
            // one.
            get { lock (this) return _currentPosition; }
        }

        #endregion
    }
}
