using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses
{
    /// <summary>
    /// Provides country and culture aware address formatting functionality.
    /// </summary>
    public class AddressFormatter : IAddressFormatter
    {
        internal readonly OneLineAddressFormatter OneLineFormatter;
        internal readonly StructuredAddressFormatter StructuredFormatter;
        internal readonly StreetAddressFormatter StreetFormatter;
        private readonly CountryNameConfig _countryNames;
        private readonly LabelNameConfig _labelNames;

        /// <summary>
        /// Gets the default instance of the address formatter.
        /// </summary>
        public static IAddressFormatter Default
        {
            get { return _default; }
        }

        /// <summary>
        /// Creates an IAddressFormatter from the provided configuration string.
        /// </summary>
        /// <param name="configString">Address Formatter configuration string.</param>
        /// <returns>A new address formatter using the supplied configuration.</returns>
        public static IAddressFormatter CreateFromConfig(string configString)
        {
            return new AddressFormatter(configString);
        }

        /// <summary>
        /// Declared before _default: static fields initialize in text order, and the default
        /// constructor reads DefaultConfig.
        /// </summary>
        internal static readonly string DefaultConfig = LoadConfig();

        /// <summary>
        /// Built when the class is first used; if the embedded configuration is invalid, the type
        /// initializer fails.
        /// </summary>
        private static readonly IAddressFormatter _default = new AddressFormatter();

        /// <summary>
        /// Fixes both the set of keys GetLabelNames returns and the text used when a culture has no
        /// localized spelling.
        /// </summary>
        readonly Dictionary<string, string> _defaultLabels = new Dictionary<string, string>()
        {
            { "Building", "Building" },
            { "Units", "Units" },
            { "Unit", "Unit" },
            { "StreetNumber", "StreetNumber" },
            { "MinStreetNumber", "MinStreetNumber" },
            { "MaxStreetNumber", "MaxStreetNumber" },
            { "FullAddress", "FullAddress" },
            { "StreetAddress", "StreetAddress" },
            { "StreetNames", "StreetNames" },
            { "Subregions", "Subregions" },
            { "City", "City" },
            { "Regions", "Regions" },
            { "PostCode", "PostCode" },
            { "County", "County" },
            { "State", "State" },
            { "Suburb", "Suburb" },
            { "Country", "Country" },
            { "Location", "Location" },
        };

        /// <summary>
        /// Instantiates the AddressFormatter from the embedded configuration resource.
        /// </summary>
        public AddressFormatter()
        {
            try
            {
                // Every formatter and name table parses the same document, so one bad section
                // makes the whole formatter fail to build.
                var config = new XmlDocument();
                config.LoadXml(DefaultConfig);
                OneLineFormatter = new OneLineAddressFormatter(config);
                StructuredFormatter = new StructuredAddressFormatter(config);
                StreetFormatter = new StreetAddressFormatter(config);
                _countryNames = new CountryNameConfig(config);
                _labelNames = new LabelNameConfig(config);
            }
            catch
            {
                // While in theory this shouldn't happen, usually the cause for this is the
                // AddressFormatter assembly is compiled with a different language so the 
                // expected resources file can't be found.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }
        }

        static string LoadConfig()
        {
            // If the named resource is missing, the stream is null and the StreamReader
            // constructor throws during static initialization.
            using (var stream = new StreamReader(
                Assembly.GetExecutingAssembly().
                GetManifestResourceStream("Zennetia.GeoBase.Resources.AddressFormats.xml")))
            {
                return stream.ReadToEnd();
            }
        }

        /// <summary>
        /// Instantiates an address formatter from the supplied configuration string.
        /// </summary>
        /// <param name="configurationString">Address Formatter configuration string.</param>
        public AddressFormatter(string configurationString)
        {
            try
            {
                var config = new XmlDocument();
                config.LoadXml(configurationString);
                OneLineFormatter = new OneLineAddressFormatter(config);
                StructuredFormatter = new StructuredAddressFormatter(config);
                StreetFormatter = new StreetAddressFormatter(config);
                _countryNames = new CountryNameConfig(config);
                _labelNames = new LabelNameConfig(config);
            }
            catch
            {
                // While in theory this shouldn't happen, usually the cause for this is the
                // AddressFormatter assembly is compiled with a different language so the 
                // expected resources file can't be found.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }
        }

        IAddressFormatter GetFormatter(IAddressData address)
        {
            // Checked most specific first, so an object implementing more than one interface gets
            // the structured formatter ahead of the street or one-line one.
            if (address is IStructuredAddressData)
                return StructuredFormatter;
            if (address is IStreetAddressData)
                return StreetFormatter;
            if (address is IOneLineAddressData)
                return OneLineFormatter;
            throw new ArgumentException("Unexpected IAddressData type, needs to be one of IStructuredAddress, IStreetAddress or IOneLineAddressData.");
        }

        /// <summary>
        /// Long one line output format.
        /// </summary>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Long, single line address format that does not include the Country.</returns>
        public string GetLongLineForm(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetLongLineForm(address, cultureName);
        }

        /// <summary>
        /// Long one line output format with Country.
        /// </summary>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Long, single line address format that includes the Country.</returns>
        public string GetLongLineFormWithCountry(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetLongLineFormWithCountry(address, cultureName);
        }

        /// <summary>
        /// Short one line output format.
        /// </summary>
        /// <remarks>The short one line format of a structured address will start with the street address, if available, 
        /// or the building name if not. If neither are available, it will start with the next available lowest level address part.</remarks>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Short, single line address format that does not include the country or city.</returns>
        public string GetShortLineForm(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetShortLineForm(address, cultureName);
        }

        /// <summary>
        /// Short one line output format with City.
        /// </summary>
        /// <remarks>The short one line format of a structured address will start with the street address, if available, 
        /// or the building name if not. If neither are available, it will start with the next available lowest level address part.</remarks>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Short, single line address format that includes the city, but excludes the country.</returns>
        public string GetShortLineFormWithCity(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetShortLineFormWithCity(address, cultureName);
        }

        /// <summary>
        /// Multi-line address format.
        /// </summary>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Multi-line address format, where each element is a separate line.</returns>
        public IEnumerable<string> GetLines(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetLines(address, cultureName);
        }

        /// <summary>
        /// Multi-line address format with country.
        /// </summary>
        /// <param name="address">Address data of any implementation type.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>Multi-line address format, where each element is a separate line, including a line for the country.</returns>
        public IEnumerable<string> GetLinesWithCountry(IAddressData address, string cultureName)
        {
            return GetFormatter(address).GetLinesWithCountry(address, cultureName);
        }

        /// <summary>
        /// Gets the localized name for the provided culture.
        /// </summary>
        /// <param name="country">The Country.</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>The localized country name, or the default country name if no localized spelling exists.</returns>
        public string GetCountryString(Country country, string cultureName)
        {
            // Falls back to the enum's default name when the country has no entry or no spelling
            // for this culture.
            if (_countryNames.ContainsKey(country))
            {
                var spelling = _countryNames[country];

                if (spelling.HasSpelling(cultureName))
                    return _countryNames[country].GetSpelling(cultureName);
            }

            return CountryToString.ToString(country);
        }

        /// <summary>
        /// Constructs a string composed of all the Units' localized names and the corresponding Unit strings.
        /// </summary>
        /// <param name="units">An array of AddressUnit objects</param>
        /// <param name="cultureName">Name of the culture, which often maps to language.</param>
        /// <returns>A string representation of all the localized <see cref="UnitType"/> combined with the Unit strings.</returns>
        public string GetLocalizedUnitString(AddressUnit[] units, string cultureName)
        {
            return StructuredFormatter.GetLocalizedUnitString(units, cultureName);
        }

        /// <summary>
        /// Constructs a string composed of all the Units' localized names and the corresponding Unit strings.
        /// </summary>
        /// <param name="units">An array of AddressUnit objects</param>
        /// <param name="country">The Country.</param>
        /// <returns>A string representation of all the localized <see cref="UnitType"/> combined with the Unit strings.</returns>
        public string GetLocalizedUnitString(AddressUnit[] units, Country country)
        {
            return StructuredFormatter.GetLocalizedUnitString(units, country);
        }

        /// <summary>
        /// Gets the label names for the provided culture.
        /// </summary>
        /// <returns>A dictionary of label keys to their localized names.</returns>
        public IDictionary<string, string> GetLabelNames(string cultureName)
        {
            var labelNames = new Dictionary<string, string>();

            // Only keys in the defaults are returned; extra labels in the configuration are
            // ignored.
            foreach (var name in _defaultLabels.Keys)
            {
                bool added = false;
                if (_labelNames.ContainsKey(name))
                {
                    var spelling = _labelNames[name];

                    if (spelling.HasSpelling(cultureName))
                    {
                        added = true;
                        labelNames[name] = _labelNames[name].GetSpelling(cultureName);
                    }
                }

                // Whenever the configuration has no spelling for this culture, the default label
                // text is used, so every key always gets a value.
                if (!added)
                    labelNames[name] = _defaultLabels[name];
            }

            return labelNames;
        }

        /// <summary>
        /// Groups and unit names are filtered by the client version, while the field names are the
        /// same for every version.
        /// </summary>
        internal AddressFormatData GetAddressFormats(Version clientVersion)
        {
            return new AddressFormatData()
            {
                AddressFormatGroups = StructuredFormatter.GetFormatGroups(clientVersion),
                UnitNameGroups = StructuredFormatter.GetUnitNameGroups(clientVersion),
                FieldNames = StructuredFormatter.GetFieldNames(),
            };
        }

        /// <summary>
        /// Gets an enumeration of all the supported components in the structured address format.
        /// </summary>
        /// <remarks>The order of the fields returned can vary depending on the provided culture. If you wish to iterate these
        /// and display to the user, it is recommended you use the same culture as the user's.</remarks>
        /// <returns>Enumeration of string component names.</returns>
        public IEnumerable<string> GetOrderedComponents(string cultureName)
        {
            return StructuredFormatter.GetOrderedComponents(cultureName);
        }
    }
}
