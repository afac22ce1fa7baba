using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal.GeoCoderDesktop;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Internal
{
	/// <summary>
	/// The local geocoder's link to the native street search: parsing addresses into search
	/// records, running them against the map data and turning the records found into results.
	/// </summary>
	internal class GeoCoderIntDesktop : IGeoCoderIntDesktop
	{
		static readonly GeoCoderIntDesktop __instance = new GeoCoderIntDesktop();

		internal static GeoCoderIntDesktop Instance
		{
			get { return __instance; }
		}

		static readonly Regex __leadingNumber = new Regex(@"^(?<number>[0-9]+)[a-z]?\b[\s,]*(?<rest>.*)$", RegexOptions.Compiled);
		static readonly Regex __trailingPostcode = new Regex(@"^(?<rest>.*?)[\s,]*\b(?<postcode>[0-9]{5}(-[0-9]{4})?)$", RegexOptions.Compiled);
		static readonly char[] __wordBreaks = { ' ', '\t' };

		// The share each part of an address has in a result's confidence.
		const float NameWeight = 40, NumberWeight = 20, TypeWeight = 10, AffixWeight = 5, CityWeight = 15, RegionWeight = 5, PostcodeWeight = 10;

		/// <summary>Searches the map data files for the query record (a SearchFunc).</summary>
		internal static gb_geocode_addr[] SearchDatabase(SEARCH_TYPE type, Geocoding.GeocoderAllocator allocator,
			int[] files, gb_geocode_addr query, RequestContext.Token cancelToken)
		{
			if (cancelToken != null && cancelToken.Cancelled)
				return new gb_geocode_addr[0];
			unsafe
			{
				fixed (int* searchFiles = files)
				{
					gb_geocode_addr* found = null;
					int count = GeoCoderInterop.GeoBaseGeocode(allocator.Native, ref query, searchFiles, &found, type, 0, IntPtr.Zero);
					var results = new gb_geocode_addr[count];
					for (int i = 0; i < count; i++)
						results[i] = found[i];
					return results;
				}
			}
		}

		/// <summary>
		/// The search record for a parsed address: the street name from its parts, with where its
		/// base name and affixes lie; the strings are unmanaged copies.
		/// </summary>
		internal static gb_geocode_addr SamToGeocode(StreetAddressMatch sam)
		{
			var street = new StringBuilder();
			var parsing = new MoreNameInformation();
			int basenameLoc = 0, basenameLen = 0;
			foreach (var part in new[] { "prefix", "bf", "name", "af", "suffix" })
			{
				string text = part == "prefix" ? sam.prefix : part == "bf" ? sam.bf_type : part == "name" ? sam.name : part == "af" ? sam.af_type : sam.suffix;
				if (string.IsNullOrEmpty(text))
					continue;
				if (street.Length > 0)
					street.Append(' ');
				var span = new PosLenPair
				{
					pos = (byte)Math.Min(255, Encoding.UTF8.GetByteCount(street.ToString())),
					len = (byte)Math.Min(255, Encoding.UTF8.GetByteCount(text)),
				};
				street.Append(text);
				switch (part)
				{
					case "prefix": parsing.prefix = span; break;
					case "bf": parsing.typBef = span; break;
					case "name": basenameLoc = span.pos; basenameLen = span.len; break;
					case "af": parsing.typAft = span; break;
					default: parsing.suffix = span; break;
				}
			}

			return new gb_geocode_addr
			{
				file_no = sam.fileNo > 0 ? sam.fileNo : -1,
				number = sam.number > 0 ? sam.number : 0,
				street = street.Length > 0 ? StringUtil.StringToHGlobalUTF8(street.ToString()) : IntPtr.Zero,
				parsing = parsing,
				basenameLoc = basenameLoc,
				basenameLen = basenameLen,
				hasNameInfo = basenameLen > 0 ? 1 : 0,
				city = NativeOrZero(sam.city),
				state = NativeOrZero(sam.region),
				post_code = NativeOrZero(sam.postcode),
			};
		}

		static IntPtr NativeOrZero(string text)
		{
			return string.IsNullOrEmpty(text) ? IntPtr.Zero : StringUtil.StringToHGlobalUTF8(text);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery)
		{
			return GeoCode(getquery, SearchDatabase, null);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery, RequestContext.Token cancelToken)
		{
			return GeoCode(getquery, SearchDatabase, cancelToken);
		}

		public GeocodeAddress[] GeoCode(QueryProvider getquery, SearchFunc searcher)
		{
			return GeoCode(getquery, searcher, null);
		}

		/// <summary>
		/// Runs each search record of the query: a street in its postcode or city, else anywhere;
		/// without a street, the city, postcode or state. Each record found becomes a result
		/// scored against what the query asked for.
		/// </summary>
		public GeocodeAddress[] GeoCode(QueryProvider getquery, SearchFunc searcher, RequestContext.Token cancelToken)
		{
			gb_geocode_addr[] addrs;
			StreetAddressMatch[] sams;
			IGeoCoder coder;
			int[] files;
			Country country;
			getquery(out addrs, out sams, out coder, out files, out country);

			var results = new List<GeocodeAddress>();
			using (var allocator = new Geocoding.GeocoderAllocator())
			{
				for (int i = 0; i < addrs.Length && i < sams.Length; i++)
				{
					if (cancelToken != null && cancelToken.Cancelled)
						break;
					var query = new SAMandAddress { Sam = sams[i], Addr = addrs[i] };
					if (query.Addr.country == 0)
						query.Addr.country = (int)country;
					foreach (var found in Search(query, searcher, allocator, files, cancelToken))
						results.Add(ToResult(found, query.Sam, coder, country));
				}
			}
			return results.ToArray();
		}

		/// <summary>The records of one query: the narrowest search that finds anything.</summary>
		static gb_geocode_addr[] Search(SAMandAddress query, SearchFunc searcher, Geocoding.GeocoderAllocator allocator,
			int[] files, RequestContext.Token cancelToken)
		{
			var sam = query.Sam;
			bool hasNumber = sam.number > 0;
			var types = new List<SEARCH_TYPE>();
			if (!string.IsNullOrEmpty(sam.name))
			{
				if (!string.IsNullOrEmpty(sam.postcode))
					types.Add(hasNumber ? SEARCH_TYPE.ZIP : SEARCH_TYPE.ZIP_NONUM);
				if (!string.IsNullOrEmpty(sam.city))
					types.Add(hasNumber ? SEARCH_TYPE.CITY : SEARCH_TYPE.CITY_NONUM);
				types.Add(hasNumber ? SEARCH_TYPE.STREET : SEARCH_TYPE.STREET_NONUM);
			}
			else if (!string.IsNullOrEmpty(sam.city))
				types.Add(SEARCH_TYPE.CITY_NONUM);
			else if (!string.IsNullOrEmpty(sam.postcode))
				types.Add(SEARCH_TYPE.ZIP_NONUM);
			else if (!string.IsNullOrEmpty(sam.region))
				types.Add(SEARCH_TYPE.STATE);

			foreach (var type in types)
			{
				var found = searcher(type, allocator, files, query.Addr, cancelToken);
				if (found.Length > 0)
				{
					sam.found_by = type;
					return found;
				}
			}
			return new gb_geocode_addr[0];
		}

		/// <summary>A record found as an address: its fields, where it is and the numbers it has.</summary>
		internal static GeocodeAddress ToAddress(gb_geocode_addr found, IGeoCoder coder)
		{
			var result = coder != null ? coder.CreateAddress(found) : new HMMGeocodeAddress(found);
			result.Location = LatLon.FromXY(found.lon, found.lat);
			result.Intersection = LatLon.FromXY(found.intersect_lon, found.intersect_lat);
			result.Number = found.number > 0 ? found.number : -1;
			result.MinNumber = found.min_number;
			result.MaxNumber = found.max_number;
			result.MatchType = (GeoCodeMatch)found.match_type;
			if (found.hasBounds != 0)
				result.BoundingBox = new BoundingBox
				{
					P1 = LatLon.FromXY(found.boundsLeft, found.boundsBottom),
					P2 = LatLon.FromXY(found.boundsRight, found.boundsTop),
				};
			return result;
		}

		/// <summary>A record found as a result, with its confidence against the query.</summary>
		static GeocodeAddress ToResult(gb_geocode_addr found, StreetAddressMatch sam, IGeoCoder coder, Country country)
		{
			var result = ToAddress(found, coder);

			float asked = 0, matched = 0, absent = 0;
			var street = Instance.SplitStreetName(StringUtil.Normalize(result.Street ?? string.Empty), false, true, country).StreetAddressMatches[0];
			Score(sam.name, street.name, NameWeight, ref asked, ref matched, ref absent);
			if (sam.number > 0 || result.Number > 0)
				Score(sam.number > 0 ? sam.number.ToString() : null, result.Number > 0 ? result.Number.ToString() : string.Empty, NumberWeight, ref asked, ref matched, ref absent);
			ScoreType(sam.af_type, street.af_type, TypeWeight, NormalizationProfile.SubstituteType.StreetTypeAfter, country, ref asked, ref matched, ref absent);
			ScoreType(sam.bf_type, street.bf_type, TypeWeight, NormalizationProfile.SubstituteType.StreetTypeBefore, country, ref asked, ref matched, ref absent);
			ScoreType(sam.prefix, street.prefix, AffixWeight, NormalizationProfile.SubstituteType.StreetNamePrefix, country, ref asked, ref matched, ref absent);
			ScoreType(sam.suffix, street.suffix, AffixWeight, NormalizationProfile.SubstituteType.StreetNameSuffix, country, ref asked, ref matched, ref absent);
			Score(sam.city, StringUtil.Normalize(result.City ?? string.Empty), CityWeight, ref asked, ref matched, ref absent);
			Score(ShortState(sam.region, country), ShortState(result.Region, country), RegionWeight, ref asked, ref matched, ref absent);
			Score(sam.postcode, StringUtil.Normalize(result.PostalCode ?? string.Empty), PostcodeWeight, ref asked, ref matched, ref absent);

			// A part the query left out counts half; the confidence ignoring absent parts leaves it out.
			result.Confidence = asked + absent > 0 ? (matched + absent / 2) / (asked + absent) : 0;
			result.ConfidenceIgnoringAbsentParts = asked > 0 ? matched / asked : 0;
			return result;
		}

		/// <summary>Adds a part: asked and matched when the query has it, absent when only the result has it.</summary>
		static void Score(string wanted, string found, float weight, ref float asked, ref float matched, ref float absent)
		{
			if (string.IsNullOrEmpty(wanted))
			{
				if (!string.IsNullOrEmpty(found))
					absent += weight;
				return;
			}
			asked += weight;
			if (string.Equals(Plain(wanted), Plain(found), StringComparison.Ordinal))
				matched += weight;
		}

		/// <summary>A street type or affix, which matches any spelling of the same substitute set.</summary>
		static void ScoreType(string wanted, string found, float weight, NormalizationProfile.SubstituteType type, Country country,
			ref float asked, ref float matched, ref float absent)
		{
			switch (CompareType(wanted, found, type, country))
			{
				case TypeCompareResult.Match:
					asked += weight;
					matched += weight;
					break;
				case TypeCompareResult.DoNotMatch:
					asked += weight;
					break;
				default:
					if (!string.IsNullOrEmpty(found))
						absent += weight;
					break;
			}
		}

		static TypeCompareResult CompareType(string wanted, string found, NormalizationProfile.SubstituteType type, Country country)
		{
			if (string.IsNullOrEmpty(wanted))
				return TypeCompareResult.Absent;
			if (Plain(wanted) == Plain(found ?? string.Empty))
				return TypeCompareResult.Match;
			var set = FindSet(wanted, type, country);
			return set != null && !string.IsNullOrEmpty(found) && Spellings(set).Contains(Plain(found))
				? TypeCompareResult.Match
				: TypeCompareResult.DoNotMatch;
		}

		static string Plain(string text)
		{
			return string.Join(" ", StringUtil.Normalize(text ?? string.Empty).Split(new[] { ' ', ',', '.', '-', '\'' }, StringSplitOptions.RemoveEmptyEntries));
		}

		static string ShortState(string region, Country country)
		{
			return string.IsNullOrEmpty(region) ? region : Plain(GeoCoderInt.ShortenState(region, country));
		}

		/// <summary>
		/// The current repository's normalization profile for the country (any country it holds
		/// for Country.Unknown); null when it has none.
		/// </summary>
		internal static NormalizationProfile FindProfile(Country country)
		{
			var repository = Repository.CurrentThreadRepository as LocalRepository;
			if (repository == null)
				return null;
			foreach (var held in country == Country.Unknown ? repository.Countries : new[] { country })
			{
				foreach (var simple in repository.GetRepositoriesForCountry(held))
				{
					try
					{
						return simple.GetNormalizationProfile(held);
					}
					catch (DataProblemException)
					{
					}
				}
			}
			return null;
		}

		/// <summary>The substitute set of the given kind that spells the word; null when none does.</summary>
		internal static NormalizationProfile.SubstituteSet FindSet(string words, NormalizationProfile.SubstituteType type, Country country)
		{
			var profile = FindProfile(country);
			if (profile == null || string.IsNullOrEmpty(words))
				return null;
			string plain = Plain(words);
			var sets = profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(type, NormalizationProfile.WordPosition.WholeWord);
			foreach (var hit in sets.Find(plain, 0, MathUtil.EditDistanceOptions.AllowTranspositions, MathUtil.IncrementalEditDistanceOptions.None, false, false))
			{
				if (hit.MatchedKey == plain)
					return hit.Result;
			}
			return null;
		}

		static List<string> Spellings(NormalizationProfile.SubstituteSet set)
		{
			var spellings = set.Values.ConvertAll(value => value.Value);
			if (set.PrimaryName != null)
				spellings.Add(set.PrimaryName);
			return spellings;
		}

		/// <summary>
		/// Parses a one-line address of the USA form "number street, city, state postcode": the
		/// postcode and state from the end, the city before them, the street first. A single part
		/// may be a street or a city, and gives one search record for each.
		/// </summary>
		public gb_geocode_addr[] Prepare(string address, out StreetAddressMatch[] matches, Country country, bool noStreet, int[] searchArray)
		{
			var parts = new List<string>(Array.ConvertAll(StringUtil.Normalize(address ?? string.Empty).Split(','), part => part.Trim()));
			parts.RemoveAll(string.IsNullOrEmpty);
			if (parts.Count > 1 && IsCountry(parts[parts.Count - 1], country))
				parts.RemoveAt(parts.Count - 1);

			var place = new PrepAddress { Street = string.Empty, City = string.Empty, State = string.Empty };
			string postcode = string.Empty;
			if (parts.Count > 0)
			{
				var last = __trailingPostcode.Match(parts[parts.Count - 1]);
				if (last.Success)
				{
					postcode = last.Groups["postcode"].Value;
					int.TryParse(postcode.Substring(0, 5), out place.Zip);
					parts[parts.Count - 1] = last.Groups["rest"].Value.Trim();
				}
			}
			if (parts.Count > 1 || (parts.Count == 1 && postcode != string.Empty))
			{
				string lastPart = parts[parts.Count - 1];
				string rest;
				place.State = TrailingState(lastPart, country, out rest);
				parts[parts.Count - 1] = rest;
			}
			parts.RemoveAll(string.IsNullOrEmpty);

			var found = new List<StreetAddressMatch>();
			if (parts.Count >= 2)
			{
				place.Street = parts[0];
				place.City = string.Join(", ", parts.GetRange(1, parts.Count - 1).ToArray());
			}
			else if (parts.Count == 1)
			{
				if (__leadingNumber.IsMatch(parts[0]) || noStreet)
					place.Street = noStreet ? string.Empty : parts[0];
				else
				{
					// One part without a number: a city, or a street.
					found.Add(new StreetAddressMatch { city = parts[0] });
					place.Street = parts[0];
				}
				if (noStreet)
					place.City = parts[0];
			}

			if (!noStreet && place.Street != string.Empty)
				found.InsertRange(0, SplitStreetName(place.Street, false, false, country).StreetAddressMatches);
			else if (found.Count == 0)
				found.Add(new StreetAddressMatch());

			foreach (var match in found)
			{
				if (string.IsNullOrEmpty(match.city))
					match.city = place.City;
				match.region = place.State;
				match.postcode = postcode;
				match.original_name = address;
				match.original_number = match.number;
			}
			matches = found.ToArray();
			var records = Array.ConvertAll(matches, SamToGeocode);
			for (int i = 0; i < records.Length; i++)
				records[i].country = (int)country;
			return records;
		}

		static bool IsCountry(string text, Country country)
		{
			return Plain(text) == CountryToString.ToNormalizedString(country)
				|| FindSet(text, NormalizationProfile.SubstituteType.Country, country) != null;
		}

		/// <summary>The state that ends the text (a two-letter code or a name the profile knows), and the text before it.</summary>
		static string TrailingState(string text, Country country, out string rest)
		{
			var words = text.Split(__wordBreaks, StringSplitOptions.RemoveEmptyEntries);
			for (int count = Math.Min(3, words.Length); count >= 1; count--)
			{
				string candidate = string.Join(" ", words, words.Length - count, count);
				if ((count == 1 && candidate.Length == 2 && char.IsLetter(candidate[0]) && char.IsLetter(candidate[1]))
					|| FindSet(candidate, NormalizationProfile.SubstituteType.RegionName, country) != null)
				{
					rest = string.Join(" ", words, 0, words.Length - count);
					return candidate;
				}
			}
			rest = text;
			return string.Empty;
		}

		/// <summary>
		/// Splits a street into its number, prefix, type before, base name, type after and suffix,
		/// by the country's normalization profile. need_rest: the street ends at the first comma and
		/// the rest is given back; allowNumber: a lone number is a street name.
		/// </summary>
		public StreetParseResult SplitStreetName(string address, bool need_rest, bool allowNumber, Country country)
		{
			string text = StringUtil.Normalize(address ?? string.Empty).Trim();
			string rest = string.Empty;
			int comma = text.IndexOf(',');
			if (need_rest && comma >= 0)
			{
				rest = text.Substring(comma + 1).Trim();
				text = text.Substring(0, comma).Trim();
			}

			var match = new StreetAddressMatch
			{
				prefix = string.Empty, bf_type = string.Empty, name = string.Empty, af_type = string.Empty, suffix = string.Empty,
				city = string.Empty, region = string.Empty, postcode = string.Empty, probably_street = true,
			};
			var numbered = __leadingNumber.Match(text);
			if (numbered.Success && (numbered.Groups["rest"].Value.Trim() != string.Empty || !allowNumber))
			{
				int number;
				if (int.TryParse(numbered.Groups["number"].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
					match.number = number;
				text = numbered.Groups["rest"].Value;
			}

			var words = new List<string>(text.Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries));
			// The affixes and types stand outside the base name, which keeps at least one word.
			match.suffix = TakeWord(words, false, NormalizationProfile.SubstituteType.StreetNameSuffix, country);
			match.af_type = TakeWord(words, false, NormalizationProfile.SubstituteType.StreetTypeAfter, country);
			match.prefix = TakeWord(words, true, NormalizationProfile.SubstituteType.StreetNamePrefix, country);
			match.bf_type = TakeWord(words, true, NormalizationProfile.SubstituteType.StreetTypeBefore, country);
			match.name = string.Join(" ", words.ToArray());

			return new StreetParseResult
			{
				StreetAddressMatches = new[] { match },
				AddressPartFollowingStreet = rest,
			};
		}

		/// <summary>The first or last word when it is of the kind and other words remain; else empty.</summary>
		static string TakeWord(List<string> words, bool first, NormalizationProfile.SubstituteType type, Country country)
		{
			if (words.Count < 2)
				return string.Empty;
			int index = first ? 0 : words.Count - 1;
			if (FindSet(words[index], type, country) == null)
				return string.Empty;
			string word = words[index];
			words.RemoveAt(index);
			return word;
		}

		gb_geocode_addr IGeoCoderIntDesktop.SamToGeocode(StreetAddressMatch sam)
		{
			return SamToGeocode(sam);
		}

		/// <summary>
		/// Adds the same crossing the other way round: the cross street searched for, with the
		/// street as its cross street, as a backup match.
		/// </summary>
		public void AddBackupCrossMatches(StreetAddressMatch match, Country country, List<StreetAddressMatch> matches, List<gb_geocode_addr> addrs)
		{
			if (match.cross_street == null)
				return;
			var street = new StreetAddressMatch(match) { cross_street = null };
			foreach (var cross in match.cross_street)
			{
				if (cross == null || string.IsNullOrEmpty(cross.name))
					continue;
				var backup = new StreetAddressMatch(cross)
				{
					city = match.city,
					region = match.region,
					postcode = match.postcode,
					cross_street = new[] { street },
					backup = true,
				};
				var addr = SamToGeocode(backup);
				addr.country = (int)country;
				matches.Add(backup);
				addrs.Add(addr);
			}
		}
	}

	/// <summary>
	/// State and region names in their short and long forms ("CO", "Colorado"), as the current
	/// repository's normalization profile spells them; a name it does not know stays as it is.
	/// </summary>
	internal static class GeoCoderInt
	{
		public static string ShortenState(string region, Country country)
		{
			var set = GeoCoderIntDesktop.FindSet(region, NormalizationProfile.SubstituteType.RegionName, country);
			if (set == null)
				return region;
			var spellings = set.Values.ConvertAll(value => value.Value);
			spellings.Sort((a, b) => a.Length.CompareTo(b.Length));
			return spellings[0].ToUpperInvariant();
		}

		public static string LengthenState(string region, Country country)
		{
			var set = GeoCoderIntDesktop.FindSet(region, NormalizationProfile.SubstituteType.RegionName, country);
			if (set == null)
				return region;
			var spellings = set.Values.ConvertAll(value => value.Value);
			spellings.Sort((a, b) => b.Length.CompareTo(a.Length));
			return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(spellings[0]);
		}
	}
}
