/*
 * Carries geocoder results between native and managed code. gb_geocode_addr mirrors a native
 * record whose string fields point at UTF-8 text. Clone copies those strings into new buffers that
 * the copy owns, and Cleanup must free them later. Key flattens the record into one string.
 * HMMGeocodeAddress builds a four-field managed address from such a record or from plain values,
 * and StreetAddressMatch is a plain record of one street match with a copy constructor and a
 * readable ToString.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;
using Diagnostics = System.Diagnostics;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// Structs lay out sequentially by default, so field order and types here are the marshalled
	/// layout; reordering or retyping fields changes how native records are read.
	/// </summary>
	[MakeNativeStruct("geocode_addr_gen.h", "geocode_addr", "geocode_addr")]
	public struct gb_geocode_addr
	{
		internal FeatureInfo street_offset;
		public int file_no;
		public int number;
		public int min_number;
		public int max_number;
		public int match_type;
		public int subregion_count;

		[CustomNativeType("const utf8char*")]
		public IntPtr street;

		[CustomNativeType("MoreNameInfo")]
		internal MoreNameInformation parsing;

		internal int basenameLen;
		internal int basenameLoc;
		internal int hasNameInfo;

		[CustomNativeType("const utf8char*")]
		public IntPtr city;

		[CustomNativeType("char*")]
		public IntPtr state;

		[CustomNativeType("const char*")]
		public IntPtr state_short;

		[CustomNativeType("const char*")]
		public IntPtr county;

		/// <summary>
		/// Points at subregion_count strings stored back to back; ExtractConsecutiveNativeStrings
		/// reads them using that count.
		/// </summary>
		[CustomNativeType("const utf8char*")]
		public IntPtr subregions;

		[CustomNativeType("const char*")]
		public IntPtr post_code;

		[CustomNativeType("char*")]
		public IntPtr post_code_suffix;

		public int zip;
		/// <summary>
		/// Raw unsigned coordinates; LatLon below passes lon as X and lat as Y.
		/// </summary>
		public uint lat;
		public uint lon;
		public uint intersect_lat;
		public uint intersect_lon;
		public int country;
		public int isShortState;

		[CustomNativeType("int")]
		internal CountryFileStructure file_type;

		internal int hasBounds;
		internal uint boundsBottom;
		internal uint boundsLeft;
		internal uint boundsTop;
		internal uint boundsRight;

		internal LatLon LatLon
		{
			get { return LatLon.FromXY(lon, lat); }
		}

		/// <summary>
		/// Copies the scalar fields and duplicates each of the eight string pointers into a fresh
		/// allocation. street_offset, intersect_lat, intersect_lon, file_type, hasBounds and the
		/// four bounds fields are not assigned, so they keep their defaults in the clone. The
		/// clone's strings are released by Cleanup.
		/// </summary>
		internal gb_geocode_addr Clone()
		{
			var clone = new gb_geocode_addr
			            	{
			            		file_no = file_no,
			            		number = number,
			            		min_number = min_number,
			            		max_number = max_number,
			            		match_type = match_type,
			            		subregion_count = subregion_count,
			            		street = CloneString(street),
			            		city = CloneString(city),
			            		county = CloneString(county),
			            		state = CloneString(state),
			            		state_short = CloneString(state_short),
			            		country = country,
			            		subregions = cloneConsecutiveStrings(subregions, subregion_count),
			            		post_code = CloneString(post_code),
			            		post_code_suffix = CloneString(post_code_suffix),
			            		zip = zip,
			            		lat = lat,
			            		lon = lon,
			            		isShortState = isShortState,
			            		parsing = parsing,
			            		basenameLen = basenameLen,
			            		basenameLoc = basenameLoc,
			            		hasNameInfo = hasNameInfo,
			            	};
			return clone;
		}

		/// <summary>
		/// Joins eleven parts with "|": the three numbers, seven text fields, and the subregions
		/// joined by ",". With number 12, min 10, max 20 and street "Main St", the key begins
		/// "12|10|20|Main St|", and subregions A and B appear as "A,B". lat, lon, zip, country and
		/// match_type are not part of the key.
		/// </summary>
		internal string Key
		{
			get
			{
				var parts = new[]
				            	{
				            		number.ToString(), min_number.ToString(), max_number.ToString(), StringUtil.GBStringToString(street),
				            		StringUtil.GBStringToString(city), StringUtil.GBStringToString(county), StringUtil.GBStringToString(state),
				            		StringUtil.GBStringToString(state_short),
				            		String.Join(",", GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)subregion_count, subregions)),
				            		StringUtil.GBStringToString(post_code), StringUtil.GBStringToString(post_code_suffix)
				            	};

				return String.Join("|", parts);
			}
		}

		// Attention, cloned strings need to be explicitly freed;
		private static IntPtr CloneString(IntPtr parent)
		{
			var ret = IntPtr.Zero;
			// A zero pointer stays zero. Otherwise the text is decoded and re-encoded into a new
			// UTF-8 buffer, so the result is a separate allocation from the source.
			if (parent != IntPtr.Zero)
			{
				ret = StringUtil.StringToHGlobalUTF8(StringUtil.GBStringToString(parent));
			}
			return ret;
		}

		private static IntPtr cloneConsecutiveStrings(IntPtr parent, int count)
		{
			// Extract and readd native strings to make sure that we don't maintain pointers
			// to a cleared array.
			var strings = GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)count, parent);
			// Rebuilds the back-to-back layout: ["A", "B"] becomes "A\0B" before encoding.
			var array = string.Join("\0", strings);

			var ret = StringUtil.StringToHGlobalUTF8(array);
			return ret;
		}

		internal void Cleanup()
		{
			// Frees the eight pointers that Clone allocates.
			GBMarshal.FreeHGlobal(street);
			GBMarshal.FreeHGlobal(city);
			GBMarshal.FreeHGlobal(state);
			GBMarshal.FreeHGlobal(state_short);
			GBMarshal.FreeHGlobal(county);
			GBMarshal.FreeHGlobal(post_code);
			GBMarshal.FreeHGlobal(post_code_suffix);
			GBMarshal.FreeHGlobal(subregions);

			// Zeroing the pointers afterwards keeps the struct from holding addresses of released
			// memory.
			street = IntPtr.Zero;
			city = IntPtr.Zero;
			state = IntPtr.Zero;
			state_short = IntPtr.Zero;
			county = IntPtr.Zero;
			post_code = IntPtr.Zero;
			post_code_suffix = IntPtr.Zero;
			subregions = IntPtr.Zero;
		}
	}

	[JSONSerializable]
	public class HMMGeocodeAddress : GeocodeAddress
	{
		/// <summary>
		/// Starts as an empty array, so Subregions has a value when the parameterless constructor
		/// is used.
		/// </summary>
		[Serialize, OptionalMember]
		private string[] subregions = new string[0];

		/// <summary>
		/// The slot order street, city, region, postcode matches the names GetFields returns. The
		/// native state string fills the region slot. Location is not set here, unlike in the value
		/// constructor.
		/// </summary>
		public HMMGeocodeAddress(gb_geocode_addr address) : base(4)
		{
			m_values[0] = MarshalString(address.street);
			m_values[1] = MarshalString(address.city);
			m_values[2] = MarshalString(address.state);
			m_values[3] = MarshalString(address.post_code);

			Country = (Country)address.country;
			subregions =
				GBMarshalHelper.gb_address.ExtractConsecutiveNativeStrings((uint)address.subregion_count, address.subregions);

			// An offset is kept only if it is neither Unknown nor Empty; otherwise StreetOffsets
			// is left as the base class set it.
			if (address.street_offset != FeatureInfo.Unknown && address.street_offset != FeatureInfo.Empty)
			{
				StreetOffsets = new List<FeatureInfo> { address.street_offset };
			}
		}

		/// <summary>
		/// Ignores lang and returns the same four names, in m_values slot order.
		/// </summary>
		public override string[] GetFields(string lang)
		{
			return new[] { "street", "city", "region", "postcode" };
		}

		/// <summary>
		/// Takes values that are already managed, so nothing native is read or freed.
		/// </summary>
		public HMMGeocodeAddress(string street, string city, string region, string postcode, Country country, LatLon location)
			: base(4)
		{
			m_values[0] = street;
			m_values[1] = city;
			m_values[2] = region;
			m_values[3] = postcode;

			Country = country;
			Location = location;
		}

		protected HMMGeocodeAddress()
		{
		}

		public override string Street
		{
			get { return this["street"]; }
		}

		public override string City
		{
			get { return this["city"]; }
		}

		public override string[] Subregions
		{
			get { return subregions; }
		}

		public override string Region
		{
			get { return this["region"]; }
		}

		public override string PostalCode
		{
			get { return this["postcode"]; }
			internal set { this["postcode"] = value; }
		}
	}

	[Unobfuscated]
	public class StreetAddressMatch
	{
		public int fileNo;
		public Confidence confidence;
		public string original_name;
		public int original_number;
		public int number;
		public string prefix;
		public string bf_type;
		public string name;
		public string af_type;
		public string suffix;
		public string postcode;
		public string city;

		// Useful when matching against a slightly misspelled search
		// Set to true if the city was not the one searched for
		public bool cityHasBeenInferred;

		public string region;
		public string[] subregion;
		public bool probably_street;
		public GeocodeAddress addr;
		public bool dupe;
		public StreetAddressMatch[] cross_street;
		public int highway_type;
		public int highway_number;

		internal SEARCH_TYPE found_by;

		// Useful when matching against a slightly misspelled search
		// Distance from the city that this result
		public double DistanceFromRequestedCity = 9.9999999999E+10;

		internal bool backup;

		public StreetAddressMatch()
		{
		}

		/// <summary>
		/// subregion gets its own array, but addr and cross_street are shared with the source.
		/// DistanceFromRequestedCity and backup are not copied, so they fall back to
		/// 9.9999999999E+10 and false.
		/// </summary>
		public StreetAddressMatch(StreetAddressMatch copy)
		{
			fileNo = copy.fileNo;
			confidence = copy.confidence;
			number = copy.number;
			prefix = copy.prefix;
			bf_type = copy.bf_type;
			name = copy.name;
			af_type = copy.af_type;
			suffix = copy.suffix;
			postcode = copy.postcode;
			city = copy.city;
			cityHasBeenInferred = copy.cityHasBeenInferred;
			region = copy.region;

			if (copy.subregion != null)
			{
				subregion = new string[copy.subregion.Length];
				Array.Copy(copy.subregion, subregion, copy.subregion.Length);
			}

			probably_street = copy.probably_street;
			addr = copy.addr;
			dupe = copy.dupe;
			cross_street = copy.cross_street;
			highway_type = copy.highway_type;
			highway_number = copy.highway_number;
			found_by = copy.found_by;

			original_number = copy.original_number;
			original_name = copy.original_name;
		}

		/// <summary>
		/// Joins the non-empty name parts, then city, region, postcode and any subregions, with " |
		/// " between them; number is left out. For name "Main", af_type "St" and city
		/// "Springfield", with the rest empty, the result is "Main | St | Springfield".
		/// </summary>
		public override string ToString()
		{
			var ret = new[] {prefix, bf_type, name, af_type, suffix, city, region, postcode};

			return string.Join(" | ",
			                   ArrayUtils.FindAll(
			                   	ArrayUtils.Concat(ret, subregion ?? new string[0]), x => !string.IsNullOrEmpty(x)));
		}
	}
}
