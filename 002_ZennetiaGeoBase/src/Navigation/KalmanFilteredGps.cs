/*
 * Wraps another GPS source and serves filtered positions, running latitude, longitude and speed
 * through separate Kalman1DFilter instances. An inner Update is accepted only for a valid fix that
 * is newer by more than MinimumUpdatePeriod or more accurate. The filters are reset on the first
 * fix, after a jump beyond ResetMetersThreshold, or when an older but more accurate fix arrives;
 * UpdatePrediction then feeds them. Reading Position extrapolates the filters from the last
 * accepted fix to the current time. Heading is held at low speed and recomputed only after enough
 * travel. One lock guards the update handler and the Position getter.
 */
using System;

namespace Zennetia.GeoBase.Navigation
{
    public class KalmanFilteredGps : IGpsWrapper, IGps
    {
        #region Member Variables

        readonly Kalman1DFilter _latFilter;
        readonly Kalman1DFilter _lonFilter;
        readonly Kalman1DFilter _speedFilter;

        readonly object _padlock = new object();

        Position _recordedPosition;
        DateTime _timeOfLastUpdate;

        private bool _hasReceivedPosition;
        /// <summary>
        /// LatLon.Empty marks that no heading anchor exists yet, so the first processed fix always
        /// sets the heading.
        /// </summary>
        private LatLon _lastHeadingUpdatePos = LatLon.Empty;

        private double _currentHeading;

        #endregion

        #region Constants

        private const double Variance = 0.0001;
        private const double MaxGain = 0.4;
        private const double MaxAccelerationMetersPerSecond = 11.11; // = 40kph^2

        private static readonly TimeSpan DefaultMinimumUpdatePeriod = TimeSpan.FromSeconds(0.5);
        private const double DefaultHeadingMphThreshold = 5;
        private const double DefaultHeadingUpdateMeters = 10;
        private const double DefaultResetMetersThreshold = 100;

        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty handler, so FireUpdate can raise it without a null check.
        /// </summary>
        public event EventHandler Update = (o, s) => { };
        public event Action<Exception> GPSException;

        #endregion

        #region Setup

        /// <summary>
        /// Time of the last fix whose speed change passed the acceleration check. Acceleration is
        /// measured from here, so rejected fixes lengthen the interval used for the next check.
        /// </summary>
        private DateTime _timeOfLastSensibleSpeed = DateTime.MinValue;
        public KalmanFilteredGps(IGps source)
        {
            HeadingMphThreshold = DefaultHeadingMphThreshold;
            HeadingUpdateMeters = DefaultHeadingUpdateMeters;
            ResetMetersThreshold = DefaultResetMetersThreshold;
            MinimumUpdatePeriod = DefaultMinimumUpdatePeriod;

            InnerGps = source;
            // PowerUp at the end powers the source and processes its current position once.
            InnerGps.Update += InnerGps_Update;
            InnerGps.GPSException += InnerGps_GPSException;

            _latFilter = new Kalman1DFilter();
            _lonFilter = new Kalman1DFilter();
            _speedFilter = new Kalman1DFilter();

            PowerUp();
        }

        public void FireUpdate()
        {
            Update(this, null);
        }

        private void InnerGps_GPSException(Exception obj)
        {
            if (GPSException != null)
                GPSException(obj);
        }

        void InnerGps_Update(object sender = null, EventArgs e = null)
        {
            Position newPosition = InnerGps.Position;

            lock (_padlock)
            {
                // Both comparisons use the last recorded fix, which before any fix is the default
                // Position.
                var isUpToDate = (newPosition.time - _recordedPosition.time > MinimumUpdatePeriod);
                var isMoreAccurate = (newPosition.HorizontalAccuracy < _recordedPosition.HorizontalAccuracy);

                if (!newPosition.location.IsValid || !(isUpToDate || isMoreAccurate))
                    return;

                // Reset seeds each filter with the new reading and zero velocity. The speed filter
                // gets a gain cap of 1, so it may follow speed readings fully.
                if (!_hasReceivedPosition ||
                    MathUtil.GetEstimatedDistSqr(newPosition.location, _recordedPosition.location)
                    > _resetDistanceSquared || (!isUpToDate && isMoreAccurate))
                {
                    _latFilter.Reset(Variance,
                        Variance/1, 0.00001, 0.00001,
                        MaxGain, newPosition.location.Lat);
                    _lonFilter.Reset(Variance,
                        Variance/1, 0.00001, 0.00001,
                        MaxGain, newPosition.location.Lon);
                    _speedFilter.Reset(Variance,
                        Variance/1, 0.00001, 0.00001,
                        1, newPosition.speed);
                }

                UpdatePrediction(newPosition);
            }
        }

        private bool IsSensibleSpeed(Position latest)
        {
            if (!_hasReceivedPosition)
                return true;

            // Acceleration comes out in the recorded fix's speed unit per second and is then
            // converted to meters per second.
            var acceleration = (latest.speed - _recordedPosition.speed)/
                               (latest.time - _timeOfLastSensibleSpeed).TotalSeconds;
            acceleration = MathUtil.ConvertUnits(acceleration,
                _recordedPosition.units, SpeedUnit.MetersPerSecond);

            bool sensible = Math.Abs(acceleration) < MaxAccelerationMetersPerSecond;

            if (sensible)
                _timeOfLastSensibleSpeed = latest.time;

            return sensible;
        }

