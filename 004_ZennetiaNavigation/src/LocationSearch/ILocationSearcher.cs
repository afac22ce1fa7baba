/*
 * Searches asynchronously for NavSites matching a query near a location hint, with POI types, a
 * timeout and a result limit. resultType defaults to All from the imported LocationSearch, and
 * Cancel takes a request Guid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Zennetia.GeoBase;
using Zennetia.Navigation.Guidance;
using static Zennetia.GeoBase.Geocoding.LocationSearch;

namespace Zennetia.Navigation.LocationSearch
{
    public interface ILocationSearcher
    {
        Task<IEnumerable<NavSite>> SearchAsync(string query, LatLon locationHint, PoiType[] poiTypes, TimeSpan timeout, int resultsLimit, ResultType resultType = ResultType.All);

        void Cancel(Guid requestId);
    }


}
