using System;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using LanguageExt;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// When turns are announced, from the preferences: distance windows ("[earliest,latest],..."
    /// in metres: once within each) and times before the turn ("20,5" seconds: once at each).
    /// </summary>
    public class NotificationCoordinator : INotificationCoordinator
    {
        readonly IPreferenceService _preferences;

        public NotificationCoordinator(IPreferenceService preferences)
        {
            _preferences = preferences;
            ReloadDistanceAndTimeToTurnPolicy();
        }

        public ImmutableList<TimeSpan> TimePolicy { get; private set; }

        public ImmutableList<NotificationDistanceWindow> DistancePolicy { get; private set; }

        /// <summary>The seconds the vehicle needs to the current step at its speed (the step's own time when it stands).</summary>
        public double GetTimeToNextDirectionS(IVehicleStatus vehicleStatus, Option<INavMovementEvent> currentMovement)
        {
            return currentMovement.Match(movement =>
            {
                var speed = GeoBase.MathUtil.ConvertUnits(vehicleStatus.VehicleSpeed, vehicleStatus.VehicleSpeedUnit, GeoBase.SpeedUnit.MetersPerSecond);
                return speed > 0.5 ? movement.GetRemainingDistance(GeoBase.DistanceUnit.METERS) / speed : movement.RemainingTime.TotalSeconds;
            }, () => double.MaxValue);
        }

        public void ReloadDistanceAndTimeToTurnPolicy()
        {
            DistancePolicy = Regex.Matches(_preferences.DistanceToTurnAnnouncePolicy ?? string.Empty, @"\[\s*([\d.]+)\s*,\s*([\d.]+)\s*\]")
                .Cast<Match>()
                .Select(m => new NotificationDistanceWindow(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                    double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture)))
                .ToImmutableList();
            TimePolicy = (_preferences.TimeToTurnAnnouncePolicy ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => TimeSpan.FromSeconds(double.Parse(s.Trim(), CultureInfo.InvariantCulture)))
                .ToImmutableList();
        }
    }
}
