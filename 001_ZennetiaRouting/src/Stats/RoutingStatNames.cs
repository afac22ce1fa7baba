/*
 * Snake-case metric name strings for time-and-distance, path, directions and fitted-history
 * requests.
 */
namespace Zennetia.Routing.Stats
{
    public static class RoutingStatNames
    {
        public static string TimeAndDistanceRequest = "time_and_distance_request";
        public static string PathRequest               = "path_request";
        public static string DirectionsRequest         = "directions_request";
        public static string FittedHistoryRequest         = "fitted_history_request";
    }
}
