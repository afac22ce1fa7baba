/*
 * Registers the local POI category search as a source that applies only to free-text searches.
 */
using System;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Geocoding {

    class PoiCategorySource : LocationSearchSource {

        const int MinimumQueryLength = 3;

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args) {
            return new PoiCategorySearchOperation(args as LocationSearchArgs);
        }

        /// <summary>
        /// Needs a location hint other than LatLon.Empty and a query of at least 3 characters after
        /// trimming, so " ab " is rejected while "cafe" passes. Structured arguments always return
        /// false.
        /// </summary>
        public override bool IsApplicableToSearch(LocationSearchBaseArgs args) {

            if (args is LocationSearchArgs) {
                var largs = args as LocationSearchArgs;
                return args.LocationHint != LatLon.Empty && 
                    largs.Query.Trim().Length >= MinimumQueryLength;
            }

            return false;
        }

        public override LocationSearch.ResultType HandledResultTypes { get { return LocationSearch.ResultType.LocalPointOfInterestCategory; } }

        public override int PriorityForSearch(LocationSearchBaseArgs args) { return 60; }

        public override string Name { get { return "LocalPOICategory"; } }

    }

}
