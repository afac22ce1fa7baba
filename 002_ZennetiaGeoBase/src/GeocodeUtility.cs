using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Mile-marker addresses ("mile 23 I-25"): reading the distance from a query, and finding the
	/// markers of a road.
	/// </summary>
	internal static class GeocodeUtility
	{
		const string Marker = @"(?:mile\s*marker|mile|mm)\s*(?<distance>[0-9]+(?:\.[0-9]+)?)";
		static readonly Regex __markerFirst = new Regex(@"^\s*" + Marker + @"[\s,]+(?<road>\S.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		static readonly Regex __markerLast = new Regex(@"^\s*(?<road>\S.*?)[\s,]+" + Marker + @"\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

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
			if (query == null)
				return null;
			var match = __markerFirst.Match(query);
			if (!match.Success)
				match = __markerLast.Match(query);
			if (!match.Success)
				return query;
			mileMarkerDistance = double.Parse(match.Groups["distance"].Value, CultureInfo.InvariantCulture);
			return match.Groups["road"].Value;
		}

		/// <summary>
		/// The markers at the distance on the roads the name matches. The street table records
		/// no mile markers, so its roads have none.
		/// </summary>
		internal static List<MileMarkerInfo> SearchForMileMarkers(Repository repository, Country country, string roadName, double mileMarkerDistance)
		{
			return new List<MileMarkerInfo>();
		}

		/// <summary>The markers at the distance on the named road in the named region; none in a street table.</summary>
		internal static List<MileMarkerInfo> SearchForMileMarkers(Repository repository, Country country, string roadName, string region, float mileMarkerDistance)
		{
			return new List<MileMarkerInfo>();
		}

		/// <summary>The stretches of mile markers the named road has in the region; none in a street table.</summary>
		internal static StreetData.MileMarkerRange[] GetRangesForMileMarker(Repository repository, Country country, string roadName, string region)
		{
			return new StreetData.MileMarkerRange[0];
		}
	}
}
