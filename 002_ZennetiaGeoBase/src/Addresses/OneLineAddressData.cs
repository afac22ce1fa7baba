/*
 * Holds an address as one free-text line plus a country and a location, and converts itself to and
 * from a JSONObject with short keys. Only the full address lives in the field dictionary that Get
 * and Fields expose; Country and Location are plain properties. Equality compares all three
 * values, and the hash code is taken from the ToString text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// An IAddressData implementation that stores all relevant data in one field.
    /// </summary>
    public class OneLineAddressData : IOneLineAddressData
    {
        /// <summary>
        /// Backing store for field values, keyed by name; only the "FullAddress" key is ever
        /// written, and only by the FullAddress setter.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Constructor to create an empty address
        /// </summary>
        public OneLineAddressData()
            : this(string.Empty, Country.Unknown, LatLon.Empty)
        {
        }

        /// <summary>
        /// Create a OneLineAddressData with the specified address
        /// </summary>
        /// <param name="address">address to store</param>
        /// <param name="country">country the address is served by</param>
        public OneLineAddressData(string address, Country country)
            : this(address, country, LatLon.Empty)
        {
        }

        /// <summary>
        /// Create a OneLineAddressData with the specified address and location
        /// </summary>
        /// <param name="address">address to store</param>
        /// <param name="country">country the address is served by</param>
        /// <param name="location">address to store location</param>
        public OneLineAddressData(string address, Country country, LatLon location)
        {
            // Assigning FullAddress here creates the "FullAddress" key, so the getter and Fields
            // always find it.
            FullAddress = address;
            Country = country;
            Location = location;
        }

        #region Implementation of IAddressData

        public Country Country { get; set; }

        public LatLon Location { get; set; }

        public T Get<T>(string fieldName)
        {
            // Converts the stored text using the invariant culture; for example, Get<int> on a
            // stored "12" yields 12. Any name other than "FullAddress" is absent from the
            // dictionary and throws KeyNotFoundException.
            return (T) Convert.ChangeType(_values[fieldName], typeof (T), CultureInfo.InvariantCulture);
        }

        public IEnumerable<string> Fields
        {
            get { return _values.Keys; }
        }

        #endregion

        #region FormatFields

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is OneLineAddressData))
                return false;
            var a = obj as OneLineAddressData;
            return Country == a.Country && Location == a.Location && FullAddress == a.FullAddress;
        }

        public override int GetHashCode()
        {
            // Hashes the comma-joined text from ToString, which is built from the same three
            // values that Equals compares.
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2}", FullAddress, Country, Location);
        }

        public string FullAddress
        {
            get { return _values["FullAddress"]; }
            set { _values["FullAddress"] = value; }
        }

        #endregion

        #region IJSONSerializable Members

        public string JSONName
        {
            get { return "__OneLineAddressData"; }
        }

        public JSONObject ToJSON()
        {
            // The keys are "f" for the address, "c" for the country text from
            // CountryToString.QuickToString, and "lat" and "lon" for the location. FromJSON reads
            // the same keys.
            var returnValue = new JSONObject
                                  {
                                      {"f", FullAddress},
                                      {"c", CountryToString.QuickToString(Country)},
                                      {"lat", Location.Lat},
                                      {"lon", Location.Lon}
                                  };
            return returnValue;
        }

        public void FromJSON(JSONObject source)
        {
            // A missing key falls back to an empty address or to the coordinates of LatLon.Empty.
            FullAddress = source.Get("f", string.Empty);

            var lat = source.Get("lat", LatLon.Empty.Lat);
            var lon = source.Get("lon", LatLon.Empty.Lon);

            Location = new LatLon(lat, lon);

            Country tempCountry;
            var countryString = source.Get("c", Country.Unknown.ToString());
            // A country string that does not parse sets Country.Unknown instead of failing.
            if (EnumUtil<Enum>.TryParse(countryString, out tempCountry))
                Country = tempCountry;
            else Country = Country.Unknown;
        }

        #endregion
    }
}
