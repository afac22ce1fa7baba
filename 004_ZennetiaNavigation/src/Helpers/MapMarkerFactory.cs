/*
 * Picks marker textures for a NavSite and turns the site into a map object through IMap. Each site
 * is classified by a fixed priority: POI types first, then custom marker type, then yard, then a
 * default white marker. The normal, highlight and destination texture pickers all follow that same
 * order. NavSiteToMapMarker passes the chosen texture to the map's polygon, circle or billboard
 * creator, depending on the site's shape data.
 */
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Views;
using Zennetia.Sites.Core.Models;
using IMap = Zennetia.Navigation.Mapping.IMap;
using GBMap = Zennetia.GeoBase.IMap;

namespace Zennetia.Navigation.Helpers
{
    public static class MapMarkerFactory
    {
        /// <summary>
        /// Stored without an extension; the pickers append ".png" themselves.
        /// </summary>
        private const string DEFAULT_TEXTURE = TexturesFolder + "/marker_white";
        /// <summary>
        /// Billboard icon size for non-destination markers. Destinations use the larger size below,
        /// and both are multiplied by display density on GeoBase maps.
        /// </summary>
        private const double DEFAULT_TEXTURE_SIZE = 22;
        private const double DEFAULT_TEXTURE_SIZE_FOR_DESTINATION = 30;

        private const string TexturesFolder = "textures";

        /// <summary>
        /// Returns texture layers, background first and icon last. For POI sites, only the first
        /// PoiTypes entry picks the icon, so at least one entry is expected. Because POI is tested
        /// first, a POI site that also has a custom marker type gets the POI icon.
        /// </summary>
        public static string[] GetIconImageNames(NavSite navSite)
        {
            var iconImageName = string.Empty;

            if (navSite.PoiTypes != null)
            {
                iconImageName = TexturesFolder + "/" + PoiUIHelper.GetIconImageName(navSite.PoiTypes[0]);
                // Two layers are returned here. NavSiteToMapMarker takes the last element for
                // non-destination markers, so it uses the POI icon rather than the circle
                // background.
                return new[] { TexturesFolder + "/poi_circle.png", iconImageName };
            }

            if (navSite.CustomMarkerType != CustomMarkerTypes.None)
            {
                iconImageName = TexturesFolder + "/" + CustomMarkerUtil.GetMarkerIconName(navSite.CustomMarkerType);
                //do not need background texture for these sites
                return new[] { iconImageName };
            }

            if (navSite.HasYard)
            {
                return new[] { TexturesFolder + "/other_blue_square.png" };
            }

            return new[] { DEFAULT_TEXTURE + ".png" };
        }

        /// <summary>
        /// The highlight oval colour follows the same priority: grey for POI sites, blue for custom
        /// markers, and red for everything else, yard sites included.
        /// </summary>
        public static string GetIconImageNameHighlight(NavSite navSite)
        {
            if (IsPOISite(navSite))
            {
                return TexturesFolder + "/oval_grey.png";
            }

            if (IsMarkerSite(navSite))
            {
                return TexturesFolder + "/oval_blue.png";
            }

            //For all other sites
            return TexturesFolder + "/oval_red.png";
        }

        /// <summary>
        /// Unlike GetIconImageNames, PoiTypes is not checked here. A POI site shown as a
        /// destination therefore gets its custom marker icon, the yard texture or the default
        /// texture.
        /// </summary>
        public static string GetIconImageNameAsDestination(NavSite navSite)
        {
            var iconImageName = string.Empty;

            if (navSite.CustomMarkerType != CustomMarkerTypes.None)
            {
                iconImageName = TexturesFolder + "/" + CustomMarkerUtil.GetMarkerIconName(navSite.CustomMarkerType);
                return iconImageName;
            }
            if (navSite.HasYard)
            {
                return TexturesFolder + "/other_blue_square.png";
            }
            return DEFAULT_TEXTURE + ".png";
        }

        private static bool IsPOISite(NavSite navSite)
        {
            return navSite.PoiTypes != null;
        }

        private static bool IsMarkerSite(NavSite navSite)
        {
            return navSite.CustomMarkerType != CustomMarkerTypes.None;
        }

        /// <summary>
        /// Returns null for a null site. A polygon site with yard points and a circle site with a
        /// positive radius become shaped sites with gates and access paths. Anything else,
        /// including a polygon without yard points or a circle without a radius, falls through to a
        /// billboard icon. The result is typed object because the map decides what it creates.
        /// </summary>
        public static object NavSiteToMapMarker(NavSite navSite, IMap map, bool isDestination = true)
        {
            if (navSite == null)
            {
                return null;
            }

