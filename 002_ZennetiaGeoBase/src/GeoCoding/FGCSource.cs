/*
 * Registers the full geocoder as a search source that creates FGCSearchOperation instances.
 */
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {
    class FGCSource : LocationSearchSource {

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args) {
            return new FGCSearchOperation(args);
        }

        /// <summary>
        /// All three conditions must hold: a Full query form, a depth above Default, and at least
        /// one country. The country is needed because the operation reads Countries[0].
        /// </summary>
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args) {            
            return args.QueryForm == LocationSearch.QueryForm.Full && 
                args.SearchDepth > LocationSearch.SearchDepth.Default &&
                !args.Countries.IsNullOrEmpty();
        }

        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.AllAddresses; } }

        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 50; }

        public override string Name { get { return "Geocoder"; } }
    }
}
