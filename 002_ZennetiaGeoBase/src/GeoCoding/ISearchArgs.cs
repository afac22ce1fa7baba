/*
 * Search settings: countries to search, a location hint, a timeout and a cap on results.
 */
using System;
using System.Threading;

namespace Zennetia.GeoBase.Geocoding
{
    public interface ISearchArgs
    {
        Country[] Countries { get; set; }
        LatLon LocationHint { get; set; }
        TimeSpan Timeout { get; set; }
        int ResultsLimit { get; set; }
    }
}
