using System;
using System.Collections.Immutable;
using Zennetia.Navigation.NavMon.CommsRequests;

namespace Zennetia.Navigation.Comms
{
    /// <summary>
    /// NavMon, the fleet's route monitor: route data, route feedback, route status (ETA and
    /// positions) and the search endpoints. It is reached on the back-office host, or on the
    /// alternate NavMon address with its own token when the preferences ask for it.
    /// </summary>
    public class NavMonServer : Server, INavMonServer
    {
        readonly IPreferenceService _preferences;
        readonly Func<Authorization> _backOfficeAuthorization;
        readonly ICommsLayer _commsLayer;

        public NavMonServer(IPreferenceService preferences, Func<Authorization> backOfficeAuthorization, ICommsLayer commsLayer)
            : base(Event.ServerName.NavMon.ToString(),
                () => preferences.ShouldUseAlternateNavMonUrl ? preferences.AlternateNavMonUrl : preferences.TdeServer, commsLayer)
        {
            _preferences = preferences;
            _backOfficeAuthorization = backOfficeAuthorization;
            _commsLayer = commsLayer;
        }

        public override ImmutableList<Headers.Header> AdditionalHeaders()
        {
            // Authorization is set again whenever the headers are built, so a change of mode or a
            // new back-office sign-in reaches the next request. The alternate token has a default
            // expiry, so it never counts as expired.
            Authorization = _preferences.ShouldUseAlternateNavMonUrl
                ? new Authorization(_preferences.AlternateNavMonAuthToken, default(DateTime))
                : _backOfficeAuthorization();
            return base.AdditionalHeaders();
        }

        public IManageable SendRouteInfo(RequestAsyncCompletedEventHandler<SendRouteDataResponse> completionHandler, string routeData)
            => Start(completionHandler, HttpMethod.POST, "navmon/routes", body: routeData);

        public IManageable SendRouteFeedback(RequestAsyncCompletedEventHandler<SendRouteFeedbackResponse> completionHandler, string routeFeedbackData)
            => Start(completionHandler, HttpMethod.POST, "navmon/routes/feedback", body: routeFeedbackData);

        public RouteStatusConfigurationRequest GetRouteStatusConfiguration(RequestAsyncCompletedEventHandler<RouteStatusConfigurationResponse> completionHandler)
        {
            // Unlike the other calls, this request is its own type and is started through the
            // comms layer. A null handler is allowed.
            var request = new RouteStatusConfigurationRequest(this);
            if (completionHandler != null) request.RequestAsyncCompleted += completionHandler;
            _commsLayer.StartRequest(request);
            return request;
        }

        public IManageable SendRouteStatusEtaUpdate(RequestAsyncCompletedEventHandler<RouteStatusEtaResponse> completionHandler, RouteStatusEtaData data)
            => Start(completionHandler, HttpMethod.POST, "navmon/routestatus/eta", body: data);

        public IManageable SendRouteStatusPositionsUpdate(RequestAsyncCompletedEventHandler<RouteStatusPositionsResponse> completionHandler, RouteStatusPositionsData data)
            => Start(completionHandler, HttpMethod.POST, "navmon/routestatus/positions", body: data);

        public IManageable SendSearchGetSuggestions(RequestAsyncCompletedEventHandler<SearchGetSuggestionsResponse> completionHandler, SearchGetSuggestionsData data)
            => Start(completionHandler, HttpMethod.POST, "navmon/search/suggestions", body: data);

        public IManageable SendGetMarkerCategoriesRequest(RequestAsyncCompletedEventHandler<SearchGetMarkerCategoriesResponse> completionHandler, SearchGetMarkerCategoriesData data)
            => Start(completionHandler, HttpMethod.POST, "navmon/markers/categories", body: data);

        public IManageable SendMarkerSearchByCategoryRequest(RequestAsyncCompletedEventHandler<SearchGetSuggestionsResponse> completionHandler, MarkerSearchByCategoryData data)
            => Start(completionHandler, HttpMethod.POST, "navmon/markers/bycategory", body: data);

        public IManageable SendMarkersSearchRequest(RequestAsyncCompletedEventHandler<MarkersSearchResponse> completionHandler, MarkersSearchRequestParameters data)
            => Start(completionHandler, HttpMethod.POST, "navmon/markers/search", body: data);
    }
}
