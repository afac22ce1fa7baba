using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Finds the street types and affixes that stand in the first words of a street name.
	/// </summary>
	internal class TypeBeforeDetector : TypeDetector
	{
		/// <param name="fileNo">The number of the repository whose normalization profile is used.</param>
		public TypeBeforeDetector(uint fileNo, Country country)
			: base(SimpleRepository.FindRepository(fileNo), country)
		{
		}

		public TypeBeforeDetector(SimpleRepository repository, Country country)
			: base(repository, country)
		{
		}

		protected override NormalizationProfile.SubstituteType StreetType
		{
			get { return NormalizationProfile.SubstituteType.StreetTypeBefore; }
		}

		protected override NormalizationProfile.SubstituteType AffixType
		{
			get { return NormalizationProfile.SubstituteType.StreetNamePrefix; }
		}

		protected override int GetComboIndex(int innerWordIndex)
		{
			return innerWordIndex;
		}

		protected override string GetCombo(string type, string affix)
		{
			return affix + " " + type;
		}

		protected override int GetInnerWordsIndex(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			return wordPosInQuery[numberOfOuterWords];
		}

		protected override string GetInnerWords(string query, List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			return query.Substring(GetInnerWordsIndex(wordPosInQuery, numberOfInnerWords, numberOfOuterWords),
				GetInnerWordsLength(wordPosInQuery, numberOfInnerWords, numberOfOuterWords));
		}

		protected override int GetInnerWordsLength(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			return WordsEnd(wordPosInQuery, numberOfOuterWords + numberOfInnerWords) - GetInnerWordsIndex(wordPosInQuery, numberOfInnerWords, numberOfOuterWords);
		}

		protected override int GetOuterWordsIndex(List<int> wordPosInQuery, int numberOfOuterWords)
		{
			return wordPosInQuery[0];
		}

		protected override string GetOuterWords(string query, List<int> wordPosInQuery, int numberOfOuterWords)
		{
			return query.Substring(GetOuterWordsIndex(wordPosInQuery, numberOfOuterWords),
				GetOuterWordsLength(wordPosInQuery, numberOfOuterWords, query.Length));
		}

		protected override int GetOuterWordsLength(List<int> wordPosInQuery, int numberOfOuterWords, int queryLength)
		{
			return WordsEnd(wordPosInQuery, numberOfOuterWords) - GetOuterWordsIndex(wordPosInQuery, numberOfOuterWords);
		}

		/// <summary>
		/// Where the first n words end: one separator before the next word, or at the end of the
		/// query (the last entry of the word positions).
		/// </summary>
		static int WordsEnd(List<int> wordPosInQuery, int words)
		{
			return words == wordPosInQuery.Count - 1 ? wordPosInQuery[words] : wordPosInQuery[words] - 1;
		}

		/// <summary>
		/// The replacements in a part of a query that starts at offset, with their indexes in the
		/// whole query.
		/// </summary>
		public List<StringSubstitution> FindAllReplacementsForQuery(string queryPart, bool allowPrefix, int maxFuzzyLabelErrorPerToken, int offset)
		{
			var replacements = FindAllReplacementsForQuery(queryPart, allowPrefix, maxFuzzyLabelErrorPerToken);
			foreach (var replacement in replacements)
				replacement.Index += offset;
			return replacements;
		}

		/// <summary>The street name with every combination of street types before it replaced.</summary>
		public Set<string> GetAllQueryCombinations(string streetQuery)
		{
			return GetAllQueryCombinations(streetQuery, FindAllReplacementsForQuery(streetQuery, false, 0));
		}
	}
}
