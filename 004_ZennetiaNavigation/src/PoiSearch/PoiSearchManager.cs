/*
 * Splits a POI search into one sub-search per POI type, posts each on the event bus, and collects
 * the replies into a single response. PoiSearchManager handles each incoming PoiSearchRequest by
 * creating a PoiSearcher, wiring its completion callback and starting it. The searcher records
 * every posted BeginSubSearch by id. It gathers SubSearchComplete results until each id has heard
 * from two sources, then raises OnPoiSearchCompleted with all suggestions. The manager then posts
 * that response on the bus and disposes the searcher, while a CancelPoiSearchRequest stops and
 * disposes it instead. Each class guards its shared state with its own lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Common;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Event.Diagnostics;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Navigation.NavMon;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.PoiSearch
{
    public class PoiSearcher : IPoiSearcher
    {
        /// <summary>
        /// Number of SubSearchComplete events a sub-search needs before it counts as finished. For
        /// example, three POI types give three entries and need six completions in total.
        /// </summary>
        private const int CountSearchSources = 2;
        private const double DefaultPOISearchRadiusMiles = 30d;
        private const int DefaultPOISearchCountLimit = 15;
        private const DistanceUnit DefaultPOISearchDistanctUnit = DistanceUnit.MILES;

        private readonly IEventBus _eventBus;
        private object _lockRequests = new object();
        private PoiSearchRequest _poiSearchRequest;
        /// <summary>
        /// Cleared by StopSearch; completion handlers check it under the lock and ignore late
        /// results once it is false.
        /// </summary>
        private volatile bool _isRunning = true;

        /// <summary>
        /// Pending sub-searches keyed by the BeginSubSearch id, not by SearchRequest.RequestId;
        /// SubSearchComplete is matched against this key.
        /// </summary>
        private Dictionary<Guid, SearchRequest> _requestsStatus = new Dictionary<Guid, SearchRequest>();

        /// <summary>
        /// Accumulates suggestions from every sub-search; it is copied into the response and
        /// cleared once all sub-searches finish.
        /// </summary>
        private List<NavSiteSuggestion> _searchResults = new List<NavSiteSuggestion>();

        public Action<bool, PoiSearchRequest, PoiSearchResponse> OnPoiSearchCompleted = (succeed, request, respose) => { };

        private Func<NavServiceSearchSuggestion, PoiType[], INavSite> _funcNavServiceSearchSuggestionToNavSite;

        public PoiSearcher(IEventBus eventBus, PoiSearchRequest poiSearchRequest,
            Func<NavServiceSearchSuggestion, PoiType[], INavSite>
            funcNavServiceSearchSuggestionToNavSite)
        {
            _eventBus = eventBus;
            _poiSearchRequest = poiSearchRequest;
            _funcNavServiceSearchSuggestionToNavSite = funcNavServiceSearchSuggestionToNavSite;
            // Registration lets the bus deliver SubSearchComplete events to WhenSearchCompleted.
            _eventBus.Register(this);
        }

        public void Dispose()
        {
            lock (_lockRequests)
            {
                _eventBus?.Unregister(this);
                _requestsStatus?.Clear();
                _requestsStatus = null;
                _poiSearchRequest = null;
            }
        }

        public void StartSearch()
        {
            // Holding the lock while all sub-searches are registered means a completion handled on
            // another thread waits until the map is complete. Without this, the count could reach
            // zero early.
            lock (_lockRequests)
            {
                Process(_poiSearchRequest);
            }
        }

        public void StopSearch()
        {
            _isRunning = false;

            lock (_lockRequests)
            {
                // Each pending sub-search gets its own CancelSubSearch; entries stay in the map,
                // and later completions are dropped by the _isRunning check.
                foreach (var item in _requestsStatus.Keys)
                {
                    _eventBus.Post(new CancelSubSearch(item));
                }

                _searchResults.Clear();
            }
        }

        private void Process(PoiSearchRequest poiSearchRequest)
        {
            // An empty PoiTypes array posts nothing, so no completion is ever raised for that
            // request.
            foreach (PoiType poiType in poiSearchRequest.PoiTypes)
            {
                SearchRequest searchRequest = new SearchRequest
                {
                    ParentRequest = poiSearchRequest,
                    RequestId = Guid.NewGuid(),
                    PoiType = poiType,
                    LocationHint = poiSearchRequest.LocationHint
                };
                SearchPoi(searchRequest);
            }
        }

        private void SearchPoi(SearchRequest request)
        {
            // The POI type's enum description becomes the sub-search's query text, with fixed
            // radius, count and unit defaults.
            var clean = EnumHelper.GetDescription(request.PoiType);
            BeginSubSearch subSearch = new BeginSubSearch(Guid.NewGuid(), clean, request.LocationHint, new[] {request.PoiType},
                DefaultPOISearchRadiusMiles, DefaultPOISearchCountLimit, DefaultPOISearchDistanctUnit);
            _requestsStatus.Add(subSearch.RequestId, request);
            _eventBus.Post(subSearch);
        }

        private INavSite ToNaviSite(INavSearchSuggestion navSearchSuggestion, PoiType poiType)
        {
            // Only NavServiceSearchSuggestion can be converted; any other suggestion type yields
            // null and is filtered out by the caller.
            if (navSearchSuggestion is NavServiceSearchSuggestion)
            {
                return _funcNavServiceSearchSuggestionToNavSite((NavServiceSearchSuggestion)navSearchSuggestion,
                    new[] {poiType});
            }

            return null;
        }

        [Handle]
        public void WhenSearchCompleted(SubSearchComplete subSearchComplete)
        {
            SearchRequest request;
            PoiSearchRequest completedRequest = null;
            PoiSearchResponse completedResponse = null;
            lock (_lockRequests)
            {
                if (!_isRunning)
                    return;

                if (_requestsStatus.ContainsKey(subSearchComplete.Request.RequestId))
                {
                    request = _requestsStatus[subSearchComplete.Request.RequestId];

                    // Results that are already NavSiteSuggestion with non-null PoiTypes are taken
                    // as they are. Only when there are none are the raw suggestions converted
                    // through ToNaviSite, tagged with this sub-search's POI type.
                    var navSiteSuggestionList =
                        subSearchComplete.SearchResult.Select(x => x as NavSiteSuggestion)
                            .Where(y => y != null && y.NavSite.PoiTypes != null)
                            .ToImmutableList();
                    if (navSiteSuggestionList.Count > 0)
                    {
                        _searchResults.AddRange(navSiteSuggestionList);
                    }
                    else
                    {
                        var navSiteSuggestions = subSearchComplete.SearchResult
                            .Select(x => ToNaviSite(x, request.PoiType))
                            .Where(x => x != null)
                            .Select(x => new NavSiteSuggestion(x))
                            .ToImmutableList();

                        _searchResults.AddRange(navSiteSuggestions);
                    }

                    // Each source's completion bumps the counter; the entry is removed at the
                    // second, and the whole search completes when the last entry goes.
                    request.CountStreamLineFinished += 1;
                    if (request.CountStreamLineFinished == CountSearchSources)
                    {
                        _requestsStatus.Remove(subSearchComplete.Request.RequestId);
                        if (_requestsStatus.Count == 0)
                        {
                            PoiSearchResponse poiSearchResponse = new PoiSearchResponse()
                            {
                                Request = _poiSearchRequest,
                                Pois = _searchResults.ToImmutableList()
                            };
                            _searchResults.Clear();
                            // Raised after _lockRequests is released. The manager's handler calls
                            // Dispose on this searcher, which takes the same lock again.
                            completedRequest = _poiSearchRequest;
                            completedResponse = poiSearchResponse;
                        }
                    }
                }
            }

            if (completedResponse != null)
                OnPoiSearchCompleted(true, completedRequest, completedResponse);
        }

        internal class SearchRequest
        {
            public Guid RequestId { get; set; }

            public PoiSearchRequest ParentRequest { get; set; }

            public PoiType PoiType { get; set; }

            public LatLon LocationHint { get; set; }

            /// <summary>
            /// Counts completions received for this sub-search, compared against
            /// CountSearchSources.
            /// </summary>
            public int CountStreamLineFinished { get; set; }
        }
    }


    public class PoiSearchRequest : EventBusRequest
    {
        public Guid RequestId { get; set; } = Guid.NewGuid();

        public PoiType[] PoiTypes { get; set; }

        public LatLon LocationHint { get; set; }
    }

    public class PoiSearchResponse : IEventBusReply
    {
        public EventBusRequest Request { get; set; }

        /// <summary>
        /// A POI search produces exactly one reply, so the stream always ends with it.
        /// </summary>
        public bool EndOfStream
        {
            get { return true; }
        }

        public ImmutableList<NavSiteSuggestion> Pois { get; set; }
    }

    public class MarkerSearchRequest : EventBusRequest
    {
        public Guid RequestId { get; set; } = Guid.NewGuid();

        public string[] MainCategories { get; set; }

        public LatLon LocationHint { get; set; }

        public int Limit { get; set; }
    }

    public class CustomMarkerSearchResponse
    {
        public MarkersSearchRequestParameters Request { get; set; }

        public string Status { get; set; }

        public int TotalMatches { get; set; }

        public List<NavServiceMarkersSearchResultData> Matches { get; set; }
    }

    public class NavPoi : Poi
    {
        public string Address { get; set; }

        public NavSiteSuggestion NavSiteSuggestion { get; set; }

        /// <summary>
        /// Copies position, name, phone and address details out of the suggestion and keeps the
        /// suggestion itself for later use.
        /// </summary>
        public NavPoi(NavSiteSuggestion siteSuggestion)
        {
            NavSiteSuggestion = siteSuggestion;
            Location = siteSuggestion.Position;
            Name = siteSuggestion.NavSite.SiteName;
            Phone = siteSuggestion.NavSite.Phone;
            Address = siteSuggestion.AddressDetails;
        }

        /// <summary>
        /// Leaves every property unset for callers that fill it in themselves.
        /// </summary>
        public NavPoi()
        {
        }
    }

    public class PoiSearchManager : IPoiSearchManager
    {
        private IEventBus _eventBus;
        /// <summary>
        /// Live searchers keyed by the request object; removal from this map decides whether a
        /// completion is still posted.
        /// </summary>
        private ConcurrentDictionary<PoiSearchRequest, PoiSearcher> _poiSearchers = new ConcurrentDictionary<PoiSearchRequest, PoiSearcher>();
        private Func<NavServiceSearchSuggestion, PoiType[], INavSite> _funcNavServiceSearchSuggestionToNavSite;
        private object _lock = new object();

        public PoiSearchManager(IEventBus eventBus,
            Func<NavServiceSearchSuggestion, PoiType[], INavSite> funcNavServiceSearchSuggestionToNavSite)
        {
            _eventBus = eventBus;
            _funcNavServiceSearchSuggestionToNavSite = funcNavServiceSearchSuggestionToNavSite;
            _eventBus.Register(this);
        }

        public void Dispose()
        {
            _eventBus.Unregister(this);
        }

        [Handle]
        public void Process(PoiSearchRequest poiSearchRequest)
        {
            // Creating, wiring and starting under the lock keeps cancel and completion for this
            // request from running halfway through setup.
            lock (_lock)
            {
                PoiSearcher poiSearcher = new PoiSearcher(_eventBus, poiSearchRequest, _funcNavServiceSearchSuggestionToNavSite);
                poiSearcher.OnPoiSearchCompleted += OnPoiSearchCompleted;
                // A request instance already present is overwritten here, replacing the stored
                // searcher.
                _poiSearchers[poiSearchRequest] = poiSearcher;
                poiSearcher.StartSearch();
            }
        }

        [Handle]
        public void Process(CancelPoiSearchRequest cancelPoiSearchRequest)
        {
            lock (_lock)
            {
                PoiSearcher searcher;
                // Unknown or already completed requests are ignored. The callback is detached
                // before Dispose, so a late completion cannot reach the manager.
                if (_poiSearchers.TryRemove(cancelPoiSearchRequest.Request, out searcher))
                {
                    searcher.StopSearch();
                    searcher.OnPoiSearchCompleted -= OnPoiSearchCompleted;
                    searcher.Dispose();
                }
            }
        }

        /// <summary>
        /// Raised by the searcher after it released its own lock, so taking _lock here and then
        /// calling Dispose cannot deadlock against it.
        /// </summary>
        private void OnPoiSearchCompleted(bool succeed, PoiSearchRequest request, PoiSearchResponse response)
        {
            lock (_lock)
            {
                PoiSearcher searcher;
                // TryRemove returns false if the request was already cancelled, so the response is
                // then neither posted nor disposed twice.
                var succeedRemove = _poiSearchers.TryRemove(request, out searcher);
                if (succeedRemove)
                {
                    _eventBus.Post((response));
                    searcher.OnPoiSearchCompleted -= OnPoiSearchCompleted;
                    searcher.Dispose();
                }
            }
        }
    }

    public class CancelPoiSearchRequest
    {
        public PoiSearchRequest Request { get; set; }


        public CancelPoiSearchRequest(PoiSearchRequest poiSearchRequest)
        {
            Request = poiSearchRequest;
        }
    }
}
