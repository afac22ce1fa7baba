/*
 * Formats street addresses by giving the shared base formatter this kind's field order, its field
 * values and the configuration key "text-line-street". Each constructor runs InitFields before
 * loading configuration from the default text, a given string or a parsed document. GetValue reads
 * only IStreetAddressData objects and turns null parts into empty strings. The resulting lines are
 * returned as the base produces them, without the comma splitting the one-line formatter applies.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    internal class StreetAddressFormatter : InnerAddressFormatter
    {
        public StreetAddressFormatter()
        {
            InitFields();
            ReadConfig(AddressFormatter.DefaultConfig);  
        }

        public StreetAddressFormatter(string configString)
        {
            InitFields();
            ReadConfig(configString);
        }

        public StreetAddressFormatter(XmlDocument doc)
        {
            InitFields();
            LoadConfig(doc);
        }

        protected override void InitOrderedFields()
        {
            _orderedFields = new List<AddressField>
                                 {
                                     AddressField.PostCode,
                                     AddressField.Region,
                                     AddressField.State,
                                     AddressField.City,
                                     AddressField.StreetAddress,
                                     AddressField.Country,
                                     AddressField.Location
                                 };
        }

        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            // Ignores cultureName and maps each label to its own name, including Location and
            // Country.
            return new Dictionary<string, string>
                       {
                           {"StreetAddress", "StreetAddress"},
                           {"City", "City"},
                           {"State", "State"},
                           {"PostCode", "PostCode"},
                           {"Location", "Location"},
                           {"Country", "Country"}
                       };
        }

        protected override string GetValue(IAddressData data, AddressField field)
        {
            var address = RequireStreetAddress(data);

            switch (field)
            {
                case AddressField.StreetAddress:
                    // Null text parts become empty strings.
                    return address.StreetAddress ?? string.Empty;
                case AddressField.State:
                    return address.State ?? string.Empty;
                case AddressField.PostCode:
                    return address.PostCode ?? string.Empty;
                case AddressField.Location:
                    return address.Location.ToString();
                case AddressField.City:
                    return address.City ?? string.Empty;
                case AddressField.Country:
                    // Country.Unknown formats as an empty string; any other country goes through
                    // CountryToString.ToString.
                    if (address.Country == Country.Unknown)
                        return string.Empty;
                    return CountryToString.ToString(address.Country);
                default:
                    // Any field without a case above ends here with an ArgumentException that
                    // names the field.
                    throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field));
            }
        }

        private IStreetAddressData RequireStreetAddress(IAddressData data)
        {
            // Throws ArgumentException for any object that is not an IStreetAddressData, before a
            // field is read.
            if (data is IStreetAddressData)
                return data as IStreetAddressData;

            throw new ArgumentException("StreetAddressFormatter requires an IStreetAddressData object.");
        }

        protected override void LoadFormatGroups(XmlDocument document)
        {
            // Passes the key that selects the street-address entries in the configuration.
            LoadFormatGroups(document, "text-line-street");
        }

        protected override void LoadCountryDefinitions(XmlDocument document)
        {
            LoadCountryDefinitions(document, "text-line-street");
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            // Lines come straight from the base formatting, with no further splitting.
            return GetLinesFormat(address, cultureName, AddressFormatType.Lines);
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            // Same as GetLines, but asks the base for the format type that includes the country.
            return GetLinesFormat(address, cultureName, AddressFormatType.LinesWithCountry);
        }
    }
}
