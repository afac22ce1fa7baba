using System;
using System.Linq;
using Zennetia.GeoBase;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon.CommsRequests;
using static Zennetia.GeoBase.Geocoding.LocationSearch;

namespace Zennetia.Navigation.PoiSearch
{
    /// <summary>
    /// The two sources a POI search asks (PoiSearcher counts on both): the map data (GeoBase's
    /// location search) and NavMon's suggestions. Each answers every sub-search once, with what it
    /// found (nothing when it failed).
    /// </summary>
    public class MapDataSubSearchSource
    {
        readonly IEventBus _eventBus;
        readonly ILocationSearcher _searcher;

        public MapDataSubSearchSource(IEventBus eventBus, ILocationSearcher searcher)
        {
            _eventBus = eventBus;
            _searcher = searcher;
            // Registering lets the bus deliver each BeginSubSearch to Search; both sources receive
            // every sub-search.
            _eventBus.Register(this);
        }

        [Handle]
        public void Search(BeginSubSearch request)
        {
            // With POI types asked for, only individual POIs (map and local) are searched; a null
            // or empty list searches all result types.
            var resultType = request.PoiTypes != null && request.PoiTypes.Length > 0
                ? ResultType.IndividualPointOfInterest | ResultType.IndividualLocalPointOfInterest
                : ResultType.All;
            // The map data search may take up to 30 seconds.
            _searcher.SearchAsync(request.Query, request.LocationHint, request.PoiTypes, TimeSpan.FromSeconds(30), request.Limit, resultType)
                .ContinueWith(task =>
                {
                    if (task.IsFaulted) Logger.Log($"The map data search for \"{request.Query}\" failed: {task.Exception.InnerException?.Message}");
                    // A failed or cancelled search still posts its completion, with nothing found,
                    // so the sub-search is always answered once by this source.
                    var found = task.IsFaulted || task.IsCanceled
                        ? Enumerable.Empty<INavSearchSuggestion>()
                        : task.Result.Select(site => (INavSearchSuggestion)new NavSiteSuggestion(site));
                    _eventBus.Post(new SubSearchComplete(request, found));
                });
        }
    }

    public class NavMonSubSearchSource
    {
        readonly IEventBus _eventBus;
        readonly Func<INavMonServer> _navMon;

        public NavMonSubSearchSource(IEventBus eventBus, Func<INavMonServer> navMon)
        {
            _eventBus = eventBus;
            _navMon = navMon;
            _eventBus.Register(this);
        }

        [Handle]
        public void Search(BeginSubSearch request)
        {
            var data = new SearchGetSuggestionsData
            {
                Query = request.Query,
                PoiTypes = request.PoiTypes?.Select(t => t.ToString()).ToArray(),
                Latitude = request.LocationHint.IsValid ? request.LocationHint.Lat : 0,
                Longitude = request.LocationHint.IsValid ? request.LocationHint.Lon : 0,
                RadiusMeters = MathUtil.ConvertUnits(request.Radius, request.RadiusUnit, DistanceUnit.METERS),
                Limit = request.Limit,
            };
            // The server is fetched at each search, so the one current at that moment is used.
            _navMon().SendSearchGetSuggestions((sender, e) =>
            {
                if (e.Error != null) Logger.Log($"NavMon's search for \"{request.Query}\" failed: {e.Error.Message}");
                // An error, a cancel or a missing result all answer with nothing found, and the
                // completion is still posted.
                var found = e.Error != null || e.Cancelled || e.Result == null
                    ? Enumerable.Empty<INavSearchSuggestion>()
                    : e.Result.Suggestions.Cast<INavSearchSuggestion>();
                _eventBus.Post(new SubSearchComplete(request, found));
            }, data);
        }
    }
}
