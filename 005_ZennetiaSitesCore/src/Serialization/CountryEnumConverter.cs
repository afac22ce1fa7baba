/*
 * Country enum converter that parses ISO 3166 strings and sets a Levenshtein tolerance scaled to
 * the input's length.
 */
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Serialization
{
    internal class CountryEnumConverter : AbstractEnumConverter<Country>
    {
        // Anything shorter than this will not apply any Levenshtein distance minimum at all.
        private const int LevenshteinMinimumStringLength = 3;

        private const double MaxLevenshteinDistanceFractionOfStringLength = 0.33;

        /// <summary>
        /// Whitespace is stripped before measuring; a 10-letter value allows 10*0.33 = 3.3,
        /// truncated to 3 edits, while anything under 3 letters allows none.
        /// </summary>
        protected override int GetMaxLevenshteinDistance(string value)
        {
            var len = RemoveWhitespace(value).Length;
            return len < LevenshteinMinimumStringLength
                ? 0
                : (int) (len*MaxLevenshteinDistanceFractionOfStringLength);
        }

        /// <summary>
        /// Success means the lookup gave a non-default Country, so the default member doubles as
        /// the not-found result.
        /// </summary>
        protected override bool TryParse(string value, out Country country)
        {
            country = Iso3166ToCountry.ToCountry(value);
            return country != default(Country);
        }

        protected override Country DefaultValue { get { return default(Country); } }
    }
}
