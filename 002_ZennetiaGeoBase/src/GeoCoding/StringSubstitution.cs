/*
 * Represents a candidate replacement of a span of a query: start index, length, replacement text,
 * flags and substitution info. Candidates are gathered by sliding word windows over the query,
 * with word starts found by WordPositionsInString, which treats DrillDownGeoCoder.SplitChars and
 * the comma as separators. For each WordPosition value, every window goes to the profile's
 * SubstituteDetector to look for StreetsOrRegions substitutes. Whole-word windows span from one
 * word up to the profile's maximum word count; other positions use single words.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
	internal class StringSubstitution
	{
		public AddressQueryGraph.SubstitutionInfo SubstitutionInfo = new AddressQueryGraph.SubstitutionInfo();
		public int Index;
		public int Length;
		public String Replacement;
		public bool ForceTokenChange;
		public bool ForceEndNodeSplit;

		private const char ComponentChangeMarker = ',';

		internal static readonly char[] SplitCharsWithComma = ArrayUtils.Concat(DrillDownGeoCoder.SplitChars, new[] {ComponentChangeMarker});

		public override bool Equals(object obj)
		{
			var other = obj as StringSubstitution;
			// Two substitutions are equal when Index, Length and Replacement agree; the flags and
			// SubstitutionInfo are not compared.
			return other != null && Index == other.Index && Length == other.Length && Replacement == other.Replacement;
		}

		public override int GetHashCode()
		{
			// Hashes the concatenated text of Index, Replacement and Length, so equal
			// substitutions hash alike. For example, Index 1, Replacement "2" and Length 3 hash as
			// the string "123".
			return (Index + Replacement + Length).GetHashCode();
		}

		public int End
		{
			get { return Index + Length; }
		}
		public static List<int> WordPositionsInString(string query)
		{
			// Returns the index of the first character of each run of non-separator characters, so
			// repeated separators add no empty words. For example, "a,,b" gives 0 and 3.
			var ret = new List<int>();
			var unseenWord = true;
			for (var i = 0; i < query.Length; i++)
				if (Array.IndexOf(SplitCharsWithComma, query[i]) == -1)
				{
					if (unseenWord)
						ret.Add(i);
					unseenWord = false;
				}
				else
					unseenWord = true;
			return ret;
		}

		public static List<StringSubstitution> ReplacementsInString(string query, NormalizationProfile profile,
																	int maxFuzzyLabelErrorPerToken)
		{
			var ret = new List<StringSubstitution>();

			foreach (NormalizationProfile.WordPosition position in Enum.GetValues(typeof (NormalizationProfile.WordPosition)))
				ret.AddRange(GetWordPositionReplacements(query, position, profile, maxFuzzyLabelErrorPerToken));

			return ret;
		}

		private static List<StringSubstitution> GetWordPositionReplacements(string query,
																			NormalizationProfile.WordPosition position,
																			NormalizationProfile profile,
																			int maxFuzzyLabelErrorPerToken)
		{
			var ret = new List<StringSubstitution>();
			var wordPositions = WordPositionsInString(query);
			var wordCount = wordPositions.Count;
			var maxWordsToConsider = position == NormalizationProfile.WordPosition.WholeWord
										 ? Math.Min(wordCount,
													profile.GetMaxWordCountOfType(NormalizationProfile.SubstituteType.StreetsOrRegions))
										 : 1;
			for (var wordsToAnalyse = 1; wordsToAnalyse <= maxWordsToConsider; wordsToAnalyse++)
				for (var wordIndexToStartAt = 0; wordIndexToStartAt <= wordCount - wordsToAnalyse; wordIndexToStartAt++)
				{
					var startIndex = wordPositions[wordIndexToStartAt];
					// A window that ends before the last word stops one character short of the
					// next word start. For "a,,b", the one-word window at 0 is "a,", and TrimEnd
					// then removes the comma. The last window runs to the end of the query.
					var endIndex = wordIndexToStartAt == wordCount - wordsToAnalyse
									   ? query.Length
									   : wordPositions[wordIndexToStartAt + wordsToAnalyse] - 1;
					var ngram = query.Substring(startIndex, endIndex - startIndex).TrimEnd(ComponentChangeMarker);

					var possibleSubstitutes = profile.SubstituteDetector.GetPossibleSubstitutesInNGram(ngram, startIndex, ngram.Length,
																									   wordIndexToStartAt == wordCount - wordsToAnalyse, false,
																									   NormalizationProfile.SubstituteType.StreetsOrRegions,
																									   position,
																									   maxFuzzyLabelErrorPerToken, true);
					ret.AddRange(possibleSubstitutes);
					if (position == NormalizationProfile.WordPosition.WholeWord || position == NormalizationProfile.WordPosition.Suffix)
					{
						// For whole-word and suffix positions, the window is tried again without
						// its trailing split characters, while still passing the untrimmed length.
						var ngramWithoutEnding = ngram.TrimEnd(DrillDownGeoCoder.SplitChars);
						if (ngramWithoutEnding.Length != ngram.Length)
							ret.AddRange(profile.SubstituteDetector.GetPossibleSubstitutesInNGram(ngramWithoutEnding, startIndex,
																								   ngram.Length, false, false,
																								   NormalizationProfile.SubstituteType.StreetsOrRegions,
																								   position, maxFuzzyLabelErrorPerToken, false));
					}
					
				}
			return ret;
		}
	}
}
