using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Repositories;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Logging;
using static Zennetia.GeoBase.Geocoding.LocationSearch;
using SitesAddress = Zennetia.Sites.Core.Models.Address;

namespace Zennetia.Navigation.LocationSearch
{
    /// <summary>
    /// GeoBase's location search, one per set of arguments, over the map data installed (as it is
    /// when the search starts).
    /// </summary>
    public class LocationSearchFactory : ILocationSearchFactory
    {
        /// <summary>
        /// This is a Func, so each search reads the map data installed when it runs, not when the
        /// factory was made.
        /// </summary>
        readonly Func<Repository> _mapData;

        public LocationSearchFactory(Func<Repository> mapData)
        {
            _mapData = mapData;
        }

        public ILocationSearch CreateSearch(LocationSearchArgs args) => new GeoBaseLocationSearch(new Zennetia.GeoBase.Geocoding.LocationSearch(args), _mapData);

        class GeoBaseLocationSearch : ILocationSearch
        {
            readonly Zennetia.GeoBase.Geocoding.LocationSearch _search;
            readonly Func<Repository> _mapData;

            public GeoBaseLocationSearch(Zennetia.GeoBase.Geocoding.LocationSearch search, Func<Repository> mapData)
            {
                _search = search;
                _mapData = mapData;
            }

            public LocationSearchResult Search()
            {
                // WithRepository wraps only the search call. It is disposed whether Search returns
                // or throws.
                using (new WithRepository(_mapData()))
                    return _search.Search();
            }

            public void Cancel() => _search.Cancel();
        }
    }

    /// <summary>
    /// Finds the places (addresses, POIs) for what the driver typed, near a place, in the map
    /// data, as places to go to.
    /// </summary>
    public class LocationSearcher : ILocationSearcher
    {
        readonly ILocationSearchFactory _factory;
        /// <summary>
        /// Searches under way, by id. This is a concurrent dictionary because Cancel runs on other
        /// threads than the searches.
        /// </summary>
        readonly ConcurrentDictionary<Guid, ILocationSearch> _running = new ConcurrentDictionary<Guid, ILocationSearch>();

        public LocationSearcher(ILocationSearchFactory factory)
        {
            _factory = factory;
        }

        public Task<IEnumerable<NavSite>> SearchAsync(string query, LatLon locationHint, PoiType[] poiTypes, TimeSpan timeout, int resultsLimit,
            ResultType resultType = ResultType.All)
        {
            var args = new LocationSearchArgs
            {
                Query = query,
                LocationHint = locationHint,
                PoiTypes = poiTypes,
                Timeout = timeout,
                ResultsLimit = resultsLimit,
                ResultTypes = resultType,
            };
            var id = Guid.NewGuid();
            return Task.Run(() =>
            {
                var search = _factory.CreateSearch(args);
                // The search is registered before it starts and removed in finally, so _running
                // holds only searches still under way.
                _running[id] = search;
                try
                {
                    var result = search.Search();
                    // A null result, like a null error or suggestion list, gives an empty list
                    // rather than a failure. Each error is logged with its query.
                    foreach (var error in result?.Errors ?? new string[0]) Logger.Log($"Location search \"{query}\": {error}");
                    // ToList converts on the worker thread, so the caller gets finished NavSites,
                    // not a lazy query.
                    return (IEnumerable<NavSite>)(result?.Suggestions ?? new LocationSearchSuggestion[0]).Select(ToNavSite).ToList();
                }
                finally
                {
                    _running.TryRemove(id, out _);
                }
            });
        }

        /// <summary>Stops a search running under the id (all of them for Guid.Empty).</summary>
        public void Cancel(Guid requestId)
        {
            // Guid.Empty matches every search. The concurrent dictionary can be walked while
            // searches add and remove themselves.
            foreach (var running in _running.Where(r => requestId == Guid.Empty || r.Key == requestId)) running.Value.Cancel();
        }

        static NavSite ToNavSite(LocationSearchSuggestion suggestion)
        {
            // A suggestion counts as a POI only with at least one type. Only a POI passes its name
            // to the NavSite constructor.
            var isPoi = suggestion.PoiTypes != null && suggestion.PoiTypes.Length > 0;
            return new NavSite(suggestion.Location, isPoi ? suggestion.Name : null)
            {
                SiteName = suggestion.Name,
                PoiTypes = isPoi ? suggestion.PoiTypes : null,
                GbAddressData = suggestion.Address,
                DestinationSelectionSourceType = "LocationSearch",
                Addresses = new Zennetia.Sites.Core.Models.IAddress[]
                {
                    new SitesAddress
                    {
                        Number = suggestion.StreetNumberFull,
                        Street = suggestion.StreetName,
                        City = suggestion.Regions?.FirstOrDefault(),
                        Region = suggestion.Regions?.Skip(1).FirstOrDefault(),
                        PostCode = suggestion.PostCode,
                    },
                },
            };
        }
    }
}
