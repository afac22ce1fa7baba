using System.Text.RegularExpressions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// The address normalization rules of one country in a repository (read by
	/// NormalizationProfileReader). This part holds the postcode rules the Postcoder reads.
	/// </summary>
	[Unobfuscated]
	class NormalizationProfile
	{
		/// <summary>Matches a whole postcode; its "prefix" group is the part the data indexes.</summary>
		internal Regex PostcodeRegex { get; set; }

		/// <summary>Match the starts of postcodes; empty when the country has none.</summary>
		internal Regex[] PostcodePrefixRegexes { get; set; } = new Regex[0];
	}
}
