using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// An address, including regions, street names and numbers.
	/// </summary>
	[JSONSerializable]
    [Preserve(AllMembers = true)]
	public class Address
	{
		/// <summary>
		/// Information about a particular name. Usually either a standard
		/// name or a highway name.
		/// </summary>
		[JSONSerializable]
        [Preserve(AllMembers = true)]
		public class NameInfo
		{
			/// <summary>
			/// Creates a new instance of NameInfo.
			/// </summary>
			/// <param name="name"></param>
			public NameInfo(string name)
			{
				Name = name;
				IsPrimaryName = false;
			}

			/// <summary>
			/// Creates a new instance of NameInfo.
			/// </summary>
			internal NameInfo()
			{
			}

			/// <summary>
			/// The street name.
			/// </summary>
			[Serialize]
            public string Name { get; internal set; }

			internal string NameWithDirection
			{
                get
                {
                    // Adds only the first letter of the direction, e.g. "Main St" with North gives
                    // "Main St N".
                    return DirectionOnSign == DirectionOnSign.None ? 
                               Name : 
                               Name + ' ' + DirectionOnSign.ToString().First();
                }
			}

			/// <summary>
			/// The direction on the road sign.
			/// </summary>
			[Serialize]
            public DirectionOnSign DirectionOnSign { get; internal set; }

			/// <summary>
			/// Whether this should be displayed as a highway name (usually formatted differently to regular
			/// street names).
			/// </summary>
            [Serialize]
            public bool IsHighwayName { get; internal set; }

			/// <summary>
			/// Whether this is the primary display name for this street segment.
			/// </summary>
			[Serialize, OptionalMember]
			public bool IsPrimaryName { get; set; }

			/// <summary>
			/// Whether the name is just a number.
			/// </summary>
			public bool IsNumber
			{
                // The match is digits only, so an empty name or one with spaces or signs is not a
                // number; a null Name throws.
                get { return System.Text.RegularExpressions.Regex.IsMatch(Name, @"^[0-9]+$"); }
			}

			internal NameInfo Clone()
			{
			    // IsPrimaryName is not copied, so the clone is never primary even when the source
			    // is.
			    return new NameInfo(Name)
			        {
			            DirectionOnSign = DirectionOnSign, 
                        IsHighwayName = IsHighwayName
			        };
			}

			/// <summary>
			/// Overriding Equals operator for NameInfo
			/// </summary>
			/// <param name="obj"></param>
			/// <returns></returns>
			public override bool Equals(object obj)
			{
                var nameinfoObj = obj as NameInfo;
				if (nameinfoObj == null)
					return false;
                if (DirectionOnSign != nameinfoObj.DirectionOnSign ||
				   IsHighwayName != nameinfoObj.IsHighwayName ||
				   IsPrimaryName != nameinfoObj.IsPrimaryName ||
                   Name != nameinfoObj.Name)
					return false;

				return true;
			}

			/// <summary>
			/// Returns a hash code for this object. Overriden by Address.NameInfo
			/// </summary>
			/// <returns></returns>
			public override int GetHashCode()
			{
			    // Mixes the fields that Equals compares so that equal objects hash alike; a null
			    // Name throws here.
			    const int factor = 13;
				int hash = Name.GetHashCode();
                hash = (hash * factor) ^ IsPrimaryName.GetHashCode();
			    hash = (hash * factor) ^ IsHighwayName.GetHashCode();
			    hash = (hash * factor) ^ DirectionOnSign.GetHashCode();
			    return hash;
			}
		}

		/// <summary>
		/// Cardinal directions that may appear on street signs.
		/// </summary>
		public enum DirectionOnSign
		{
			/// <summary>
			/// No direction is found on street sign
			/// </summary>
			None = 0,
            /// <summary>
            /// North is found on street sign
            /// </summary>
            North = 1,
            /// <summary>
            /// South is found on street sign
            /// </summary>
            South = 2,
            /// <summary>
            /// West is found on street sign
            /// </summary>
            West = 3,
            /// <summary>
            /// East is found on street sign
            /// </summary>
            East = 4
		}

		[OptionalMember, Serialize]
        private int number;
        /// <summary>
        /// Gets or Sets the street number.
        /// </summary>
        public int Number
        {
            get { return number; }
            set { number = value; }
        }

        private string _streetNumberFull;

        /// <summary>
        /// Gets or Sets the Full Street Number
        /// </summary>
        [Serialize(StartAtVersion = "4.74.0")]
        [OptionalMember]
        public string StreetNumberFull
        {
            get
            {
                if (string.IsNullOrEmpty(_streetNumberFull))
                {
                    // With no explicit full number, falls back to Number, and only when it is
                    // positive; zero and -1 give null.
                    return Number <= 0 ? null : Number.ToString();
                }

                return _streetNumberFull;
            }
            set
            {
                _streetNumberFull = value;
            }
        }

		/// <summary>
		/// Internal address
		/// </summary>
		[Unobfuscated, OptionalMember, Serialize]
        internal IAddressData RawAddress { get; set; }

		/// <summary>
		/// Long form of the address
		/// </summary>
		[Serialize, OptionalMember]
		public string FormattedAddress
		{
			get
			{
				var structuredAddress = GetStructuredAddress();
				return AddressFormatter.Default.GetLongLineForm(structuredAddress, string.Empty);
			}
		}


		/// <summary>
		/// Gets an address as a geocode result, used for shortening addresses and appropriate for passing into
		/// addresses like LongAddress(), ShortAddress()
		/// </summary>
		/// <returns>address as a geocode result</returns>
		public IGeocodeResult ToGeocodeResult()
		{
			var structuredAddress = GetStructuredAddress();
			return new GeocodeResult(RawAddress, structuredAddress);
		}

	    /// <summary>
	    /// Gets the address as a structured address which has a similar form to an old-style address except with
	    /// arrays for names, subregions and regions.
	    /// </summary>
	    internal StructuredAddressData GetStructuredAddress()
		{
			// The county goes before the region, e.g. County "Kings" and Region "NY" give {
			// "Kings", "NY" }; with no county and no region the array is empty.
			string[] regionsForStructure;
			if (!String.IsNullOrEmpty(County))
			{
				regionsForStructure = new[] { County, Region };
			}
			else if (!String.IsNullOrEmpty(Region))
			{
				regionsForStructure = new[] { Region };
			}
			else
			{
				regionsForStructure = new string[0];
			}

			var structuredAddress =
				new StructuredAddressData
					{
                        Building = string.Empty,
                        Units = new AddressUnit[0],
                        StreetNumber = StreetNumberFull,
                        MinStreetNumber = String.Empty,
                        MaxStreetNumber = String.Empty,
                        StreetNames = Names,
						Subregions = SubRegions,
						City = City,
						Regions = regionsForStructure,
						PostCode = PostalCode,
						Country = Country,
						Location = RawAddress != null ? RawAddress.Location : LatLon.Empty
					};
            return structuredAddress;
		}

		/// <summary>
		/// An alias of the Names property, for older serializations.
		/// </summary>
		[OptionalMember, Serialize(StopAtVersion = "3.7.0.0")]
        private string[] names
        {
            // This setter fills _nameInfos only when it is still null, so names never overwrite
            // infos that are already there.
            get { return Names; }
            set
            {
                if (_nameInfos == null)
                {
                    _nameInfos = ArrayUtils.ConvertAll(value, name=>new NameInfo(name));
                }
            }
        }

		/// <summary>
		/// An array of street names, organised by crossings.
		/// </summary>
		public string[] Names
		{
			get
			{
			    // If there's no name infos, there's no names.
                if (ArrayUtils.IsNullOrEmpty(_nameInfos))
					return new string[0];

                // If there are name infos, pluck their names. Exclude any which are null, i.e
                // unnamed links.
                return _nameInfos.
                    ConvertAll(x=>x.Name).
                    FindAll(name => name != null);
			}
		}

		/// <summary>
		/// The primary street name for this address. Suitable for display as
		/// a single name.
		/// </summary>
        public string PrimaryName
		{
			get
			{
                if (ArrayUtils.IsNullOrEmpty(_nameInfos))
					return string.Empty;

				// An entry marked primary wins; if none is marked, the first entry is used even if
				// its Name is null.
				var primaryInfo =
                    ArrayUtils.Find(_nameInfos, nameInfo=>nameInfo.IsPrimaryName);
				if (primaryInfo != null)
					return primaryInfo.Name;

                return _nameInfos[0].Name;
			}
		}

		[Serialize(SerializeAs = "m_nameInfos"), OptionalMember]
        internal NameInfo[] _nameInfos;

		/// <summary>
		/// An array of NameInfo objects which provides additional detail about street names.
		/// </summary>
		public NameInfo[] ExtendedNameInfo { get { return _nameInfos; } internal set { _nameInfos = value; } }

		[Serialize] private string city;

		[Serialize] private string[] regions;

		/// <summary>
		/// Gets or Sets City
		/// </summary>
		public string City
		{
		    get
		    {
		        // With no explicit city, falls back to the first of at least two regions, e.g. {
		        // "Paris", "IDF" } gives "Paris".
		        return city ?? ((regions != null && regions.Length > 1) ? regions[0] : null);
		    }
		    set { city = value; }
		}

		/// <summary>
		/// The county in which the address resides, if available. Usually
		/// available for U.S. and India addresses.
		/// </summary>
		public string County
		{
			get
			{
				// Needs at least three regions, e.g. { city, county, state } gives the county,
				// which is the second last.
				if (regions != null && regions.Length > 2)
					return regions[regions.Length - 2];
				return null;
			}
		}

		/// <summary>
        /// Gets or Sets the SubRegions for Address
		/// </summary>
		public string[] SubRegions { get { return m_subRegions; } internal set { m_subRegions = value; } }

        /// <summary>
        /// Gets or Sets the array of favoured regions
        /// </summary>
		public String[] Regions { get { return regions == null && city != null ? new[] {city, region} : regions; } set { regions = value; } }

        [Serialize] private string region;

        /// <summary>
        /// Gets or Sets the Region
        /// </summary>
        public string Region
        {
            // With no explicit region, the last entry of regions is used.
            get { return region ?? (regions == null || regions.Length == 0 ? null : regions[regions.Length - 1]); }
            set { region = value; }
        }

		private string _postalcode;

		/// <summary>
		/// Gets or Sets PostalCode
		/// </summary>
        [Serialize("postalcode")]
        public string PostalCode
		{
		    get
		    {
		        // The full postcode is looked up once, on first read, and only when the native
		        // data flagged it; the lookup uses the number and names held at that time.
		        if (_needsSuffix && !_readSuffix)
		        {
		            var newPost = Postcoder.GetFullPostcodeFromShortPostcode(
                        _gbfsFileNo,
                        Country,
		                _postalcode,
		                Number,
		                Names);
		            // Goes through the setter, which also clears _needsSuffix; an empty lookup
		            // leaves the short code in place.
		            if (!String.IsNullOrEmpty(newPost))
		                PostalCode = newPost;
		            _readSuffix = true;
		        }
                return _postalcode;
		    }
		    set
		    {
                // we still set it as 'read' because the data is actually already fixed.
                _needsSuffix = false;
                _postalcode = value;
		    }
		}

		[Serialize] private Country country;

		/// <summary>
		/// Gets or Sets Country
		/// </summary>
		public Country Country
		{
            get { return country; }
            set { country = value; }
		}

		/// <summary>
		/// Overriding ToString for Address
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			var str = FormattedAddress;
			if (Country != Country.Unknown)
			{
				// FormattedAddress is given string.Empty in place of the country, so the country
				// name is appended here.
				str += ", " + CountryToString.ToString(Country);
			}
			return str;
		}

		/// <summary>
		/// Get the non-region part of the address.
		/// </summary>
		[Obsolete("Use AddressFormatter instead")]
		public string Line1
		{
			get
			{
				var line1 = String.Empty;
				if (StreetNumberFull != null)
				{
					line1 = StreetNumberFull + " ";
				}
				if (Names.Length > 0 && !String.IsNullOrEmpty(Names[0]))
				{
					line1 += Names[0];
				}
				return line1;
			}
		}

		internal void StripNonRegionInformation(bool keepSubregions)
		{
			if (!keepSubregions)
			{
				SubRegions = new string[0];
			}

			ExtendedNameInfo = new NameInfo[0];
            // Setting the postcode here also cancels any pending full-postcode lookup.
            PostalCode = String.Empty;
			StripStreetNumber();
		}

		internal void StripStreetNumber()
		{
			// -1 makes StreetNumberFull fall back to null, since it is not positive.
			Number = -1;
			StreetNumberFull = null;
		}

        private static NameInfo GetPrimaryNameWithConcatenatedHighwayNames(NameInfo[] infos)
        {
            if (ArrayUtils.IsNullOrEmpty(infos))
                return null;

            // The primary is the first name that is not a highway name, or the first entry if all
            // are highway names.
            var primary =
                ArrayUtils.Find(infos, info => !info.IsHighwayName) ??
                infos[0];
            var primaryName = primary.Clone();
            var highwayNames = ArrayUtils.FindAll(infos, info => info.IsHighwayName);
            if (highwayNames.Length > 0)
            {
                var vals = ArrayUtils.ConvertAll(highwayNames, info => info.Name);
                // e.g. "Main St" with highway names "I-5" and "US-99" gives "Main St [I-5/US-99]".
                primaryName.Name = primaryName.Name + " [" + string.Join("/", vals) + "]";
            }

            // The merged entry is shown as a standard name even when it was cloned from a highway
            // name.
            primaryName.IsHighwayName = false;

            return primaryName;
        }

        internal static string GetConcatenatedNonPrimarySegmentFromAllNames(NameInfo[] infos)
        {
            if (infos == null || infos.Length < 2)
                return string.Empty;

            // Hold the existing names already in the string so we don't get duplicates.
			var existing = new Set<string>(new[] { string.Empty });
			var str = new StringBuilder();

			// Get the primary name and all other names.
			var primary = ArrayUtils.Find(infos, nInfo => nInfo.IsPrimaryName);

			// Add primary name to the sting if it's not null and doesn't already exit.
			if (primary != null && primary.NameWithDirection != null)
			{
				existing.Add(primary.NameWithDirection);
			}

			var openedBracket = false; // Keep track of opened brackets to ensure there are no duplicates.
			var highwayLogged = false;
			// For the rest of the infos, including the primary name in the list,
		    var headingOnPrimaryOnRd = false;
		    // An entry 0 whose name already holds "[" is a merged primary-with-highways name, so
		    // the loop skips it.
		    if (infos[0].Name != null && infos[0].Name.Contains("["))
				headingOnPrimaryOnRd = true;
			// Two passes over the list: standard names first, then highway names, all under one
			// bracket, e.g. "[Oak Ave/I-5]".
			for (var i = headingOnPrimaryOnRd ? 1 : 0; i < infos.Length; i++)
			{
				// Names are compared with their direction letter, so "Main St N" and "Main St S"
				// both appear.
				if (!infos[i].IsPrimaryName && infos[i].IsHighwayName == highwayLogged // First Add standard names then add the highway named following
					&& infos[i].NameWithDirection != null &&
					!existing.Contains(infos[i].NameWithDirection))
				{
					// if this is the first unique alt name added, write with a [
					if (!openedBracket)
					{
						str.Append("[");
						// make sure we don't write another [ this time around.
						openedBracket = true;
					}
					else
					{
						// if it's not the first name to be added, make sure we delimit it with a /.
						str.Append("/");
					}

					// Append the name to the string.
					str.Append(infos[i].NameWithDirection);
					existing.Add(infos[i].NameWithDirection);
				}
				// At the end of the first pass i is set to 0 and the loop adds one, so the second
				// pass starts at entry 1 and entry 0 is never checked for highway names.
				if (!highwayLogged && i >= infos.Length - 1)
				{
					i = 0;
					highwayLogged = true;
				}
			}
			if (openedBracket)
			{
				str.Append("]");
			}
			return str.ToString();
		}

        [Serialize, OptionalMember]
        private string[] m_subRegions;


        internal Address(GBMarshalHelper.gb_address gba)
        {
            // With no street name, the address keeps only empty name infos, and number, regions,
            // postcode and country all stay unset.
            if (gba.street_name == null)
            {
                ExtendedNameInfo = new NameInfo[0];
                return;
            }

            var nameinfos = gba.NameInfos;
            if (nameinfos.Length > 0)
            {
                var primary =
                    ArrayUtils.Find(nameinfos, x => !x.IsHighwayName) ??
                    nameinfos[0];
                // This flag is set before the merged entry is built, and Clone does not copy it,
                // so the merged entry inserted at the front is not primary.
                primary.IsPrimaryName = true;
            }

            if (nameinfos.Length >= 2 &&
                nameinfos[0].IsHighwayName)
            {
                // Inserted at the front, so entry 0 becomes the merged name and
                // GetConcatenatedNonPrimarySegmentFromAllNames then skips it.
                nameinfos = ArrayUtils.Insert(GetPrimaryNameWithConcatenatedHighwayNames(nameinfos), nameinfos);
            }

            if (nameinfos.Length == 1 && nameinfos[0].IsNumber)
            {
                // A lone all-digit name is shown as a ramp, e.g. "12" becomes "Ramp 12".
                nameinfos[0].Name = "Ramp " + nameinfos[0].Name;
            }

            ExtendedNameInfo = nameinfos;

			Number = gba.street_number;
			StreetNumberFull = gba.FullStreetNumber;


			if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_STRUCTURED_FILE) == 0)
			{
				if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_NO_REGION) != 0)
					Region = String.Empty;
				else
				{
					// Only the two low bytes of the region value are read, as two ASCII
					// characters.
					var arr = new byte[2];
					long l = gba.region.ToInt64();
					arr[0] = (byte)(l & 0xFF);
					arr[1] = (byte)((l >> 8) & 0xFF);
					Region = Encoding.ASCII.GetString(arr, 0, 2);
				}
				City = gba.City;
			}
			else
            {
				Regions = gba.Regions;
            }
			if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_SETTLEMENT_FILE) != 0)
            {
				SubRegions = gba.SubRegions;
            }
			else
            {
				SubRegions = new string[0];
            }
			Country = (Country)gba.country;

			// A matched region overrides the region set above.
			if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_MATCHED_REGION) != 0)
				Region = StringUtil.GBStringToString(gba.region);

			// Short postcodes are padded to five digits, e.g. 501 becomes "00501"; a full postcode
			// set on the next line wins over it.
			if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_SHORT_POSTCODE) != 0)
				PostalCode = gba.zip_code.ToString("00000");
			if ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_FULL_POSTCODE) != 0)
				PostalCode = StringUtil.GBStringToString(gba.post_code);

			var country = Country;
			if (country == Country.Mexico && (gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_STRUCTURED_FILE) == 0)
			{
                // For Mexico, zero and values of six or more digits give an empty postcode; this
                // overrides the flags above.
                if (gba.zip_code >= 100000 || gba.zip_code == 0)
				{
					PostalCode = string.Empty;
				}
				else
				{
                    PostalCode = gba.zip_code.ToString("00000");
				}
			}
			// Set after every PostalCode assignment, because each assignment clears _needsSuffix.
			_needsSuffix = ((gba.file_type & GBMarshalHelper.GB_FINDADDRESS_Mask.GB_FINDADDRESS_FILE_NO_FOLLOWS) != 0);
            _gbfsFileNo = gba.offset.file;
		}

        private bool _needsSuffix;
        private bool _readSuffix;
        private readonly uint _gbfsFileNo;

		/// <summary>
		/// Basic Constructor for Address
		/// </summary>
		public Address()
		{
			_needsSuffix = false; ;
		}
    }
}
