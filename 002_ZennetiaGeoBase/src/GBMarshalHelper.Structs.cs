using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The native structs, enums and callbacks that GBInterop passes to the native library. Each
	/// layout is written out as a C struct in stubs/libgeobase/geobase.h; the two must stay alike
	/// field by field.
	/// </summary>
	internal partial class GBMarshalHelper
	{
		/// <summary>What a gb_address holds and how its region and postcode are to be read.</summary>
		[Flags]
		internal enum GB_FINDADDRESS_Mask
		{
			/// <summary>The data is structured: Regions and SubRegions, not City and a region code.</summary>
			GB_FINDADDRESS_STRUCTURED_FILE = 0x01,
			/// <summary>The address has no region.</summary>
			GB_FINDADDRESS_NO_REGION = 0x02,
			/// <summary>SubRegions (settlements) are filled.</summary>
			GB_FINDADDRESS_SETTLEMENT_FILE = 0x04,
			/// <summary>region is a string (gb_string), not a two-letter code.</summary>
			GB_FINDADDRESS_MATCHED_REGION = 0x08,
			/// <summary>zip_code holds a five-digit postcode.</summary>
			GB_FINDADDRESS_SHORT_POSTCODE = 0x10,
			/// <summary>post_code holds the full postcode.</summary>
			GB_FINDADDRESS_FULL_POSTCODE = 0x20,
			/// <summary>The repository's file number follows the postcode.</summary>
			GB_FINDADDRESS_FILE_NO_FOLLOWS = 0x40,
		}

		/// <summary>Whether a reverse geocode keeps the Z level of the point it snaps to.</summary>
		internal enum ZLevelInfo
		{
			NoZLevel,
			AddZLevel,
		}

		/// <summary>A native string handle; GBInterop.GBToStringPointer gives its UTF-8 text (StringUtil.GBStringToString).</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct gb_string
		{
			[CustomNativeType("const void*")]
			public IntPtr stringId;
		}

		/// <summary>Where the parts of a street name lie in its UTF-8 bytes.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct gb_name_info
		{
			[CustomNativeType("MoreNameInfo")]
			public MoreNameInformation mno;
			public int baseLen;
			public int baseLoc;
			/// <summary>0: only the base name is known; mno is empty.</summary>
			public int hasNameInfo;
		}

		/// <summary>
		/// One street (GeoBaseLookupStreet, GeoBaseQueryStreets/NextStreet). Up to eight names,
		/// packed from slot 0; a null stringId ends them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct gb_street
		{
			public FeatureInfo offset;
			/// <summary>Street type in the low 3 bits, 0x10 ramp, 0x80 roundabout.</summary>
			public int flags;
			/// <summary>0x8: each point of points carries a Z level.</summary>
			public int flags2;
			public uint num_links;
			public uint leftzip;
			public uint rightzip;
			public gb_string names0, names1, names2, names3, names4, names5, names6, names7;
			public uint nameid0, nameid1, nameid2, nameid3, nameid4, nameid5, nameid6, nameid7;
			public gb_name_info Names0_info, Names1_info, Names2_info, Names3_info,
				Names4_info, Names5_info, Names6_info, Names7_info;
			public int num_points;
			/// <summary>The points, delta-encoded from 0,0 (see DeDeltaPoints).</summary>
			[CustomNativeType("const int32_t*")]
			public IntPtr points;
		}

		/// <summary>The points of a street (GeoBaseLookupStreetPoints).</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct gb_streetpoints
		{
			public FeatureInfo offset;
			public LatLon* points;
			public uint num_points;
		}

		/// <summary>A line string handed across: link ends, feature geometry.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct NativeLineString
		{
			public LatLon* points;
			public uint num_points;
		}

		/// <summary>A counted array of pointers in native memory.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct NativeList
		{
			public IntPtr* items;
			public int count;
		}

		/// <summary>A polygon: its rings, each a NativeLineString*, the outer ring first.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct NativePolygon
		{
			public NativeList rings;
		}

		/// <summary>
		/// The columns of a feature: numColumns headers (an int FieldDataType, then a 32-byte
		/// name) and the values packed back to back in the same order.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct NativeColumnData
		{
			public byte* columns;
			public byte* values;
			public int numColumns;
		}

		/// <summary>A feature of a user table or query result.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal unsafe struct NativeFeature
		{
			public FeatureInfo offset;
			/// <summary>A FeatureType value.</summary>
			public int type;
			/// <summary>A LatLon* (Point), NativeLineString* (Line) or NativePolygon* (Polygon).</summary>
			public void* geometry;
			public NativeColumnData columnData;
		}

		/// <summary>
		/// An address found by the native reverse geocoder or router. The native side owns every
		/// pointer but street_name until _interop_GeoBase_ReverseGeoCoder_Cleanup; street_name is
		/// malloc'd by the callee and freed by the marshaller.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct gb_address
		{
			/// <summary>The street the address lies on.</summary>
			public FeatureInfo offset;
			public int street_number;
			/// <summary>The primary name; null when the address has no street.</summary>
			[MarshalAs(UnmanagedType.LPUTF8Str)]
			public string street_name;
			/// <summary>const utf8char*: the number as written, e.g. "12B"; null for none.</summary>
			public IntPtr full_street_number;
			/// <summary>const utf8char*: name_count names, NUL-separated; the first is street_name.</summary>
			public IntPtr names;
			public int name_count;
			/// <summary>const uint8_t[name_count]: low 4 bits DirectionOnSign, 0x10 highway name.</summary>
			public IntPtr name_kinds;
			public GB_FINDADDRESS_Mask file_type;
			/// <summary>Two ASCII letters in the low bytes, or a gb_string with MATCHED_REGION.</summary>
			public IntPtr region;
			/// <summary>const utf8char*</summary>
			public IntPtr city;
			/// <summary>const utf8char*: region_count regions, NUL-separated, largest first.</summary>
			public IntPtr regions;
			public int region_count;
			/// <summary>const utf8char*: subregion_count subregions, NUL-separated.</summary>
			public IntPtr subregions;
			public int subregion_count;
			public int zip_code;
			/// <summary>gb_string of the full postcode.</summary>
			public IntPtr post_code;
			public int country;

			internal string City
			{
				get { return city == IntPtr.Zero ? string.Empty : Marshal.PtrToStringUTF8(city); }
			}

			internal string FullStreetNumber
			{
				get { return full_street_number == IntPtr.Zero ? null : Marshal.PtrToStringUTF8(full_street_number); }
			}

			internal string[] Regions
			{
				get { return ExtractConsecutiveNativeStrings((uint)region_count, regions); }
			}

			internal string[] SubRegions
			{
				get { return ExtractConsecutiveNativeStrings((uint)subregion_count, subregions); }
			}

			/// <summary>The names, each with its direction on sign and whether it is a highway name (name_kinds).</summary>
			internal Address.NameInfo[] NameInfos
			{
				get
				{
					var nameStrings = ExtractConsecutiveNativeStrings((uint)name_count, names);
					var result = new Address.NameInfo[nameStrings.Length];
					for (int i = 0; i < nameStrings.Length; i++)
					{
						byte kind = name_kinds == IntPtr.Zero ? (byte)0 : Marshal.ReadByte(name_kinds, i);
						result[i] = new Address.NameInfo(nameStrings[i])
						{
							DirectionOnSign = (Address.DirectionOnSign)(kind & 0xF),
							IsHighwayName = (kind & 0x10) != 0
						};
					}
					return result;
				}
			}

			/// <summary>Reads count UTF-8 strings stored one after the other, each NUL-terminated.</summary>
			internal static string[] ExtractConsecutiveNativeStrings(uint count, IntPtr strings)
			{
				var result = new List<string>();
				var next = strings;
				for (uint i = 0; i < count && next != IntPtr.Zero; i++)
				{
					int len = 0;
					while (Marshal.ReadByte(next, len) != 0)
						len++;
					result.Add(Marshal.PtrToStringUTF8(next, len));
					next += len + 1;
				}
				return result.ToArray();
			}
		}

		/// <summary>What a reverse geocode found besides the address.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct geocode_extra_info
		{
			/// <summary>The link of the street (gb_address.offset) the point snapped to.</summary>
			public uint link_no;
			/// <summary>1 when the point lies on the link itself, 0 when beyond its ends.</summary>
			public int on_segment;
			/// <summary>The point on the link nearest the location.</summary>
			public LatLon point;
			/// <summary>The end of the link nearest that point.</summary>
			public LatLon node;
			/// <summary>1 when the location lies left of the link (from its first point to its last).</summary>
			public int left;
		}

		/// <summary>ReverseGeoCodeArgs as the native reverse geocoder reads them.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct ReverseGeocodeInteropArgs
		{
			public LatLon location;
			/// <summary>Miles per hour; -1: unknown.</summary>
			public double speed;
			public int global;
			public ReverseGeoCodeMode mode;
			public double fallbackThresholdMeters;
			public ReverseGeoCodeMode fallbackMode;
			public double crossStreetDist;
			/// <summary>Degrees; double.MaxValue: unknown.</summary>
			public double heading;
			/// <summary>const utf8char**: the names last travelled on.</summary>
			public IntPtr lastNames;
			public int numLastNames;
			public double maxDistance;
			/// <summary>Metres.</summary>
			public double alignSearchLimit;
			public int useRoadWidth;
		}

		/// <summary>A street-name search (searchStreets); searchStreetsCleanup frees the results.</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct gb_searchStreetParams
		{
			/// <summary>const utf8char*: the name, or its start, to look for.</summary>
			public IntPtr name;
			/// <summary>The repository to search; 0: the current repository.</summary>
			public int file_no;
			/// <summary>A Country, 0: any.</summary>
			public int country;
			public int max_results;
			/// <summary>gb_geocode_addr*: the streets found, one record per street of a city, set by searchStreets.</summary>
			public IntPtr results;
			public uint num_results;
		}

		/// <summary>The names of a street and where each base name lies (GetStreetBasenames).</summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct Names
		{
			internal const int MaxNames = 8;

			/// <summary>gb_string handles, IntPtr.Zero for an empty slot.</summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxNames)]
			public IntPtr[] name;
			/// <summary>Byte offset of the base name in each name.</summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxNames)]
			public int[] start;
			/// <summary>Byte length of the base name.</summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxNames)]
			public int[] len;

			internal void Init()
			{
				name = new IntPtr[MaxNames];
				start = new int[MaxNames];
				len = new int[MaxNames];
			}
		}

		/// <summary>The regions and postcode of a fake zip: a repository's number for an area.</summary>
		internal class FakeZipInfo
		{
			public string City;
			public string Postcode;
			public string[] Regions;
			public string[] Subregions;
		}

		/// <summary>Called by the native library on a fatal fault, with a UTF-8 message.</summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void FailDelegate(IntPtr message);

		/// <summary>
		/// Called once for each postcode on a street: the house-number range it covers and its
		/// suffix (suffixlen bytes, ASCII) after the prefix searched.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		internal delegate void sendBackPostCodeDelegate(int min, int max, IntPtr suffix, int suffixlen);

		/// <summary>
		/// Decodes count points from ptr: pairs of int32 deltas (x, y) in LatLon units, the first
		/// from (startX, startY), each next from the point before. With hasZ each pair is followed
		/// by an int32 Z level, added into the point's _x. ptr is left after the last value read.
		/// </summary>
		internal static LatLon[] DeDeltaPoints(ref IntPtr ptr, int count, uint startX, uint startY, bool hasZ = false)
		{
			var points = new LatLon[Math.Max(count, 0)];
			uint x = startX, y = startY;
			int stride = hasZ ? 12 : 8;
			for (int i = 0; i < points.Length; i++)
			{
				unchecked
				{
					x += (uint)Marshal.ReadInt32(ptr, 0);
					y += (uint)Marshal.ReadInt32(ptr, 4);
					points[i] = LatLon.FromXY(x, y);
					if (hasZ)
						points[i]._x += (uint)Marshal.ReadInt32(ptr, 8);
				}
				ptr += stride;
			}
			return points;
		}
	}
}