            var iconImageNames = GetIconImageNames(navSite);

            // This initial value is always replaced by one of the two branches below.
            var texture = DEFAULT_TEXTURE;
            if (isDestination)
            {
                texture = GetIconImageNameAsDestination(navSite);
            }
            else
            {
                texture = iconImageNames[iconImageNames.Length - 1];
            }

            // ShapeType is compared as a nullable, so a null shape skips both shaped branches.
            if (navSite.ShapeType != null && (navSite.ShapeType == YardShape.Polygon))
            {
                if (navSite.Yard != null && navSite.Yard.Any())
                {
                    // Null Gates or AccessPaths become empty collections, so the map always
                    // receives non-null sequences. The approach and departure sequences are
                    // deferred LINQ queries, evaluated only when the map enumerates them.
                    var gates = navSite.Gates?.Select(gate => gate.Location).ToList() ?? new List<LatLon>();
                    // Each access path flagged as an approach contributes one point list from its
                    // ApproachPoints. A path flagged both ways appears in both sequences.
                    var approachPoints = navSite.AccessPaths?.Where(path => path.IsApproach).Select(path => AccessPathToLatLonList(path.ApproachPoints)) ?? new List<List<LatLon>>();
                    var departurePoints = navSite.AccessPaths?.Where(path => path.IsDeparture).Select(path => AccessPathToLatLonList(path.DeparturePoints)) ?? new List<List<LatLon>>();

                    return map.CreatePolygonSite(texture,
                                                 navSite.Position,
                                                 gates,
                                                 approachPoints,
                                                 departurePoints,
                                                 navSite.Yard,
                                                 isDestination);
                }
            }

            if (navSite.ShapeType != null && navSite.ShapeType == YardShape.Circle)
            {
                // A null, zero or negative radius skips the circle, and the site becomes a
                // billboard icon instead.
                if (navSite.RadiusMeters != null && navSite.RadiusMeters > 0)
                {
                    var gates = navSite.Gates?.Select(gate => gate.Location).ToList() ?? new List<LatLon>();
                    var approachPoints = navSite.AccessPaths?.Where(path => path.IsApproach).Select(path => AccessPathToLatLonList(path.ApproachPoints)) ?? new List<List<LatLon>>();
                    var departurePoints = navSite.AccessPaths?.Where(path => path.IsDeparture).Select(path => AccessPathToLatLonList(path.DeparturePoints)) ?? new List<List<LatLon>>();

                    // The map receives the radius in miles, converted from the site's meters.
                    return map.CreateCircleSite(texture,
                                                navSite.Position,
                                                gates,
                                                approachPoints,
                                                departurePoints,
                                                MathUtil.ConvertUnits((double)navSite.RadiusMeters, DistanceUnit.METERS, DistanceUnit.MILES),
                                                isDestination);
                }
            }

            // For example, a destination on a GeoBase map with display density 2 gets 30 × 2 = 60.
            // Other map types keep the unscaled 30 or 22.
            var textureSize = isDestination ? DEFAULT_TEXTURE_SIZE_FOR_DESTINATION : DEFAULT_TEXTURE_SIZE;

            // map is typed as the navigation IMap; this tests whether the instance also implements
            // the GeoBase IMap.
            if (map is GBMap)
            {
                textureSize *= UIHelper.DisplayDensity;
            }

            return map.CreateBillboardIcon(texture, navSite.Position, textureSize);
        }

        /// <summary>
        /// Places a billboard icon at the site's position with no shape handling, so navSite must
        /// be non-null. A null, empty or whitespace texture and a size of exactly 0 are replaced by
        /// the defaults. Negative sizes pass through unchanged.
        /// </summary>
        public static object CreateMarker(NavSite navSite, IMap map, string texture = "", double textureSize = 0d)
        {
            if (string.IsNullOrWhiteSpace(texture))
            {
                texture = DEFAULT_TEXTURE;
            }
            if (textureSize == 0)
            {
                textureSize = DEFAULT_TEXTURE_SIZE;
            }

            return map.CreateBillboardIcon(texture, navSite.Position, textureSize);
        }

        private static IList<LatLon> AccessPathToLatLonList(IAccessPathPoint[] pathPoints)
        {
            // Projects each access point to its LatLon and keeps the path order.
            return pathPoints.Select(accessPathPoint => accessPathPoint.Point).ToList();

        }


    }
}
