/*
 * Registers the autocomplete geocoder as a search source that creates ACGCSearchOperation
 * instances.
 */
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {
    class ACGCSource : LocationSearchSource {

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args) {
            return new ACGCSearchOperation(args);
        }

        /// <summary>
        /// Any one condition is enough: a structured form, the Default depth, or no countries. For
        /// example, a Full query at a deeper depth still qualifies when Countries is null or empty.
        /// </summary>
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args) {
            return args.QueryForm == LocationSearch.QueryForm.Structured || 
                args.SearchDepth == LocationSearch.SearchDepth.Default || 
                args.Countries.IsNullOrEmpty();
        }

        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.AllAddresses; } }

        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 50; }

        public override string Name { get { return "ACGC"; } }
    }
}
