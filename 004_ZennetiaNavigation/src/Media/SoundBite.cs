/*
 * Sounds for speed warnings and upcoming maneuvers; None stands for no sound.
 */
namespace Zennetia.Navigation.Media
{
    public enum SoundBite
    {
        None,
        SpeedWarning,
        SpeedAlert,
        UpcomingManeuverSoundAlertVolHigh,
        UpcomingManeuverSoundAlertVolLow,
    }
}
