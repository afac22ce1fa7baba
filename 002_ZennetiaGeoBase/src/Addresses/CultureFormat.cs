/*
 * Holds a culture name and one format string for each AddressFormatType, read and written through
 * the indexer.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    internal class CultureFormat
    {
        public string CultureName { get; private set; }

        private Dictionary<AddressFormatType, string> _configuration;

        public CultureFormat(string culture)
        {
            CultureName = culture;
            // All six format types start as empty strings, so any of them can be read before it is
            // set; reading a key outside this list throws, while setting one adds it.
            _configuration = new Dictionary<AddressFormatType, string>
            {
                { AddressFormatType.ShortLine,string.Empty},
                { AddressFormatType.ShortLineWithCity,string.Empty},
                { AddressFormatType.LongLine,string.Empty},
                { AddressFormatType.LongLineWithCountry,string.Empty},
                { AddressFormatType.Lines,string.Empty},
                { AddressFormatType.LinesWithCountry,string.Empty},
            };
        }

        public string this[AddressFormatType key]
        {
            get { return _configuration[key]; }
            set { _configuration[key] = value; }
        }
    }
}
