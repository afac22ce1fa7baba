/*
 * Finds candidate substitutions for street-type and affix words in a street query, using one
 * country's normalization profile, and expands a set of substitutions into every query string they
 * can produce. The query's word positions, with the query length appended, go to abstract methods
 * that subclasses implement to pick the outer and inner words. Each candidate n-gram is looked up
 * through the profile's SubstituteDetector. Outer n-grams are tried as street types and as
 * affixes, and inner n-grams only once an outer affix has matched. GetAllQueryCombinations then
 * applies non-overlapping subsets of the results in index order.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	internal abstract class TypeDetector
	{
		protected NormalizationProfile NormalizationProfile;
		protected SubstituteDetector SubstituteDetector;

		protected abstract int GetComboIndex(int innerWordIndex);
		protected abstract string GetCombo(string type, string affix);

		/// <summary>
		/// Subclasses map an n-gram word count to a start index, text and length in the query; the
		/// three methods of each group are used together for one n-gram.
		/// </summary>
		protected abstract int GetInnerWordsIndex(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords);
		protected abstract string GetInnerWords(string query, List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords);
		protected abstract int GetInnerWordsLength(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords);

		protected abstract int GetOuterWordsIndex(List<int> wordPosInQuery, int numberOfOuterWords);
		protected abstract string GetOuterWords(string query, List<int> wordPosInQuery, int numberOfOuterWords);
		protected abstract int GetOuterWordsLength(List<int> wordPosInQuery, int numberOfOuterWords, int queryLength);

		protected abstract NormalizationProfile.SubstituteType AffixType { get; }
		protected abstract NormalizationProfile.SubstituteType StreetType { get; }

		/// <summary>
		/// Loads the country's profile once; every lookup below goes through its
		/// SubstituteDetector.
		/// </summary>
		public TypeDetector(SimpleRepository sr, Country country)
		{
			NormalizationProfile = sr.GetNormalizationProfile(country);
			SubstituteDetector = NormalizationProfile.SubstituteDetector;
		}

		protected Set<string> GetAllQueryCombinations(string streetQuery, List<StringSubstitution> replacements)
		{
			// Sorts the caller's list in place by Index, since AddQueryCombinations only applies
			// later replacements that start at or after the end of the last one applied.
			replacements.Sort(
				delegate(StringSubstitution s1, StringSubstitution s2)
					{
						return s1.Index.CompareTo(s2.Index);
					});
			Set<string> combinations = new Set<string>();
			// The unchanged query is always in the result, even with no replacements.
			combinations.Add(streetQuery);
			AddQueryCombinations(combinations, streetQuery, replacements, 0, 0, 0);
			return combinations;
		}
		/// <summary>
		/// Indices in replacements refer to the original query. Offset is the total length change
		/// of replacements already applied, and processedLength is the original-query end of the
		/// last one. Example: 'north main street' with 'north'→'n' at 0 and 'street'→'st' at 11
		/// yields 'n main street' (offset -4), then 'n main st' at index 7, and 'north main st'
		/// from the top level.
		/// </summary>
		private void AddQueryCombinations(Set<string> combinations, string streetQuery, List<StringSubstitution> replacements, int replacementsStartIndex, int processedLength, int offset)
		{
			for (int i = replacementsStartIndex; i < replacements.Count; i++)
			{
				StringSubstitution replacement = replacements[i];
				int replacementIndex = replacement.Index + offset;
				// Skips replacements that start before the end of the span already replaced on
				// this path, so overlapping ones are never combined.
				if (replacement.Index >= processedLength)
				{
					// A replacement that leaves the text unchanged adds nothing and is not
					// recursed into.
					if (replacement.Replacement != streetQuery.Substring(replacementIndex, replacement.Length))
					{
						string query = streetQuery.Substring(0, replacementIndex) + replacement.Replacement + streetQuery.Substring(replacementIndex + replacement.Length);
						combinations.Add(query);
						int deltaOffset = offset + replacement.Replacement.Length - replacement.Length;
						// Only replacements after i are tried next, so each subset is built in
						// index order.
						AddQueryCombinations(combinations, query, replacements, i + 1, replacement.Index + replacement.Length, deltaOffset);
					}
				}
			}
		}

		public List<StringSubstitution> FindAllReplacementsForQuery(string query, bool allowPrefix, int maxFuzzyLabelErrorPerToken, bool includeUnidirectionalSelfSubstitutes = false)
		{
			List<StringSubstitution> results		= new List<StringSubstitution>();
			// Empty queries and those with no word characters both give an empty list.
			if (query == string.Empty) return results;
			List<int> wordPosInQuery				= StringSubstitution.WordPositionsInString(query);
			if (wordPosInQuery.Count < 1)
			{
				// query contains only non word chars
				return new List<StringSubstitution>();
			}
			// The appended query length acts as the end of the last word, so the list holds one
			// more entry than there are words; MaxNonBasenameWords and the inner-word count below
			// rely on that.
			wordPosInQuery.Add(query.Length);

			// Results of the three passes are concatenated in this order.
			results.AddRange(GetReplacementsWithOuterStreetType(query, wordPosInQuery, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken)); 
			results.AddRange(GetOuterWordPositionSubstitutes(query, wordPosInQuery, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken));
			results.AddRange(GetReplacementsWithOuterAffix(query, wordPosInQuery, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken));

			return results;
		}

		private List<StringSubstitution> GetReplacementsWithOuterStreetType(string query, List<int> wordPosInQuery, 
			bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
		{
			List<StringSubstitution> results = new List<StringSubstitution>();
			// At least one word is always left out of the n-gram, so a single-word query gets no
			// whole-word street type here.
			int maxStreetTypeWords = Math.Min(MaxNonBasenameWords(wordPosInQuery), NormalizationProfile.GetMaxWordCountOfType(StreetType));
			for (int numberOfOuterWords = 1; numberOfOuterWords <= maxStreetTypeWords; numberOfOuterWords++) // outer words are endings
			{
				string outerWords = GetOuterWords(query, wordPosInQuery, numberOfOuterWords); 
				List<StringSubstitution> outerSubstitutes = GetOuterWholeWordSubstitutes(StreetType, query, wordPosInQuery,
					numberOfOuterWords, outerWords, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
				results.AddRange(outerSubstitutes);
			}
			return results;
		}

		private List<StringSubstitution> GetOuterWordPositionSubstitutes(string query, List<int> wordPosInQuery, 
			bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
		{
			List<StringSubstitution> results = new List<StringSubstitution>();
			// Unlike the whole-word passes this runs even for a single-word query, checking the
			// one outer word for street-type and affix parts inside the word.
			int outerWordsIndex = GetOuterWordsIndex(wordPosInQuery, 1);
			string outerWords = GetOuterWords(query, wordPosInQuery, 1);
			int outerWordsLength = GetOuterWordsLength(wordPosInQuery, 1, query.Length);
			results.AddRange(GetWordPositionSubstitutes(outerWords, outerWordsIndex, outerWordsLength, 
				allowPrefix, includeUnidirectionalSelfSubstitutes, StreetType, maxFuzzyLabelErrorPerToken));
			results.AddRange(GetWordPositionSubstitutes(outerWords, outerWordsIndex, outerWordsLength, 
				allowPrefix, includeUnidirectionalSelfSubstitutes, AffixType, maxFuzzyLabelErrorPerToken));
			return results;
		}

		private List<StringSubstitution> GetReplacementsWithOuterAffix(string query, List<int> wordPosInQuery, 
			bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
		{
			List<StringSubstitution> results = new List<StringSubstitution>();
			// Inner n-grams are capped at two fewer words than the query and at the longest street
			// type.
			int maxIndex = Math.Min(MaxNonBasenameWords(wordPosInQuery) - 1, NormalizationProfile.GetMaxWordCountOfType(StreetType));
			int maxAffixWords = Math.Min(MaxNonBasenameWords(wordPosInQuery), NormalizationProfile.GetMaxWordCountOfType(AffixType));
			for (int numberOfOuterWords = 1; numberOfOuterWords <= maxAffixWords; numberOfOuterWords++) // outer words are endings
			{
				string outerWords = GetOuterWords(query, wordPosInQuery, numberOfOuterWords); 
				List<StringSubstitution> outerSubstitutes = GetOuterWholeWordSubstitutes(AffixType, query, wordPosInQuery,
					numberOfOuterWords, outerWords, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
				results.AddRange(outerSubstitutes);
				
				if (outerSubstitutes.Count > 0) // only search for inner substitutes if outer is substituted
				{
					// Words left after the outer ones, within that cap: with four words, one outer
					// word and street types of up to two words, this gives min(3, 2) = 2.
					int numInnerWords = Math.Min(wordPosInQuery.Count - 1 - numberOfOuterWords, maxIndex);
					for (int numberOfInnerWords = 1; numberOfInnerWords <= numInnerWords; numberOfInnerWords++)
					{
						string innerWords = GetInnerWords(query, wordPosInQuery, numberOfInnerWords, numberOfOuterWords);
						List<StringSubstitution> innerSubstitutes = GetInnerWholeWordSubstitutes(query, wordPosInQuery,
							numberOfInnerWords, numberOfOuterWords, innerWords, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
						results.AddRange(innerSubstitutes);
					}
					if (numInnerWords > 0)
					{
						// Partial-word street types in the single inner word, with prefix matches
						// turned off.
						results.AddRange(GetInnerWordPositionSubstitutes(query, wordPosInQuery, 
							false, includeUnidirectionalSelfSubstitutes, numberOfOuterWords, maxFuzzyLabelErrorPerToken));
					}
				}
			}
			return results;
		}

		private int MaxNonBasenameWords(List<int> wordPosInQuery)
		{
			// Word count minus one, given the appended query length: three words give 2.
			return wordPosInQuery.Count - 2;
		}

		private List<StringSubstitution> GetOuterWholeWordSubstitutes(NormalizationProfile.SubstituteType type, string query, List<int> wordPosInQuery, 
			int numberOfWords, string outerWords, bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
		{
			int outerWordsIndex = GetOuterWordsIndex(wordPosInQuery, numberOfWords);
			int outerWordsLength = GetOuterWordsLength(wordPosInQuery, numberOfWords, query.Length);
			List<StringSubstitution> outerSubstitutes = SubstituteDetector.GetPossibleSubstitutesInNGram(outerWords, outerWordsIndex, 
				outerWordsLength, allowPrefix, includeUnidirectionalSelfSubstitutes, type, NormalizationProfile.WordPosition.WholeWord, maxFuzzyLabelErrorPerToken, true);
			return outerSubstitutes;
		}

		private List<StringSubstitution> GetInnerWholeWordSubstitutes(string query, List<int> wordPosInQuery, int numberOfInnerWords, 
			int numberOfOuterWords, string innerWords, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
		{
			int innerWordsLength = GetInnerWordsLength(wordPosInQuery, numberOfInnerWords, numberOfOuterWords);
			int innerWordsIndex = GetInnerWordsIndex(wordPosInQuery, numberOfInnerWords, numberOfOuterWords);  
			// Inner whole-word matches are always street types with prefix matching off, whatever
			// the caller's allowPrefix.
			List<StringSubstitution> innerSubstitutes = SubstituteDetector.GetPossibleSubstitutesInNGram(innerWords, innerWordsIndex,
				innerWordsLength, false, includeUnidirectionalSelfSubstitutes, StreetType, NormalizationProfile.WordPosition.WholeWord, maxFuzzyLabelErrorPerToken, true);
			return innerSubstitutes;
		}

		private List<StringSubstitution> GetInnerWordPositionSubstitutes(string query, List<int> wordPosInQuery, 
			bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int numberOfOuterWords, int maxFuzzyLabelErrorPerToken)
		{
			string innerWords = GetInnerWords(query, wordPosInQuery, 1, numberOfOuterWords);
			int innerWordsIndex = GetInnerWordsIndex(wordPosInQuery, 1, numberOfOuterWords);
			int innerWordsLength = GetInnerWordsLength(wordPosInQuery, 1, numberOfOuterWords);
			return GetWordPositionSubstitutes(innerWords, innerWordsIndex, innerWordsLength, 
				allowPrefix, includeUnidirectionalSelfSubstitutes, StreetType, maxFuzzyLabelErrorPerToken);
		}

		/// <summary>
		/// Looks the word up as suffix, prefix and any position in turn and joins the three lists
		/// in that order.
		/// </summary>
		private List<StringSubstitution> GetWordPositionSubstitutes(string word, int index, int maxLength,
			bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, NormalizationProfile.SubstituteType type,
			int maxFuzzyLabelErrorPerToken)
		{
			List<StringSubstitution> substitutions = new List<StringSubstitution>();
			substitutions.AddRange(SubstituteDetector.GetPossibleSubstitutesInNGram(word, index, maxLength, 
				allowPrefix, includeUnidirectionalSelfSubstitutes, type, NormalizationProfile.WordPosition.Suffix, maxFuzzyLabelErrorPerToken, true));
			substitutions.AddRange(SubstituteDetector.GetPossibleSubstitutesInNGram(word, index, maxLength,
				allowPrefix, includeUnidirectionalSelfSubstitutes, type, NormalizationProfile.WordPosition.Prefix, maxFuzzyLabelErrorPerToken, true));
			substitutions.AddRange(SubstituteDetector.GetPossibleSubstitutesInNGram(word, index, maxLength,
				allowPrefix, includeUnidirectionalSelfSubstitutes, type, NormalizationProfile.WordPosition.Any, maxFuzzyLabelErrorPerToken, true));
			return substitutions;
		}
	}
}
