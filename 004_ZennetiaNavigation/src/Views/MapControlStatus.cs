namespace Zennetia.Navigation.Views
{
    /// <summary>What the map control box offers and shows switched on when it opens.</summary>
    public class MapControlStatus
    {
        public bool IsTrafficEnabled { get; set; }

        public bool IsTrafficSupported { get; set; }

        public bool IsInSatelliteView { get; set; }

        public bool ShouldEnableMapTypeOption { get; set; }

        public bool IsWithinLastMileToDestination { get; set; }

        public bool ShouldEnablePoiSearch { get; set; }

        public bool IsSearchingPois { get; set; }

        public bool ShouldEnableCustomMarkerSearch { get; set; }

        public bool IsSearchingMarkers { get; set; }
    }
}
