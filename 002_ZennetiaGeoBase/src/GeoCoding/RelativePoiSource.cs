/*
 * Relative POI source. It accepts a relative query only when its outer part exactly matches a
 * known POI category, with no type restriction, and creates a RelativePoiSearchOperation for it.
 */
using Zennetia.GeoBase.Mapping;

namespace Zennetia.GeoBase.Geocoding
{
    class RelativePoiSource : RelativeSource
    {
        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            return new RelativePoiSearchOperation(args as LocationSearchArgs);
        }

        public override bool IsValidOuterQuery(string outerQuery, RelativeQueryType relativeType, LocationSearchBaseArgs args)
        {
            // Exact matching (prefix false) with no type restriction; any matched type makes the
            // outer query valid.
            return PoiQueryHelper.PoiTypesForQuery(outerQuery, null, false).Length != 0;
        }

        public override string Name
        {
            get
            {
                return "LocalRelativePOI";
            }
        }
    }
}
