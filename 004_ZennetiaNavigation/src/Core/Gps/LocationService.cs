using System;
using System.Threading;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Core.Gps
{
    /// <summary>
    /// The app's source of positions: the GPS the location settings ask for (made anew when they
    /// change), smoothed by GeoBase's Kalman filter when a device GPS updates at a set frequency,
    /// and the last place and heading it gave.
    /// </summary>
    public class LocationService : ILocationService
    {
        readonly IGpsFactory _gpsFactory;
        readonly IPreferenceService _preferences;
        readonly IEventBus _eventBus;
        readonly IInvoker _invoker;
        readonly Func<LatLon> _defaultLocation;
        IGps _gps;
        Timer _kalmanTimer;
        int _kalmanFrequency;
        bool _suspended;
        LatLon _lastKnownLocation = LatLon.Empty;

        public LocationService(IGpsFactory gpsFactory, IPreferenceService preferences, IEventBus eventBus, IInvoker invoker, Func<LatLon> defaultLocation)
        {
            _gpsFactory = gpsFactory;
            _preferences = preferences;
            _eventBus = eventBus;
            _invoker = invoker;
            _defaultLocation = defaultLocation;
            // Registering lets the bus call WhenGpsSettingsChange; Dispose unregisters.
            _eventBus.Register(this);
        }

        public event Action<IGps> GpsSourceChanged = gps => { };

        public IGps Gps
        {
            get => _gps;
            set
            {
                // The old GPS is unhooked before it is powered down and disposed, so no late
                // update from it reaches OnUpdate. The new one is powered up only while the
                // service is not suspended.
                var old = _gps;
                if (old != null)
                {
                    old.Update -= OnUpdate;
                    old.PowerDown();
                    (old as IDisposable)?.Dispose();
                }
                _gps = value;
                if (_gps != null)
                {
                    _gps.Update += OnUpdate;
                    if (!_suspended) _gps.PowerUp();
                }
                // Listeners hear every change, a change to null included.
                GpsSourceChanged(_gps);
            }
        }

        void OnUpdate(object sender, EventArgs e)
        {
            var position = ((IGps)sender).Position;
            // Fixes without a valid place are skipped, so the last known location keeps the last
            // good one.
            if (!position.location.IsValid) return;
            _lastKnownLocation = position.location;
            // Heading is kept only while moving, so a stop keeps the heading of the last motion.
            if (position.HasValidHeading && position.speed > 0) LastValidHeading = position.heading;
        }

        /// <summary>
        /// This is the live place when the GPS has one, else the last good one, which may be empty.
        /// LastKnownLocation falls back further, to the default location.
        /// </summary>
        public LatLon Location => _gps != null && _gps.Position.location.IsValid ? _gps.Position.location : _lastKnownLocation;

        public LatLon LastKnownLocation => _lastKnownLocation.IsValid ? _lastKnownLocation : _defaultLocation();

        public double LastValidHeading { get; private set; }

        public double SimulationSpeedMultiplier { get; set; } = 1;

        public double SimulationTimeMultiplier
        {
            // Only a feed replay has a time multiplier. Other sources read 1 and ignore sets.
            get => (_gps as NmeaFeedGps)?.TimeMultiplier ?? 1;
            set
            {
                if (_gps is NmeaFeedGps feed) feed.TimeMultiplier = value;
            }
        }

        /// <summary>Replays a trace faster (or slower) by the speed asked for, against the 60 mph of a normal replay.</summary>
        public void SetSpeed(double speed, SpeedUnit speedUnit)
        {
            // Example: 120 km/h is about 74.6 mph, a multiplier of about 1.24. The floor of 0.1
            // makes zero or negative speeds replay at a tenth.
            SimulationTimeMultiplier = Math.Max(0.1, MathUtil.ConvertUnits(speed, speedUnit, SpeedUnit.MilesPerHour) / 60);
        }

        /// <summary>
        /// There are no bounds here. NmeaFeedGps floors the multiplier at 0.01 only when it sleeps.
        /// </summary>
        public void IncreaseSpeed() => SimulationTimeMultiplier *= 2;

        public void DecreaseSpeed() => SimulationTimeMultiplier /= 2;

        public bool IsKalmanFilteredGpsUpdateEnabled => _gps is KalmanFilteredGps && _kalmanFrequency > 0;

        /// <summary>The device GPS is smoothed and reported every so many milliseconds (0: as it comes, unsmoothed).</summary>
        public void SetKalmanFilteredGpsUpdateFrequency(int gpsUpdateFrequency)
        {
            _kalmanFrequency = gpsUpdateFrequency;
            ResumeUpdateKalmanFilteredGps();
        }

        public void PauseUpdateKalmanFilteredGps()
        {
            _kalmanTimer?.Dispose();
            _kalmanTimer = null;
        }

        public void ResumeUpdateKalmanFilteredGps()
        {
            // The old timer is always stopped first, so two timers never run at once.
            PauseUpdateKalmanFilteredGps();
            if (_gps is KalmanFilteredGps kalman && _kalmanFrequency > 0)
            {
                // The timer holds the KalmanFilteredGps of this moment, so a swap of the GPS needs
                // this call again; SetupGpsFromPreferences makes it. The first tick comes after
                // one period, on a pool thread.
                _kalmanTimer = new Timer(_ => kalman.FireUpdate(), null, _kalmanFrequency, _kalmanFrequency);
            }
        }

        public void SetupGpsFromPreferences()
        {
            var config = LocationServiceConfig.FromSettings(_preferences);
            var gps = _gpsFactory.CreateGps(config, _defaultLocation(), _invoker);
            // Smoothing applies only to the device GPS, outside planning mode, with a frequency
            // above 0.
            var smooth = config.GpsFeeder == GpsFeederType.Gps && !config.IsPlanningModeEnabled && config.KalmanFilteredGpsUpdateFrequency > 0;
            Gps = smooth ? new KalmanFilteredGps(gps) : gps;
            // This must follow the Gps swap, since the timer looks at the current GPS. A frequency
            // of 0 stops the timer.
            SetKalmanFilteredGpsUpdateFrequency(smooth ? config.KalmanFilteredGpsUpdateFrequency : 0);
        }

        /// <summary>Route planning from "lat, lon": the GPS stays there.</summary>
        public void SetupSimulatedLocation(string location)
        {
            _preferences.SimulatedLocation = location;
            // Both settings are stored before the GPS is rebuilt from them.
            _preferences.Set(Keys.GpsPlanningModeEnabled, true);
            SetupGpsFromPreferences();
        }

        /// <summary>A simulated GPS drives the path (a trace of points) as a replay.</summary>
        public void SetSimulatedGpsPath(LatLon[] path)
        {
            if (_gps is ISimulatedGps simulated) simulated.BeginNavigation(path);
        }

        public void ClearSimulatedGpsPath()
        {
            if (_gps is ISimulatedGps simulated) simulated.EndNavigation();
        }

        /// <summary>
        /// The rebuild goes through the invoker, not on the publisher's thread. It rereads the
        /// preferences and leaves the event's Config unused.
        /// </summary>
        [Handle]
        public void WhenGpsSettingsChange(GpsSettingsChanged changed) => _invoker.Run(SetupGpsFromPreferences);

        public void OnPreferenceChanged(string key)
        {
            if (key == Keys.GpsFeeder || key == Keys.GpsFeedFilename || key == Keys.GpsPlanningModeEnabled || key == Keys.SimulatedLocation)
            {
                SetupGpsFromPreferences();
            }
        }

        public void Suspend()
        {
            _suspended = true;
            // The Kalman timer stops before the GPS, so it fires no updates for a powered-down
            // source.
            PauseUpdateKalmanFilteredGps();
            _gps?.PowerDown();
        }

        public void Unsuspend()
        {
            _suspended = false;
            // On resume the order is reversed: the GPS runs before the timer restarts.
            _gps?.PowerUp();
            ResumeUpdateKalmanFilteredGps();
        }

        public void SetNavigationStatus(bool isNavigating)
        {
            // Only the end of navigation acts here; a path is started by SetSimulatedGpsPath.
            if (!isNavigating) ClearSimulatedGpsPath();
        }

        public void Dispose()
        {
            _eventBus.Unregister(this);
            PauseUpdateKalmanFilteredGps();
            // Setting null unhooks, powers down and disposes the GPS.
            Gps = null;
        }
    }
}
