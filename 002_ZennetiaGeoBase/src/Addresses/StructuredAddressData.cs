/*
 * Holds an address broken into building, units, street number and range, street names, subregions,
 * city, regions and postcode, plus a country and a location. Everything except Country and
 * Location lives in one name-keyed object dictionary. The setters of Units and the obsolete single
 * Unit keep those two values in step. State, County and Suburb are read from, and written into,
 * the ends of the Regions and Subregions arrays. Get and Fields expose the dictionary plus those
 * derived names, ToString formats through the default AddressFormatter, and the JSON form uses
 * short keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Stores address data in full structured form, storing all the elements that can make up a structured address
    /// </summary>
    public class StructuredAddressData : IStructuredAddressData
    {
        /// <summary>
        /// Values are stored as object, so each property casts on read. Reading a property before
        /// its key is set throws KeyNotFoundException, which is why the main constructor assigns
        /// every property.
        /// </summary>
        private readonly Dictionary<string, object> _values;

        internal bool ForceDefaultAddressFormat = false;

        /// <summary>
        /// Create an empty structured address data object
        /// </summary>
        public StructuredAddressData()
            : this(string.Empty, new AddressUnit[0], string.Empty, string.Empty, string.Empty, new string[0], new string[0], string.Empty, new string[0], string.Empty, Country.Unknown, LatLon.Empty)
        {
        }

        /// <summary>
        /// Constructor that for legacy support wraps a single Unit argument as an Array of AddressUnits
        /// </summary>
        public StructuredAddressData(string building, string unit, string streetNumber, string minStreetNumber, string maxStreetNumber, string[] streetNames, string[] subregions, string city, string[] regions, string postcode, Country country, LatLon location)
            : this(building, !string.IsNullOrEmpty(unit) ? new[] {new AddressUnit(UnitType.Unit, unit)} : new AddressUnit[] {}, streetNumber, minStreetNumber, maxStreetNumber, streetNames, subregions, city, regions, postcode, country, location)
        {
        }

        /// <summary>
        /// Units is assigned before any read of Unit, because the Units setter is what creates the
        /// "Unit" key. LocalizedUnits always starts empty.
        /// </summary>
        public StructuredAddressData(string building, AddressUnit[] units, string streetNumber, string minStreetNumber, string maxStreetNumber, string[] streetNames, string[] subregions, string city, string[] regions, string postcode, Country country, LatLon location)
        {
            _values = new Dictionary<string, object>();
            Building = building;
            Units = units;
            StreetNumber = streetNumber;
            MinStreetNumber = minStreetNumber;
            MaxStreetNumber = maxStreetNumber;
            StreetNames = streetNames;
            Subregions = subregions;
            City = city;
            Regions = regions;
            PostCode = postcode;
            Country = country;
            Location = location;
            LocalizedUnits = string.Empty;
        }

        #region Implementation of IAddressData

        public Country Country { get; set; }

        public LatLon Location { get; set; }

        public T Get<T>(string fieldName)
        {
            object rawValue;

            // State, County and Suburb are computed from the arrays, and Country comes from its
            // property as its enum name. Every other name reads the dictionary and throws
            // KeyNotFoundException if it is absent.
            switch (fieldName)
            {
                case "State":
                    rawValue = State;
                    break;
                case "Suburb":
                    rawValue = Suburb;
                    break;
                case "County":
                    rawValue = County;
                    break;
                case "Country":
                    rawValue = Country.ToString();
                    break;
                default:
                    rawValue = _values[fieldName];
                    break;
            }
            // Values that are not IConvertible, such as the string and AddressUnit arrays, are
            // cast directly. So Get<string[]>("StreetNames") works, but asking for any other type
            // throws InvalidCastException.
            if (!(rawValue is IConvertible))
                return (T) rawValue;
            return (T) Convert.ChangeType(rawValue, typeof (T), CultureInfo.InvariantCulture);
        }

        public IEnumerable<string> Fields
        {
            // Lists every stored key, including Unit, Units and LocalizedUnits, then appends the
            // four names that Get computes instead of reading from the dictionary.
            get { return new List<string>(_values.Keys) {"State", "County", "Suburb", "Country"}; }
        }

        #endregion

        #region FormatFields

        public string Building
        {
            get { return (string) _values["Building"]; }
            set { _values["Building"] = value; }
        }

        [Obsolete("Unit is deprecated. Use Units instead.")]
        public string Unit
        {
            get { return (string) _values["Unit"]; }
            set
            {
                // The legacy value is stored first. Then the first Units entry of type
                // UnitType.Unit is updated, or a new entry is appended if there is none. For
                // example, with no units, setting "4B" makes Units a one-entry array holding that
                // unit.
                _values["Unit"] = value;
                var units = new List<AddressUnit>((AddressUnit[])_values["Units"]);

                int unitIndex = ArrayUtils.FindIndex((AddressUnit[])_values["Units"], addressUnit => addressUnit.UnitType == UnitType.Unit);

                if (unitIndex < 0)
                {
                    units.Add(new AddressUnit(UnitType.Unit, value));
                }
                else
                {
                    units[unitIndex].Unit = value;
                }
                
                // Writes the dictionary directly rather than through the Units setter, so the Unit
                // value just stored is not recomputed.
                _values["Units"] = units.ToArray();
            }
        }

        public AddressUnit[] Units
        {
            get { return (AddressUnit[]) _values["Units"]; }
            set
            {
                // An empty array clears Unit. Otherwise Unit takes the value of the first
                // UnitType.Unit entry, and if there is no such entry, an existing Unit value is
                // kept.
                _values["Units"] = value;

                if (value.Length == 0)
                {
                    _values["Unit"] = string.Empty;
                    return;
                }

                // Ensures the key exists, so the Unit getter cannot throw when no entry has
                // UnitType.Unit.
                if (!_values.ContainsKey("Unit"))
                    _values["Unit"] = string.Empty;
                foreach (AddressUnit unit in (AddressUnit[]) _values["Units"])
                {
                    if (unit.UnitType == UnitType.Unit)
                    {
                        _values["Unit"] = unit.Unit;
                        break;
                    }
                }
            }
        }

        public string LocalizedUnits
        {
            get { return (string) _values["LocalizedUnits"]; }
            set { _values["LocalizedUnits"] = value; }
        }

        public string StreetNumber
        {
            get { return (string) _values["StreetNumber"]; }
            set { _values["StreetNumber"] = value; }
        }

        public string MinStreetNumber
        {
            get { return (string) _values["MinStreetNumber"]; }
            set { _values["MinStreetNumber"] = value; }
        }

        public string MaxStreetNumber
        {
            get { return (string) _values["MaxStreetNumber"]; }
            set { _values["MaxStreetNumber"] = value; }
        }

        public string[] StreetNames
        {
            get { return (string[]) _values["StreetNames"]; }
            set { _values["StreetNames"] = value; }
        }

        public string[] Subregions
        {
            get { return (string[]) _values["Subregions"]; }
            set { _values["Subregions"] = value; }
        }

        public string City
        {
            get { return (string) _values["City"]; }
            set { _values["City"] = value; }
        }

        public string[] Regions
        {
            get { return (string[]) _values["Regions"]; }
            set { _values["Regions"] = value; }
        }

        public string PostCode
        {
            get { return (string) _values["PostCode"]; }
            set { _values["PostCode"] = value; }
        }

        public string County
        {
            get
            {
                // County is the second-to-last region; for example, Regions {"Kent", "England"}
                // gives "Kent". With fewer than two regions, County is empty.
                string retValue = string.Empty;
                if (Regions != null && Regions.Length > 1)
                    retValue = Regions[Regions.Length - 2];
                return retValue;
            }
            set
            {
                // With no regions, the result is {value, ""}, which leaves State empty. With one
                // region, {"CA"} becomes {value, "CA"}, so the existing entry stays the State.
                // Otherwise the second-to-last slot of the existing array is overwritten.
                if (Regions == null || Regions.Length == 0)
                    Regions = new[] { value, string.Empty };
                else if (Regions.Length == 1)
                    Regions = new[] { value, Regions[0] };
                else Regions[Regions.Length - 2] = value;
            }
        }

        public string State
        {
            get
            {
                // State is the last region, or empty when Regions is null or empty.
                string retValue = string.Empty;
                if (Regions != null && Regions.Length != 0)
                    retValue = Regions[Regions.Length - 1];
                return retValue;
            }
            set
            {
                // Overwrites the last slot of the existing array, so any other holder of that
                // array sees the change. With no regions, Regions becomes a one-entry array.
                if (Regions != null && Regions.Length != 0)
                    Regions[Regions.Length - 1] = value;
                else Regions = new[] { value };
            }
        }

        public string Suburb
        {
            get
            {
                // Suburb is the last subregion, or empty when there are none.
                string retValue = string.Empty;
                if (Subregions != null && Subregions.Length != 0)
                    retValue = Subregions[Subregions.Length - 1];
                return retValue;
            }
            set
            {
                // Follows the same pattern as State: the last subregion is overwritten in place,
                // or Subregions becomes a one-entry array.
                if (Subregions != null && Subregions.Length != 0)
                    Subregions[Subregions.Length - 1] = value;
                else Subregions = new[] { value };
            }
        }
        #endregion

        public IStructuredAddressData GetOtherCulture(string cultureName)
        {
            // Every call throws NotSupportedException.
            throw new NotSupportedException();
        }

        public override bool Equals(object obj)
        {
            // A null obj fails the type test, so the method returns false. Both the Units array
            // and the legacy Unit value must match for two objects to be equal.
            if (!(obj is StructuredAddressData))
                return false;
            var a = (StructuredAddressData)obj;
            return Country == a.Country &&
                   Location == a.Location &&
                   Building == a.Building &&
                   City == a.City &&
                   MaxStreetNumber == a.MaxStreetNumber &&
                   MinStreetNumber == a.MinStreetNumber &&
                   PostCode == a.PostCode &&
                   ArrayUtils.AreEqual(Regions, a.Regions) &&
                   ArrayUtils.AreEqual(StreetNames, a.StreetNames) &&
                   StreetNumber == a.StreetNumber &&
                   ArrayUtils.AreEqual(Subregions, a.Subregions) &&
                   ArrayUtils.AreEqual(Units, a.Units) &&
                   Unit == a.Unit;
        }

        public override int GetHashCode()
        {
            // Hashes a comma-joined text of the fields rather than ToString, because ToString
            // would run the address formatter.
            return ToHashCodeString().GetHashCode();
        }

        private string ToHashCodeString()
        {
            // Array fields are joined with commas inside the outer comma list, and null arrays
            // become empty text. For example, StreetNames {"High St"} and Subregions {"North",
            // "Old Town"} contribute "High St" and "North,Old Town".
            return string.Format(
                "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}",
                StreetNumber,
                string.Join(",", StreetNames ?? new string[] {}),
                string.Join(",", Subregions ?? new string[] {}),
                string.Join(",", Regions ?? new string[] {}),
                City,
                PostCode,
                Country,
                MinStreetNumber,
                MaxStreetNumber,
                string.Join(",",Units.Length != 0 ? ArrayUtils.ConvertAll(Units, unit => unit.ToString()) : new string[] {}),
                Building,
                Location);
        }

        public override string ToString()
        {
            // Formats through the shared default formatter's long-line form with the country,
            // passing an empty culture name.
            return AddressFormatter.Default.GetLongLineFormWithCountry(this, String.Empty);
        }

        #region IJSONSerializable Members

        public string JSONName
        {
            get { return "__StructuredAddressData"; }
        }

        public JSONObject ToJSON()
        {
            // Null arrays are written as null, and "us" is null when there are no units. "u"
            // carries the legacy single unit alongside the full "us" list.
            var returnValue = new JSONObject
                                  {
                                      {"n", StreetNumber},
                                      {"s", StreetNames != null ? new JSONArray(StreetNames) : null},
                                      {"sr", Subregions != null ? new JSONArray(Subregions) : null},
                                      {"r", Regions != null ? new JSONArray(Regions) : null},
                                      {"c", City},
                                      {"p", PostCode},
                                      {"co", CountryToString.QuickToString(Country)},
                                      {"ma", MaxStreetNumber},
                                      {"mi", MinStreetNumber},
                                      {"u", Unit},
                                      {"us", Units.Length != 0 ? new JSONArray(ArrayUtils.ConvertAll(Units, unit => unit.ToJSON())) : null},
                                      {"b", Building},
                                      {"lat", Location.Lat},
                                      {"lon", Location.Lon}
                                  };
            return returnValue;
        }

        public void FromJSON(JSONObject source)
        {
            Building = source.Get("b", string.Empty);
            // Unit is read before Units, so the Units assignment at the end decides the final
            // Unit. A null or empty unit list clears it, while a list with no UnitType.Unit entry
            // keeps the "u" value.
            Unit = source.Get("u", string.Empty);
            StreetNumber = source.Get("n", string.Empty);
            MinStreetNumber = source.Get("mi", string.Empty);
            MaxStreetNumber = source.Get("ma", string.Empty);
            PostCode = source.Get("p", string.Empty);
            City = source.Get("c", string.Empty);

            var streetNamesArray = source.Get("s", new JSONArray());
            // When Get yields null, the property is set to null rather than to an empty array.
            StreetNames = streetNamesArray != null ? streetNamesArray.Values<string>() : null;

            var subregionsArray = source.Get("sr", new JSONArray());
            Subregions = subregionsArray != null ? subregionsArray.Values<string>() : null;

            var regionsArray = source.Get("r", new JSONArray());
            Regions = regionsArray != null ? regionsArray.Values<string>() : null;

            var lat = source.Get("lat", LatLon.Empty.Lat);
            var lon = source.Get("lon", LatLon.Empty.Lon);

            Location = new LatLon(lat, lon);

            Country tempCountry;
            var countryString = source.Get("co", Country.Unknown.ToString());
            // A country string that does not parse sets Country.Unknown.
            if (EnumUtil<Enum>.TryParse(countryString, out tempCountry))
                Country = tempCountry;
            else Country = Country.Unknown;

            var unitsArray = source.Get("us", new JSONArray());
            // Each JSON unit object is rebuilt through AddressUnit.FromJSON. A null array gives an
            // empty Units array, which also clears Unit.
            Units = unitsArray != null ? ArrayUtils.ConvertAll(unitsArray.Values<JSONObject>(), jsonUnit =>
            {
                    var unit = new AddressUnit();
                    unit.FromJSON(jsonUnit);
                    return unit;
            }) : new AddressUnit[] {};
        }

        #endregion
    }
}
