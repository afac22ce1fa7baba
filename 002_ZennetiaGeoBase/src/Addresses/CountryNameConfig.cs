/*
 * Builds a lookup from Country to per-culture spellings, read from the CountrySpelling section
 * under the AddressFormats root of an XML document. All reading happens in the constructor. A
 * missing root or section leaves the lookup empty rather than failing. ContainsKey is the check to
 * make before the indexer, which throws for a country that had no spellings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Addresses
{
    internal class CountryNameConfig
    {
        private Dictionary<Country, CultureSpellings> _config;

        public CountryNameConfig(XmlDocument doc)
        {
            _config = new Dictionary<Country, CultureSpellings>();

            XmlNode root = doc["AddressFormats"];
            if (root == null)
                return;

            root = root["CountrySpelling"];
            if (root == null)
                return;

            try
            {
                foreach (XmlNode countryNode in root.ChildNodes)
                {
                    foreach (XmlNode spellingNode in countryNode.ChildNodes)
                    {
                        Country country;
                        // The enum attribute is parsed once for each spelling child, so a country
                        // element with no children is skipped without being checked. An unparsable
                        // value raises the specific ConfigurationException below.
                        if (EnumUtil<Enum>.TryParse(countryNode.Attributes["enum"].Value, out country))
                        {
                            if (!_config.ContainsKey(country))
                                _config[country] = new CultureSpellings();

                            string culture = spellingNode.Attributes["culture"].Value;
                            string spelling = spellingNode.Attributes["spelling"].Value;
                            _config[country].SetSpelling(culture, spelling);
                        }
                        else
                            throw new ConfigurationException("Invalid country enum value in address formatter configuration.");
                    }
                }
            }
            catch (ConfigurationException e)
            {
                // The specific enum error is rethrown as it is, so the catch-all below does not
                // replace its message.
                throw e;
            }
            catch (Exception)
            {
                // Any other failure, such as a missing enum, culture or spelling attribute, is
                // reported as one general ConfigurationException.
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }

        }

        public bool ContainsKey(Country country)
        {
            return _config.ContainsKey(country);
        }

        public CultureSpellings this[Country country]
        {
            get { return _config[country]; }
        }
    }
}
