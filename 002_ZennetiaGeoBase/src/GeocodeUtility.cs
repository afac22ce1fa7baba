using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Mile-marker addresses ("mile 23 I-25"): reading the distance from a query, and finding the
	/// markers of a road.
	/// </summary>
	internal static class GeocodeUtility
	{
		/// <summary>A mile marker on a road.</summary>
		internal class MileMarkerInfo
		{
			/// <summary>The road's name.</summary>
			public string NameStringKey;
			public string Region;
			public Country Country;
			public LatLon Location;
		}

		/// <summary>
		/// The query without its mile-marker part; mileMarkerDistance gets the distance, or stays
		/// as it was when the query names none.
		/// </summary>
		internal static string ExtractMileMarkerDistance(string query, ref double mileMarkerDistance)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The markers at the distance on the roads the name matches.</summary>
		internal static List<MileMarkerInfo> SearchForMileMarkers(Repository repository, Country country, string roadName, double mileMarkerDistance)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The markers at the distance on the named road in the named region.</summary>
		internal static List<MileMarkerInfo> SearchForMileMarkers(Repository repository, Country country, string roadName, string region, float mileMarkerDistance)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The stretches of mile markers the named road has in the region.</summary>
		internal static StreetData.MileMarkerRange[] GetRangesForMileMarker(Repository repository, Country country, string roadName, string region)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
