using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.PointAddressData;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	// Reverse geocoding, postcodes and street numbers.
	internal partial class GBMarshalHelper
	{
		/// <summary>The address at the point; null when no street is near it.</summary>
		internal static Address ReverseGeocode(LatLon location)
		{
			var gba = new gb_address();
			if (GBInterop.GeoBase_ReverseGeoCoder_Rgc(ref gba, location) == 0)
				return null;
			try
			{
				return gb_addressToAddress(gba);
			}
			finally
			{
				GBInterop.GeoBase_ReverseGeoCoder_Cleanup(ref gba);
			}
		}

		internal static Address ReverseGeocode(double lat, double lon)
		{
			return ReverseGeocode(new LatLon(lat, lon));
		}

		/// <summary>The address at the point with its link, time zone and intersection; null when there is none.</summary>
		internal static AddrFullInfo ReverseGeoCodeFull(ReverseGeoCodeArgs args, ZLevelInfo zLevelInfo)
		{
			var gba = new gb_address();
			var extra = new geocode_extra_info();
			int found = 0;
			WithArgsAsInteropArgs(args, interopArgs => found = GBInterop.GeoBase_ReverseGeoCoder_RgcFull(ref gba, ref extra, ref interopArgs));
			if (found == 0)
				return null;
			try
			{
				return new AddrFullInfo
				{
					gcAddress = gb_addressToAddressEx(gba),
					gcAddressPlain = gb_addressToAddress(gba),
					Intersection = zLevelInfo == ZLevelInfo.AddZLevel ? extra.point : extra.point.WithNoZLevel,
					Location = zLevelInfo == ZLevelInfo.AddZLevel ? extra.node : extra.node.WithNoZLevel,
					LinkId = gba.offset,
					LinkNo = extra.link_no,
					on_segment = extra.on_segment,
					is_left = extra.left != 0,
					// The street table carries no time zones.
					TimeZoneNum = TimeZone.MaxTimeZoneNum,
				};
			}
			finally
			{
				GBInterop.GeoBase_ReverseGeoCoder_Cleanup(ref gba);
			}
		}

		/// <summary>
		/// The streets of the repository (0: the current one) whose name holds the words of
		/// <paramref name="name"/>, the last of them maybe cut short: one address per street of a
		/// city, at its middle, with its lowest and highest numbers.
		/// </summary>
		internal static unsafe GeocodeAddress[] SearchStreets(string name, uint fileNo, Country country, int maxResults)
		{
			var parms = new gb_searchStreetParams
			{
				name = StringUtil.StringToHGlobalUTF8(name ?? string.Empty),
				file_no = (int)fileNo,
				country = (int)country,
				max_results = maxResults,
			};
			try
			{
				uint count = GBInterop.searchStreets(ref parms);
				try
				{
					var streets = new GeocodeAddress[count];
					var records = (Internal.gb_geocode_addr*)parms.results;
					for (int i = 0; i < count; i++)
						streets[i] = Internal.GeoCoderIntDesktop.ToAddress(records[i], null);
					return streets;
				}
				finally
				{
					GBInterop.searchStreetsCleanup(ref parms);
				}
			}
			finally
			{
				GBMarshal.FreeHGlobal(parms.name);
			}
		}

		/// <summary>The postcode area a repository numbers fakezip, read once and kept.</summary>
		internal static FakeZipInfo ReadFakeZipCached(uint fileNo, int fakezip)
		{
			var key = new KeyValuePair<uint, int>(fileNo, fakezip);
			lock (__fakeZips)
			{
				FakeZipInfo known;
				if (__fakeZips.TryGetValue(key, out known))
					return known;
			}

			IntPtr city = IntPtr.Zero;
			var state = new byte[FakeZipStateBytes];
			var address = new gb_address();
			IntPtr postcode = GBInterop.GeoBaseGetCityState((int)fileNo, fakezip, ref city, state, ref address);
			if (postcode == IntPtr.Zero)
				throw new Exceptions.InternalGeoCoderException(string.Format("Repository {0} has no postcode area {1}", fileNo, fakezip));

			string stateName = System.Text.Encoding.UTF8.GetString(state, 0, Math.Max(0, Array.IndexOf(state, (byte)0)));
			var info = new FakeZipInfo
			{
				City = StringUtil.UTF8PtrToString(city) ?? string.Empty,
				Postcode = StringUtil.UTF8PtrToString(postcode),
				Regions = stateName == string.Empty ? new string[0] : new[] { stateName },
				// The city is the fake zip's one subregion, below its state (StreetData.Subregions then Regions).
				Subregions = city == IntPtr.Zero ? new string[0] : new[] { StringUtil.UTF8PtrToString(city) },
			};
			lock (__fakeZips)
				__fakeZips[key] = info;
			return info;
		}

		/// <summary>The size of the state buffer GeoBaseGetCityState fills.</summary>
		const int FakeZipStateBytes = 64;

		static readonly Dictionary<KeyValuePair<uint, int>, FakeZipInfo> __fakeZips = new Dictionary<KeyValuePair<uint, int>, FakeZipInfo>();

		/// <summary>Where on the street the number lies, and the number as the data writes it.</summary>
		internal static StreetNumberLocation GetPointAlongLinkFromNumber(FeatureInfo street, int number, string streetNumberFull,
			out string matchedStreetNumber, out int linkIndex)
		{
			const int matchBufferLength = 64;
			var location = new StreetNumberLocation();
			linkIndex = -1;
			IntPtr matched = GBMarshal.AllocHGlobal(matchBufferLength);
			try
			{
				System.Runtime.InteropServices.Marshal.WriteByte(matched, 0);
				GeoCoderInterop.internalManagedGetPointFromNum(street, number, streetNumberFull ?? string.Empty, matched, matchBufferLength,
					ref location.Display, ref location.Intersection, ref linkIndex);
				matchedStreetNumber = location.Display.IsValid ? StringUtil.UTF8PtrToString(matched) : null;
			}
			finally
			{
				GBMarshal.FreeHGlobal(matched);
			}
			return location;
		}

		/// <summary>The points of a street, with its flags.</summary>
		internal static LatLon[] QueryStreetPoints(FeatureInfo street, out int streetFlags, out bool isRoundabout)
		{
			Street found = QueryStreet(street);
			streetFlags = found.Flags;
			isRoundabout = (found.Flags & 0x80) != 0;
			return found.Points;
		}

		/// <summary>The end points of a street's links.</summary>
		internal static unsafe LatLon[] QueryLinkEnds(FeatureInfo street)
		{
			NativeLineString* ends = GBInterop.GeoBaseLookupLinkEnds(street);
			try
			{
				return ReadPoints(ends);
			}
			finally
			{
				GBInterop.GeoBaseFreeLinkEndsResult(new IntPtr(ends));
			}
		}

		/// <summary>The header of the point-address data, as pointaddr.c lays it out.</summary>
		[StructLayout(LayoutKind.Sequential)]
		struct PointAddressHeader
		{
			public byte versionMajor;
			public byte versionMinor;
			public byte flags;
			public uint linkIdTrieOffset;
			public uint addressTriesOffset;
		}

		/// <summary>A link's record in the point-address data, as pointaddr.c lays it out.</summary>
		[StructLayout(LayoutKind.Sequential)]
		struct PointAddressLinkRecord
		{
			public ulong linkId;
			public uint addressTrieOffset;
			public uint leftAddressMin;
			public uint leftAddressMax;
			public uint rightAddressMin;
			public uint rightAddressMax;
			public byte parity;
		}

		/// <summary>The header of the current repository's point-address data; null when it has no point address.</summary>
		internal static BinaryHeader GetPointAddressBinaryHeader()
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
			{
				IntPtr native = GBInterop.PointAddressBinary_GetHeader(allocator.Native);
				if (native == IntPtr.Zero)
					return null;
				var header = Marshal.PtrToStructure<PointAddressHeader>(native);
				return new BinaryHeader
				{
					VersionMajor = header.versionMajor,
					VersionMinor = header.versionMinor,
					IsOver2Gb = (header.flags & (byte)PointAddressFileFlags.SizeUnder2Gb) == 0,
					LinkIdTrieOffset = header.linkIdTrieOffset,
					AddressTriesOffset = header.addressTriesOffset,
				};
			}
		}

		/// <summary>The point addresses of a link: its numbers on each side and its address trie; null when it has none.</summary>
		internal static LinkRecord GetPointAddressBinaryLinkRecord(ulong linkId)
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
			{
				IntPtr native = GBInterop.PointAddressBinary_GetLinkRecord(allocator.Native, linkId);
				if (native == IntPtr.Zero)
					return null;
				var record = Marshal.PtrToStructure<PointAddressLinkRecord>(native);
				return new LinkRecord
				{
					linkId = record.linkId,
					addressTrieOffset = record.addressTrieOffset,
					leftAddressMin = record.leftAddressMin,
					leftAddressMax = record.leftAddressMax,
					rightAddressMin = record.rightAddressMin,
					rightAddressMax = record.rightAddressMax,
					parity = (Parity)record.parity,
				};
			}
		}

		/// <summary>Up to pageSize ids of the links with point addresses from startOffset on; nextPageOffset is 0 after the last page.</summary>
		internal static unsafe List<ulong> GetPointAddressBinaryLinkIds(uint startOffset, int pageSize, out uint nextPageOffset)
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
			{
				int count;
				var ids = (ulong*)GBInterop.PointAddressBinary_GetLinkIds(allocator.Native, startOffset, pageSize, out count, out nextPageOffset);
				var linkIds = new List<ulong>(count);
				for (int i = 0; i < count; i++)
					linkIds.Add(ids[i]);
				return linkIds;
			}
		}

		/// <summary>The address trie node at startOffset: the links whose number ends there, and its children.</summary>
		internal static unsafe void GetPointAddressBinaryAddressTrieLevel(uint startOffset, out ulong[] linkIds, out PointAddressBinaryAddressTrieChild[] children)
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
			{
				int valueCount, childCount;
				IntPtr values, nativeChildren;
				GBInterop.PointAddressBinary_GetAddressTrieLevel(allocator.Native, startOffset, out valueCount, out childCount, out values, out nativeChildren);
				linkIds = new ulong[valueCount];
				for (int i = 0; i < valueCount; i++)
					linkIds[i] = ((ulong*)values)[i];
				children = new PointAddressBinaryAddressTrieChild[childCount];
				for (int i = 0; i < childCount; i++)
					children[i] = ((PointAddressBinaryAddressTrieChild*)nativeChildren)[i];
			}
		}

		/// <summary>Whether the repository's point addresses hold the street number as written.</summary>
		internal static bool PointAddressIsPossibleStreetNumber(LocalRepository repository, string address)
		{
			using (var allocator = new Geocoding.GeocoderAllocator())
				return GBInterop.PointAddressBinary_IsPossibleStreetNumber(allocator.Native, repository.Native,
					System.Text.Encoding.UTF8.GetBytes((address ?? string.Empty) + "\0")) != 0;
		}
	}
}
