/*
 * Plain carriers for map style choices. MapStyleArgs collects the four display flags passed to
 * style URL lookup, and the two event types signal a style change or a satellite switch.
 */
namespace Zennetia.Navigation.Mapping
{
    public class MapStyleArgs
    {
        public bool IsNightMode { get; set; }
        public bool IsSatelliteMode { get; set; }
        public bool IsTrafficEnabled { get; set; }
        public bool ShouldShowFastTraffic { get; set; }
    }

    public class ChangeMapStyleEvent
    {
        public ChangeMapStyleEvent()
        {
        }
    }

    public class SatelliteMapModeSwitchEvent
    {
        public bool IsSatelliteMode { get; }

        public SatelliteMapModeSwitchEvent(bool isSatelliteMode)
        {
            IsSatelliteMode = isSatelliteMode;
        }
    }
}
