/*
 * Finds where a normalization profile's substitute entries occur in a query n-gram and turns each
 * hit into a StringSubstitution with its match errors. GetPossibleSubstitutesInNGram picks a
 * search by word position. Whole-word and prefix searches look only at the start of the n-gram.
 * Suffix searches try every proper suffix, and substring searches try those suffixes plus the
 * whole n-gram, each offset by where it begins. Every search is a possibly fuzzy trie lookup, and
 * each usable trie hit yields one DetectorResult per matched length. Suffix lists are memoized in
 * an LRU cache that is shared by all calls on the instance and guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.GeoBase.Normalization
{
    internal class SubstituteDetector
    {
        /// <summary>
        /// Supplies the indexed tries of substitute sets, one lookup per substitute type and word
        /// position.
        /// </summary>
        private NormalizationProfile _profile;

        private const int CacheSize = 1000;
        /// <summary>
        /// Holds up to CacheSize suffix lists keyed by word. Callers only ever receive copies of
        /// these lists, because DetectSubstrings appends the full query to the list it gets back.
        /// </summary>
        private readonly LRUCache<string, List<string>> _suffixCache = new LRUCache<string, List<string>>(CacheSize);
        private readonly object _suffixLock = new object();

        public SubstituteDetector(NormalizationProfile profile)
        {
            _profile = profile;
        }

        /// <summary>
        /// One trie hit at one matched length. IsWordEnd is true when the match reaches the end of
        /// the searched string, so GetSubstitution then stretches the substitution to the end of
        /// the n-gram, punctuation included.
        /// </summary>
        private class DetectorResult
        {
            public int Index; //Index in query string where the matching string begins
            public int Length; //Length of the query string that was matched
            public NormalizationProfile.SubstituteSet SubstituteSet; //The substitute set of the matched string
            public NormalizationProfile.SubstituteValue MatchedString; //The actual string in the substitute set that was matched
            public bool IsWordEnd;
            public int EditDistance;
            public int PrefixDistance;
        }
        
        /// <summary>
        /// Each detection becomes substitutions as follows. A unidirectional set gives one
        /// substitution to its PrimaryName. Any other set gives one substitution to every value in
        /// the set, including the value that was matched. Candidates rejected by
        /// SubstituteIsRedundant, or by GetSubstitution returning null, are dropped.
        /// </summary>
        public List<StringSubstitution> GetPossibleSubstitutesInNGram(string nGram, int startOffset, int nGramLengthWithPunctuation,
            bool inLastWord, bool includeUnidirectionalSelfSubstitutes, NormalizationProfile.SubstituteType type,
            NormalizationProfile.WordPosition wordPosition, int maxFuzzyLabelErrorPerToken, bool allowTokenChange = true)
        {
            var substitutions = new List<StringSubstitution>();

            // Whole-word and suffix substitutions force a token change unless the caller passes
            // allowTokenChange as false.
            var forceTokenChange = (wordPosition == NormalizationProfile.WordPosition.WholeWord ||
                                   wordPosition == NormalizationProfile.WordPosition.Suffix) && allowTokenChange;


            // inLastWord is passed as the allowPrefix flag, so substitute entries may match as
            // prefixes only in the query's last word.
            var detections = DetectSubstitutes(nGram, wordPosition, type, inLastWord, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);

            foreach (var result in detections)
            {
                var substituteSet = result.SubstituteSet;
                var originalString = result.MatchedString;

                if (substituteSet.IsUnidirectional)
                {
                    if (!SubstituteIsRedundant(substituteSet.PrimaryName, result, nGram, nGramLengthWithPunctuation,
                        inLastWord))
                    {
                        var substitution = GetSubstitution(startOffset, nGramLengthWithPunctuation, result, substituteSet.PrimaryName,
                        originalString.IsApproximateMatch, forceTokenChange, substituteSet);
                        if(substitution != null)
                            substitutions.Add(substitution);
                    }
                }
                else
                {
                    // A target value is flagged approximate if either the matched value or the
                    // target itself is approximate.
                    foreach (var value in substituteSet.Values)
                    {
                        if (!SubstituteIsRedundant(value.Value, result, nGram, nGramLengthWithPunctuation, inLastWord))
                        {
                            var substitution = GetSubstitution(startOffset, nGramLengthWithPunctuation, result, value.Value,
                                originalString.IsApproximateMatch || value.IsApproximateMatch, forceTokenChange,
                                substituteSet);
                            if (substitution != null)
                                substitutions.Add(substitution);
                        }
                    }
                }

            }
            return substitutions;
        }

        /// <summary>
        /// Applies only to the last word. If a replacement begins with the typed n-gram, it only
        /// completes what was typed, so it is dropped unless the matched value equals the n-gram
        /// exactly. Example: "st" matching the value "street" with replacement "street" is
        /// redundant. The StartsWith test ignores case, but the equality test does not.
        /// </summary>
        private bool SubstituteIsRedundant(string replacement, DetectorResult result, string nGram, int nGramLengthWithPunctuation, bool inLastWord)
        {
            //If the replacement starts with the nGram, don't permit the substitution if it's the end of the query unless it's full
            if (inLastWord && replacement.StartsWith(nGram, StringComparison.OrdinalIgnoreCase) && result.MatchedString.Value != nGram)
                                return true;

            return false;
        }


        /// <summary>
        /// Returns null for fuzzy matches shorter than two characters. The caller skips those.
        /// </summary>
        private StringSubstitution GetSubstitution(int startOffset, int maxLength, DetectorResult result,
            string replacement, bool isApproximate, bool forceTokenChange, NormalizationProfile.SubstituteSet set)
        {
            // A first-word component whose replacement contains a split character is additionally
            // flagged as a multiword first-word substitute.
            var secondaryComponent = set.ComponentPosition == NormalizationProfile.ComponentPosition.FirstWord &&
                                     replacement.IndexOfAny(DrillDownGeoCoder.SplitChars) >= 0;
            var matchErrors = new List<MatchError>();

            if (isApproximate)
            {
                matchErrors.Add(new MatchError(MatchType.ApproximateSubstitution, 1));
            }
            if (result.EditDistance > 0)
            {
                // Uses the shorter of the matched query length and the matched value, so a long
                // value matched through a short prefix counts as short.
                var effectiveMatchedStringLength = Math.Min(result.Length, result.MatchedString.Value.Length);
                if (effectiveMatchedStringLength < 2)
                    return null;

                // Doubles the fuzzy weight for two-character matches. One edit on a length-2 match
                // records a Fuzzy error of 2, while one edit on a length-5 match records 1.
                var multiple = effectiveMatchedStringLength <= 2 ? 2 : 1;

                // Be harsher on edit distance substitutions on short matches.
                // We just show how many edits were done in the match here and let something else
                // decide the threshold we allow to become substitutions.
                matchErrors.Add(new MatchError(MatchType.Fuzzy, result.EditDistance * multiple));
            }
            if (result.PrefixDistance > 0) matchErrors.Add(new MatchError(MatchType.Prefix, result.PrefixDistance));

            // Index is made relative to the whole query. When the match reaches the word end,
            // Length covers the rest of maxLength. Example: maxLength 6 and result.Index 2 give
            // Length 4, even if the match itself was 3 characters.
            var substitution = new StringSubstitution
            {
                Index = startOffset + result.Index,
                Length = result.IsWordEnd ? maxLength - result.Index : result.Length,
                Replacement = replacement,
                ForceTokenChange = forceTokenChange,
                SubstitutionInfo = new AddressQueryGraph.SubstitutionInfo
                {
                    RegionLevelMask = set.RegionLevelMask,
                    ComponentPosition = set.ComponentPosition,
                    SubstituteType = !secondaryComponent
                        ? set.SubstituteType
                        : set.SubstituteType | AddressQueryGraph.SubstituteType.MultiwordFirstWordSubstitute,
                    MatchErrors = matchErrors
                },
            };


            return substitution;
        }

        /// <param name="query">    The query. </param>
        /// <param name="position"> The position. </param>
        /// <param name="type">     The type. </param>
        /// <param name="allowPrefix"></param>
        /// 
        /// <returns>
        /// A list of DetectorResults.
        /// </returns>
        private List<DetectorResult> DetectSubstitutes(string query, NormalizationProfile.WordPosition position, NormalizationProfile.SubstituteType type, bool allowPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            // Any position other than the three named cases, such as Any, is searched as a
            // substring.
            switch (position)
            {
                case NormalizationProfile.WordPosition.WholeWord:
                    return DetectWholeWords(query, type, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);

                case NormalizationProfile.WordPosition.Prefix:
                    return DetectPrefixes(query, type, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);

                case NormalizationProfile.WordPosition.Suffix:
                    return DetectSuffixes(query, type, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);

                default: // Substring
                    return DetectSubstrings(query, type, allowPrefix, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
            }
        }

        /// <summary>
        /// Whole word substitutions work like prefix substitutions, except that the query itself
        /// may not be a prefix of the substitute's matched string.
        /// </summary>
        ///
        /// <param name="query">    The query. </param>
        /// <param name="allowSubstitutePrefix"></param>
        /// 
        /// <returns>
        /// A list of DetectorResults.
        /// </returns>
        private List<DetectorResult> DetectWholeWords(string query, NormalizationProfile.SubstituteType type, bool allowSubstitutePrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            // allowQueryPrefix is false here, so the query cannot match as a mere prefix of a
            // longer entry.
            return DetectMatchesAtWordStart(query, type, NormalizationProfile.WordPosition.WholeWord, allowSubstitutePrefix, false, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
        }

        /// <param name="query">            The query. </param>
        /// <param name="allowSubstitutePrefix"></param>
        /// 
        /// <returns>
        /// A list of DetectorResults.
        /// </returns>
        private List<DetectorResult> DetectPrefixes(string query, NormalizationProfile.SubstituteType type, bool allowSubstitutePrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            // Unlike whole words, a prefix search lets the query match as a prefix of an entry
            // key.
            return DetectMatchesAtWordStart(query, type, NormalizationProfile.WordPosition.Prefix, allowSubstitutePrefix, true, includeUnidirectionalSelfSubstitutes, maxFuzzyLabelErrorPerToken);
        }

        private List<DetectorResult> DetectMatchesAtWordStart(string query, NormalizationProfile.SubstituteType type, NormalizationProfile.WordPosition wordPosition,
            bool allowSubstitutePrefix, bool allowQueryPrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            //Match all keys in query.
            var results = new List<DetectorResult>();

            var sets = _profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(type, wordPosition);

            //WholeWord substitutes can't be substitute prefixed, because WholeWord substitutes tokenize themselves around it
            //and thus change their semantics of node splitting.
            var splitSubstitutePrefixed = !allowSubstitutePrefix && wordPosition == NormalizationProfile.WordPosition.Prefix;

            // Offset 0 because these searches always begin at the first character of the n-gram.
            results.AddRange(DetectSearchString(query, sets, allowSubstitutePrefix, allowQueryPrefix, 0, includeUnidirectionalSelfSubstitutes, 
                 splitSubstitutePrefixed, maxFuzzyLabelErrorPerToken));

            return results;
        }

        /// <param name="query">    The query. </param>
        /// <param name="allowSubstitutePrefix"></param>
        /// 
        /// <returns>
        /// A list of DetectorResults.
        /// </returns>
        private List<DetectorResult> DetectSuffixes(string query, NormalizationProfile.SubstituteType type, bool allowSubstitutePrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            // Only proper suffixes are searched and the full query is not added, so a suffix
            // substitute can never cover the whole word.
            return DetectSubstrings(query, type, allowSubstitutePrefix, includeUnidirectionalSelfSubstitutes, NormalizationProfile.WordPosition.Suffix, false, false, maxFuzzyLabelErrorPerToken);
        }

        /// <param name="query"> The query. </param>
        /// <param name="allowSubstitutePrefix"></param>
        /// 
        /// <returns>
        /// A list of DetectorResults.
        /// </returns>
        private List<DetectorResult> DetectSubstrings(string query, NormalizationProfile.SubstituteType type, bool allowSubstitutePrefix, bool includeUnidirectionalSelfSubstitutes, int maxFuzzyLabelErrorPerToken)
        {
            // Substring search uses the sets indexed under WordPosition.Any and also tries the
            // whole query.
            return DetectSubstrings(query, type, allowSubstitutePrefix, includeUnidirectionalSelfSubstitutes, NormalizationProfile.WordPosition.Any, true, true, maxFuzzyLabelErrorPerToken);
        }

        private List<DetectorResult> DetectSubstrings(string query, NormalizationProfile.SubstituteType type, bool allowSubstitutePrefix,
            bool includeUnidirectionalSelfSubstitutes, NormalizationProfile.WordPosition wordPosition, bool allowQueryPrefix, bool includeFullQuery, int maxFuzzyLabelErrorPerToken)
        {
            //Match all suffixes in query.
            var results = new List<DetectorResult>();

            var sets = _profile.GetIndexedSubstituteSetsOfTypeAndWordPosition(type, wordPosition);

            // The list runs from the shortest suffix to the longest. It is a copy, so appending
            // the full query does not alter the cache.
            var suffixes = GetSuffixes(query);
            if(includeFullQuery)
                suffixes.Add(query);

            foreach (var suffix in suffixes)
            {
                // The offset is where the suffix starts in the query. For example, "berg" in
                // "heidelberg" gives 10 - 4 = 6.
                results.AddRange(DetectSearchString(suffix, sets, allowSubstitutePrefix, allowQueryPrefix,
                    query.Length - suffix.Length,
                    includeUnidirectionalSelfSubstitutes, false, maxFuzzyLabelErrorPerToken));
            }
            return results;
        }

        /// <summary>
        /// we're using a trie to check how many strings are present in a label,
        /// avoiding a complete linear search
        /// </summary>
        private List<DetectorResult> DetectSearchString(string query, ITrie<NormalizationProfile.SubstituteSet> sets,
                                                        bool allowSubstitutePrefix, bool allowQueryPrefix, int indexOfQueryInToken,
                                                        bool includeUnidirectionalSelfSubstitutes, bool prohibitFullWordMatch, int maxFuzzyLabelErrorPerToken)
        {
            var results = new List<DetectorResult>();
            //Allow transposition matching, so that we get reasonable substitution distances.
            var options = MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch |
                          MathUtil.EditDistanceOptions.RequireDigitMatches;
            // A search that starts inside a token drops the first-character requirement, so fuzzy
            // matches may differ at their first letter.
            if (indexOfQueryInToken > 0)
                options &= ~MathUtil.EditDistanceOptions.RequireFirstCharacterMatch;

            // Edits per token are capped at maxFuzzyLabelErrorPerToken. The two prefix flags let
            // either the entry key or the query be a prefix of the other.
            var matches = sets.Find(query, maxFuzzyLabelErrorPerToken, options, MathUtil.IncrementalEditDistanceOptions.None, allowSubstitutePrefix, allowQueryPrefix);

            Func<string, string, bool> comparator;
            // With substitute prefixes allowed, a value qualifies when it starts with the matched
            // key, ignoring case. Otherwise it needs exact ordinal equality.
            if (allowSubstitutePrefix) comparator = (string1, string2) => string1.StartsWith(string2, StringComparison.OrdinalIgnoreCase);
            else comparator = (string1, string2) => string1 == string2;

            foreach (var result in matches)
            {
                var substituteSet = result.Result;
                // Skips hits whose key spans the entire searched string when full-word matches are
                // prohibited.
                if (prohibitFullWordMatch && result.MatchedKey == query) continue;

                bool allApproximate = true;
                string firstNonApproximate = null;
                // A unidirectional set matched on its own primary name is a self-substitute. It is
                // kept only on request and is treated as exact.
                if (substituteSet.IsUnidirectional && substituteSet.PrimaryName == result.MatchedKey)
                {
                    if (!includeUnidirectionalSelfSubstitutes) continue;
                    allApproximate = false;
                    firstNonApproximate = substituteSet.PrimaryName;
                }
                else
                {
                    foreach (var value in substituteSet.Values)
                    {
                        if (!comparator(value.Value, result.MatchedKey)) continue;

                        // Ends up holding the last non-approximate qualifying value, or the first
                        // qualifying value if all of them are approximate. allApproximate stays
                        // true only if every qualifying value is approximate.
                        if (firstNonApproximate == null || !value.IsApproximateMatch)
                        {
                            firstNonApproximate = value.Value;
                        }

                        allApproximate &= value.IsApproximateMatch;
                    }
                }

                // If no value in the set qualifies, the trie hit yields no result.
                if (firstNonApproximate != null)
                {
                    //Substitutions of a match length from the minimum length to the maximum may be returned
                    //for the same matched substring. We generate results for each length (eg. show me/may me).
                    for (int i = result.MinMatchedLength; i <= result.MaxMatchedLength; i++)
                    {
                        // One result is added per length from MinMatchedLength to
                        // MaxMatchedLength. They share the same index and set, and only a length
                        // equal to the searched string's length is marked as a word end.
                        results.Add(new DetectorResult()
                        {
                            Index = indexOfQueryInToken,
                            Length = i,
                            IsWordEnd = i == query.Length,
                            SubstituteSet = substituteSet,
                            MatchedString = new NormalizationProfile.SubstituteValue(firstNonApproximate, allApproximate),
                            EditDistance = result.EditDistance,
                            PrefixDistance = result.TriePrefixDistance,
                        });
                    }
                }
            }
            return results;
        }


        /// <summary>
        /// Returns every proper suffix of the word, shortest first. For "abc" that is "c" and "bc".
        /// A word of length 0 or 1 gives an empty list.
        /// </summary>
        private List<string> GetSuffixes(string word)
        {
            // The lock is needed because the LRU cache is shared across calls and each lookup can
            // modify it.
            lock (_suffixLock)
            {
                if (!_suffixCache.ContainsKey(word))
                {
                    var suffixes = new List<string>();
                    for (int i = 1; i < word.Length; i++)
                    {
                        suffixes.Add(word.Substring(word.Length - i));
                    }

                    _suffixCache[word] = suffixes;
                }

                // Returns a fresh copy so callers may add to it without corrupting the cached
                // entry.
                return new List<string>(_suffixCache[word]);
            }
        }
    }
}
