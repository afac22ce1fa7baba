/*
 * Formats one-line addresses by giving the shared base formatter this kind's field order, its
 * field values and the configuration key "text-line-single". Each constructor runs InitFields
 * before loading configuration from the default text, a given string or a parsed document. The
 * base produces the formatted lines, and this class then splits every line at commas, so each
 * comma-separated part becomes its own output line.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Zennetia.GeoBase.Addresses
{
    internal class OneLineAddressFormatter : InnerAddressFormatter
    {
        public OneLineAddressFormatter()
        {
            InitFields();
            ReadConfig(AddressFormatter.DefaultConfig);
        }

        public OneLineAddressFormatter(string configString)
        {
            InitFields();
            ReadConfig(configString);
        }

        public OneLineAddressFormatter(XmlDocument doc)
        {
            InitFields();
            LoadConfig(doc);
        }

        protected override void InitOrderedFields()
        {
            _orderedFields = new List<AddressField>
                                 {
                                     AddressField.FullAddress,
                                     AddressField.Country,
                                     AddressField.Location
                                 };
        }

        private static IOneLineAddressData RequireOneLineAddress(IAddressData data)
        {
            // Any object that is not an IOneLineAddressData is rejected with ArgumentException
            // before a field is read.
            if (data is IOneLineAddressData)
                return (IOneLineAddressData) data;

            throw new ArgumentException("OneLineAddressFormatter requires an IOneLineAddressData object.");
        }

        protected override string GetValue(IAddressData data, AddressField field)
        {
            var address = RequireOneLineAddress(data);
            switch (field)
            {
                case AddressField.Country:
                    // An unknown country formats as an empty string rather than a name. A null
                    // full address also becomes empty, and any field other than these three
                    // throws.
                    if (address.Country == Country.Unknown)
                        return string.Empty;
                    return CountryToString.ToString(address.Country);
                case AddressField.FullAddress:
                    return address.FullAddress ?? string.Empty;
                case AddressField.Location:
                    return address.Location.ToString();
            }
            throw new ArgumentException(string.Format("Invalid field, {0}, in configuration file.", field));
        }

        public override IDictionary<string, string> GetLabelNames(string cultureName)
        {
            // Ignores cultureName and maps each label to its own name.
            return new Dictionary<string, string>
                       {
                           {"FullAddress", "FullAddress"},
                           {"Country", "Country"},
                           {"Location", "Location"}
                       };
        }

        protected override void LoadFormatGroups(XmlDocument document)
        {
            LoadFormatGroups(document, "text-line-single");
        }

        protected override void LoadCountryDefinitions(XmlDocument document)
        {
            LoadCountryDefinitions(document, "text-line-single");
        }

        private List<string> ChopLines(List<string> lines)
        {
            var returnList = new List<string>();
            foreach (string line in lines)
            {
                // For example, "12 High St, Springfield" becomes "12 High St" and "Springfield".
                // Empty parts, such as the middle of "a,,b", are kept as empty lines.
                var newLines = line.Split(',');
                for (int i = 0; i < newLines.Length; i++)
                    newLines[i] = newLines[i].Trim();

                returnList.AddRange(newLines);
            }
            return returnList;
        }

        public override IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            // Lines are split after formatting, so commas inside the stored full address also
            // break it into separate lines.
            return ChopLines(GetLinesFormat(address, cultureName, AddressFormatType.Lines));
        }

        public override IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            return ChopLines(GetLinesFormat(address, cultureName, AddressFormatType.LinesWithCountry));
        }
    }
}
