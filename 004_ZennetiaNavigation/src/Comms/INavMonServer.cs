/*
 * NavMon server calls. Each sends one kind of data (route info, feedback, ETA and position status,
 * search suggestions, marker categories and marker searches) and reports back through a typed
 * completion handler. All calls but one return IManageable; GetRouteStatusConfiguration instead
 * returns its concrete request object.
 */
using System.Collections.Immutable;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.Comms
{
    public interface INavMonServer
    {
        /// <summary>
        /// Route info and feedback are passed as prebuilt strings, while the later calls take typed
        /// data objects.
        /// </summary>
        IManageable SendRouteInfo(
            RequestAsyncCompletedEventHandler<SendRouteDataResponse> completionHandler,
            string routeData);
        IManageable SendRouteFeedback(
            RequestAsyncCompletedEventHandler<SendRouteFeedbackResponse> completionHandler,
            string routeFeedbackData);
        RouteStatusConfigurationRequest GetRouteStatusConfiguration(
            RequestAsyncCompletedEventHandler<RouteStatusConfigurationResponse> completionHandler);
        IManageable SendRouteStatusEtaUpdate(
            RequestAsyncCompletedEventHandler<RouteStatusEtaResponse> completionHandler,
            RouteStatusEtaData data);
        IManageable SendRouteStatusPositionsUpdate(
            RequestAsyncCompletedEventHandler<RouteStatusPositionsResponse> completionHandler,
            RouteStatusPositionsData data);
        IManageable SendSearchGetSuggestions(
            RequestAsyncCompletedEventHandler<SearchGetSuggestionsResponse> completionHandler,
            SearchGetSuggestionsData data);
        IManageable SendGetMarkerCategoriesRequest(
            RequestAsyncCompletedEventHandler<SearchGetMarkerCategoriesResponse> completionHandler,
            SearchGetMarkerCategoriesData data);
        /// <summary>
        /// Category search reuses the suggestions response type, so one handler type can serve both
        /// this call and SendSearchGetSuggestions.
        /// </summary>
        IManageable SendMarkerSearchByCategoryRequest(
            RequestAsyncCompletedEventHandler<SearchGetSuggestionsResponse> completionHandler,
            MarkerSearchByCategoryData data);
        IManageable SendMarkersSearchRequest(
            RequestAsyncCompletedEventHandler<MarkersSearchResponse> completionHandler,
            MarkersSearchRequestParameters data);

    }
}
