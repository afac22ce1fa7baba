/*
 * An abstract base describes a geocoder query split into candidate parts: primary queries, street
 * numbers, units, cross streets, region queries, postcodes and exclusion matches. It also holds
 * the country, repository, postcoder and address format used to read them. Subclasses fill these
 * in through ParseForCountry and supply the primary query, region and postcode views. Shared
 * helpers find street-number candidates by splitting a primary query at spaces and commas,
 * stripping a unit prefix, and testing each piece as a simple number, a hyphenated range or a
 * number the repository knows. PostCodeData resolves a postcode through the postcoder to a matched
 * code and a centroid.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.PointAddressData;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Geocoding{
    internal abstract class TokenizedQuery
    {
        /// <summary>
        /// Matches a unit and a number joined by a slash, such as "4b/17a". The unit part may be
        /// empty, and the match is not anchored to the start of the token.
        /// </summary>
        private static readonly Regex __unitRegex = new Regex("(?<unit>[a-z0-9]*)/(?<number>\\d+[a-z]*)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        protected AutocompleteGeocoder.ExcludedResults _excludedResultTypes;
        /// <summary>
        /// A value of -1 means the query is not a mile marker; see IsMileMarker.
        /// </summary>
        public double MileMarkerDistance = -1d;

        public AutocompleteGeocoder.ResultType TypeDescriptor
        {
            // Always None in this class.
            get { return AutocompleteGeocoder.ResultType.None; }
        }
        public Country Country{get;protected set;}
        public LocalRepository CurrentRepository{get;protected set;}
        public AddressFormatFlags AddressFormatFlags{get;protected set;}
        public AddressQueryGraph QueryGraph{get;protected set;}
        public bool IsPrefix{get;protected set;}
        public Postcoder CurrentPostcoder{get;protected set;}
        public bool SupportsPostcodePrefixMatching
        {
            get { return CurrentPostcoder != null && CurrentPostcoder.SupportsPostCodePrefixMatching; }
        }
        public List<AddressUnitDetector.AddressUnitMatch> PossibleUnits{get;protected set;}
        public List<SubQuery> PossiblePrimaryQueries{get;protected set;}
        public List<CrossStreetMatch> CrossStreets{get;protected set;}
        public List<StreetNumberMatch> PossibleStreetNumbers{get;protected set;}
        public List<SubQuery> RegionQueries{get;protected set;}
        public List<SubQuery> PossiblePostcodes{get;protected set;}
        public List<ExclusionRegexMatch> ExclusionRegexMatches{get;protected set;}
        public abstract bool IsPossibleRegionQuery{get;}
        public bool IsMileMarker
        {
            get { return MileMarkerDistance != -1d; }
        }
        public abstract int QueryLength{get;}
        public int PrimaryQueryLength
        {
            get
            {
                if (PrimaryQuery == null)
                {
                    return 0;
                }
                return PrimaryQuery.Query.Length;
            }
        }
        public abstract SubQuery PrimaryQuery{get;protected set;}
        public abstract string LastRegion{get;}
        internal abstract LocationTrieSearchOperation.AllowedComponentChanges AllowedComponentChanges{get;}
        public abstract PostCodeData PrimaryQueryPostcode{get;protected set;}

        public TokenizedQuery()
        {
            PossibleUnits = new List<AddressUnitDetector.AddressUnitMatch>();
            PossiblePrimaryQueries = new List<SubQuery>();
            CrossStreets = new List<CrossStreetMatch>();
            RegionQueries = new List<SubQuery>();
            PossiblePostcodes = new List<SubQuery>();
            ExclusionRegexMatches = new List<ExclusionRegexMatch>();
        }

        /// <summary>
        /// A shallow copy: the lists, query graph, repository and postcoder are shared with other,
        /// so changing a list's contents through the copy changes it for both. PrimaryQuery and
        /// PrimaryQueryPostcode are set through the subclass's setters.
        /// </summary>
        public TokenizedQuery(TokenizedQuery other)
        {
            MileMarkerDistance = other.MileMarkerDistance;
            _excludedResultTypes = other._excludedResultTypes;
            Country = other.Country;
            CurrentRepository = other.CurrentRepository;
            AddressFormatFlags = other.AddressFormatFlags;
            QueryGraph = other.QueryGraph;
            IsPrefix = other.IsPrefix;
            CurrentPostcoder = other.CurrentPostcoder;
            PossibleUnits = other.PossibleUnits;
            PossiblePrimaryQueries = other.PossiblePrimaryQueries;
            CrossStreets = other.CrossStreets;
            RegionQueries = other.RegionQueries;
            PossiblePostcodes = other.PossiblePostcodes;
            ExclusionRegexMatches = other.ExclusionRegexMatches;
            PrimaryQuery = other.PrimaryQuery;
            PossibleStreetNumbers = other.PossibleStreetNumbers;
            PrimaryQueryPostcode = other.PrimaryQueryPostcode;
        }

        /// <summary>
        /// The postcode is taken as already matched. No validation runs, only the prefix split and
        /// the centroid lookup.
        /// </summary>
        public PostCodeData CreatePostCodeData(string postCodeQuery, string matchedPostCode)
        {
            return new PostCodeData(postCodeQuery, matchedPostCode, CurrentPostcoder);
        }
        public abstract TokenizedQuery Copy();
        public abstract void ParseForCountry(LocalRepository repo, Country country, uint? fileNo, NormalizationProfile normalizationProfile);

        /// <summary>
        /// Collects every match whose "first" group is non-empty. When the regex finds exactly one
        /// match with a successful "split" group, the split text is overwritten with the same
        /// number of 'a' characters and the regex runs again. This keeps indices valid against the
        /// original query while later matches are searched. The loop ends on zero or several
        /// matches, or when there is no split. Example: a split of length 3 at index 5 turns
        /// characters 5 to 7 into "aaa".
        /// </summary>
        internal static List<CrossStreetMatch> ParseCrossStreetMatches(string query, Regex regex)
        {
            List<CrossStreetMatch> crossStreets = new List<CrossStreetMatch>();
            MatchCollection matches = regex.Matches(query);
            while (true)
            {
                foreach (Match match in matches)
                {
                    Group first = match.Groups["first"];
                    if (first.Length > 0)
                    {
                        crossStreets.Add(new CrossStreetMatch
                        {
                            Index = match.Index,
                            Length = match.Length,
                            FirstStreetIndex = first.Index,
                            FirstStreetLength = first.Length
                        });
                    }
                }
                if (matches.Count != 1)
                {
                    break;
                }
                Group split = matches[0].Groups["split"];
                if (split == null || !split.Success)
                {
                    break;
                }
                string replacement = new string('a', split.Length);
                query = query.Substring(0, split.Index) + replacement + query.Substring(split.Index + split.Length);
                matches = regex.Matches(query);
            }
            return crossStreets;
        }

        /// <summary>
        /// A file number selects the postcoder for that file; without one, the postcoder is built
        /// from the country alone.
        /// </summary>
        protected virtual void CreatePostcoder(uint? fileNo, Country country)
        {
            CurrentPostcoder = fileNo.HasValue ? new Postcoder((int)fileNo.Value, country) : new Postcoder(country);
        }

        /// <summary>
        /// Mile-marker queries get an empty list. When the format puts the street number first, the
        /// last token is skipped; otherwise the first token is skipped. Unless commas are allowed,
        /// a token is rejected when a comma sits on its street side. A token with a unit prefix
        /// yields up to two candidates: the whole token, then the number part at its own index.
        /// </summary>
        protected List<StreetNumberMatch> ParsePossibleStreetNumbers(string primaryQuery)
        {
            List<StreetNumberMatch> matches = new List<StreetNumberMatch>();
            if (!IsMileMarker)
            {
                bool allowCommas = (AddressFormatFlags & AddressFormatFlags.AllowStreetNumberComma) != 0;
                bool numberFirst = (AddressFormatFlags & AddressFormatFlags.StreetNumFirst) != 0;
                foreach (PossibleNumberToken token in GetTokens(primaryQuery))
                {
                    if (numberFirst && token.IsLast)
                    {
                        continue;
                    }
                    if (!numberFirst && token.IsFirst)
                    {
                        continue;
                    }
                    if (!allowCommas && (numberFirst ? token.HasCommaAfter : token.HasCommaBefore))
                    {
                        continue;
                    }
                    string tokenText = primaryQuery.Substring(token.Index, token.Length);
                    int unitOffset;
                    string withoutUnits = RemoveUnits(tokenText, out unitOffset);
                    // Example: token "3/12" at index 0 gives unitOffset 2, so "3/12" is tried at
                    // index 0 and "12" at index 2.
                    if (unitOffset > 0)
                    {
                        StreetNumberMatch fullMatch = GetNumbersFromToken(tokenText, token.Index);
                        if (fullMatch != null)
                        {
                            matches.Add(fullMatch);
                        }
                    }
                    StreetNumberMatch match = GetNumbersFromToken(withoutUnits, token.Index + unitOffset);
                    if (match != null)
                    {
                        matches.Add(match);
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Splits on spaces and commas and yields each non-empty run with its start and length.
        /// Example: "12 Main St" yields (0,2) marked first, (3,4), and (8,2) marked last. Runs of
        /// separators yield nothing.
        /// </summary>
        private IEnumerable<PossibleNumberToken> GetTokens(string query)
        {
            int startIndex = 0;
            int length = 0;
            for (int charIndex = 0; charIndex < query.Length; charIndex++)
            {
                bool isLast = charIndex + 1 == query.Length;
                // Looks one character ahead so that a token is emitted on its own last character,
                // before the loop reaches the separator.
                bool endsToken = isLast || IsCharSeparator(query[charIndex + 1]);
                if (IsCharSeparator(query[charIndex]))
                {
                    length = 0;
                    startIndex = charIndex + 1;
                }
                else
                {
                    length++;
                }
                if (endsToken && length > 0)
                {
                    yield return new PossibleNumberToken
                    {
                        Index = startIndex,
                        Length = length,
                        HasCommaBefore = HasCommaBefore(query, startIndex),
                        HasCommaAfter = HasCommaAfter(query, startIndex, length),
                        IsFirst = charIndex + 1 - length == 0,
                        IsLast = isLast
                    };
                }
            }
        }

        private bool IsCharSeparator(char character)
        {
            return character == ',' || character == ' ';
        }

        /// <summary>
        /// Looks two characters back, which matches a comma followed by one separator. In "Main St,
        /// 12", the token starts at 9 and the comma is at 7.
        /// </summary>
        private bool HasCommaBefore(string originalQuery, int tokenStart)
        {
            return tokenStart >= 2 && originalQuery[tokenStart - 2] == ',';
        }

        /// <summary>
        /// Checks the character right after the token, as in "12, Main".
        /// </summary>
        private bool HasCommaAfter(string originalQuery, int tokenStart, int tokenLength)
        {
            int tokenEnd = tokenStart + tokenLength;
            return tokenEnd < originalQuery.Length && originalQuery[tokenEnd] == ',';
        }

        /// <summary>
        /// offset is the index of the number group within the token, or 0 when no unit is found.
        /// Example: "4b/17a" returns "17a" with offset 3.
        /// </summary>
        private string RemoveUnits(string token, out int offset)
        {
            Match match = __unitRegex.Match(token);
            if (match.Success)
            {
                offset = match.Groups["number"].Index;
                return token.Substring(offset);
            }
            offset = 0;
            return token;
        }

        /// <summary>
        /// Tries three readings of the token. A simple street number is returned at once,
        /// lowercased. A hyphenated token whose first and last parts are simple numbers, such as
        /// "12-14", uses its first part as the number and the whole token for display. A normalized
        /// form the repository accepts as a possible street number overrides the number and keeps
        /// the lowercased token for display; this check needs a non-zero native handle. Returns
        /// null when no reading applies.
        /// </summary>
        protected StreetNumberMatch GetNumbersFromToken(string token, int index)
        {
            StreetNumberMatch match = new StreetNumberMatch { Index = index, Length = token.Length };
            if (SubStreetInfo.IsSimpleStreetNumber(token))
            {
                match.StreetNumberInfo = new SubStreetInfo { StreetNumber = token.ToLower(), DisplayStreetNumber = token.ToLower() };
                return match;
            }
            if (token.IndexOf('-') != -1)
            {
                string[] parts = token.Split(new char[] { '-' });
                string firstPart = parts[0];
                string lastPart = ArrayUtils.LastOrNull<string>(parts);
                if (SubStreetInfo.IsSimpleStreetNumber(firstPart) && SubStreetInfo.IsSimpleStreetNumber(lastPart))
                {
                    match.StreetNumberInfo = new SubStreetInfo { StreetNumber = firstPart.ToLower(), DisplayStreetNumber = token.ToLower() };
                }
            }
            string normalizedToken = AutocompleteGeocoder.NormalizeQueryString(token, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization);
            if (CurrentRepository != null && CurrentRepository.Native != IntPtr.Zero && BinaryPointAddressData.IsPossibleStreetNumber(CurrentRepository, normalizedToken))
            {
                if (match.StreetNumberInfo == null)
                {
                    match.StreetNumberInfo = new SubStreetInfo();
                }
                match.StreetNumberInfo.StreetNumber = normalizedToken;
                match.StreetNumberInfo.DisplayStreetNumber = token.ToLower();
            }
            if (match.StreetNumberInfo == null)
            {
                return null;
            }
            return match;
        }

        private class PossibleNumberToken
        {
            public int Index;
            public int Length;
            public bool HasCommaBefore;
            public bool HasCommaAfter;
            public bool IsFirst;
            public bool IsLast;
        }
        internal class CrossStreetMatch
        {
            public int Index;
            public int Length;
            public int FirstStreetIndex;
            public int FirstStreetLength;
        }
        internal class ExclusionRegexMatch
        {
            public NormalizationProfile.ExclusionRegex ExclusionRegex;
            public int Index;
            public int Length;
        }
        internal class SubQuery
        {
            public string Query;
            public int Offset;
        }
        internal class StreetNumberMatch
        {
            public SubStreetInfo StreetNumberInfo;
            public int Index;
            public int Length;
        }
        /// <summary>
        /// One postcode reading: the text from the query, the postcode it matched, its short prefix
        /// form and a centroid. Empty strings and LatLon.Empty mean nothing matched.
        /// </summary>
        internal class PostCodeData
        {
            public bool IsShortFormPrefix;
            public bool HasInferredLeadingZero;
            public string PostCodeQuery = string.Empty;
            public string MatchedPostCode = string.Empty;
            public string MatchedShortPostCode = string.Empty;
            public string StrippedPostCodeQuery = string.Empty;
            public LatLon PostCodeCentroid = LatLon.Empty;

            public PostCodeData()
            {
            }

            /// <summary>
            /// postCode is the form checked against the postcoder, and originalPostCode is the text
            /// from the query. A leading zero counts as inferred when postCode is longer and starts
            /// with "0", e.g. "01234" for "1234". When postCode is empty or validation fails,
            /// MatchedPostCode is cleared and no centroid is loaded.
            /// </summary>
            public PostCodeData(string postCode, string originalPostCode, Postcoder postcoder, Country country)
            {
                PostCodeQuery = originalPostCode;
                HasInferredLeadingZero = postCode.Length > originalPostCode.Length && postCode.StartsWith("0", StringComparison.Ordinal);
                if (!string.IsNullOrEmpty(postCode) && postcoder.PostcodeIsValidOrHasValidPrefix(postCode, country, out MatchedPostCode, out IsShortFormPrefix, out StrippedPostCodeQuery))
                {
                    LoadMatchedPostCodeDetails(postcoder);
                    return;
                }
                MatchedPostCode = string.Empty;
            }

            public PostCodeData(string postCodeQuery, string matchedPostCode, Postcoder postcoder)
            {
                PostCodeQuery = postCodeQuery;
                StrippedPostCodeQuery = postCodeQuery;
                MatchedPostCode = matchedPostCode;
                HasInferredLeadingZero = false;
                LoadMatchedPostCodeDetails(postcoder);
            }

            /// <summary>
            /// Splits the matched code into its short prefix and fetches the full code's centroid.
            /// When that centroid is invalid and the full code is longer than the prefix, the
            /// prefix's centroid is used instead.
            /// </summary>
            private void LoadMatchedPostCodeDetails(Postcoder postcoder)
            {
                string suffix;
                postcoder.SplitSuffixFromPrefix(MatchedPostCode, out MatchedShortPostCode, out suffix);
                PostCodeCentroid = postcoder.GetCentroidOfPostcode(MatchedPostCode);
                if (!PostCodeCentroid.IsValid && MatchedPostCode.Length > MatchedShortPostCode.Length)
                {
                    PostCodeCentroid = postcoder.GetCentroidOfPostcode(MatchedShortPostCode);
                }
            }

            /// <summary>
            /// Equality looks only at PostCodeQuery and MatchedPostCode. GetHashCode uses the same
            /// two fields and treats null as empty, so equal instances hash alike.
            /// </summary>
            public override bool Equals(object obj)
            {
                PostCodeData other = obj as PostCodeData;
                if (other == null)
                {
                    return false;
                }
                return PostCodeQuery == other.PostCodeQuery && MatchedPostCode == other.MatchedPostCode && PostCodeQuery == other.PostCodeQuery;
            }

            public override int GetHashCode()
            {
                return (PostCodeQuery ?? string.Empty).GetHashCode() ^ (MatchedPostCode ?? string.Empty).GetHashCode();
            }

            /// <summary>
            /// A shallow field-by-field clone.
            /// </summary>
            public PostCodeData Copy()
            {
                return (PostCodeData)MemberwiseClone();
            }
        }
    }
}
