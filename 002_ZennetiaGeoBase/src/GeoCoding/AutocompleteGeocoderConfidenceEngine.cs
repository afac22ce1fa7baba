/*
 * Scores autocomplete geocoder suggestions with a confidence and orders them by it, highest first.
 * The static constructor builds three lists of weighted components (general, mile marker,
 * standalone post code) and sums each list's maximum scores into its perfect score.
 * CalculateConfidence picks the list that fits the suggestion, adds up each component's normalized
 * score times its weight, and divides by that list's perfect score. SortResults and
 * InsertionIndexForSuggestion share one comparison, so a list sorted by the first can be extended
 * with the second and keep the same order. The component lists are filled once and then only read;
 * the region-level weight cache is the only lazily built state, and a lock guards it.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Util;

// ReSharper disable once CheckNamespace
namespace Zennetia.GeoBase.Geocoding
{
    class AutocompleteGeocoderConfidenceEngine
    {
        /// <summary>
        /// Doubles as the "not yet scored" marker in CalculateConfidences, so a suggestion whose
        /// computed confidence is exactly 0.0 is scored again on every later call.
        /// </summary>
        public const double DefaultConfidence = 0.0;

        /// <summary>
        /// Final scale factor applied after dividing by the perfect score; at 1.0 the ratio is left
        /// unchanged.
        /// </summary>
        private const double MaxConfidence = 1.0;

        // Non-private field weights so that tests have access to them.
        internal const int CategoryWeight = 90;
        /// <summary>
        /// Each weight becomes a component's MaximumScore, so its share of the result is the weight
        /// over the list's total. For example, in the general list (total 390) a full category
        /// score adds 90/390, about 0.23.
        /// </summary>
        internal const int ProximityWeight = 50;
        internal const int NameWeight = 50;
        internal const int RegionLevelsWeight = 25;
        internal const int RegionNameWeight = 50;
        internal const int SizeWeight = 25;
        internal const int PostCodeWeight = 30;
        internal const int PostCodeProximityWeight = 70;

        /// <summary>
        /// List.BinarySearch accepts only an IComparer, so this wraps the Comparison delegate that
        /// the stable sort uses. Binary search and sort then order suggestions identically.
        /// </summary>
        class SuggestionComparer : IComparer<AutocompleteGeocoderSuggestion>
        {
            private Comparison<AutocompleteGeocoderSuggestion> _comparison;

            public SuggestionComparer(Comparison<AutocompleteGeocoderSuggestion> comparison)
            {
                _comparison = comparison;
            }

            public int Compare(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
            {
                return _comparison(suggestion1, suggestion2);
            }
        }

        /// <summary>
        /// One list per suggestion kind, chosen in CalculateConfidence. Each list holds its own
        /// component instances, and they are filled only by the static constructor.
        /// </summary>
        static List<ConfidenceComponent> __components = new List<ConfidenceComponent>();
        static List<ConfidenceComponent> __mileMarkerComponents = new List<ConfidenceComponent>();
        static List<ConfidenceComponent> __standalonePostCodeComponents = new List<ConfidenceComponent>();
        
        /// <summary>
        /// Sums of MaximumScore for the matching list, used as the divisor that brings a raw score
        /// down to the confidence scale.
        /// </summary>
        static double __perfectScore;
        static double __perfectMileMarkerScore;
        static double __perfectPostCodeScore;

        /// <summary>
        /// Each perfect-score loop runs right after its list is filled. A component added to a list
        /// here is therefore counted in that list's divisor without further changes.
        /// </summary>
        static AutocompleteGeocoderConfidenceEngine()
        {
            __components.Add(new CategoryConfidenceComponent
            {
                MaximumScore = CategoryWeight
            });
            __components.Add(new ProximityConfidenceComponent
            {
                MaximumScore = ProximityWeight
            });
            __components.Add(new NameConfidenceComponent
            {
                MaximumScore = NameWeight
            });
            __components.Add(new RegionLevelsConfidenceComponent
            {
                MaximumScore = RegionLevelsWeight
            });
            __components.Add(new RegionNamesConfidenceComponent
            {
                MaximumScore = RegionNameWeight
            });
            __components.Add(new SizeConfidenceComponent
            {
                MaximumScore = SizeWeight
            });
            __components.Add(new PostCodeConfidenceComponent
            {
                MaximumScore = PostCodeWeight
            });
            __components.Add(new PostCodeProximityConfidenceComponent
            {
                MaximumScore = PostCodeProximityWeight
            });

            // General list total: 90+50+50+25+50+25+30+70 = 390.
            __perfectScore = 0;
            foreach (var component in __components)
                __perfectScore += component.MaximumScore;

            __mileMarkerComponents.Add(new MileMarkerNameConfidenceComponent
            {
                MaximumScore = NameWeight
            });
            __mileMarkerComponents.Add(new ProximityConfidenceComponent
            {
                MaximumScore = ProximityWeight
            });

            // Mile marker total: 50+50 = 100.
            __perfectMileMarkerScore = 0;
            foreach (var component in __mileMarkerComponents)
                __perfectMileMarkerScore += component.MaximumScore;

            __standalonePostCodeComponents.Add(new ProximityConfidenceComponent
            {
                MaximumScore = ProximityWeight
            });
            __standalonePostCodeComponents.Add(new NameConfidenceComponent
            {
                MaximumScore = NameWeight
            });
            __standalonePostCodeComponents.Add(new PostCodeConfidenceComponent
            {
                MaximumScore = PostCodeWeight
            });
            __standalonePostCodeComponents.Add(new PostCodeProximityConfidenceComponent
            {
                MaximumScore = PostCodeProximityWeight
            });

            // Standalone post code total: 50+50+30+70 = 200.
            __perfectPostCodeScore = 0;
            foreach (var component in __standalonePostCodeComponents)
                __perfectPostCodeScore += component.MaximumScore;
        }

        /// <summary>
        /// Sorts by descending confidence, then by ordinal order of the normalized suffix. Because
        /// the sort is stable, suggestions equal on both keys keep their input order.
        /// </summary>
        public static List<AutocompleteGeocoderSuggestion> SortResults(IEnumerable<AutocompleteGeocoderSuggestion> suggestions)
        {
            return ArrayUtils.StableSort(suggestions, ConfidenceComparison);
        }

        /// <summary>
        /// Requires suggestions to be sorted already by the same comparison, for example by
        /// SortResults, or the binary search result is meaningless. It returns the position after
        /// every existing element that compares equal to newSuggestion. Inserting there places the
        /// new item after its ties, just as a stable sort would.
        /// </summary>
        public static int InsertionIndexForSuggestion(AutocompleteGeocoderSuggestion newSuggestion,
            List<AutocompleteGeocoderSuggestion> suggestions)
        {
            IComparer<AutocompleteGeocoderSuggestion> comparer = new SuggestionComparer(ConfidenceComparison);
            // Returns the index of some equal element, not necessarily the first or last one. When
            // there is no match, it returns the bitwise complement of the index of the first
            // larger element.
            int indexOfAny = suggestions.BinarySearch(newSuggestion, comparer);
            if (indexOfAny < 0)
            {
                // Turns the complement back into the insertion point; for example, -3 becomes 2.
                indexOfAny = ~indexOfAny;
            }
            else
            {
                // Find the end of the chain of equal elements so that we locate the position stably.
                indexOfAny++;
                // Walks forward while neighbours compare equal. Example: confidences [0.9, 0.7,
                // 0.7, 0.7, 0.5] with equal suffixes, and a new 0.7 found at index 1. The index
                // starts at 2, passes the equal pairs (1,2) and (2,3), and stops at 4, where 0.7
                // is compared with 0.5.
                while (indexOfAny < suggestions.Count && comparer.Compare(suggestions[indexOfAny - 1], suggestions[indexOfAny]) == 0)
                {
                    indexOfAny++;
                }
            }
            return indexOfAny;
        }

        /// <summary>
        /// Builds a new delegate on each access. Comparing suggestion2 to suggestion1 reverses the
        /// order, so 0.8 sorts ahead of 0.6.
        /// </summary>
        private static Comparison<AutocompleteGeocoderSuggestion> ConfidenceComparison
        {
            get
            {
                return (suggestion1, suggestion2) =>
                {
                    int result = suggestion2.Confidence.CompareTo(suggestion1.Confidence);
                    if (result == 0)
                    {
                        // Ties on confidence fall back to an ascending ordinal comparison of the
                        // suffixes after StringUtil.Normalize, which gives a deterministic order.
                        result = string.CompareOrdinal(StringUtil.Normalize(suggestion1.Suffix), StringUtil.Normalize(suggestion2.Suffix));
                    }
                    return result;
                };
            }
        }

        /// <summary>
        /// Skips any suggestion whose Confidence is not DefaultConfidence, so values that were
        /// already computed or assigned elsewhere are kept.
        /// </summary>
        public static void CalculateConfidences(IEnumerable<AutocompleteGeocoderSuggestion> suggestions, TokenizedQuery query, LatLon locationHint)
        {
            foreach (var suggestion in suggestions)
            {
                if (suggestion.Confidence == DefaultConfidence)
                    CalculateConfidence(suggestion, query, locationHint);
            }
        }

        /// <summary>
        /// A mile marker flag takes precedence over a PostCode result type; every other suggestion
        /// uses the general list.
        /// </summary>
        public static void CalculateConfidence(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
        {
            // Calculate a weighted sum of scores for each confidence component and divide by maximum possible
            // score so that it is in a range of 0 to 1 inclusive.
            var components = suggestion.IsMileMarker ? __mileMarkerComponents :
                             (suggestion.ResultType == AutocompleteGeocoder.ResultType.PostCode ? __standalonePostCodeComponents : __components);

            // These branches must mirror the list choice above. Pairing a list with another list's
            // perfect score would put the confidence on the wrong scale.
            double perfectScore = suggestion.IsMileMarker ? __perfectMileMarkerScore :
                                  (suggestion.ResultType == AutocompleteGeocoder.ResultType.PostCode ? __perfectPostCodeScore : __perfectScore);

            double rawScore = 0;
            foreach (var component in components)
            {
                double score = component.CalculateScore(suggestion, query, locationHint);
                rawScore += score;
            }
            // Example: a general suggestion whose components add up to 195 gets 195 / 390 × 1.0 =
            // 0.5.
            suggestion.Confidence = (rawScore / perfectScore * MaxConfidence);
        }

        // Abstract class so we can avoid multiple different delegate types everywhere.
        internal abstract class ConfidenceComponent
        {
            /// <summary>
            /// Returns a fraction of this component's weight. Every subclass shown here returns 1
            /// for its best case.
            /// </summary>
            abstract public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion,
                TokenizedQuery query, LatLon locationHint);
            /// <summary>
            /// Set by the engine's static constructor from the weight constants; it is what
            /// CalculateScore multiplies by.
            /// </summary>
            public int MaximumScore { get; set; }

            public double CalculateScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                double normalized = CalculateNormalizedScore(suggestion, query, locationHint);
                // Example: a normalized 0.8 with MaximumScore 50 adds 40 to the raw score.
                return normalized * MaximumScore;
            }
        }

        internal class CategoryConfidenceComponent : ConfidenceComponent
        {
            /// <summary>
            /// Fractions of the category weight chosen by result type and by whether street numbers
            /// were searched or matched.
            /// </summary>
            const double RegionScore = 1;
            const double StreetWithNumbers = 1;
            const double StreetWithNumberInNameWithoutNumberInQuery = 0.95;
            const double StreetWithoutNumbers = 0;
            const double StreetWithoutNumbersWithoutNumberInQuery = 0.9;
            const double StreetWithoutNumbersWithoutNumberInQueryOrLocationHint = 0.8;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                // The street number searched for this street, or null when the suggestion has no
                // StreetData.
                var qsNumber = suggestion.StreetData != null ? suggestion.StreetData.SearchedSubStreetInfo.StreetNumber : null;
                // True only when no number was searched and one of the query's possible street
                // numbers appears as an ordinal substring of the suggestion name.
                var qsNumberInName = qsNumber == null && query.PossibleStreetNumbers.Exists(num => suggestion.Name.IndexOf(num.StreetNumberInfo.StreetNumber, StringComparison.Ordinal) >= 0);
                // Only regions skip the street-number checks and take the full score.
                if (suggestion.ResultType != AutocompleteGeocoder.ResultType.Region)
                {
                    if (suggestion.StreetNumberFull == null)
                    {
                        if (!qsNumberInName)
                        {
                            // No number was searched or found in the name, so the score depends on
                            // the location hint: 0.9 with a hint, 0.8 when the hint is
                            // LatLon.Empty.
                            if (qsNumber == null)
                                return locationHint == LatLon.Empty ? StreetWithoutNumbersWithoutNumberInQueryOrLocationHint : StreetWithoutNumbersWithoutNumberInQuery;
                            // A number was searched but the suggestion has no full street number,
                            // so the whole category weight (90 of 390) is lost.
                            return StreetWithoutNumbers;
                        }

                        // The name itself contains a number from the query, so the result counts
                        // almost as a full numbered street.
                        return StreetWithNumberInNameWithoutNumberInQuery;
                    }

                    // Street name with number
                    return StreetWithNumbers;
                }

                return RegionScore;
            }
        }

        internal class ProximityConfidenceComponent : ConfidenceComponent
        {
            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                // If suggestion does not have location, use bounding box (POI centroid).
                LatLon suggestionLocation = suggestion.Location;
                // Falls back to the bounding box centre when there is no point location but a box
                // exists; otherwise Location is passed through unchanged.
                if (suggestionLocation == LatLon.Empty && suggestion.BoundingBox != null)
                    suggestionLocation = suggestion.BoundingBox.Center;

                // Streets and all other result types pass different dissipation factors into the
                // shared distance scoring helper.
                double dissipationFactor = suggestion.ResultType == AutocompleteGeocoder.ResultType.Street ? 0.25 : 0.15; // Regions have larger dissipation factor.
                return MathUtil.GetDistanceDissipationScore(suggestionLocation, locationHint, dissipationFactor);
            }
        }

        internal class NameConfidenceComponent : ConfidenceComponent
        {
            /// <summary>
            /// The six term weights add up to 2.85, the same as the error threshold used below. A
            /// suggestion with no errors therefore scores exactly 1.
            /// </summary>
            private const double LevenshteinWeight = 0.6;
            private const double PrefixWeight = 0.3;
            private const double SuffixWeight = 0.15;
            private const double OptionalTokenWeight = 0.1;
            private const double ApproximateSubstituteWeight = 0.75;
            private const double DuplicateScoreWeight = 0.95;
            /// <summary>
            /// Each error count n becomes 1/(n×0.25+1): 0 gives 1, 4 gives 0.5, and 12 gives 0.25.
            /// </summary>
            private const double DissipationFactor = 0.25;
            private const double PenaltyForSuffixWithoutPrefixQuery = 0.25;
            /// <summary>
            /// Applied twice to FuzzyToken errors, once in GetUserErrorSize and again to the total
            /// user error size. A FuzzyToken error of size 1 therefore adds 9 to the edit distance,
            /// while a Fuzzy error of size 1 adds 3.
            /// </summary>
            private const int FuzzyTokenErrorSizeMultiplier = 3;
            private const int UserErrorDissipationMultiple = 3;

            // Discourage cross streets with merges by a tiny amount
            private const double PenaltyForStreetMergeAsCrossStreet = 0.05;
            private const double PenaltyForStreetResultFromCrossStreetQuery = 0.1;
            private const double PenaltyForPoorCrossStreetIntersectionType = 0.15;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion,
                 TokenizedQuery query, LatLon locationHint)
            {
                // Calculate the edit distance between the name in the suggestion and the name in the
                // corresponding query.  If this score is low then the suggestion name matches the query name
                // well, and has a similar length.
                StreetComparison streetComparison;

                // For cross-street results, each street is compared with its own searched text and
                // the two comparisons are summed field by field. Both streets' errors then count
                // against one score.
                if (suggestion.StreetData != null && suggestion.StreetData.CrossStreetDetails != null)
                {
                    var suggestionSearchedCrossStreet = suggestion.StreetData.CrossStreetDetails.CrossStreet.SearchText;
                    var suggestionSearchedStreet = suggestion.StreetData.SearchText;
                    var suggestionCrossStreet = suggestion.StreetData.CrossStreet;
                    var suggestionStreet = suggestion.StreetData.CollatedName;

                    var crossStreetComparison = CompareStreetNames(suggestionSearchedCrossStreet, suggestionCrossStreet);
                    var streetComparsion = CompareStreetNames(suggestionSearchedStreet, suggestionStreet);

                    streetComparison = new StreetComparison
                    {
                        EditDistance = crossStreetComparison.EditDistance + streetComparsion.EditDistance,
                        PrefixLength = crossStreetComparison.PrefixLength + streetComparsion.PrefixLength,
                        SuffixLength = crossStreetComparison.SuffixLength + streetComparsion.SuffixLength
                    };
                }
                else
                {
                    // For all other results, the whole searched name is compared with the
                    // suggestion name.
                    var suggestionSearchedStreet = suggestion.SearchedName;
                    var suggestionStreet = suggestion.Name;
                    streetComparison = CompareStreetNames(suggestionSearchedStreet, suggestionStreet);
                }

                // Example: a comparison edit distance of 2 plus one Fuzzy error of size 1 gives 2
                // + 1×3 = 5.
                int editDistance = streetComparison.EditDistance + (GetUserErrorSize(suggestion, query) * FuzzyTokenErrorSizeMultiplier);
                // Prefix-type match errors replace the suffix length found by string comparison
                // whenever the suggestion carries match errors.
                int suffixLength = GetSuffixLength(suggestion, query, streetComparison.SuffixLength);

                // Dissipate the error. Lower value is better.
                double dissipatedEditDistance = 1.0 / (editDistance * DissipationFactor + 1);
                double dissipatedPrefixLength = 1.0 / (streetComparison.PrefixLength * DissipationFactor + 1);
                double dissipatedSuffixLength = 1.0 / (suffixLength * DissipationFactor + 1);

                // Penalise optional tokens.
                int optionalTokenCount = GetErrorCount(suggestion.PrimaryQueryMatchErrors, MatchType.OptionalToken);
                double dissipatedOptionalTokens = 1.0 / (optionalTokenCount * DissipationFactor + 1);

                // Adjust for name differences that could be considered just typos (e.g. substituting "Steets" for "Streets").
                int approximateSubstituteCount = GetErrorCount(suggestion.PrimaryQueryMatchErrors, MatchType.ApproximateSubstitution);
                double dissipatedApproximateSubstitutes = 1.0 / (approximateSubstituteCount * DissipationFactor + 1);

                // Penalise duplicate tokens in query
                int duplicateTokenCount = GetErrorCount(suggestion.PrimaryQueryMatchErrors, MatchType.DuplicateToken);
                double dissipatedDuplicates = 1.0 / (duplicateTokenCount * DissipationFactor + 1);

                // Error threshold indicates the maximum acceptable error score, while
                // errors which are less than the threshold are ignored.
                double errorThreshold = 2.85; // Corresponds to errors of around two deletions from the query, or
                                               // four substitutions.

                double adjustedConfidence = ((dissipatedEditDistance * LevenshteinWeight) +
                                            (dissipatedSuffixLength * SuffixWeight) +
                                            (dissipatedPrefixLength * PrefixWeight) +
                                            (dissipatedOptionalTokens * OptionalTokenWeight) +
                                            (dissipatedApproximateSubstitutes * ApproximateSubstituteWeight) +
                                            (dissipatedDuplicates * DuplicateScoreWeight));

                // Penalise any errors which are above the threshold.
                var resultScore = Math.Max(0, adjustedConfidence - errorThreshold + 1);

                // resultScore is the weighted sum minus the 2.85 threshold plus 1, floored at 0,
                // so each weight lost by a term comes straight off a maximum of 1. For example, an
                // edit distance of 4 alone loses 0.5×0.6 = 0.3 and gives 0.7. The step below
                // applies a further ×0.75 when the name had unmatched trailing text and at least
                // one region level matched.
                if (streetComparison.SuffixLength > 0 && suggestion.RegionMatches.RegionLevelsMatched.Count > 0)
                    resultScore = resultScore * ApproximateSubstituteWeight;

                // Because the server sends back multiple streets sometimes covering the same area we decrease their results score to make
                // sure the agent gets one unique result and than it expands automatically poi and address are in the list. 

                if (suggestion.StreetData != null)
                {
                    // The multipliers stack. A street merge whose best intersection priority is
                    // Medium or higher keeps 0.95×0.85, about 0.81, of its score.
                    if (suggestion.StreetData.CrossStreetDetails != null)
                    {
                        if (suggestion.StreetData.CrossStreetDetails.IsStreetMerge)
                            resultScore = resultScore * DuplicateScoreWeight;

                        if (suggestion.StreetData.CrossStreetDetails.BestIntersectionPriority >=
                            IntersectionPriority.Medium)
                            resultScore = resultScore * 0.85;
                    }
                    else if (suggestion.StreetData.IsStreetResultFromCrossStreetQuery)
                        resultScore = resultScore * 0.90;
                }
                return resultScore;
            }

            /// <summary>
            /// A null or empty error list counts as zero errors, and only entries of the requested
            /// type are counted.
            /// </summary>
            private int GetErrorCount(List<MatchError> errors, MatchType errorType)
            {
                if (ArrayUtils.IsNullOrEmpty(errors))
                    return 0;

                return ArrayUtils.Count(errors, error => error.ErrorType == errorType);
            }

            /// <summary>
            /// The searched text is only lower-cased, while the result name goes through Basic
            /// query normalization, so both are compared in a similar form. When the searched text
            /// occurs inside the result name, it is rebuilt with the same surrounding text. The
            /// edit distance then becomes 0 and the difference shows up only as prefix and suffix
            /// lengths. Example: searched "main" inside a normalized "main street" gives a prefix
            /// of 0, a suffix of 7 and an edit distance of 0.
            /// </summary>
            private StreetComparison CompareStreetNames(string searchedName, string resultName)
            {
                searchedName = searchedName.ToLower();
                resultName = AutocompleteGeocoder.NormalizeQueryString(resultName, AutocompleteGeocoder.NormalizationLevel.Basic);

                // New algorithm:
                // 1) Break down approach: Automatically fixes the edit distance issue
                // 2) Penalty for suffix: Penalty for matching a prefix but having a different suffix
                // 3) Leverage street name works well (just a plain string) except for the substring notion at the
                //    start and the end of the string.
                string suffix = string.Empty;
                string prefix = string.Empty;

                var index = resultName.IndexOf(searchedName, StringComparison.Ordinal);
                // With no substring match, prefix and suffix stay empty and the full edit distance
                // between the two strings is used.
                if (index >= 0)
                {
                    suffix = resultName.Substring(index + searchedName.Length);
                    prefix = resultName.Substring(0, index);
                    searchedName = prefix + searchedName + suffix;
                }

                var editDistance = MathUtil.EditDistance(resultName, searchedName);
                return new StreetComparison
                {
                    EditDistance = editDistance,
                    PrefixLength = prefix.Length,
                    SuffixLength = suffix.Length
                };
            }

            /// <summary>
            /// Plain holder for one comparison. In the cross-street case its fields hold the sums
            /// of two comparisons.
            /// </summary>
            private class StreetComparison
            {
                public int EditDistance;
                public int PrefixLength;
                public int SuffixLength;
            }

            /// <summary>
            /// When the suggestion has match errors, this sums the ErrorSize of the Prefix-type
            /// errors and does not use the fallback. Otherwise it returns the suffix length from
            /// the string comparison.
            /// </summary>
            private int GetSuffixLength(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, int fallbackSuffixLength)
            {
                if (!ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors))
                {
                    return ArrayUtils.Aggregate(suggestion.PrimaryQueryMatchErrors.FindAll(match => match.ErrorType == MatchType.Prefix)
                                                                      .ConvertAll(match => match.ErrorSize),
                                                                      (error1, error2) => error1 + error2);
                }
                return fallbackSuffixLength;
            }

            /// <summary>
            /// Only Fuzzy and FuzzyToken errors count here, and FuzzyToken sizes are tripled.
            /// Example: Fuzzy size 2 plus FuzzyToken size 1 gives 2+3 = 5, which the caller triples
            /// again to add 15 to the edit distance.
            /// </summary>
            private int GetUserErrorSize(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query)
            {
                if (!ArrayUtils.IsNullOrEmpty(suggestion.PrimaryQueryMatchErrors))
                {
                    // "Fuzzy" and "FuzzyToken" are considered errors by the user compared to other error types.
                    var matchErrors = suggestion.PrimaryQueryMatchErrors.FindAll(match => match.ErrorType == MatchType.Fuzzy || match.ErrorType == MatchType.FuzzyToken)
                                                            .ConvertAll(match => match.ErrorSize * (match.ErrorType == MatchType.FuzzyToken ? FuzzyTokenErrorSizeMultiplier : 1));
                    return ArrayUtils.Aggregate(matchErrors, (error1, error2) => error1 + error2);
                }
                return 0;
            }
        }

        internal class RegionNamesConfidenceComponent : ConfidenceComponent
        {
            /// <summary>
            /// Per-type costs for region match errors. Each cost is scaled by the share of one
            /// region level and by the size of the error.
            /// </summary>
            private const double FuzzyWeight = 0.7;
            private const double FuzzyTokenWeight = 0.9;
            private const double PrefixWeight = 0.2;
            private const double NeighbourWeight = 0.8;
            private const double DissipationFactor = 1;
            private const double OptionalTokenErrorSizeWeight = 0.5;
            private const double ApproximateSubstituteErrorSizeWeight = 0.75;
            private const double DuplicateErrorSizeWeight = 0.95;
            // Allow skipping a token only as a last-ditch measure, i.e. one skipped token should ruin confidence.
            private const double SkipErrorSizeWeight = 1.5;
            private const int PrefixSizePenalty = 5;

            /// <summary>
            /// Subtracted once from the starting confidence of 1 when the match used non-preferred
            /// regions.
            /// </summary>
            private const double NonPreferredRegionsPenalty = 0.2;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                int regionLevelsMatched = suggestion.RegionMatches.RegionLevelsMatched.Count;
                // Takes the last entry of RegionLevelsMatched, or Int32.MaxValue when there are no
                // entries, so that no error's level can equal it.
                int deepestRegionLevelMatched = regionLevelsMatched > 0 ? suggestion.RegionMatches.RegionLevelsMatched[regionLevelsMatched - 1] : Int32.MaxValue;
                // Clamped to at least 1 so the per-level share below never divides by zero.
                regionLevelsMatched = Math.Max(regionLevelsMatched, 1);

                double confidence = 1;
                if (suggestion.RegionMatches.MatchesNonPreferredRegions)
                    confidence -= NonPreferredRegionsPenalty;
                // Remainder of weights must not add to more than 2/3rds, because there is the possibility of an
                // exact neighbour match being neglected, but we should still give confidence to the missing representative name
                double averageRegionLevelWeight = Math.Min(1.0 / regionLevelsMatched, 2.0 / 3.0);
                foreach (MatchError match in suggestion.RegionMatches.MatchErrors)
                {
                    // A zero-size error would subtract nothing anyway, since 1 - 1/(0+1) = 0.
                    if (match.ErrorSize == 0)
                        continue;

                    var errorType = match.ErrorType;
                    // A Prefix error counts as a true prefix only on that last matched level; on
                    // any other level it is costed as Fuzzy.
                    if (errorType == MatchType.Prefix && match.RegionLevel != deepestRegionLevelMatched)
                        errorType = MatchType.Fuzzy;
                    double errorWeight;
                    switch (errorType)
                    {
                        case MatchType.Fuzzy: errorWeight = FuzzyWeight; break;
                        case MatchType.FuzzyToken: errorWeight = FuzzyTokenWeight; break;
                        case MatchType.Prefix: errorWeight = PrefixWeight; break;
                        case MatchType.Neighbour: errorWeight = NeighbourWeight; break;
                        case MatchType.OptionalToken: errorWeight = OptionalTokenErrorSizeWeight; break;
                        case MatchType.ApproximateSubstitution: errorWeight = ApproximateSubstituteErrorSizeWeight; break;
                        case MatchType.DuplicateToken: errorWeight = DuplicateErrorSizeWeight; break;
                        case MatchType.SkipToken: errorWeight = SkipErrorSizeWeight; break;
                        // Error types not listed here cost nothing.
                        default: errorWeight = 0; break;
                    }

                    int errorSize = match.ErrorSize;
                    if (errorType == MatchType.Prefix)
                        errorSize += PrefixSizePenalty;

                    // Example: two matched levels (share 0.5) and one SkipToken error of size 1
                    // subtract 1.5 × 0.5 × (1 - 1/2) = 0.375.
                    confidence -= errorWeight * averageRegionLevelWeight * (1 - 1.0 / (errorSize * DissipationFactor + 1));
                }
                // Floors the result at 0, because several large errors can push confidence below
                // zero.
                return Math.Max(0, confidence);
            }
        }

        internal class RegionLevelsConfidenceComponent : ConfidenceComponent
        {
            /// <summary>
            /// Maps level keys to weights: -1 suburb 14, 0 city 16, 1 county 6, 2 state 13, 3
            /// country 4.
            /// </summary>
            private static Dictionary<int, int> __levelWeights;

            internal static readonly int CountryLevelKey;
            internal const int SuburbWeight = 14;
            internal const int CityWeight = 16;
            internal const int CountyWeight = 6;
            internal const int StateWeight = 13;
            internal const int CountryWeight = 4;
            internal static readonly int LargestLevelWeight;

            // This is for purely performance reasons. Object creation of many objects
            // per calculation was a significant cost.
            private static Dictionary<int, Dictionary<int, List<int>>> __maxWeightsByMinLevelAndCount =
                new Dictionary<int, Dictionary<int, List<int>>>();
            private static object __maxWeightsLock = new object();

            static RegionLevelsConfidenceComponent()
            {
                LargestLevelWeight = CityWeight;
                __levelWeights = new Dictionary<int, int>();
                CountryLevelKey = 3;
                __levelWeights[-1] = SuburbWeight;
                __levelWeights[0] = CityWeight;
                __levelWeights[1] = CountyWeight;
                __levelWeights[2] = StateWeight;
                __levelWeights[CountryLevelKey] = CountryWeight;
            }

            /// <summary>
            /// Builds the entry for a maxLevel on first use, under the lock. The returned
            /// dictionary is shared, so callers only read it.
            /// </summary>
            private static Dictionary<int, List<int>> GetMaxWeightsByMinLevelAndCount(int maxLevel)
            {
                lock (__maxWeightsLock)
                {
                    if (!__maxWeightsByMinLevelAndCount.ContainsKey(maxLevel))
                        __maxWeightsByMinLevelAndCount[maxLevel] = CreateMaxWeightsByMinLevelAndCount(maxLevel);

                    return __maxWeightsByMinLevelAndCount[maxLevel];
                }
            }

            /// <summary>
            /// For each minimum level from -1 up to maxLevel, this takes the weights of levels
            /// minLevel..maxLevel, sorts them in descending order and turns them into running
            /// totals. Entry k is the largest total any k+1 distinct levels can reach. Example,
            /// maxLevel 3 and minLevel -1: the weights 14,16,6,13,4 sort to 16,14,13,6,4, giving
            /// totals 16,30,43,49,53.
            /// </summary>
            private static Dictionary<int, List<int>> CreateMaxWeightsByMinLevelAndCount(int maxLevel)
            {
                var maxWeightsByMinLevelAndCount = new Dictionary<int, List<int>>();

                for (int minLevel = -1; minLevel <= maxLevel; ++minLevel)
                {
                    var keys = new int[maxLevel - minLevel + 1];
                    for (int i = 0; i < keys.Length; ++i)
                        keys[i] = minLevel + i;

                    var weights = ArrayUtils.ConvertAll(keys,
                        key => GetLevelWeight(key, maxLevel));
                    maxWeightsByMinLevelAndCount[minLevel] = ArrayUtils.StableSort(weights,
                        (weight1, weight2) => weight2.CompareTo(weight1));

                    for (int i = 1; i < maxWeightsByMinLevelAndCount[minLevel].Count; ++i)
                        maxWeightsByMinLevelAndCount[minLevel][i] += maxWeightsByMinLevelAndCount[minLevel][i - 1];
                }

                return maxWeightsByMinLevelAndCount;
            }

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion,
                TokenizedQuery query, LatLon locationHint)
            {
                // Matched levels come back deduplicated and in ascending order. Region results
                // also include their own level.
                var matchedRegionLevels = GetMatchedRegionLevels(suggestion);

                // With no matched levels there is nothing to weigh, so the component gives its
                // full score.
                if (matchedRegionLevels.Length == 0)
                    return 1;

                int totalWeight = 0;
                // Levels run from -1 up to maxLevel. For region results, maxLevel also counts the
                // levels at or below the region's own level.
                int maxLevel = suggestion.Regions.Length + (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region
                                            ? Math.Max(suggestion.RegionLevel + 1, 0)
                                            : 0);
                var normalizedRegionLevels = UpgradeMatchedLevelsToHighestWeightWithSameName(suggestion,
                    matchedRegionLevels, maxLevel);

                foreach (int level in normalizedRegionLevels)
                    totalWeight += GetLevelWeight(level, maxLevel);

                // The denominator is the best total that the same number of levels could reach.
                // Example: a street with three regions (maxLevel 3) matching levels 0 and 2 scores
                // (16+13)/30, about 0.967.
                var maxWeightsByMinLevelAndCount = GetMaxWeightsByMinLevelAndCount(maxLevel);
                // Region results at level 0 or deeper leave out the suburb level from the best
                // possible total.
                var minimumLevelKey = suggestion.ResultType == AutocompleteGeocoder.ResultType.Region
                                      && suggestion.RegionLevel >= 0 ? 0 : -1;
                var maxWeight = maxWeightsByMinLevelAndCount[minimumLevelKey][matchedRegionLevels.Length - 1];

                return (double)totalWeight / maxWeight;
            }

            /// <summary>
            /// Works from the highest matched level down. Each level may move up to a higher level,
            /// no further than the next entry's upgraded level or maxLevel, if that level has the
            /// same region name and a greater weight. Example with maxLevel 3: a county at level 1
            /// named like the state at level 2 is upgraded from weight 6 to 13.
            /// </summary>
            private int[] UpgradeMatchedLevelsToHighestWeightWithSameName(
                AutocompleteGeocoderSuggestion suggestion, int[] matchedLevels, int maxLevel)
            {

                int count = matchedLevels.Length;
                var upgradedLevels = new int[count];

                for (int index = count - 1; index >= 0; --index)
                {
                    int level = matchedLevels[index];
                    upgradedLevels[index] = level;
                    var regionName = RegionNameForLevel(suggestion, level, maxLevel);
                    int startingLevel = index < count - 1 ? upgradedLevels[index + 1] : maxLevel;
                    for (int upgradeLevel = level + 1; upgradeLevel <= startingLevel; ++upgradeLevel)
                    {
                        // For region results, levels at or below the suggestion's own level are
                        // never upgraded.
                        if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region && level <= suggestion.RegionLevel)
                            continue;

                        // Allow unsearchable regions to get a bit of confidence by considering them matched
                        // if the levels above are in fact a match. Particularly motorways are ignored in favour of
                        // just regions containing them, and the ignored regions make them unsearchable and therefore
                        // not even listed in queryPostCode, so we need to only consider matched region levels.
                        if (RegionNameForLevel(suggestion, upgradeLevel, maxLevel) == regionName &&
                            GetLevelWeight(upgradeLevel, maxLevel) > GetLevelWeight(upgradedLevels[index], maxLevel))
                        {
                            upgradedLevels[index] = upgradeLevel;
                        }
                    }
                }
                return upgradedLevels;
            }

            /// <summary>
            /// Levels 0 and below are looked up directly. Higher levels are counted down from the
            /// top: maxLevel always maps to country and maxLevel-1 to state, and every other
            /// positive level falls to county. Example: maxLevel 5 gives level 5 weight 4, level 4
            /// weight 13, and levels 1 to 3 weight 6.
            /// </summary>
            static internal int GetLevelWeight(int level, int maxLevel)
            {
                // Negative levels have a fixed weight (suburb)
                if (level < 1)
                    return __levelWeights[level];

                // Skip levels so that deep levels have more weight than shallow levels.
                return __levelWeights[Math.Max(1, level + CountryLevelKey - maxLevel)];
            }

            /// <summary>
            /// For a region result, its own level gives its name and lower levels give null. Levels
            /// above it index Regions with an offset, so with RegionLevel 0, level 2 reads
            /// Regions[1]. Level maxLevel is the country name. Negative levels index Subregions
            /// from the end, so -1 is the last subregion.
            /// </summary>
            private string RegionNameForLevel(AutocompleteGeocoderSuggestion suggestion, int level, int maxLevel)
            {
                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region && level == suggestion.RegionLevel)
                    return suggestion.Name;
                if (level >= 0)
                {
                    if (level == maxLevel)
                        return CountryToString.ToString(suggestion.Country);
                    if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
                    {
                        if (level <= suggestion.RegionLevel)
                            return null;
                        return suggestion.Regions[level - suggestion.RegionLevel - 1];
                    }
                    return suggestion.Regions[level];
                }

                return suggestion.Subregions[level + suggestion.Subregions.Length];
            }

            private int[] GetMatchedRegionLevels(AutocompleteGeocoderSuggestion suggestion)
            {
                // The set removes duplicates, so a region level that is both matched and the
                // suggestion's own level counts only once.
                var regionLevels = new Set<int>(suggestion.RegionMatches.RegionLevelsMatched);

                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
                    regionLevels.Add(suggestion.RegionLevel);// Consider the suggestion region itself as a match when calculating weights.

                var sortedLevels = regionLevels.ToArray();
                Array.Sort(sortedLevels);
                return sortedLevels;
            }
        }

        internal class SizeConfidenceComponent : ConfidenceComponent
        {
            /// <summary>
            /// Thresholds and fixed scores for region size. RegionSizeNotLoaded marks suggestions
            /// that have to use the bounding box area instead.
            /// </summary>
            private const double CitySizeSquareDegreesCap = 0.1;
            private const int MaxRegionSize = 7;
            private const int RegionSizeNotLoaded = -2;
            private const double ScoreForNonTopLevelRegion = 0.6;
            private const double ScoreForTopLevelRegion = 0.9;
            private const double ScoreForStreet = 0.7;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                // Only region results at level 0 or below that have a bounding box are scored by
                // size. Those without a box fall through to the street score.
                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region && suggestion.RegionLevel <= 0 && suggestion.BoundingBox != null)
                {
                    // Size Penalty
                    return suggestion.RegionSize != RegionSizeNotLoaded
                        ? CalculateSizeScore(suggestion)
                        : CalculateLegacySizeScore(suggestion);
                }

                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region && suggestion.RegionLevel > 0)
                {
                    // Give a little bit of extra confidence to top-level (non-sublevel) regions
                    // because adding sublevels is trivial for the caller to do.
                    return suggestion.Regions.Length != 0 ? ScoreForNonTopLevelRegion : ScoreForTopLevelRegion;
                }

                // Normal weights for streets -- site regions do not have a bounding box.
                return ScoreForStreet;
            }

            private double CalculateSizeScore(AutocompleteGeocoderSuggestion suggestion)
            {
                // Maps RegionSize onto eighths: a size of 3 gives 4/8 = 0.5 and a size of 7 gives
                // 1.
                return ((double)suggestion.RegionSize + 1) / (MaxRegionSize + 1);
            }

            private double CalculateLegacySizeScore(AutocompleteGeocoderSuggestion suggestion)
            {
                // The box area in square degrees is capped at 0.1 and square-rooted. For example,
                // an area of 0.025 gives sqrt(0.25) = 0.5, and any area of 0.1 or more gives 1.
                double area = suggestion.BoundingBox.Width * suggestion.BoundingBox.Height;
                // Leave at zero if the area is large, scaling up to one as the region area decreases to the size of a suburb/city.
                double sizeConfidenceComponent = Math.Sqrt(Math.Min(1, area / CitySizeSquareDegreesCap));

                return sizeConfidenceComponent;
            }
        }

        internal class PostCodeConfidenceComponent : ConfidenceComponent
        {
            private const double LongFormPostCodeMatch = 1;
            private const double ShortFormPostCodeMatch = 0.8;
            private const double ShortFormPrefixMatch = 0.65;
            private const double ShortFormLastCharError = 0.5;
            private const double ShortFormEditDistance1Error = 0.4;
            private const double ShortFormMultiCharError = 0.2;
            private const double ShortFormPrefixMatchWithError = 0.10;
            private const double InvalidPostCode = 0;
            private const double NoPostCodeToMatch = 0.8;

            /// <summary>
            /// The score depends only on the suggestion's PostCodeMatchType; the query and the
            /// location hint are not used.
            /// </summary>
            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                return ScoreForMatchType(suggestion.PostCodeMatchType);
            }

            /// <summary>
            /// Stronger match types map to higher fractions. Multi-character errors and Nearby
            /// share 0.2, NoMatch gets 0.8, and any type not listed scores 0.
            /// </summary>
            public double ScoreForMatchType(PostCodeMatchType matchType)
            {
                switch (matchType)
                {
                    case PostCodeMatchType.FullPostCodeMatch:
                        return LongFormPostCodeMatch;
                    case PostCodeMatchType.ShortFormPostCodeMatch:
                        return ShortFormPostCodeMatch;
                    case PostCodeMatchType.ShortFormPrefixMatch:
                        return ShortFormPrefixMatch;
                    case PostCodeMatchType.ShortFormMatchWithLastCharError:
                        return ShortFormLastCharError;
                    case PostCodeMatchType.ShortFormMatchWithMinorError:
                        return ShortFormEditDistance1Error;
                    case PostCodeMatchType.ShortFormMatchWithMultiCharError:
                    case PostCodeMatchType.Nearby:
                        return ShortFormMultiCharError;
                    case PostCodeMatchType.ShortFormPrefixMatchWithError:
                        return ShortFormPrefixMatchWithError;
                    case PostCodeMatchType.NoMatch:
                        return NoPostCodeToMatch;
                    default: return InvalidPostCode;
                }
            }
        }

        internal class PostCodeProximityConfidenceComponent : ConfidenceComponent
        {
            private const double MaxConfidenceForInexactPostCode = 0.5;
            private const double MaxMetresForRegionPostCodeMatch = 20000;
            private const double ConfidenceForUnverifiedPostCodePrefix = 0.5;
            private const double ConfidenceForUnspecifiedPostCodeMatchCost = 0.3;
            private const double ConfidenceForOverlappingPostCode = 0.75;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                // Regions are valid if found by prefix matching.
                if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
                {
                    // Without a matched short post code, a region keeps the full score if the
                    // query had no post code, and half of it if the query had one.
                    if (String.IsNullOrEmpty(suggestion.QueryPostCodeData.MatchedShortPostCode))
                        return string.IsNullOrEmpty(suggestion.QueryPostCodeData.PostCodeQuery) ? 1 : MaxConfidenceForInexactPostCode;

                    // When a short post code did match, Nearby and ShortFormPrefixMatch give 0.3,
                    // ShortFormMatchWithLastCharError gives 0.75, and any other match type gives
                    // the full score.
                    switch (suggestion.RegionMatches.PostCodeMatch)
                    {
                        case PostCodeMatchType.Nearby:
                        case PostCodeMatchType.ShortFormPrefixMatch:
                            return ConfidenceForUnspecifiedPostCodeMatchCost;
                        case PostCodeMatchType.ShortFormMatchWithLastCharError:
                            return ConfidenceForOverlappingPostCode;
                        default:
                            return 1;
                    }
                }
                return 1;
            }
        }

        internal class MileMarkerNameConfidenceComponent : ConfidenceComponent
        {
            private const double PrimaryNameWeight = 0.75;
            private const double DissipationFactor = 0.25;

            override public double CalculateNormalizedScore(AutocompleteGeocoderSuggestion suggestion, TokenizedQuery query, LatLon locationHint)
            {
                // Split the query into two components
                int indexOfComma = query.PrimaryQuery.Query.IndexOf(',');
                if (indexOfComma < 0)
                    indexOfComma = query.PrimaryQuery.Query.Length;
                string primaryTerm = query.PrimaryQuery.Query.Substring(0, indexOfComma).Trim();
                string secondaryTerm = query.PrimaryQuery.Query.Substring(indexOfComma).Trim();
                if (secondaryTerm.Length == 0)
                    secondaryTerm = ", ";

                int editDistancePrimary = MathUtil.EditDistance(suggestion.Name.ToLower(), primaryTerm.ToLower());
                // The secondary term is compared with the suggestion's suffix and country name
                // joined by ", ", both sides lower-cased.
                string countryLabel = suggestion.Suffix + ", " + CountryToString.ToString(suggestion.Country);
                int editDistanceSecondaryTerm = MathUtil.EditDistance(countryLabel.ToLower(), secondaryTerm.ToLower());

                // Dissipate the result
                double dissipatedEditDistancePrimary = 1 / (editDistancePrimary * DissipationFactor + 1);
                double dissipatedEditDistanceSecondaryTerm = 1 / (editDistanceSecondaryTerm * DissipationFactor + 1);

                // DissipationFactor also serves as the secondary weight (0.25), so a perfect match
                // scores 0.75 + 0.25 = 1. Example: a primary distance of 0 and a secondary
                // distance of 4 give 0.75 + 0.25×0.5 = 0.875.
                double adjustedConfidence = (dissipatedEditDistancePrimary * PrimaryNameWeight) +
                                          (dissipatedEditDistanceSecondaryTerm * DissipationFactor);
                return adjustedConfidence;
            }
        }
    }
}
