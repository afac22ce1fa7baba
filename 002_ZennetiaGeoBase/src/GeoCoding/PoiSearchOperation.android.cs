/*
 * Runs one local POI search around the location hint in the search args and wraps the ranked
 * suggestions in a LocationSearchResult with no errors.
 */
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Mapping;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    class PoiSearchOperation : LocationSearchOperation
    {
        const int SearchRadiusMiles = 10;
        LocationSearchArgs _args;

        public PoiSearchOperation(LocationSearchArgs args)
        {
            _args = args;
        }

        public override LocationSearchResult FindResults()
        {
            // An empty type array is turned into null; PoiQueryHelper treats both as "no type
            // restriction".
            PoiType[] poiTypes = ArrayUtils.IsNullOrEmpty(_args.PoiTypes) ? null : _args.PoiTypes;
            LocationSearchSuggestion[] suggestions = PoiQueryHelper.QueryPoi(_args.Query, _args.LocationHint, poiTypes, _args.Countries, _args.ResultsLimit, LocationSearch.ResultType.IndividualLocalPointOfInterest, _args.SearchDepth);

            var searchResult = new LocationSearchResult();
            searchResult.Suggestions = suggestions;
            searchResult.Errors = new string[0];
            // Results are capped at the limit, so a full page is reported as TooManyResults,
            // meaning more results may exist.
            searchResult.Status = suggestions.Length < _args.ResultsLimit ? SearchResult.SearchCompleted : SearchResult.TooManyResults;

            return searchResult;
        }

        public override bool TryCancel()
        {
            return true;
        }
    }
}
