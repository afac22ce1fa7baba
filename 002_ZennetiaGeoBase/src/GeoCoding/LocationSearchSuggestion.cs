/*
 * Holds one location search result as a serializable record of position, address parts, display
 * text and link data, with empty values filled in by the constructor. The StreetNumber setter
 * keeps the text form StreetNumberFull in step the first time a valid number is set. SetLink and
 * SetNameFromOtherFields fill further fields from a street link or from address parts already
 * present. ToString prefers the display text that includes the country.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding {

    [JSONSerializable]
    public class LocationSearchSuggestion : ISearchSuggestion {

        /// <summary>
        /// Marks a suggestion with no street number; the StreetNumber setter does not copy this
        /// value into StreetNumberFull.
        /// </summary>
        public const int InvalidStreetNumber = -1;
        /// <summary>
        /// The constructor sets RegionLevel to this value when no level is known.
        /// </summary>
        public const int InvalidRegionLevel = -999;

        #region - Properties -

        [Serialize]
        public LocationSearch.ResultType ResultType { get; set; }

        [Serialize]
        [OptionalMember]
        public LatLon Location { get; set; }

        [Serialize(StartAtVersion = "4.9.0.0")]
        [OptionalMember]
        public LatLon Intersection { get; set; }

        [Serialize]
        [OptionalMember]
        public BoundingBox BoundingBox { get; set; }

        [Serialize]
        public double Confidence { get; set; }

        [Serialize]
        [OptionalMember]
        public string Name { get; set; }

        [Serialize]
        [OptionalMember]
        public int StreetNumber {
            get { return _streetNumber; }
            // Fills StreetNumberFull only while it is still null. Setting 12 on a new suggestion
            // gives "12", and a later 34 leaves it as "12"; -1 never writes text.
            set { 
                _streetNumber = value;
                if (value != InvalidStreetNumber && StreetNumberFull == null) {
                    StreetNumberFull = value.ToString();
                }
            }
        }

        [Serialize(StartAtVersion = "4.30")]
        [OptionalMember]
        public string StreetNumberFull { get; set; }

        [Serialize(StartAtVersion = "4.30")]
        [OptionalMember]
        public AddressUnit[] Units {
            // A null assigned to Units reads back as an empty array.
            get { return _units ?? new AddressUnit[0]; }
            set { _units = value; }
        }

        [Serialize]
        [OptionalMember]
        public string StreetName { get; set; }

        [Serialize]
        [OptionalMember]
        public int RegionLevel  { get; set; }

        [Serialize]
        [OptionalMember]
        public string[] Regions  { get; set; }

        [Serialize]
        [OptionalMember]
        public string[] Subregions  { get; set; }

        [Serialize]
        [OptionalMember]
        public string PostCode  { get; set; }

        [Serialize]
        [OptionalMember]
        public Country Country  { get; set; }

        [Serialize]
        [OptionalMember]
        public ulong LinkId { get; set; }

        [Serialize]
        [OptionalMember]
        public string Vendor { get; set; }

        [Serialize]
        [OptionalMember]
        public PoiType[] PoiTypes { get; set; }

        [Serialize]
        public string DisplayText { get; set; }

        [Serialize(StartAtVersion = "4.11.0.0")]
        [OptionalMember]
        public string DisplayTextWithCountry { get; set; }

        [Serialize]
        [OptionalMember]
        public IAddressData Address { get; set; }

        [Serialize]
        [OptionalMember]
        public Dictionary<string, object> CustomData { get; set; }

        #endregion

        #region - Instance variable -

        int _streetNumber = InvalidStreetNumber;
        AddressUnit[] _units = new AddressUnit[0];

        #endregion

        /// <summary>
        /// StreetNumberFull is cleared before StreetNumber is assigned, so the final assignment of
        /// InvalidStreetNumber leaves both empty and a later valid number can fill in the text.
        /// </summary>
        public LocationSearchSuggestion() {
            Location = LatLon.Empty;
            Intersection = LatLon.Empty;
            BoundingBox = null;
            Confidence = 0.0;
            StreetNumberFull = null;
            StreetName = null;
            RegionLevel = InvalidRegionLevel;
            Regions = new string[0];
            Subregions = new string[0];
            PostCode = null;
            Country = Country.Unknown;
            LinkId = 0;
            Vendor = null;
            DisplayText = string.Empty;
            DisplayTextWithCountry = string.Empty;
            Name = null;
            PoiTypes = new PoiType[0];
            CustomData = new Dictionary<string,object>();
            Units = new AddressUnit[0];
            StreetNumber = InvalidStreetNumber;
        }

        public override string ToString() {
            if (!string.IsNullOrEmpty(DisplayTextWithCountry))
            {
                return DisplayTextWithCountry;
            }

            return DisplayText;
        }

        #region - Methods -

        /// <summary>
        /// A null link leaves the suggestion unchanged. Because Dictionary.Add throws on an
        /// existing key, calling this twice with a link on the same suggestion throws
        /// ArgumentException.
        /// </summary>
        internal void SetLink(StreetLink link) {
            if (link != null) {
                LinkId = link.LinkId;
                Vendor = link.Vendor;
                CustomData.Add("SpeedLimit", link.Flags.ImpliedSpeedLimit);
                CustomData.Add("SpeedLimitSource", link.Flags.SpeedLimitSource.ToString());
                CustomData.Add("SpeedUnits", link.Flags.SPEED_UNITS.ToString());
            }
        }

        /// <summary>
        /// Picks Name in this order: the postcode for PostCode results, even when the postcode is
        /// null, then the street name, the first subregion, the first region, and finally the
        /// country's name.
        /// </summary>
        internal void SetNameFromOtherFields() {
            if (ResultType == LocationSearch.ResultType.PostCode) {
                Name = PostCode;
            } else if (string.IsNullOrEmpty(StreetName) == false && StreetName != string.Empty) {
                Name = StreetName;
            } else if (ArrayUtils.IsNullOrEmpty(Subregions) == false) {
                Name = Subregions[0];
            } else if (ArrayUtils.IsNullOrEmpty(Regions) == false) {
                Name = Regions[0];
            } else {
                Name = CountryToString.ToString(Country);
            }
        }

        #endregion

    }

}
