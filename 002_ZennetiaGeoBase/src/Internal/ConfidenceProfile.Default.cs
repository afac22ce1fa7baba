using System.IO;
using System.Text;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The built-in scoring rules of the HMM geocoder, for repositories without a
	/// confidence_profile.txt.
	/// </summary>
	internal static class ConfidenceProfile
	{
		/// <summary>
		/// Out of 100, in every country: each part that matches scores its share of a perfect match;
		/// a number, city, region or postcode the query leaves out about half of it.
		/// </summary>
		const string DefaultRules = @"
PerfectConfidence | num 10, pref 5, bf 5, name 40, suff 5, af 5, city 15, region 5, postcode 10
ConsiderThreshold | 0.5
GoodScore | 80
NumberMatch | num 10
PrefixMatch | pref 5
TypBefMatch | bf 5
NameMatch | name 40
SuffixMatch | suff 5
TypAftMatch | af 5
CityMatch | city 15
RegionMatch | region 5
StateMatch | region 5
PostcodeEntirelyMatch | postcode 10
NumberAbsenceImplies | num 5
CityAbsenceImplies | city 7
RegionAbsenceImplies | region 2
PostcodeAbsenceImplies | postcode 5
";

		public static IConfidenceProfile GetProfile(Country country)
		{
			return new TableBasedConfidenceProfile(new MemoryStream(Encoding.UTF8.GetBytes(DefaultRules)));
		}
	}
}
