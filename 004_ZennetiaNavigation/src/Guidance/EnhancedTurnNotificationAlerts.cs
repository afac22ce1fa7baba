using System;
using TinyIoC;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance.Event;
using Zennetia.Navigation.Media;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.ViewModels;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// The enhanced turn notification's sound: as the vehicle comes close to a manoeuvre, the
    /// upcoming-manoeuvre tone plays at the volume set (when audible turn notifications are on and
    /// the guidance is not muted).
    /// </summary>
    public class EnhancedTurnNotificationAlerts : IDisposable
    {
        readonly GuidanceViewModel _guidance;
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;

        public EnhancedTurnNotificationAlerts(GuidanceViewModel guidance, IEventBus eventBus, IPreferenceService preferences)
        {
            _guidance = guidance;
            _eventBus = eventBus;
            _preferences = preferences;
            _eventBus.Register(this);
        }

        [Handle]
        public void WhenClosenessChanges(ClosenessToManeuverChanged closeness)
        {
            if (!closeness.IsCloseToManeuver || !_preferences.AudibleTurnNotifs || _guidance.IsSilent) return;
            if (!TinyIoCContainer.Current.TryResolve(out IAudio audio)) return;
            audio.PlaySound(_preferences.AudibleTurnNotifsVolume == AudibleTurnAlertVolume.Low
                ? SoundBite.UpcomingManeuverSoundAlertVolLow
                : SoundBite.UpcomingManeuverSoundAlertVolHigh);
        }

        public void Dispose()
        {
            _eventBus.Unregister(this);
        }
    }
}
