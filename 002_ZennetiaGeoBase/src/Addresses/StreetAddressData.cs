/*
 * Holds an address as separate street, city, state and postcode strings plus a country and a
 * location, and converts itself to and from a JSONObject with short keys. The four text parts live
 * in a name-keyed dictionary that Get and Fields expose, while Country and Location are plain
 * properties. Every constructor and FromJSON set all four text parts, so their getters always find
 * a key. Equality compares all six values, and the hash code is taken from the ToString text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Serialization;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// IAddressData implementation that stores data as separate fields
    /// </summary>
    public class StreetAddressData : IStreetAddressData
    {
        /// <summary>
        /// Holds the StreetAddress, City, State and PostCode values under those exact names. A
        /// value is null when a constructor is given null.
        /// </summary>
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>
        /// Constructor to crate an empty address
        /// </summary>
        public StreetAddressData()
        {
            // Uses empty strings, not nulls, so all four keys exist and read back as empty.
            StreetAddress = string.Empty;
            City = string.Empty;
            PostCode = string.Empty;
            State = string.Empty;
            Country = Country.Unknown;
            Location = LatLon.Empty;
        }
        
        /// <summary>
        /// Constructor to create an address with several discrete parts
        /// </summary>
        /// <param name="streetAddress">street address</param>
        /// <param name="city">city</param>
        /// <param name="postcode">postcode</param>
        /// <param name="state">state</param>
        /// <param name="country">country the address is served by</param>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country)
        {
            StreetAddress = streetAddress;
            City = city;
            PostCode = postcode;
            State = state;
            Country = country;
            // This overload has no location argument, so the location is LatLon.Empty.
            Location = LatLon.Empty;
        }

        /// <summary>
        /// Constructor to create an address with several discrete parts, and location
        /// </summary>
        /// <param name="streetAddress">street address</param>
        /// <param name="city">city</param>
        /// <param name="postcode">postcode</param>
        /// <param name="state">state</param>
        /// <param name="country">country the address is served by</param>
        /// <param name="location">location of the address</param>
        public StreetAddressData(string streetAddress, string city, string postcode, string state, Country country, LatLon location)
        {
            StreetAddress = streetAddress;
            City = city;
            PostCode = postcode;
            State = state;
            Country = country;
            Location = location;
        }

        #region Implementation of IAddressData

        public Country Country { get; set; }

        public LatLon Location { get; set; }

        public T Get<T>(string fieldName)
        {
            // Converts the stored text using the invariant culture. Only the four text-part names
            // are keys, so "Country" or "Location" throw KeyNotFoundException.
            return (T)Convert.ChangeType(_values[fieldName], typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerable<string> Fields
        {
            get { return _values.Keys; }
        }

        #endregion

        #region FormatFields

        public string StreetAddress
        {
            get { return _values["StreetAddress"]; }
            set { _values["StreetAddress"] = value; }   
        }

        public string City
        {
            get { return _values["City"]; }
            set { _values["City"] = value; }
        }

        public string State
        {
            get { return _values["State"]; }
            set { _values["State"] = value; }
        }

        public string PostCode
        {
            get { return _values["PostCode"]; }
            set { _values["PostCode"] = value; }
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is StreetAddressData))
                return false;
            var a = obj as StreetAddressData;
            // Compares every field. An instance of a derived type also passes the type test and
            // counts as equal when its values match.
            return Country == a.Country &&
                   Location == a.Location &&
                   StreetAddress == a.StreetAddress &&
                   State == a.State && PostCode == a.PostCode &&
                   City == a.City;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            // The order is street, state, postcode, city, country, location. For example, street
            // "1 Main St", city "Springfield", the other text empty and Country.Unknown give "1
            // Main St,,,Springfield,Unknown," followed by the location text.
            return string.Format("{0},{1},{2},{3},{4},{5}", StreetAddress, State, PostCode, City, Country, Location);
        }

        #region IJSONSerializable Members

        public string JSONName
        {
            get { return "__StreetAddressData"; }
        }

        public JSONObject ToJSON()
        {
            // The keys are "s" street, "c" city, "r" state, "p" postcode, "co" country text from
            // CountryToString.QuickToString, and "lat" and "lon" for the location. Here "c" holds
            // the city, not the country.
            var returnValue = new JSONObject
                                  {
                                      {"s", StreetAddress},
                                      {"c", City},
                                      {"r", State},
                                      {"p", PostCode},
                                      {"co", CountryToString.QuickToString(Country)},
                                      {"lat", Location.Lat},
                                      {"lon", Location.Lon}
                                  };
            return returnValue;
        }

        public void FromJSON(JSONObject source)
        {
            // Missing text keys fall back to empty strings, and missing coordinates fall back to
            // the values of LatLon.Empty.
            StreetAddress = source.Get("s", string.Empty);
            City = source.Get("c", string.Empty);
            State = source.Get("r", string.Empty);
            PostCode = source.Get("p", string.Empty);

            var lat = source.Get("lat", LatLon.Empty.Lat);
            var lon = source.Get("lon", LatLon.Empty.Lon);

            Location = new LatLon(lat, lon);

            Country tempCountry;
            var countryString = source.Get("co", Country.Unknown.ToString());
            // A country string that does not parse sets Country.Unknown rather than raising an
            // error.
            if (EnumUtil<Enum>.TryParse(countryString, out tempCountry))
                Country = tempCountry;
            else Country = Country.Unknown;
        }

        #endregion
    }
}
