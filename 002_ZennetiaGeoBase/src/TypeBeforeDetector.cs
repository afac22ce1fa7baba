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
			throw new NotImplementedException("issue 9");
		}

		protected override string GetCombo(string type, string affix)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override int GetInnerWordsIndex(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override string GetInnerWords(string query, List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override int GetInnerWordsLength(List<int> wordPosInQuery, int numberOfInnerWords, int numberOfOuterWords)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override int GetOuterWordsIndex(List<int> wordPosInQuery, int numberOfOuterWords)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override string GetOuterWords(string query, List<int> wordPosInQuery, int numberOfOuterWords)
		{
			throw new NotImplementedException("issue 9");
		}

		protected override int GetOuterWordsLength(List<int> wordPosInQuery, int numberOfOuterWords, int queryLength)
		{
			throw new NotImplementedException("issue 9");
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
			throw new NotImplementedException("issue 9");
		}
	}
}
