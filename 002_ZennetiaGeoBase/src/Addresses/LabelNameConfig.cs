/*
 * Builds a lookup from label name to per-culture spellings, read from the LabelNames section under
 * the AddressFormats root of an XML document. A missing root or section leaves the lookup empty.
 * Any error while reading the section becomes a ConfigurationException with a general message.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Addresses
{

    internal class LabelNameConfig
    {
        private Dictionary<string, CultureSpellings> _config;

        public LabelNameConfig(XmlDocument doc)
        {
            _config = new Dictionary<string, CultureSpellings>();

            XmlNode root = doc["AddressFormats"];
            if (root == null)
                return;

            root = root["LabelNames"];
            if (root == null)
                return;

            try
            {
                foreach (XmlNode labelNode in root.ChildNodes)
                {
                    // The name attribute is read before the children are visited, so a label
                    // element without it fails even when it has no spellings.
                    string label = labelNode.Attributes["name"].Value;
                    foreach (XmlNode spellingNode in labelNode.ChildNodes)
                    {
                        string culture = spellingNode.Attributes["culture"].Value;
                        string spelling = spellingNode.Attributes["spelling"].Value;

                        // An entry is created only when a spelling is found, so a label with no
                        // spelling children stays absent from ContainsKey.
                        if (!_config.ContainsKey(label))
                            _config[label] = new CultureSpellings();

                        _config[label].SetSpelling(culture, spelling);
                    }
                }
            }
            catch (Exception)
            {
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }

        }

        public bool ContainsKey(string label)
        {
            return _config.ContainsKey(label);
        }

        public CultureSpellings this[string label]
        {
            get { return _config[label]; }
        }
    }

}
