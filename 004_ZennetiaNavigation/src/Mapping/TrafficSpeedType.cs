/*
 * Five traffic speed bands, declared from Fast down to VerySlow.
 */
namespace Zennetia.Navigation.Mapping
{
    public enum TrafficSpeedType
    {
        Fast,
        Moderate,
        Medium,
        Slow,
        VerySlow
    }
}
