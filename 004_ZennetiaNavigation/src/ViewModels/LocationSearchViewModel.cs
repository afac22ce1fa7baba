using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zennetia.GeoBase;
using Zennetia.Navigation.CustomerLocationSearch;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.Util;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// The destination search of the map page: what the driver types is looked for in the map
    /// data (addresses, places), among NavMon's suggestions and as a customer location id; the
    /// map control box looks for POIs around the vehicle and for the fleet's markers. A place
    /// picked from the results becomes the destination.
    /// </summary>
    public class LocationSearchViewModel : BaseViewModel
    {
        /// <summary>The POI types a truck driver looks for around the vehicle.</summary>
        public static readonly PoiType[] TruckPoiTypes = { PoiType.TruckStop, PoiType.PetrolStation, PoiType.RestArea, PoiType.WeighStation };

        /// <summary>
        /// Applies to each source, not to the merged list: a query search can list 20 map places,
        /// 20 suggestions and 1 customer location.
        /// </summary>
        public const int ResultsLimit = 20;

        readonly ILocationSearcher _searcher;
        readonly ICustomLocationSearcher _customLocationSearcher;
        readonly Func<Comms.INavMonServer> _navMon;
        readonly IMarkerSearchManager _markerSearchManager;
        readonly INavigationManager _navigationManager;
        readonly IEventBus _eventBus;
        readonly IPreferenceService _preferences;
        readonly IInvoker _invoker;
        readonly Func<LatLon> _vehicleLocation;
        readonly List<NavPoi> _results = new List<NavPoi>();
        EnumSearchStaus _status;
        string _errorMessage = string.Empty;
        PoiSearchRequest _poiSearch;
        /// <summary>
        /// Sources of the current search yet to answer. It is decremented only on the invoker.
        /// </summary>
        int _pending;

        public LocationSearchViewModel(ILocationSearcher searcher, ICustomLocationSearcher customLocationSearcher, Func<Comms.INavMonServer> navMon,
            IMarkerSearchManager markerSearchManager, INavigationManager navigationManager, IEventBus eventBus, IPreferenceService preferences,
            IInvoker invoker, Func<LatLon> vehicleLocation)
        {
            _searcher = searcher;
            _customLocationSearcher = customLocationSearcher;
            _navMon = navMon;
            _markerSearchManager = markerSearchManager;
            _navigationManager = navigationManager;
            _eventBus = eventBus;
            _preferences = preferences;
            _invoker = invoker;
            _vehicleLocation = vehicleLocation;
            // Registration makes the [Handle] methods below receive POI and marker responses from
            // the bus.
            _eventBus.Register(this);
        }

        /// <summary>The results changed (on the main thread).</summary>
        public event Action ResultsChanged = () => { };

        public IReadOnlyList<NavPoi> Results
        {
            // Returns a copy under the lock, because source continuations add to the list from
            // other threads.
            get { lock (_results) return _results.ToList(); }
        }

        public EnumSearchStaus Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }

        /// <summary>Why a source found nothing (a refusal, a failure), when one did not answer.</summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        public SearchMethod SearchMethod { get; private set; }

        /// <summary>Where the vehicle is, the place the results are near.</summary>
        public LatLon VehicleLocation => _vehicleLocation();

        string _searchTerm = string.Empty;

        /// <summary>What the driver typed in the search row.</summary>
        public string SearchTerm
        {
            get => _searchTerm;
            set => SetProperty(ref _searchTerm, value);
        }

        public void Search() => Search(SearchTerm);

        public void Search(string query)
        {
            // A blank query returns before Begin, so the previous results and status stay.
            if (string.IsNullOrWhiteSpace(query)) return;
            // The 3 must match the Collect calls below. A different count leaves Status stuck at
            // Searching, or completes it early.
            Begin(SearchMethod.SearchByQuery, 3);
            var hint = _vehicleLocation();
            Collect(_searcher.SearchAsync(query, hint, null, TimeSpan.FromSeconds(30), ResultsLimit), "map data");
            var suggestions = new TaskCompletionSource<IEnumerable<NavSite>>();
            _navMon().SendSearchGetSuggestions((sender, e) =>
            {
                // A NavMon error faults the task and shows up in ErrorMessage. A cancelled or
                // empty answer counts as an answer with no places.
                if (e.Error != null) suggestions.TrySetException(e.Error);
                else suggestions.TrySetResult(e.Cancelled || e.Result == null ? Enumerable.Empty<NavSite>()
                    : e.Result.Suggestions.Select(s => (NavSite)s.ToNavSite(null)).ToList());
            }, new SearchGetSuggestionsData { Query = query, Latitude = hint.IsValid ? hint.Lat : 0, Longitude = hint.IsValid ? hint.Lon : 0, Limit = ResultsLimit });
            Collect(suggestions.Task, "NavMon");
            Collect(Task.Run(() =>
            {
                // The query is trimmed for this lookup only. A lookup error is logged but still
                // counts as an answer with no places, without touching ErrorMessage.
                var found = _customLocationSearcher.Search(query.Trim());
                if (found.Error != null) Logger.Log($"\"{query}\" is not a customer location: {found.Error.Message}");
                return found.Site == null ? Enumerable.Empty<NavSite>() : new[] { new NavSite(found.Site) { SiteName = found.Site.Name, DestinationSelectionSourceType = "CustomerLocation", JobId = null } };
            }), "customer locations");
        }

        /// <summary>The POIs a truck looks for, around the vehicle (both POI sources).</summary>
        public void SearchPois()
        {
            // One source: the answer to the POI request posted below.
            Begin(SearchMethod.SearchByPoiType, 1);
            _poiSearch = new PoiSearchRequest { PoiTypes = TruckPoiTypes, LocationHint = _vehicleLocation() };
            _eventBus.Post(_poiSearch);
        }

        [Handle]
        public void WhenPoisFound(PoiSearchResponse response)
        {
            // Only the answer to the latest request counts. Answers to an earlier or another
            // request are dropped.
            if (!ReferenceEquals(response.Request, _poiSearch)) return;
            // POIs without a NavSite are dropped by OfType.
            Add(response.Pois.Select(p => p.NavSite).OfType<NavSite>(), null);
        }

        /// <summary>The fleet's markers (of its marker categories) around the vehicle.</summary>
        public void SearchMarkers()
        {
            Begin(SearchMethod.SearchAllMarkerCategories, 1);
            var hint = _vehicleLocation();
            _markerSearchManager.SearchMarkers(new MarkersSearchRequestParameters
            {
                MainCategories = _markerSearchManager.GetMarkerCategories(_preferences.CustomerId).MainCategories,
                Latitude = hint.IsValid ? hint.Lat : 0,
                Longitude = hint.IsValid ? hint.Lon : 0,
                Limit = ResultsLimit,
            });
        }

        [Handle]
        public void WhenMarkersFound(CustomMarkerSearchResponse response)
        {
            // Marker answers carry no request, so they are matched only by the current search
            // method.
            if (SearchMethod != SearchMethod.SearchAllMarkerCategories) return;
            var categories = _markerSearchManager.GetMarkerCategories(_preferences.CustomerId).Categories;
            Add(response.Matches.Select(m => new NavSite(new LatLon(m.Latitude, m.Longitude), m.Name)
            {
                MarkerId = m.MarkerId,
                SiteName = m.Name,
                DestinationSelectionSourceType = "Marker",
                CustomMarkerType = categories.FirstOrDefault(c => c.Id == m.CategoryId)?.Type ?? CustomMarkerTypes.Other,
                Addresses = new Zennetia.Sites.Core.Models.IAddress[] { new Zennetia.Sites.Core.Models.Address { Street = m.Address } },
            }), response.Matches.Count == 0 && response.Status != "ok" ? response.Status : null);
        }

        /// <summary>The place becomes the destination; the results go.</summary>
        public void Select(NavPoi place)
        {
            // Results are cleared before the destination is queued.
            Clear();
            _navigationManager.QueueSetDestination(Optional<INavSite>(place.NavSiteSuggestion.NavSite), None);
        }

        public void Clear()
        {
            lock (_results) _results.Clear();
            _poiSearch = null;
            Status = EnumSearchStaus.None;
            ErrorMessage = string.Empty;
            SearchMethod = SearchMethod.None;
            // Raised through the invoker so listeners run on the main thread. The empty initial
            // handler means raising it never meets null.
            _invoker.Run(() => ResultsChanged());
        }

        void Begin(SearchMethod method, int sources)
        {
            Clear();
            SearchMethod = method;
            // Set after Clear, which leaves the count alone.
            _pending = sources;
            Status = EnumSearchStaus.Searching;
        }

        void Collect(Task<IEnumerable<NavSite>> search, string source)
        {
            // A failed source counts as answered with no places, reported as e.g. "NavMon: "
            // followed by the inner exception's message.
            search.ContinueWith(task => Add(task.IsFaulted ? Enumerable.Empty<NavSite>() : task.Result,
                task.IsFaulted ? $"{source}: {task.Exception.InnerException?.Message}" : null));
        }

        /// <summary>One source answered: its places join the results (nearest first).</summary>
        void Add(IEnumerable<NavSite> sites, string error)
        {
            var hint = _vehicleLocation();
            lock (_results)
            {
                // Places without a valid position are never listed.
                foreach (var site in sites.Where(s => s.Position.IsValid))
                {
                    // Without a valid vehicle position, the distance keeps whatever value it
                    // already had, and the sort uses that.
                    if (hint.IsValid) site.DistanceWhenLastChecked = site.Position.DistanceTo(hint, DistanceUnit.METERS);
                    _results.Add(new NavPoi(new NavSiteSuggestion(site)));
                }
                // The whole list is re-sorted after each source, so the merged results stay
                // nearest first.
                _results.Sort((a, b) => a.NavSiteSuggestion.DistanceWhenLastChecked.CompareTo(b.NavSiteSuggestion.DistanceWhenLastChecked));
            }
            _invoker.Run(() =>
            {
                // Errors pile up one per line, in the order the sources answered.
                if (error != null) ErrorMessage = string.IsNullOrEmpty(ErrorMessage) ? error : ErrorMessage + "\n" + error;
                // Completed once every source counted in Begin has answered. An extra answer
                // leaves it Completed.
                if (--_pending <= 0) Status = EnumSearchStaus.Completed;
                ResultsChanged();
            });
        }
    }
}
