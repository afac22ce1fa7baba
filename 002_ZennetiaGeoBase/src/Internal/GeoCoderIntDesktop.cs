using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The local geocoder's link to the native street search: parsing addresses into search
	/// records, running them against the map data and turning the records found into results.
	/// </summary>
	internal class GeoCoderIntDesktop : IGeoCoderIntDesktop
	{
		static readonly GeoCoderIntDesktop __instance = new GeoCoderIntDesktop();

		internal static GeoCoderIntDesktop Instance
		{
			get { return __instance; }
		}

		/// <summary>Searches the map data files for the query record (a SearchFunc).</summary>
		internal static gb_geocode_addr[] SearchDatabase(SEARCH_TYPE type, Geocoding.GeocoderAllocator allocator,
			int[] files, gb_geocode_addr query, RequestContext.Token cancelToken)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The search record for a parsed address.</summary>
		internal static gb_geocode_addr SamToGeocode(StreetAddressMatch sam)
		{
			throw new NotImplementedException("issue 9");
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery)
		{
			return GeoCode(getquery, SearchDatabase, null);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery, RequestContext.Token cancelToken)
		{
			return GeoCode(getquery, SearchDatabase, cancelToken);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery, SearchFunc searcher)
		{
			return GeoCode(getquery, searcher, null);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery, SearchFunc searcher, RequestContext.Token cancelToken)
		{
			throw new NotImplementedException("issue 9");
		}

		public gb_geocode_addr[] Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray)
		{
			throw new NotImplementedException("issue 9");
		}

		public StreetParseResult SplitStreetName(string address, bool need_rest, bool allowNumber, Country country)
		{
			throw new NotImplementedException("issue 9");
		}

		gb_geocode_addr IGeoCoderIntDesktop.SamToGeocode(StreetAddressMatch sam)
		{
			return SamToGeocode(sam);
		}

		public void AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs)
		{
			throw new NotImplementedException("issue 9");
		}
	}

	/// <summary>
	/// State and region names in their short and long forms ("CO", "Colorado").
	/// </summary>
	internal static class GeoCoderInt
	{
		public static string ShortenState(string region, Country country)
		{
			throw new NotImplementedException("issue 9");
		}

		public static string LengthenState(string region, Country country)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
