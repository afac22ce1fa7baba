using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Normalization
{
	/// <summary>
	/// The address normalization rules of one country in a repository, as NormalizationProfileReader
	/// reads them: the postcode and cross-street patterns, the substitute sets (street types,
	/// affixes, region names...), the unit names and the exclusion patterns.
	/// </summary>
	[Unobfuscated]
	class NormalizationProfile
	{
		/// <summary>The kinds of address component a substitute set applies to.</summary>
		[Flags]
		internal enum SubstituteType
		{
			None = 0,
			StreetNamePrefix = 1 << 0,
			StreetTypeBefore = 1 << 1,
			StreetTypeAfter = 1 << 2,
			StreetNameSuffix = 1 << 3,
			StreetName = 1 << 4,
			RegionName = 1 << 5,
			Country = 1 << 6,
			FGCOnly = 1 << 7,
			StreetBasename = 1 << 8,
			/// <summary>Marks sets written by version 9 data, which the reader turns into StreetName.</summary>
			Version9HousenumberBug = 1 << 9,
			StreetsOrRegions = StreetNamePrefix | StreetTypeBefore | StreetTypeAfter | StreetNameSuffix | StreetName | StreetBasename | RegionName,
		}

		/// <summary>Where in a word a substitute may stand.</summary>
		internal enum WordPosition
		{
			WholeWord,
			Prefix,
			Suffix,
			Any,
		}

		/// <summary>Which words of an address component a substitute may stand in.</summary>
		internal enum ComponentPosition
		{
			NotRestricted,
			AnyWord,
			FirstWord,
			LastWord,
			AllWords,
		}

		/// <summary>One spelling in a substitute set.</summary>
		internal class SubstituteValue
		{
			public readonly string Value;
			/// <summary>An approximate spelling is offered but never taken as an exact match.</summary>
			public readonly bool IsApproximateMatch;

			public SubstituteValue(string value, bool isApproximate)
			{
				Value = value;
				IsApproximateMatch = isApproximate;
			}

			public override string ToString()
			{
				return Value;
			}
		}

		/// <summary>Spellings that may stand for each other.</summary>
		internal class SubstituteSet
		{
			public SubstituteType SubstituteTypes;

			/// <summary>The kind of query-graph node the set's substitutes make.</summary>
			public AddressQueryGraph.SubstituteType SubstituteType
			{
				get
				{
					var type = AddressQueryGraph.SubstituteType.None;
					if ((SubstituteTypes & (NormalizationProfile.SubstituteType.StreetsOrRegions & ~NormalizationProfile.SubstituteType.RegionName)) != 0)
						type |= AddressQueryGraph.SubstituteType.Street;
					if ((SubstituteTypes & (NormalizationProfile.SubstituteType.RegionName | NormalizationProfile.SubstituteType.Country)) != 0)
						type |= AddressQueryGraph.SubstituteType.Region;
					return type;
				}
			}
			/// <summary>A unidirectional set rewrites every value to PrimaryName only.</summary>
			public bool IsUnidirectional;
			public ushort RegionLevelMask;
			public string PrimaryName;
			public List<SubstituteValue> Values;
			public WordPosition WordPosition;
			public ComponentPosition ComponentPosition;
		}

		/// <summary>A pattern whose matches keep or split the query's tokens.</summary>
		internal class ExclusionRegex
		{
			[Flags]
			internal enum ExclusionFlags
			{
				None = 0,
				ForceTokenChange = 1,
				ForceComponentChange = 2,
			}

			public readonly Regex Regex;
			public readonly ExclusionFlags Flags;

			public ExclusionRegex(Regex regex, ExclusionFlags flags)
			{
				Regex = regex;
				Flags = flags;
			}

			public bool IsTokenChange { get { return (Flags & ExclusionFlags.ForceTokenChange) != 0; } }

			public bool IsComponentChange { get { return (Flags & ExclusionFlags.ForceComponentChange) != 0; } }
		}

		readonly List<SubstituteSet> _substituteSets = new List<SubstituteSet>();
		readonly Dictionary<UnitType, List<SubstituteValue>> _unitSubstitutions = new Dictionary<UnitType, List<SubstituteValue>>();
		readonly UnitFormat _unitFormat = new UnitFormat();
		readonly Dictionary<KeyValuePair<SubstituteType, WordPosition>, MemoryTrie<SubstituteSet>> _indexedSets =
			new Dictionary<KeyValuePair<SubstituteType, WordPosition>, MemoryTrie<SubstituteSet>>();
		SubstituteDetector _substituteDetector;
		AddressUnitDetector _addressUnitDetector;

		internal NormalizationProfile()
		{
		}

		/// <summary>The profile a reader has read; unitFormat is the country's way of writing units.</summary>
		internal NormalizationProfile(NormalizationProfileReader reader, UnitFormat unitFormat)
		{
			AddressFormatFlags = reader.AddressFormatFlags;
			PostcodeRegex = reader.PostCodeRegex;
			CrossStreetRegex = reader.CrossStreetRegex;
			_substituteSets = reader.SubstituteSets;
			_unitSubstitutions = reader.UnitSubstitutions;
			ExclusionRegexes = reader.ExclusionRegexes;
			_unitFormat = unitFormat;
		}

		internal AddressFormatFlags AddressFormatFlags { get; set; }

		/// <summary>Matches a whole postcode; its "prefix" group is the part the data indexes.</summary>
		internal Regex PostcodeRegex { get; set; }

		/// <summary>Match the starts of postcodes; empty when the country has none.</summary>
		internal Regex[] PostcodePrefixRegexes { get; set; } = new Regex[0];

		/// <summary>Matches the words that join two streets ("and", "&amp;"...).</summary>
		internal Regex CrossStreetRegex { get; set; }

		internal List<ExclusionRegex> ExclusionRegexes { get; set; } = new List<ExclusionRegex>();

		/// <summary>The region level of the country itself, above its subregions.</summary>
		internal int CountryRegionLevel
		{
			get { return -1; }
		}

		/// <summary>
		/// The bit of a region level in a substitute set's RegionLevelMask. The reader puts a
		/// country's subregion levels in the top bits of the low byte, the deepest lowest, so the
		/// first level (0) is bit 7 and the country (-1) bit 8; a level outside them has none.
		/// </summary>
		internal static ushort GetRegionLevelMask(int regionLevel)
		{
			return regionLevel >= -1 && regionLevel <= 7 ? (ushort)(1 << (7 - regionLevel)) : (ushort)0;
		}

		static readonly NormalizationProfile __defaultProfile = new NormalizationProfile
		{
			AddressFormatFlags = AddressFormatFlags.StreetNumFirst,
			PostcodeRegex = new Regex(string.Empty),
			CrossStreetRegex = new Regex(@"\s(&|and|@)\s", RegexOptions.IgnoreCase),
		};

		/// <summary>
		/// The profile for queries with no repository behind them: no substitutes, any postcode,
		/// "&amp;", "and" or "@" between cross streets.
		/// </summary>
		internal static NormalizationProfile GetDefaultNormalizationProfile()
		{
			return __defaultProfile;
		}

		internal SubstituteDetector SubstituteDetector
		{
			get { return _substituteDetector ?? (_substituteDetector = new SubstituteDetector(this)); }
		}

		internal AddressUnitDetector AddressUnitDetector
		{
			get { return _addressUnitDetector ?? (_addressUnitDetector = new AddressUnitDetector(_unitSubstitutions, _unitFormat)); }
		}

		/// <summary>The most words any value of a set of the given types has.</summary>
		internal int GetMaxWordCountOfType(SubstituteType type)
		{
			int max = 0;
			foreach (var set in _substituteSets)
			{
				if ((set.SubstituteTypes & type) == 0)
					continue;
				foreach (var value in set.Values)
					max = Math.Max(max, WordCount(value.Value));
				if (set.PrimaryName != null)
					max = Math.Max(max, WordCount(set.PrimaryName));
			}
			return max;
		}

		static int WordCount(string value)
		{
			return value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
		}

		/// <summary>
		/// The sets of the given types and word position, in a trie keyed by each of their
		/// spellings (the primary name of a unidirectional set included). Built once per pair.
		/// </summary>
		internal ITrie<SubstituteSet> GetIndexedSubstituteSetsOfTypeAndWordPosition(SubstituteType type, WordPosition wordPosition)
		{
			var key = new KeyValuePair<SubstituteType, WordPosition>(type, wordPosition);
			lock (_indexedSets)
			{
				MemoryTrie<SubstituteSet> trie;
				if (!_indexedSets.TryGetValue(key, out trie))
				{
					trie = new MemoryTrie<SubstituteSet>();
					foreach (var set in _substituteSets)
					{
						if ((set.SubstituteTypes & type) == 0 || set.WordPosition != wordPosition)
							continue;
						foreach (var value in set.Values)
							trie.Insert(value.Value, set);
						if (set.PrimaryName != null)
							trie.Insert(set.PrimaryName, set);
					}
					_indexedSets[key] = trie;
				}
				return trie;
			}
		}
	}
}
