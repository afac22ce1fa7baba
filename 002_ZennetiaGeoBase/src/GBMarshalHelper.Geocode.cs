using System;
using System.Collections.Generic;
using Zennetia.GeoBase.PointAddressData;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	// Reverse geocoding, postcodes and street numbers.
	internal partial class GBMarshalHelper
	{
		internal static Address ReverseGeocode(LatLon location)
		{
			throw new NotImplementedException("issue 9");
		}

		internal static Address ReverseGeocode(double lat, double lon)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The address at the point with its link, time zone and intersection; null when there is none.</summary>
		internal static AddrFullInfo ReverseGeoCodeFull(ReverseGeoCodeArgs args, ZLevelInfo zLevelInfo)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The postcode area a repository numbers fakezip, read once and kept.</summary>
		internal static FakeZipInfo ReadFakeZipCached(uint fileNo, int fakezip)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>Where on the street the number lies, and the number as the data writes it.</summary>
		internal static StreetNumberLocation GetPointAlongLinkFromNumber(FeatureInfo street, int number, string streetNumberFull,
			out string matchedStreetNumber, out int linkIndex)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The points of a street, with its flags.</summary>
		internal static LatLon[] QueryStreetPoints(FeatureInfo street, out int streetFlags, out bool isRoundabout)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The end points of a street's links.</summary>
		internal static LatLon[] QueryLinkEnds(FeatureInfo street)
		{
			throw new NotImplementedException("issue 9");
		}

		internal static BinaryHeader GetPointAddressBinaryHeader()
		{
			throw new NotImplementedException("issue 9");
		}

		internal static LinkRecord GetPointAddressBinaryLinkRecord(ulong linkId)
		{
			throw new NotImplementedException("issue 9");
		}

		internal static List<ulong> GetPointAddressBinaryLinkIds(uint startOffset, int pageSize, out uint nextPageOffset)
		{
			throw new NotImplementedException("issue 9");
		}

		internal static void GetPointAddressBinaryAddressTrieLevel(uint startOffset, out ulong[] linkIds, out PointAddressBinaryAddressTrieChild[] children)
		{
			throw new NotImplementedException("issue 9");
		}

		internal static bool PointAddressIsPossibleStreetNumber(LocalRepository repository, string address)
		{
			throw new NotImplementedException("issue 9");
		}
	}
}
