/*
 * Looks up nearby points of interest by category. The query text and any requested POI types are
 * turned into a list of types, and points are queried around the location hint only when that list
 * is not empty.
 */
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {
    class PoiCategorySearchOperation : LocationSearchOperation {

        const int SearchRadiusMiles = 10;

        LocationSearchArgs _args;
        public PoiCategorySearchOperation(LocationSearchArgs args) {
            _args = args;
        }

        public override LocationSearchResult FindResults() {
            var suggestions = new LocationSearchSuggestion[0];

            PoiType[] poiTypes = PoiQueryHelper.PoiTypesForQuery(_args.Query, _args.PoiTypes, true);
            if (poiTypes.Length > 0) {
                    suggestions = PoiQueryHelper.QueryPoi(null, _args.LocationHint, poiTypes, _args.Countries, _args.ResultsLimit, LocationSearch.ResultType.LocalPointOfInterestCategory, _args.SearchDepth);
            }

            var searchResult = new LocationSearchResult();
            searchResult.Suggestions = suggestions;
            searchResult.Errors = new string[0];
            // Reaching ResultsLimit is reported as TooManyResults: a limit of 10 with 10 points
            // found gives TooManyResults, while 9 gives SearchCompleted.
            searchResult.Status = (suggestions.Length < _args.ResultsLimit) ? SearchResult.SearchCompleted : SearchResult.TooManyResults;
            return searchResult;
        }

        public override bool TryCancel() {
            return true;
        }

    }

}
