using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Zennetia.GeoBase.Exceptions;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The HMM geocoder's scoring rules as a repository's confidence_profile.txt lists them: for
	/// each matching situation, the address parts and the scores it gives them.
	/// </summary>
	internal class TableBasedConfidenceProfile : IConfidenceProfile
	{
		/// <summary>
		/// Rule names match regardless of case, so "goodscore | 5" sets GoodScore.
		/// </summary>
		readonly Dictionary<string, string> _rules = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// One rule a line, "rule | value": a number for ConsiderThreshold and GoodScore, else the
		/// scores as "part score" pairs split by commas ("name 40, city 15"). Blank lines and lines
		/// that start with # are skipped.
		/// </summary>
		public TableBasedConfidenceProfile(Stream profile)
		{
			// Disposing the reader also closes the stream passed in.
			using (var reader = new StreamReader(profile))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					// Trimming first lets indented comment lines be skipped too.
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
						continue;
					// Splits at the first bar; any later bars stay in the value.
					int bar = line.IndexOf('|');
					if (bar < 0)
						throw new DataProblemException("confidence profile: expected 'rule | value', not '" + line + "'");
					// A rule listed twice keeps its last value.
					_rules[line.Substring(0, bar).Trim()] = line.Substring(bar + 1).Trim();
				}
			}
		}

		/// <summary>The scores the table gives for the named rule; a rule it does not list gives no scores.</summary>
		T Lookup<T>(string rule)
		{
			// The text is parsed again on every call and nothing is cached, so a malformed rule
			// fails only when it is read, not when the file is loaded.
			string value;
			bool listed = _rules.TryGetValue(rule, out value);
			try
			{
				if (typeof(T) == typeof(double) || typeof(T) == typeof(int))
				{
					// Numbers have no empty default: a missing ConsiderThreshold or GoodScore
					// throws, while a missing score rule gives an empty array.
					if (!listed)
						throw new DataProblemException("confidence profile: no rule " + rule);
					// Invariant culture, so "0.5" is read with a dot whatever the machine's
					// culture.
					return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
				}
				var scores = new List<Pair<ConfidencePart, int>>();
				// An unlisted rule loops over nothing; empty entries between commas, as in "name
				// 40,,city 15", are dropped.
				foreach (string pair in listed ? value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : new string[0])
				{
					// Only spaces separate part and score; "name\t40" stays one token and fails.
					string[] partScore = pair.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (partScore.Length != 2)
						throw new FormatException("expected 'part score', not '" + pair.Trim() + "'");
					// Enum.Parse here is case-sensitive, unlike the rule names.
					scores.Add(new Pair<ConfidencePart, int>((ConfidencePart)Enum.Parse(typeof(ConfidencePart), partScore[0]),
						int.Parse(partScore[1], CultureInfo.InvariantCulture)));
				}
				// Only ConfidenceDetails and the pair array are supported; any other T raises
				// InvalidCastException, which the filter below lets through unwrapped.
				return (T)(typeof(T) == typeof(ConfidenceDetails) ? (object)new ConfidenceDetails(scores.ToArray()) : scores.ToArray());
			}
			catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
			{
				// Bad numbers, unknown parts (ArgumentException from Enum.Parse) and scores beyond
				// int range become a DataProblemException naming the rule; the one thrown for a
				// missing number passes unchanged.
				throw new DataProblemException("confidence profile: rule " + rule + ": " + e.Message);
			}
		}

		/// <summary>
		/// Each member below reads its rule anew per call; a profile that omits a number loads fine
		/// and throws only when that member is read.
		/// </summary>
		public ConfidenceDetails PerfectConfidence { get { return Lookup<ConfidenceDetails>("PerfectConfidence"); } }
		public double ConsiderThreshold { get { return Lookup<double>("ConsiderThreshold"); } }
		public int GoodScore { get { return Lookup<int>("GoodScore"); } }
		public Pair<ConfidencePart, int>[] PrefixAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("PrefixAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] TypBefAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("TypBefAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] NameAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("NameAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] TypAftAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("TypAftAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] SuffixAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("SuffixAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] CityAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("CityAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] RegionAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("RegionAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] PostcodeAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("PostcodeAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] NumberAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("NumberAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] SubregionAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("SubregionAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] PrefixMatch() { return Lookup<Pair<ConfidencePart, int>[]>("PrefixMatch"); }
		public Pair<ConfidencePart, int>[] TypBefMatch() { return Lookup<Pair<ConfidencePart, int>[]>("TypBefMatch"); }
		public Pair<ConfidencePart, int>[] NameMatch() { return Lookup<Pair<ConfidencePart, int>[]>("NameMatch"); }
		public Pair<ConfidencePart, int>[] TypAftMatch() { return Lookup<Pair<ConfidencePart, int>[]>("TypAftMatch"); }
		public Pair<ConfidencePart, int>[] SuffixMatch() { return Lookup<Pair<ConfidencePart, int>[]>("SuffixMatch"); }
		public Pair<ConfidencePart, int>[] CityMatch() { return Lookup<Pair<ConfidencePart, int>[]>("CityMatch"); }
		public Pair<ConfidencePart, int>[] RegionMatch() { return Lookup<Pair<ConfidencePart, int>[]>("RegionMatch"); }
		public Pair<ConfidencePart, int>[] PostcodeEntirelyMatch() { return Lookup<Pair<ConfidencePart, int>[]>("PostcodeEntirelyMatch"); }
		public Pair<ConfidencePart, int>[] NumberMatch() { return Lookup<Pair<ConfidencePart, int>[]>("NumberMatch"); }
		public Pair<ConfidencePart, int>[] SubregionMatch() { return Lookup<Pair<ConfidencePart, int>[]>("SubregionMatch"); }
		public Pair<ConfidencePart, int>[] StateMatch() { return Lookup<Pair<ConfidencePart, int>[]>("StateMatch"); }
		public Pair<ConfidencePart, int>[] SuburbEditDistances(int[] dists) { return Lookup<Pair<ConfidencePart, int>[]>("SuburbEditDistances"); }
		public Pair<ConfidencePart, int>[] SuburbMisparsedAsCity() { return Lookup<Pair<ConfidencePart, int>[]>("SuburbMisparsedAsCity"); }
		public Pair<ConfidencePart, int>[] SearchedNumIsNotInRange() { return Lookup<Pair<ConfidencePart, int>[]>("SearchedNumIsNotInRange"); }
		public Pair<ConfidencePart, int>[] SearchedNumButNoRange() { return Lookup<Pair<ConfidencePart, int>[]>("SearchedNumButNoRange"); }
		public Pair<ConfidencePart, int>[] SearchedNumButStripped() { return Lookup<Pair<ConfidencePart, int>[]>("SearchedNumButStripped"); }
		public Pair<ConfidencePart, int>[] TypeBefAndAftAreSwapped() { return Lookup<Pair<ConfidencePart, int>[]>("TypeBefAndAftAreSwapped"); }
		public Pair<ConfidencePart, int>[] CityEditDistance(int dist) { return Lookup<Pair<ConfidencePart, int>[]>("CityEditDistance"); }
		public Pair<ConfidencePart, int>[] CityGeoDistance(double kms) { return Lookup<Pair<ConfidencePart, int>[]>("CityGeoDistance"); }
		public Pair<ConfidencePart, int>[] PCPrefixOnlyMatch() { return Lookup<Pair<ConfidencePart, int>[]>("PCPrefixOnlyMatch"); }
		public Pair<ConfidencePart, int>[] CitySoundexMatches() { return Lookup<Pair<ConfidencePart, int>[]>("CitySoundexMatches"); }
		public Pair<ConfidencePart, int>[] CityFirstTwoLettersMatch() { return Lookup<Pair<ConfidencePart, int>[]>("CityFirstTwoLettersMatch"); }
		public Pair<ConfidencePart, int>[] CityFirstLetterMatches() { return Lookup<Pair<ConfidencePart, int>[]>("CityFirstLetterMatches"); }
		public Pair<ConfidencePart, int>[] HighwayNumberMatches() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayNumberMatches"); }
		public Pair<ConfidencePart, int>[] HighwayFeatureNotKnown() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayFeatureNotKnown"); }
		public Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndPrefixIsCorrect() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayFeatureIsKnownAndPrefixIsCorrect"); }
		public Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndNameIsCorrect() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayFeatureIsKnownAndNameIsCorrect"); }
		public Pair<ConfidencePart, int>[] HighwayFeatureIsCompletelyMatching() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayFeatureIsCompletelyMatching"); }
		public Pair<ConfidencePart, int>[] HighwayTypeMatches() { return Lookup<Pair<ConfidencePart, int>[]>("HighwayTypeMatches"); }
		public Pair<ConfidencePart, int>[] NameIsNumberAndMatches() { return Lookup<Pair<ConfidencePart, int>[]>("NameIsNumberAndMatches"); }
		public Pair<ConfidencePart, int>[] NameEditDistance(int dist, int nameLength) { return Lookup<Pair<ConfidencePart, int>[]>("NameEditDistance"); }
		public Pair<ConfidencePart, int>[] NameContainsTypAft() { return Lookup<Pair<ConfidencePart, int>[]>("NameContainsTypAft"); }
		public Pair<ConfidencePart, int>[] NameContainsTypAftAndTypAftNotCorrect() { return Lookup<Pair<ConfidencePart, int>[]>("NameContainsTypAftAndTypAftNotCorrect"); }
		public Pair<ConfidencePart, int>[] PartOfNameSplitIntoTypAft() { return Lookup<Pair<ConfidencePart, int>[]>("PartOfNameSplitIntoTypAft"); }
		public Pair<ConfidencePart, int>[] NameIsSubstringOfStreet() { return Lookup<Pair<ConfidencePart, int>[]>("NameIsSubstringOfStreet"); }
		public Pair<ConfidencePart, int>[] NameDeSpacedDistance(int dist, int nameLength) { return Lookup<Pair<ConfidencePart, int>[]>("NameDeSpacedDistance"); }
		public Pair<ConfidencePart, int>[] PostcodePrefixMatches() { return Lookup<Pair<ConfidencePart, int>[]>("PostcodePrefixMatches"); }
		public Pair<ConfidencePart, int>[] PostcodeFirstThreeLettersMatch() { return Lookup<Pair<ConfidencePart, int>[]>("PostcodeFirstThreeLettersMatch"); }
		public Pair<ConfidencePart, int>[] CityAndNameIsCorrectButPrefixNoMatch() { return Lookup<Pair<ConfidencePart, int>[]>("CityAndNameIsCorrectButPrefixNoMatch"); }
		public Pair<ConfidencePart, int>[] CityFails() { return Lookup<Pair<ConfidencePart, int>[]>("CityFails"); }
		public Pair<ConfidencePart, int>[] SuffixAbsentButAbsenceImplies() { return Lookup<Pair<ConfidencePart, int>[]>("SuffixAbsentButAbsenceImplies"); }
		public Pair<ConfidencePart, int>[] ReconstructedAddressIsTheSameAsInput() { return Lookup<Pair<ConfidencePart, int>[]>("ReconstructedAddressIsTheSameAsInput"); }
	}
}
