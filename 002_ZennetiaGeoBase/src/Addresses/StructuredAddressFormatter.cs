/*
 * Formats structured addresses by giving the shared base formatter the field order, the per-field
 * values and the configuration key "text-line-structured". Each constructor runs InitFields before
 * loading configuration from the default text, a given string or a parsed document. GetValue reads
 * only IStructuredAddressData objects, turns null parts into empty strings and picks a single
 * value from array-backed parts. Lines are returned as the base produces them.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    internal class StructuredAddressFormatter : InnerAddressFormatter
    {
        public StructuredAddressFormatter()
        {
            InitFields();
            ReadConfig(AddressFormatter.DefaultConfig);
        }

        public StructuredAddressFormatter(string configString)
        {
            InitFields();
            ReadConfig(configString);
        }

        public StructuredAddressFormatter(XmlDocument doc)
        {
            InitFields();
            LoadConfig(doc);
        }

        protected override void InitOrderedFields()
        {
            _orderedFields = new List<AddressField>
                                 {
                                     AddressField.PostCode,
                                     AddressField.State,
                                     AddressField.Region,
                                     AddressField.County,
                                     AddressField.City,
                                     AddressField.Suburb,
                                     AddressField.Building,
                                     AddressField.Name,
                                     AddressField.Number,
                                     AddressField.Units,
                                     AddressField.Unit,
                                     AddressField.Country,
                                     AddressField.Location
                                 };
        }

        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            // Ignores cultureName and maps each label to itself. The list covers the data's
            // property names, including the derived County, State and Suburb.
            return new Dictionary<string, string>
                       {
                           {"Building", "Building"},
                           {"Units", "Units"},
                           {"Unit", "Unit"},
                           {"StreetNumber", "StreetNumber"},
                           {"MinStreetNumber", "MinStreetNumber"},
                           {"MaxStreetNumber", "MaxStreetNumber"},
                           {"StreetNames", "StreetNames"},
                           {"Subregions", "Subregions"},
                           {"City", "City"},
                           {"Regions", "Regions"},
                           {"PostCode", "PostCode"},
                           {"County", "County"},
                           {"State", "State"},
                           {"Suburb", "Suburb"}
                       };
        }

        private IStructuredAddressData RequireStructuredAddress(IAddressData data)
        {
            // Throws ArgumentException for anything that is not an IStructuredAddressData, before
            // any field is read.
            if (data is IStructuredAddressData)
                return data as IStructuredAddressData;

            throw new ArgumentException("StructuredAddressFormatter requires an IStructuredAddressData object.");
        }

        protected override string GetValue(IAddressData data, AddressField field)
        {
            var address = RequireStructuredAddress(data);
            switch (field)
            {
                case AddressField.Number:
                    return address.StreetNumber ?? string.Empty;
                case AddressField.Name:
                    // Only the first street name is formatted; for example, StreetNames {"High
                    // St", "Old Rd"} gives "High St". A null or empty array gives an empty string.
                    if (address.StreetNames == null || address.StreetNames.Length == 0)
                        return string.Empty;
                    return address.StreetNames[0];
                case AddressField.State:
                    // State, County and Suburb come from the address's derived properties. On
                    // StructuredAddressData these are the last region, the second-to-last region
                    // and the last subregion.
                    return address.State ?? string.Empty;
                case AddressField.PostCode:
                    return address.PostCode ?? string.Empty;
                case AddressField.Location:
                    return address.Location.ToString();
                case AddressField.City:
                    return address.City ?? string.Empty;
                case AddressField.Country:
                    // Country.Unknown formats as an empty string; other countries go through
                    // CountryToString.ToString.
                    if (address.Country == Country.Unknown)
                        return string.Empty;
                    return CountryToString.ToString(address.Country);
                case AddressField.County:
                    return address.County ?? string.Empty;
                case AddressField.Unit:
                    // The Unit field reads the legacy single unit value, not the full unit list.
                    return address.Unit ?? string.Empty;
                case AddressField.Building:
                    return address.Building ?? string.Empty;
                case AddressField.Suburb:
                    return address.Suburb ?? string.Empty;
            }
            // A field with no case above raises an ArgumentException that names the field.
            throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field));
        }

        protected override void LoadFormatGroups(XmlDocument document)
        {
            // Passes the key that selects the structured-address entries in the configuration.
            LoadFormatGroups(document, "text-line-structured");
        }

        protected override void LoadCountryDefinitions(XmlDocument document)
        {
            LoadCountryDefinitions(document, "text-line-structured");
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            // Returns the base formatter's lines unchanged, with no comma splitting.
            return GetLinesFormat(address, cultureName, AddressFormatType.Lines);
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            // Same as GetLines, but with the format type that includes the country.
            return GetLinesFormat(address, cultureName, AddressFormatType.LinesWithCountry);
        }
    }
}
