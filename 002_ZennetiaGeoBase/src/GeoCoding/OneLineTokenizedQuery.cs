/*
 * Splits a free-text address query at its first comma into a leading part and region parts, then
 * derives primary-query, postcode, unit, street-number, cross-street and exclusion-regex
 * candidates. Each candidate carries an offset into the normalized query. The constructor only
 * removes a mile-marker distance. The full parse runs in ParseForCountry, after the country,
 * postcoder and address format flags are set.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// Represents a tokenized single line address query
	/// </summary>
	internal class OneLineTokenizedQuery : TokenizedQuery
	{
		/// <summary>
		/// Takes the text after the last comma, starting at its first non-space character: "a, b,
		/// c" gives "c", while "a, b," or text with no comma gives an empty value.
		/// </summary>
		private static readonly Regex _lastRegionRegex = new Regex(",\\s*(?<lastRegion>\\S[^,]*)$", RegexOptions.Compiled);
		/// <summary>
		/// Splits at the first comma: "12 main st, springfield" gives querystart "12 main st" and
		/// regions ", springfield"; with no comma, regions is empty.
		/// </summary>
		private static readonly Regex __generalRegex = new Regex("^(?<querystart>[^,]*?)(?<regions>,.*)?$", RegexOptions.Compiled);

		/// <summary>
		/// Stored before the mile-marker distance is extracted, so that text stays in FullQuery.
		/// </summary>
		private string _originalQuery;
		private string _queryStart;
		private string _regionString;
		private SubQuery _primaryQuery;
		private PostCodeData _primaryQueryPostCode;

		public OneLineTokenizedQuery(string query, AutocompleteGeocoder.ExcludedResults excludedResultTypes)
		{
			_excludedResultTypes = excludedResultTypes;
			_originalQuery = query.TrimStart(' ', ',');

			// Only a mile-marker query gets its PrimaryQuery here; any other query gets one in
			// ParseQuery.
			query = GeocodeUtility.ExtractMileMarkerDistance(query, ref MileMarkerDistance);
			if (IsMileMarker)
			{
				PrimaryQuery = new SubQuery { Query = query, Offset = 0 };
			}
		}

		internal OneLineTokenizedQuery(string query, AutocompleteGeocoder.ExcludedResults excludedResultTypes, AddressFormatFlags addressFormatFlags)
			: this(query, excludedResultTypes)
		{
			// Nonzero flags must be set before ParseQuery, because inserting PrimaryQuery into
			// PossiblePostcodes reads the guarded getter. No country is set here, so no postcode
			// is extracted.
			AddressFormatFlags = addressFormatFlags;
			ParseQuery(NormalizationProfile.GetDefaultNormalizationProfile());
		}

		public OneLineTokenizedQuery(OneLineTokenizedQuery other)
			: base(other)
		{
			_originalQuery = other._originalQuery;
			_queryStart = other._queryStart;
			_regionString = other._regionString;
			_primaryQuery = other._primaryQuery;
			_primaryQueryPostCode = other._primaryQueryPostCode;
		}

		public override TokenizedQuery Copy()
		{
			return new OneLineTokenizedQuery(this);
		}

		#region Overrides of Object

		public override string ToString()
		{
			return FullQuery;
		}

		#endregion

		public override void ParseForCountry(LocalRepository repo, Country country, uint? fileNo, NormalizationProfile normalizationProfile)
		{
			CurrentRepository = repo;

			// Mile-marker queries skip the parse and keep the PrimaryQuery set by the constructor.
			// For others, the postcoder and the parse must both be in place before
			// ExtractPrimaryQueryPostCode reads CurrentPostcoder, RegionQueries and PrimaryQuery.
			if (!IsMileMarker)
			{
				AddressFormatFlags = normalizationProfile.AddressFormatFlags;

				Country = country;
				CreatePostcoder(fileNo, country);

				ParseQuery(normalizationProfile);
				ExtractPrimaryQueryPostCode();
			}
		}

		private void ParseQuery(NormalizationProfile normalizationProfile)
		{
			var addressUnitDetector = normalizationProfile.AddressUnitDetector;
			// All later offsets index into this normalized text, not the raw query.
			var normalizedQuery = AutocompleteGeocoder.NormalizeQueryString(FullQuery, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing);

			RegionQueries = ParseRegions(normalizedQuery, AutocompleteGeocoder.NormalizationLevel.Trim);
			PossiblePostcodes = new List<SubQuery>(RegionQueries);
			// "abc," has a non-empty region string but no regions, so it is not a prefix.
			IsPrefix = _regionString == string.Empty && RegionQueries.Count == 0;

			PrimaryQuery = new SubQuery
			{
				Query = AutocompleteGeocoder.NormalizeQueryString(_queryStart, AutocompleteGeocoder.NormalizationLevel.Trim),
				Offset = 0
			};
			PossiblePostcodes.Insert(0, PrimaryQuery);

			QueryGraph = new AddressQueryGraph(this);

			// These start as empty lists, so they are not null when street results are excluded or
			// the profile has no detector.
			PossibleUnits = new List<AddressUnitDetector.AddressUnitMatch>();
			PossibleStreetNumbers = new List<StreetNumberMatch>();

			var primaryQueryCandidates = new List<string> { normalizedQuery };
			if ((_excludedResultTypes & AutocompleteGeocoder.ExcludedResults.Streets) == 0)
			{
				if (addressUnitDetector != null)
				{
					PossibleUnits = addressUnitDetector.FindPossibleUnits(normalizedQuery);
				}

				PossibleStreetNumbers = ParsePossibleStreetNumbers(normalizedQuery);

				// Adds the text after each street number, so "12 main st, springfield" adds "main
				// st, springfield".
				primaryQueryCandidates.AddRange(PossibleStreetNumbers.ConvertAll(number => normalizedQuery.Substring(number.Index + number.Length).TrimStart(',', ' ')));
				primaryQueryCandidates.AddRange(PossibleUnits.ConvertAll(unit => normalizedQuery.Substring(unit.Index + unit.Length).TrimStart(',', ' ')));
			}

			primaryQueryCandidates.RemoveAll(candidate => string.IsNullOrEmpty(candidate));

			// Each candidate is a suffix, so the length difference gives its start: "main st,
			// springfield" (20 chars) in a 23-char query gets offset 3 and query "main st".
			PossiblePrimaryQueries = primaryQueryCandidates.ConvertAll(candidate => new SubQuery
			{
				Query = SubstringToFirstComma(candidate),
				Offset = normalizedQuery.Length - candidate.Length
			});

			// The graph must exist first, since both regex passes read its OriginalQuery.
			ExclusionRegexMatches = ParseExclusionRegexes(QueryGraph.OriginalQuery, normalizationProfile.ExclusionRegexes);

			if ((_excludedResultTypes & AutocompleteGeocoder.ExcludedResults.CrossStreets) == 0)
			{
				CrossStreets = ParseCrossStreetMatches(QueryGraph.OriginalQuery, normalizationProfile.CrossStreetRegex);
			}
			else
			{
				CrossStreets = new List<CrossStreetMatch>();
			}
		}

		private string SubstringToFirstComma(string aString)
		{
			var commaIndex = aString.IndexOf(',');
			if (commaIndex < 0)
			{
				return aString;
			}

			return aString.Substring(0, commaIndex);
		}

		private List<SubQuery> ParseRegions(string queryWithoutUnits, AutocompleteGeocoder.NormalizationLevel normalizationLevel)
		{
			var match = __generalRegex.Match(queryWithoutUnits);
			_queryStart = match.Groups["querystart"].Value;
			_regionString = match.Groups["regions"].Value;

			var regionParts = _regionString.Split(',');
			var regionsList = new List<SubQuery>();

			// Offsets assume exactly one space after each comma. In "12 main st, springfield, il",
			// regions starts at 10, so "springfield" gets 12 and "il" gets 12 + 11 + 2 = 25.
			var offset = match.Groups["regions"].Index + 2;
			for (var i = 0; i < regionParts.Length; i++)
			{
				var region = AutocompleteGeocoder.NormalizeQueryString(regionParts[i], normalizationLevel);
				// Parts that normalize to empty are skipped without advancing the offset.
				if (!string.IsNullOrEmpty(region))
				{
					regionsList.Add(new SubQuery { Query = region, Offset = offset });
					offset += region.Length + 2;
				}
			}

			return regionsList;
		}

		private List<ExclusionRegexMatch> ParseExclusionRegexes(string query, List<NormalizationProfile.ExclusionRegex> exclusionRegexes)
		{
			var exclusionMatches = new List<ExclusionRegexMatch>();

			foreach (var exclusionRegex in exclusionRegexes)
			{
				var matches = exclusionRegex.Regex.Matches(query);
				foreach (Match match in matches)
				{
					exclusionMatches.Add(new ExclusionRegexMatch
					{
						Index = match.Index,
						Length = match.Length,
						ExclusionRegex = exclusionRegex
					});
				}
			}

			return exclusionMatches;
		}

		private void ExtractPrimaryQueryPostCode()
		{
			// A lone region that is a prefix of the country's normalized name counts as the
			// country, so the leading part is still tried as a postcode.
			var regionIsCountry = RegionQueries.Count == 1 && CountryToString.ToNormalizedString(Country).StartsWith(RegionQueries[0].Query.ToLower(), StringComparison.Ordinal);
			var hasOtherRegions = RegionQueries.Count > 0 && !regionIsCountry;

			// The postcode is kept only when the postcoder matched something; otherwise the field
			// ends as null.
			if (!hasOtherRegions)
			{
				_primaryQueryPostCode = new PostCodeData(PrimaryQuery.Query, PrimaryQuery.Query, CurrentPostcoder, Country);
				if (!string.IsNullOrEmpty(_primaryQueryPostCode.MatchedPostCode))
				{
					return;
				}
			}

			_primaryQueryPostCode = null;
		}

		public override SubQuery PrimaryQuery
		{
			get
			{
				// This throws until ParseForCountry or the internal constructor sets nonzero
				// flags.
				if (!IsMileMarker && AddressFormatFlags == 0)
				{
					throw new InvalidOperationException("Cannot request PrimaryQuery before search country is set.");
				}

				return _primaryQuery;
			}
			protected set { _primaryQuery = value; }
		}

		public string FullQuery
		{
			get { return _originalQuery; }
		}

		public override PostCodeData PrimaryQueryPostcode
		{
			get
			{
				// Unlike PrimaryQuery, mile markers are not exempt, and ParseForCountry does not
				// set the flags for them.
				if (AddressFormatFlags == 0)
				{
					throw new InvalidOperationException("Cannot request PrimaryQueryPostCode before search country is set.");
				}

				return _primaryQueryPostCode;
			}
			protected set { _primaryQueryPostCode = value; }
		}

		internal static string ParseLastRegion(string query)
		{
			return _lastRegionRegex.Match(query).Groups["lastRegion"].Value;
		}

		public override bool IsPossibleRegionQuery
		{
			get { return !PossibleStreetNumbers.Exists(number => number.Index == 0); }
		}

		internal override LocationTrieSearchOperation.AllowedComponentChanges AllowedComponentChanges
		{
			get { return LocationTrieSearchOperation.AllowedComponentChanges.AllowImplicit; }
		}

		public override string LastRegion
		{
			get { return ParseLastRegion(FullQuery); }
		}

		public override int QueryLength
		{
			get { return FullQuery.Trim().Length; }
		}
	}
}
