/*
 * Holds a regular expression and its replacement text, and rewrites a query string with them.
 */
using System.Text.RegularExpressions;

namespace Zennetia.GeoBase.Repositories
{
    internal class QueryNormalizer
    {
        string   _match;
        Regex    _matchRegex;

        public string Match
        {
            get
            {
                return _match;
            }
            set
            {
                _match = value;
                // The regex is built only here, so Match must be set before Replace is called.
                _matchRegex = new Regex(_match);
            }
        }
        public string ReplaceWith { get; set; }

        public string Replace(string query)
        {
            return _matchRegex.Replace(query, ReplaceWith);
        }
    }
}
