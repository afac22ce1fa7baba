using System.Collections.Generic;

namespace Zennetia.Navigation.CustomMarkerSearch
{
    /// <summary>How each kind of the fleet's markers shows (its icon under textures/).</summary>
    public static class CustomMarkerUtil
    {
        public class MarkerCategoryInfo
        {
            public MarkerCategoryInfo(string imageName)
            {
                ImageName = imageName;
            }

            public string ImageName { get; }
        }

        /// <summary>
        /// Every CustomMarkerTypes value needs an entry here, because GetMarkerIconName throws
        /// KeyNotFoundException for a type that has none.
        /// </summary>
        public static readonly IReadOnlyDictionary<CustomMarkerTypes, MarkerCategoryInfo> MarkerCategoryMap =
            new Dictionary<CustomMarkerTypes, MarkerCategoryInfo>
            {
                { CustomMarkerTypes.None, new MarkerCategoryInfo("marker_white") },
                { CustomMarkerTypes.HQ, new MarkerCategoryInfo("marker_hq") },
                { CustomMarkerTypes.FuelStation, new MarkerCategoryInfo("marker_fuel") },
                { CustomMarkerTypes.Other, new MarkerCategoryInfo("marker_blue_white") },
            };

        /// <summary>
        /// The entries hold the bare name and the extension is added here, so HQ gives
        /// "marker_hq.png".
        /// </summary>
        public static string GetMarkerIconName(CustomMarkerTypes markerType) => MarkerCategoryMap[markerType].ImageName + ".png";
    }
}