        private void UpdatePrediction(Position latest)
        {
            // Fixes 0.01 seconds or less after the last one skip the filters but still update
            // heading and the recorded fix.
            var timeDiff = latest.time.Subtract(_recordedPosition.time).TotalSeconds;

            
            // Below this speed the reported heading is treated as unreliable.
            bool isTooSlow = MathUtil.ConvertUnits(latest.speed, latest.units, SpeedUnit.MilesPerHour) < HeadingMphThreshold;

            if (timeDiff > 0.01)
            {              
                // A fix passing the acceleration check gets filter velocity from its heading; a
                // slow fix without a heading gets zero velocity.
                if (IsSensibleSpeed(latest) && (latest.HasValidHeading || isTooSlow))
                {
                    double dvellat = 0.0;
                    double dvellon = 0.0;
                    if (latest.HasValidHeading)
                    {
                        // Splits speed into degrees per second north and east. The east part is
                        // divided by cos(latitude) because a degree of longitude shrinks away from
                        // the equator. A heading of 90 puts all of it on longitude.
                        var angle = Math.PI * latest.heading / 180;
                        var newSpeed = MathUtil.ToDegrees(MathUtil.ConvertUnits(latest.speed,
                            latest.units, SpeedUnit.RadiansPerSecond));
                        dvellon = newSpeed * Math.Sin(angle)
                            / Math.Cos(MathUtil.ConvertUnits(latest.location.Lat,
                            DistanceUnit.DEGREES, DistanceUnit.RADIANS));
                        dvellat = newSpeed * Math.Cos(angle);
                    }

                    _lonFilter.Update(latest.location.Lon, timeDiff, dvellon / timeDiff);
                    _latFilter.Update(latest.location.Lat, timeDiff, dvellat / timeDiff);
                    _speedFilter.Update(latest.speed, timeDiff, Double.MaxValue); // Speed accuracy unknown.
                }
                else
                {
                    // Carries the previous speed forward. The speed filter is left untouched, and
                    // the position filters get no device velocity.
                    latest.speed = _recordedPosition.speed;

                    // Update but act as if the new 'latest' is the previous (we assume that the gps is just having a dummy moment)
                    // Results is a true prediction and the filter essentially ignores latest.location
                    _lonFilter.Update(latest.location.Lon, timeDiff, Double.MaxValue);
                    _latFilter.Update(latest.location.Lat, timeDiff, Double.MaxValue);
                }

            }

            // At normal speed, or with no anchor yet, the fix's heading is kept and the anchor
            // moves. When slow, heading is recomputed from the anchor once the fix is more than
            // HeadingUpdateMeters away; otherwise the held heading is written back into the fix.
            if (!isTooSlow || !_lastHeadingUpdatePos.IsValid)
            {
                _lastHeadingUpdatePos = latest.location;
                _currentHeading = latest.heading;
            }
            else if (_lastHeadingUpdatePos.DistanceTo(latest.location, DistanceUnit.METERS) > HeadingUpdateMeters)
            {
                _currentHeading = MathUtil.GetHeading(_lastHeadingUpdatePos, latest.location);
                _lastHeadingUpdatePos = latest.location;
                latest.heading = _currentHeading;
            }
            else
            {
                latest.heading = _currentHeading;
            }

            _hasReceivedPosition = true;
            _recordedPosition = latest;
            _timeOfLastUpdate = DateTime.Now;
        }

        #endregion

        #region Wrapper

        public IGps InnerGps { get; private set; }

        private double _resetDistanceSquared;
        /// <summary>
        /// Stored squared, so InnerGps_Update can compare against MathUtil.GetEstimatedDistSqr
        /// without a square root; 100 meters is stored as 10000.
        /// </summary>
        public double ResetMetersThreshold
        {
            get { return Math.Sqrt(_resetDistanceSquared); }
            set { _resetDistanceSquared = value*value; }
        }

        public double HeadingMphThreshold { get; set; }
        public double HeadingUpdateMeters { get; set; }

        public TimeSpan MinimumUpdatePeriod { get; set; }

        #endregion

        #region IGps Members

        public void PowerUp()
        {
            InnerGps.PowerUp();
            InnerGps_Update();
        }

        public void PowerDown()
        {
            InnerGps.PowerDown();
        }

        public bool PoweredUp { get { return InnerGps.PoweredUp; } }

        public Position Position
        {
            get
            {
                lock (_padlock)
                {
                    var newPosition = _recordedPosition;
                    // Only good fixes are extrapolated; other fixes return as recorded. Elapsed
                    // time is wall-clock since the last processed update, so a silent source makes
                    // the prediction run further, through PredictValue's deceleration tail.
                    if (newPosition.IsGoodFix)
                    {
                        var timeDiff = DateTime.Now.Subtract(_timeOfLastUpdate).TotalSeconds;

                        newPosition.location.Lat = _latFilter.PredictValue(timeDiff);
                        newPosition.location.Lon = _lonFilter.PredictValue(timeDiff);

                        newPosition.speed = _speedFilter.PredictValue(timeDiff);
                    }

                    return newPosition;
                }
            }
        }

        #endregion
    }
}
