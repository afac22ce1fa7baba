using System;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Announcer;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Media;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// Watches the vehicle's speed against the limit in force (the road's, or the company's when
    /// lower): a little over it warns, well over it alerts. Each check posts the speed alert
    /// shown; the driver hears the tone (and the spoken alert) as it turns worse, when speed
    /// alerts are announced. With the full motion lock the app's typing is locked while the
    /// vehicle moves.
    /// </summary>
    public class MotionManager : IMotionManager
    {
        /// <summary>Over the limit by more than this (mph), the speed alerts rather than warns.</summary>
        public const double AlertToleranceMph = 5;

        /// <summary>Faster than this (mph), the vehicle moves.</summary>
        public const double MovingMph = 5;

        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly Func<INavAnnouncer> _announcer;
        readonly Func<IAudio> _audio;
        double _companyLimitMph;
        IVehicleSpeed _lastStatus;
        bool _isMotionLocked;

        public MotionManager(IEventBus eventBus, IPreferenceService preferences, Func<INavAnnouncer> announcer, Func<IAudio> audio)
        {
            _eventBus = eventBus;
            _preferences = preferences;
            _announcer = announcer;
            _audio = audio;
            _eventBus.Register(this);
        }

        /// <summary>The lock on typing changed (true: locked).</summary>
        public event Action<bool> MotionLockChanged = locked => { };

        public bool IsMotionLocked => _isMotionLocked;

        public SpeedAlert.SpeedLevel SpeedStatus { get; private set; }

        public SpeedAlert.LimitSource SpeedLimitSource { get; private set; }

        public void SetCompanySpeedLimit(double limit, SpeedUnit units) =>
            _companyLimitMph = limit > 0 ? MathUtil.ConvertUnits(limit, units, SpeedUnit.MilesPerHour) : 0;

        public double GetCompanySpeedLimit(SpeedUnit units) => MathUtil.ConvertUnits(_companyLimitMph, SpeedUnit.MilesPerHour, units);

        [Handle]
        public void Handle(PreferenceChanged evt)
        {
            if ((evt.Key == Keys.AlwaysShowCurrentSpeedAndLimit || evt.Key == Keys.MotionLockLevel) && _lastStatus != null) CheckSpeed(_lastStatus);
        }

        public void CheckSpeed(IVehicleSpeed status)
        {
            _lastStatus = status;
            var speedMph = status.VehicleSpeedUnit == SpeedUnit.Unknown ? 0 : MathUtil.ConvertUnits(status.VehicleSpeed, status.VehicleSpeedUnit, SpeedUnit.MilesPerHour);
            var roadLimitMph = status.SpeedLimitUnit == SpeedUnit.Unknown || status.SpeedLimit <= 0 ? 0
                : MathUtil.ConvertUnits(status.SpeedLimit, status.SpeedLimitUnit, SpeedUnit.MilesPerHour);
            double limitMph;
            if (_companyLimitMph > 0 && (roadLimitMph <= 0 || _companyLimitMph < roadLimitMph))
            {
                limitMph = _companyLimitMph;
                SpeedLimitSource = SpeedAlert.LimitSource.Company;
            }
            else
            {
                limitMph = roadLimitMph;
                SpeedLimitSource = roadLimitMph > 0 ? SpeedAlert.LimitSource.Road : SpeedAlert.LimitSource.None;
            }

            var previous = SpeedStatus;
            SpeedStatus = limitMph <= 0 || speedMph <= limitMph ? SpeedAlert.SpeedLevel.Normal
                : speedMph > limitMph + AlertToleranceMph ? SpeedAlert.SpeedLevel.Alert : SpeedAlert.SpeedLevel.Warn;
            var active = SpeedStatus != SpeedAlert.SpeedLevel.Normal || (_preferences.AlwaysShowCurrentSpeedAndLimit && limitMph > 0);
            var unit = _preferences.DistanceUnits == UnitSystem.Metric ? SpeedUnit.KilometersPerHour : SpeedUnit.MilesPerHour;
            _eventBus.Post(new SpeedAlert((int)Math.Round(MathUtil.ConvertUnits(speedMph, SpeedUnit.MilesPerHour, unit)),
                (int)Math.Round(MathUtil.ConvertUnits(limitMph, SpeedUnit.MilesPerHour, unit)), SpeedStatus, active));
            if (SpeedStatus > previous && _preferences.AnnounceSpeedAlerts) Announce(SpeedStatus);

            var locked = _preferences.MotionLockLevel == MotionLockLevel.Full && speedMph > MovingMph;
            if (locked != _isMotionLocked)
            {
                _isMotionLocked = locked;
                MotionLockChanged(locked);
            }
        }

        void Announce(SpeedAlert.SpeedLevel level)
        {
            _audio()?.PlaySound(level == SpeedAlert.SpeedLevel.Alert ? SoundBite.SpeedAlert : SoundBite.SpeedWarning);
            if (_preferences.VerbalSpeedAlerts) _announcer()?.Say(Platform.Translate(level == SpeedAlert.SpeedLevel.Alert ? "phrase/speed_alert" : "phrase/speed_warning"));
        }
    }
}
