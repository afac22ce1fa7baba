/*
 * Maps culture names to spellings. Setting a culture again replaces its spelling. Reading an
 * absent culture through GetSpelling or the indexer throws KeyNotFoundException, so HasSpelling is
 * the check to make first.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Addresses
{
    internal class CultureSpellings
    {
        private Dictionary<string, string> _config;

        public CultureSpellings()
        {
            _config = new Dictionary<string, string>();
        }

        public void SetSpelling(string culture, string spelling)
        {
            _config[culture] = spelling;
        }

        public bool HasSpelling(string culture)
        {
            return _config.ContainsKey(culture);
        }

        public string GetSpelling(string culture)
        {
            return _config[culture];
        }

        public string this[string culture]
        {
            get { return _config[culture]; }
            set { _config[culture] = value; }
        }
    }
}
