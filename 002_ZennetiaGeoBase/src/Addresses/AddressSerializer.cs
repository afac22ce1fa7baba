using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Text;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// The Address serializer for we are writing to database and we do not wish to use a JSON serializer.
    /// ToDataBaseString serialized the address to an proper database safe string that we can do a direct search over.
    /// Note that you cannot use FromDatabaseString() to recreate an address, we should convert to a more robust format
    /// such as JSON to make this possible
    /// </summary>
    public class AddressSerializer : IAddressSerializer
    {
        /// <summary>
        /// Writes eleven fields joined by "|" in a fixed order. FromDatabaseString reads them back
        /// by index, so the order must match on both sides. Only the first street name is stored,
        /// and a value containing "|" would shift the fields that follow it.
        /// </summary>
        public string ToDataBaseString(IStructuredAddressData address)
        {
            // address.Units must not be null, because its Length is read here.
            var serializedElements = new[]
            {                                                        
                // 0
                CountryToString.QuickToString(address.Country),
                // 1
                address.PostCode ?? string.Empty,
                // 2
                address.State ?? string.Empty,
                // 3
                address.County ?? string.Empty,

                //4
                address.City ?? string.Empty,

                //5
                address.Suburb ?? string.Empty,

                //6
                address.Building ?? string.Empty,

                //7
                address.StreetNames != null && address.StreetNames.Length > 0 ? address.StreetNames[0] : string.Empty,

                //8
                address.StreetNumber ?? string.Empty,

                //9
                address.Unit ?? string.Empty,

                //10
                address.Units.Length > 0 ? UnitsToDatabaseString(address.Units) : string.Empty,
            };

            // serializes using a simple | separation and storing values in a sorted manner, we do this so we can easily use it in database searching for 'equality'
            return string.Join("|", serializedElements);
        }

        private string UnitsToDatabaseString(AddressUnit[] units)
        {
            var jsonUnits = string.Empty;

            using (var buffer = new MemoryStream())
            {
                var serializer = new InternalJSONFormatter();
                serializer.Serialize(buffer, units, InternalJSONFormatter.JSONFormat.StandardJSON);
                jsonUnits = Encoding.UTF8.GetString(buffer.ToArray());
            }
            
            return jsonUnits;
        }

        public IStructuredAddressData FromDatabaseString(string address)
        {
            // A string with fewer than eleven fields throws IndexOutOfRangeException.
            var splitAddress = address.Split('|');
            var parsedAddress = new StructuredAddressData();

            Country country;
            if (EnumUtil.TryParse(splitAddress[0], out country))
            {
                parsedAddress.Country = country;
            }
            else
            {
                // A country name that does not parse falls back to Country.Unknown instead of
                // failing.
                parsedAddress.Country = Country.Unknown;
            }

            parsedAddress.PostCode = splitAddress[1];

            parsedAddress.State = splitAddress[2];

            parsedAddress.County = splitAddress[3];

            parsedAddress.City = splitAddress[4];

            parsedAddress.Suburb = splitAddress[5];

            parsedAddress.Building = splitAddress[6];

            // An empty stored street name comes back as a one-element array holding "", not as an
            // empty array.
            parsedAddress.StreetNames = new[] { splitAddress[7] };

            parsedAddress.StreetNumber = splitAddress[8];

            parsedAddress.Unit = splitAddress[9];

            parsedAddress.Units = UnitsFromDatabaseString(splitAddress[10]);

            return parsedAddress;
        }

        private AddressUnit[] UnitsFromDatabaseString(string unitsString)
        {
            var serializer = new InternalJSONFormatter();
            if (string.IsNullOrEmpty(unitsString))
            {
                return new AddressUnit[0];
            }

            using (var buffer = new MemoryStream())
            using (var writer = new StreamWriter(buffer))
            {
                writer.Write(unitsString);
                writer.Flush();
                buffer.Seek(0, SeekOrigin.Begin);
                
                var result = (object[])serializer.Deserialize(buffer);

                var units = new List<AddressUnit>();
                foreach (var addressUnit in result)
                {
                    units.Add((AddressUnit)addressUnit);
                }
                return units.ToArray();
            }
            
        }
    }
}
