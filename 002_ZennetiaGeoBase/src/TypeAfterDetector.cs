using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Finds the street types and affixes that stand in the last words of a street name.
	/// </summary>
	internal class TypeAfterDetector : TypeDetector
	{
		/// <param name="fileNo">The number of the repository whose normalization profile is used.</param>
		public TypeAfterDetector(uint fileNo, Country country)
			: base(SimpleRepository.FindRepository(fileNo), country)
		{
		}

		public TypeAfterDetector(SimpleRepository repository, Country country)
			: base(repository, country)
		{
		}

		protected override NormalizationProfile.SubstituteType StreetType
		{
			get { return NormalizationProfile.SubstituteType.StreetTypeAfter; }
		}

		protected override NormalizationProfile.SubstituteType AffixType
		{
			get { return NormalizationProfile.SubstituteType.StreetNameSuffix; }
		}

		protected override int GetComboIndex(int innerWordIndex)
		{
			return innerWordIndex;
		}

		protected override string GetCombo(string type, string affix)
		{
			return type + " " + affix;
		}

		protected override int GetInnerWordsIndex(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			return wordPosInQuery[wordPosInQuery.Count - 1 - numberOfOuterWords - numberOfInnerWords];
		}

		protected override string GetInnerWords(string query, List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			return query.Substring(GetInnerWordsIndex(wordPosInQuery, numberOfInnerWords, numberOfOuterWords),
				GetInnerWordsLength(wordPosInQuery, numberOfInnerWords, numberOfOuterWords));
		}

		protected override int GetInnerWordsLength(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			// The inner words end one separator before the first outer word.
			return wordPosInQuery[wordPosInQuery.Count - 1 - numberOfOuterWords] - 1
				- GetInnerWordsIndex(wordPosInQuery, numberOfInnerWords, numberOfOuterWords);
		}

		protected override int GetOuterWordsIndex(List<int> wordPosInQuery, int numberOfOuterWords)
		{
			// The last entry is the query length, after the last word.
			return wordPosInQuery[wordPosInQuery.Count - 1 - numberOfOuterWords];
		}

		protected override string GetOuterWords(string query, List<int> wordPosInQuery, int numberOfOuterWords)
		{
			return query.Substring(GetOuterWordsIndex(wordPosInQuery, numberOfOuterWords));
		}

		protected override int GetOuterWordsLength(List<int> wordPosInQuery, int numberOfOuterWords, int queryLength)
		{
			return queryLength - GetOuterWordsIndex(wordPosInQuery, numberOfOuterWords);
		}

		/// <summary>A spelling of a street name with its street type after it expanded.</summary>
		internal class TypeAfterResult
		{
			public string Query;
		}

		/// <summary>The spellings of the street name with each street type after it expanded.</summary>
		public List<TypeAfterResult> Expand(string streetQuery, bool allowPrefix)
		{
			var spellings = GetAllQueryCombinations(streetQuery, FindAllReplacementsForQuery(streetQuery, allowPrefix, 0));
			var results = new List<TypeAfterResult>();
			foreach (var spelling in spellings)
				results.Add(new TypeAfterResult { Query = spelling });
			return results;
		}
	}
}
