/*
 * Handles "<category> near/in <place>" searches. PrepareForQuery turns the outer part into PoiType
 * values, stores them for later calls and rejects the query when none match. For each inner
 * suggestion it runs a category-only POI query (null query), either around a point or inside the
 * suggestion's bounding box. Outer results are scored by distance alone.
 */
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    class RelativePoiSearchOperation : RelativeSearchOperation
    {
        PoiType[] _types;

        public RelativePoiSearchOperation(LocationSearchArgs args)
            : base(args)
        {
        }

        protected override bool PrepareForQuery(string outerQuery)
        {
            // Types are restricted to any PoiTypes already in the search args, and matched exactly
            // with no prefix matching.
            _types = PoiTypesForOuterQuery(outerQuery);
            return _types.Length != 0;
        }

        protected override LocationSearchSuggestion[] SearchNearInnerSuggestion(string outerQuery, LocationSearchSuggestion innerSuggestion, RelativeSource.RelativeQueryType relativeType)
        {
            LocationSearchSuggestion[] suggestions;
            // "Near", or an inner result with no box, searches around a point inflated by the
            // 5-mile category radius. "In" with a box searches only inside the box, with nothing
            // added.
            if (relativeType == RelativeSource.RelativeQueryType.Near || innerSuggestion.BoundingBox == null)
            {
                LatLon innerLocation = LocationForSuggestion(innerSuggestion);

                suggestions = PoiQueryHelper.QueryPoi(null, innerLocation, _types, SearchArgs.Countries, SearchArgs.ResultsLimit, LocationSearch.ResultType.RelativeLocalPointOfInterest, SearchArgs.SearchDepth);
            }
            else
            {
                suggestions = PoiQueryHelper.QueryPoi(null, innerSuggestion.BoundingBox, _types, SearchArgs.Countries, SearchArgs.ResultsLimit, LocationSearch.ResultType.RelativeLocalPointOfInterest, SearchArgs.SearchDepth);
            }

            return suggestions;
        }

        protected override double GetOuterConfidence(LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation)
        {
            // A null query makes GetConfidenceFromPoi use the distance score only.
            return PoiQueryHelper.GetConfidenceFromPoi(outerSuggestion.Name, outerSuggestion.Location, null, innerSuggestionLocation);
        }

        public override bool TryCancel()
        {
            return base.TryCancel();
        }
    }
}
