/*
 * Search source that offers local POI searches only for LocationSearchArgs that carry a location
 * hint and a query of at least 3 non-blank characters. For those it creates a PoiSearchOperation
 * with a fixed priority of 60.
 */
using System;
using Zennetia.GeoBase.Mapping;

namespace Zennetia.GeoBase.Geocoding
{
    class PoiSource : LocationSearchSource
    {
        const int MinimumQueryLength = 3;
        const int SearchPriority = 60;

        public override LocationSearchOperation CreateSearchOperation(LocationSearchBaseArgs args)
        {
            // For other argument types, `as` passes null; IsApplicableToSearch only accepts
            // LocationSearchArgs.
            return new PoiSearchOperation(args as LocationSearchArgs);
        }

        public override bool IsApplicableToSearch(LocationSearchBaseArgs args)
        {
            if (args is LocationSearchArgs)
            {
                LocationSearchArgs poiArgs = (LocationSearchArgs) args;
                // Both a non-empty location hint and a trimmed query of at least
                // MinimumQueryLength characters are required.
                return args.LocationHint != LatLon.Empty && !(poiArgs.Query.Trim().Length < MinimumQueryLength);
            }

            return false;
        }

        public override LocationSearch.ResultType HandledResultTypes
        {
            get { return LocationSearch.ResultType.IndividualLocalPointOfInterest; }
        }

        public override int PriorityForSearch(LocationSearchBaseArgs args)
        {
            return SearchPriority;
        }

        public override string Name
        {
            get { return "LocalPOI"; }
        }
    }
}
