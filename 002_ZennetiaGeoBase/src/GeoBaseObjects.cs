/*
 * Declares the contracts for searches that run asynchronously, for the results they return, and
 * for reverse geocoding, which turns coordinates into addresses, full geocodes or street links,
 * singly or in bulk.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// 可以异步搜索的对象的接口。
	/// </summary>
	[Unobfuscated]
	internal interface IAsyncSearchable<ResultElementT> where ResultElementT : ISearchResult
	{
		bool CanSearchEmptyString { get; }
		/// <summary>
		/// The callback is an Action with no arguments, so it carries no results; they have to be
		/// collected afterwards with GrabResults.
		/// </summary>
		void BeginSearch(string query, Action callback);
		Result<ResultElementT> GrabResults();
		void AbortSearch();
		[Obsolete("DrillDownGeocoder now starts a search immediately, as it can be terminated, rather than delaying its start")]
		int SearchDelay { get; set; }
	}

	/// <summary>
	/// 搜索结果的接口。
	/// </summary>
	public interface ISearchResult
	{
		bool MatchesQuery(string query);
	}

	/// <summary>
	/// 反向地理编码器的接口。
	/// </summary>
	internal interface IReverseGeoCoder
	{
		Address ReverseGeoCode(LatLon location);
		GeoCodeFull ReverseGeoCodeFull(LatLon location);
		GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args);
		GeoCodeFull[] BulkReverseGeoCodeFull(ReverseGeoCodeArgs[] bulkReverseGeocodeArgs);
		LogicalStreetLink ReverseGeoCodeToLink(ReverseGeoCodeArgs args);
		GeocodeAddress[] BatchReverseGeocode(LatLon[] lls, Country country);
	}
}
