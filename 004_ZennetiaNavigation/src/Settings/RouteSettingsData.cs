/*
 * Holds a snapshot of six routing preference flags, filled from an IPreferenceService by From, and
 * compares two snapshots flag by flag with Equals, so callers can tell whether any route option
 * changed between two points in time.
 */
namespace Zennetia.Navigation.Settings {
    public class RouteSettingsData
    {
        public bool RouteAvoidUTurns { get; set; }
        public bool RouteUseTollRoads { get; set; }
        public bool RouteSameSideRouting { get; set; }
        public bool RouteAvoidFerries { get; set; }
        public bool RouteUseHistoricTrafficData { get; set; }
        public bool RouteUseLiveTrafficData { get; set; }

        /// <summary>
        /// True only when all six flags match; a null argument throws NullReferenceException
        /// because other is read directly.
        /// </summary>
        public bool Equals(RouteSettingsData other) {
            return RouteAvoidUTurns == other.RouteAvoidUTurns &&
                   RouteUseTollRoads == other.RouteUseTollRoads &&
                   RouteSameSideRouting == other.RouteSameSideRouting &&
                   RouteAvoidFerries == other.RouteAvoidFerries &&
                   RouteUseHistoricTrafficData == other.RouteUseHistoricTrafficData &&
                   RouteUseLiveTrafficData == other.RouteUseLiveTrafficData;
        }

        /// <summary>
        /// Reads each flag once, when called; the bools are copied, so later changes in the service
        /// do not reach the returned object.
        /// </summary>
        public static RouteSettingsData From(IPreferenceService preferenceService) {
            return new RouteSettingsData {
                RouteAvoidUTurns = preferenceService.RouteAvoidUTurns,
                RouteUseTollRoads = preferenceService.RouteUseTollRoads,
                RouteSameSideRouting = preferenceService.RouteSameSideRouting,
                RouteAvoidFerries = preferenceService.RouteAvoidFerries,
                RouteUseHistoricTrafficData = preferenceService.RouteUseHistoricTrafficData,
                RouteUseLiveTrafficData = preferenceService.RouteUseLiveTrafficData
            };
        }
    }
}
