/*
 * Internal desktop geocoding steps. GeoCode pulls its inputs from a QueryProvider callback and can
 * take a SearchFunc to run searches and a token to cancel them; Prepare parses text into query
 * records and matches, SplitStreetName breaks out a street, and SamToGeocode and
 * AddBackupCrossMatches convert and extend matches.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.Internal
{
    /// <summary>
    /// internal geocoding methods 
    /// </summary>

	internal delegate gb_geocode_addr[] SearchFunc (SEARCH_TYPE type, Geocoding.GeocoderAllocator allocator,
							     int[] files,
							     gb_geocode_addr query,
							     RequestContext.Token cancelToken);

    [Unobfuscated]
    [ComVisible(false)]
    internal interface IGeoCoderIntDesktop 
    {
        GeocodeAddress[]    GeoCode(QueryProvider getquery);
        GeocodeAddress[]    GeoCode(QueryProvider getquery, RequestContext.Token cancelToken);
        GeocodeAddress[]    GeoCode(QueryProvider getquery, SearchFunc searcher);

        /// <summary>
        /// The fullest overload; the others omit the searcher, the token or both.
        /// </summary>
        GeocodeAddress[]    GeoCode(QueryProvider getquery, SearchFunc searcher, RequestContext.Token cancelToken);
        gb_geocode_addr[]   Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray);

        [Unobfuscated]
        StreetParseResult   SplitStreetName(string address, bool need_rest, bool allowNumber, Country country);

        gb_geocode_addr     SamToGeocode(StreetAddressMatch sam); 
    	void                AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs);
    }
}
