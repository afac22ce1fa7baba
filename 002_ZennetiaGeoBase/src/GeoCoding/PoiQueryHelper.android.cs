/*
 * Maps free-text category words to PoiType values and runs nearby POI searches, turning raw hits
 * into ranked suggestions. PoiTypesForQuery builds one shared, sorted list of lowercase key/type
 * pairs on its first call. The keys come from PoiType names with simple plurals, from restaurant
 * subtypes shifted into the PoiType range, and from a few fixed synonyms. It then binary-searches
 * that list for exact or prefix matches. QueryPoi streams hits from DataQuery through a callback
 * that drops near-duplicates and tells the query when enough have arrived; each hit is then
 * reverse-geocoded, scored by distance and name similarity, sorted and cut to the limit.
 * GetConfidenceFromPoi is also used by relative searches to score outer results against an inner
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Mapping;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    class PoiQueryHelper
    {
        /// <summary>
        /// Number of results beyond the requested limit that the search callback keeps accepting
        /// before it returns ShouldStop, so the final sort has more candidates to choose the best
        /// ones from. The value is picked by ExtraResultCountForSearchDepth.
        /// </summary>
        private enum ExtraCandidatesForBetterResults
        {
            Low = 10,
            Medium = 40,
            High = 80
        }

        /// <summary>
        /// Passed to DataQuery.QueryPoiWithCenterBias as its search count. Name queries always use
        /// Low, whatever the search depth.
        /// </summary>
        private enum SearchBoxSizeCounts
        {
            Low = 2,
            Medium = 3,
            High = 4
        }

        /// <summary>
        /// Radius used to inflate a point location into a search box. Queries with a name use 10
        /// miles; category-only queries (null or empty query) use 5.
        /// </summary>
        const int SearchRadiusForNameMiles = 10;
        const int SearchRadiusForCategoryMiles = 5;

        /// <summary>
        /// Scales the edit distance in GetNameScore when the query is not a substring of the name.
        /// For example, an edit distance of 4 gives 0.30 / (4 × 0.15 + 1) = 0.1875.
        /// </summary>
        const double LevenshteinDissipationFactor = 0.15;
        const double PrefixDissipationFactor = 0.20;
        /// <summary>
        /// Each character of the name after the matched query divides the score: 5 trailing
        /// characters give 1 / (5 × 0.10 + 1) ≈ 0.667.
        /// </summary>
        const double SuffixDissipationFactor = 0.10;
        const double MaxWeightForNoMatch = 0.30;
        /// <summary>
        /// Used twice in GetNameScore: as the multiplier when the match starts inside a word, and
        /// as the per-character factor for text before the match.
        /// </summary>
        const double MaxWeightForMatchInsideWord = 0.20;

        /// <summary>
        /// Restaurant subtypes are stored as PoiType values by adding this offset to the
        /// PoiRestaurantType integer. Reverse lookups must subtract it again.
        /// </summary>
        const int RestaurantPoiTypeOffset = 5800;

        /// <summary>
        /// Built once, under __poiMappingLock, and only read after that. It is kept sorted by
        /// ordinal key and then by PoiType, and the BinarySearch and the contiguous scan in
        /// PoiTypesForQuery both depend on that order.
        /// </summary>
        static List<PoiMapping> __poiMappings = null;
        static object __poiMappingLock = new object();

        public static PoiType[] PoiTypesForQuery(string query, PoiType[] typeRestrictions, bool prefix)
        {
            // The lock makes concurrent first callers build the list only once. The reads that
            // follow happen outside the lock, because the list is fully built before it is
            // assigned and is not changed afterwards.
            lock (__poiMappingLock)
            {
                if (__poiMappings == null)
                {
                    __poiMappings = GenerateCategoryNames();
                }
            }

            // Keys were built lowercase, so the query is normalized and trimmed before the lookup.
            query = StringUtil.Normalize(query).Trim();
            PoiMapping mapping = new PoiMapping() { Key = query, PoiType = PoiType.Unknown };
            // Ordering follows PoiMapping.CompareTo: ordinal key first, then PoiType.
            int index = __poiMappings.BinarySearch(mapping);
            if (index < 0)
            {
                index = ~index; // No exact match was found, so get the first possible match
            }

            // A Set removes repeated types, because several keys (for example "hotel" and
            // "hotels") can map to the same PoiType.
            Set<PoiType> matchingTypes = new Set<PoiType>();

            // Since keys are sorted ordinally, every key that starts with the query sits in one
            // contiguous run from the insertion point. The loop stops at the first key that fails.
            // With prefix = false, only entries whose key equals the query are visited.
            for (; index < __poiMappings.Count && IsPoiTypeMatch(__poiMappings[index], query, prefix); ++index)
            {
                // A null or empty restriction array means every matched type is accepted.
                if (typeRestrictions.IsNullOrEmpty() || typeRestrictions.Contains(__poiMappings[index].PoiType))
                {
                    matchingTypes.Add(__poiMappings[index].PoiType);
                }
            }

            // Returns an empty array when nothing matched, and callers test Length for that.
            return matchingTypes.ToArray();
        }

        private static bool IsPoiTypeMatch(PoiMapping mapping, string query, bool prefix)
        {
            // Prefix mode uses an ordinal StartsWith; otherwise the key must equal the query
            // exactly.
            return (prefix && mapping.Key.StartsWith(query, StringComparison.Ordinal)) || (!prefix && mapping.Key == query);
        }

        /// <summary>
        /// Key/type pair ordered by ordinal key and then by type, so one key can appear once per
        /// distinct type.
        /// </summary>
        private class PoiMapping : IComparable<PoiMapping>
        {
            public string Key;
            public PoiType PoiType;

            public int CompareTo(PoiMapping other)
            {
                int compareResult = String.CompareOrdinal(Key, other.Key);
                return compareResult == 0 ? PoiType.CompareTo(other.PoiType) : compareResult;
            }
        }

        /// <summary>
        /// Each AddMapping keeps the list sorted and skips exact duplicate pairs, so the three
        /// sources produce the same list whatever order they run in.
        /// </summary>
        static List<PoiMapping> GenerateCategoryNames()
        {
            List<PoiMapping> mappings = new List<PoiMapping>();

            AddInferredPoiTypeMappingsToList(mappings);
            AddInferredPoiRestaurantTypeMappingsToList(mappings);
            AddExplicitMappingsToList(mappings);

            return mappings;
        }

        /// <summary>
        /// For each PoiType except Unknown, splits the CamelCase name into lowercase words and adds
        /// every leading run of words, plus a naive English plural of each run. For example,
        /// HotelMotel yields "hotel", "hotels", "hotel motel" and "hotel motels".
        /// </summary>
        private static void AddInferredPoiTypeMappingsToList(List<PoiMapping> mappings)
        {
            foreach (PoiType poiType in Enum.GetValues(typeof(PoiType)))
            {
                if (poiType != PoiType.Unknown)
                {
                    string poiTypeString = CamelCaseToWords(poiType.ToString()).ToLower();

                    string[] poiPieces = poiTypeString.Split(' ');
                    string incrementalPoi = string.Empty;

                    for (int i = 0; i < poiPieces.Length; ++i)
                    {
                        incrementalPoi += ((incrementalPoi.Length > 0) ? " " : string.Empty) + poiPieces[i];
                        AddMapping(mappings, incrementalPoi, poiType);

                        // A consonant followed by "y" becomes "ies". The check poiPieces[i].Length
                        // > 1 makes sure the letter inspected before the "y" belongs to the same
                        // word rather than being the joining space.
                        if (incrementalPoi.EndsWith("y", StringComparison.Ordinal) && poiPieces[i].Length > 1 && "aeiou".IndexOf(incrementalPoi[incrementalPoi.Length - 2]) < 0)
                        {
                            string mapping = incrementalPoi.Substring(0, incrementalPoi.Length - 1) + "ies";
                            AddMapping(mappings, mapping, poiType);
                        }
                        else if (incrementalPoi.EndsWith("ch", StringComparison.Ordinal) || incrementalPoi.EndsWith("sh", StringComparison.Ordinal) || incrementalPoi.EndsWith("ss", StringComparison.Ordinal) || incrementalPoi.EndsWith("x", StringComparison.Ordinal))
                        {
                            // Sibilant endings (ch, sh, ss, x) take "es".
                            string mapping = incrementalPoi + "es";
                            AddMapping(mappings, mapping, poiType);
                        }
                        else if (!incrementalPoi.EndsWith("s") && !incrementalPoi.EndsWith("ed", StringComparison.Ordinal) && !incrementalPoi.EndsWith("ing", StringComparison.Ordinal) && poiPieces[i] != "and")
                        {
                            // Otherwise "s" is appended, unless the run already ends in s, ed or
                            // ing, or its last word is "and", where a plural would make no sense.
                            string mapping = incrementalPoi + "s";
                            AddMapping(mappings, mapping, poiType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restaurant enum names are lowercased and split on underscores, and every leading run of
        /// words is added. Unlike PoiType names, no plurals are generated. OTHER and UNKNOWN are
        /// skipped.
        /// </summary>
        private static void AddInferredPoiRestaurantTypeMappingsToList(List<PoiMapping> mappings)
        {
            foreach (PoiRestaurantType poiType in Enum.GetValues(typeof(PoiRestaurantType)))
            {
                switch (poiType)
                {
                    case PoiRestaurantType.OTHER:
                    case PoiRestaurantType.UNKNOWN:
                        break;

                    default:
                        string[] poiPieces = poiType.ToString().ToLower().Split('_');
                        string incrementalPoi = string.Empty;

                        for (int i = 0; i < poiPieces.Length; ++i)
                        {
                            incrementalPoi += ((incrementalPoi.Length > 0) ? " " : string.Empty) + poiPieces[i];
                            // Stored as PoiType 5800 + the restaurant value, matching
                            // RestaurantPoiTypeOffset.
                            AddMapping(mappings, incrementalPoi, (PoiType) (RestaurantPoiTypeOffset + (int) poiType));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Synonyms that the enum names do not produce. Plurals such as "motels" must be listed
        /// here, because explicit entries are not pluralized.
        /// </summary>
        private static void AddExplicitMappingsToList(List<PoiMapping> mappings)
        {
            AddMapping(mappings, "fuel", PoiType.PetrolStation);
            AddMapping(mappings, "gas", PoiType.PetrolStation);
            AddMapping(mappings, "dining", PoiType.Restaurant);
            AddMapping(mappings, "motel", PoiType.HotelMotel);
            AddMapping(mappings, "motels", PoiType.HotelMotel);
            AddMapping(mappings, "lodging", PoiType.HotelMotel);
            AddMapping(mappings, "public amenities", PoiType.ToiletPublicAmenities);
        }

        /// <summary>
        /// Inserts at the binary-search insertion point so the list stays sorted. A pair with an
        /// equal key and type is found (index ≥ 0) and not added again.
        /// </summary>
        private static void AddMapping(List<PoiMapping> mappings, string mapping, PoiType type)
        {
            PoiMapping mappingObject = new PoiMapping() { Key = mapping, PoiType = type };
            int index = mappings.BinarySearch(mappingObject);
            if (index < 0)
            {
                mappings.Insert(~index, mappingObject);
            }
        }

        private static string CamelCaseToWords(string input)
        {
            // Puts a space before each capital that follows a lowercase letter, so "PetrolStation"
            // becomes "Petrol Station". Consecutive capitals are left together.
            return Regex.Replace(input, "(?<=[a-z])([A-Z])", " $1", RegexOptions.Compiled).Trim();
        }

        /// <summary>
        /// Searches for results at a specified location.
        /// </summary>
        /// <param name="query">Search term or null to search for any results.</param>
        /// <param name="location">Location around which to search</param>
        /// <param name="types">Types of POI to search for.</param>
        /// <param name="countries">Countries to restrict search to.</param>
        /// <param name="limit">The desired number of results.</param>
        /// <param name="resultType">The type of results returnd.</param>
        /// <param name="searchDepth">Zero-indexed value indicating increasing search depth.</param>
        /// <returns>The sorted result set.</returns>
        public static LocationSearchSuggestion[] QueryPoi(string query, LatLon location, PoiType[] types, Country[] countries, int limit, LocationSearch.ResultType resultType, LocationSearch.SearchDepth searchDepth)
        {
            // A zero-size box at the location. It is kept as the scoring reference, while an
            // inflated copy is used to search.
            BoundingBox bbox = new BoundingBox { P1 = location, P2 = location };

            // Example: a non-empty query uses 10 miles, which MathUtil.ConvertUnits turns into
            // degrees for BoundingBox.Inflate.
            int searchRadiusMiles = String.IsNullOrEmpty(query) ? SearchRadiusForCategoryMiles : SearchRadiusForNameMiles;
            double searchRadiusDegrees = MathUtil.ConvertUnits(searchRadiusMiles, DistanceUnit.MILES, DistanceUnit.DEGREES);

            // The inflation is done on a separate box, so scoring still measures distance from the
            // original point.
            BoundingBox searchBoundingBox = new BoundingBox(bbox);
            searchBoundingBox.Inflate(searchRadiusDegrees);

            return QueryPoi(query, searchBoundingBox, bbox, types, countries, limit, resultType, searchDepth);
        }

        /// <summary>
        /// Searches for results at a specified location.
        /// </summary>
        /// <param name="query">Search term or null to search for any results.</param>
        /// <param name="bbox">Area in which to search.</param>
        /// <param name="types">Types of POI to search for.</param>
        /// <param name="countries">Countries to restrict search to.</param>
        /// <param name="limit">The desired number of results.</param>
        /// <param name="resultType">The type of results returnd.</param>
        /// <param name="searchDepth">Zero-indexed value indicating increasing search depth.</param>
        /// <returns>The sorted result set.</returns>
        public static LocationSearchSuggestion[] QueryPoi(string query, BoundingBox bbox, PoiType[] types, Country[] countries, int limit, LocationSearch.ResultType resultType, LocationSearch.SearchDepth searchDepth)
        {
            // The same box serves as both the search area and the scoring reference, with no
            // radius added.
            return QueryPoi(query, bbox, bbox, types, countries, limit, resultType, searchDepth);
        }
        
        private static LocationSearchSuggestion[] QueryPoi(string query, BoundingBox searchBbox, BoundingBox queryBbox, PoiType[] types, Country[] countries, int limit, LocationSearch.ResultType resultType, LocationSearch.SearchDepth searchDepth)
        {
            List<Poi> results = new List<Poi>();
            // Extra results allowed past the limit, taken from the search depth.
            int extraResults = ExtraResultCountForSearchDepth(searchDepth);

            // Called by DataQuery for each POI found. It returns Searching while fewer than limit
            // unique results are held, ReachedPreliminaryLimit from limit up to limit + extra, and
            // ShouldStop after that. For example, with limit 10 at Medium depth it stops once 50
            // results are held. The count can also drop when AddIfNotDuplicate removes entries.
            Func<Poi, DataQuery.PoiSearchState> resultCallback = poi =>
                                                                     {
                                                                         AddIfNotDuplicate(results, poi);
                                                                         if (results.Count >= limit)
                                                                         {
                                                                             if (results.Count >= limit + extraResults)
                                                                             {
                                                                                 return DataQuery.PoiSearchState.ShouldStop;
                                                                             }
                                                                             return DataQuery.PoiSearchState.ReachedPreliminaryLimit;
                                                                         }
                                                                         return DataQuery.PoiSearchState.Searching;
                                                                     };

            DataQuery.QueryPoiWithCenterBias(searchBbox, types, query, countries, resultCallback, MaxSearchesForSearch(searchDepth, query));

            // POIs that cannot be reverse-geocoded are dropped here, so there may be fewer
            // suggestions than collected results.
            LocationSearchSuggestion[] suggestions = ConvertSuggestions(results, query, queryBbox, resultType);

            Array.Sort(suggestions, LocationSearch.CompareSuggestions);

            // Only the best `limit` suggestions survive, after sorting; the extra candidates
            // existed only to improve this choice.
            var suggestionsArray = suggestions.SubArray(0, MathUtil.Min(suggestions.Length, limit));

            return suggestionsArray;
        }

        /// <summary>
        /// Any depth other than Low or High gets the Medium count.
        /// </summary>
        private static int ExtraResultCountForSearchDepth(LocationSearch.SearchDepth searchDepth)
        {
            switch (searchDepth)
            {
                case LocationSearch.SearchDepth.Low:
                    return (int)ExtraCandidatesForBetterResults.Low;
                case LocationSearch.SearchDepth.High:
                    return (int)ExtraCandidatesForBetterResults.High;
                default:
                    return (int)ExtraCandidatesForBetterResults.Medium;
            }
        }

        private static int MaxSearchesForSearch(LocationSearch.SearchDepth searchDepth, string query)
        {
            // Name queries are capped at Low (2) regardless of depth; only category-only searches
            // scale with depth.
            if (!String.IsNullOrEmpty(query))
            {
                return (int) SearchBoxSizeCounts.Low;
            }

            switch (searchDepth)
            {
                case LocationSearch.SearchDepth.Low:
                    return (int) SearchBoxSizeCounts.Low;
                case LocationSearch.SearchDepth.High:
                    return (int) SearchBoxSizeCounts.High;
                default:
                    return (int) SearchBoxSizeCounts.Medium;
            }
        }

        /// <summary>
        /// Runs two passes. First, the new POI is discarded if it is redundant against any existing
        /// one, meaning its name contains or equals an existing nearby name. Otherwise, existing
        /// entries whose names strictly contain the new name are removed, and the new one is
        /// appended. For example, with "city pizza" held, a nearby "city pizza downtown" is
        /// dropped; in the opposite order, the longer entry is removed.
        /// </summary>
        private static void AddIfNotDuplicate(List<Poi> previousResults, Poi newResult)
        {
            string normalizedNewResult = NormalizeName(newResult);

            foreach (Poi previousResult in previousResults)
            {
                if (IsRedundantResult(newResult, previousResult, normalizedNewResult, NormalizeName(previousResult), true))
                {
                    return;
                }
            }
            
            // Iterate backwards in case we are removing entries in the process
            // This is the result of testing; better results when we keep the most specific one
            for (int i = previousResults.Count - 1; i >= 0; --i)
            {
                if (IsRedundantResult(previousResults[i], newResult, NormalizeName(previousResults[i]), normalizedNewResult, false))
                {
                    previousResults.RemoveAt(i);
                }
            }

            previousResults.Add(newResult);
        }

        private static bool IsRedundantResult(Poi poi, Poi relativePoi, string normalizedPoiName, string normalizedRelativePoiName, bool isNew)
        {
            // With isNew true, equal names also count as redundant; with false, the existing name
            // must be strictly longer, so an equal name is never removed in the second pass.
            bool relativeNameIsSubstring = normalizedPoiName.IndexOf(normalizedRelativePoiName, StringComparison.Ordinal) >= 0 && (normalizedPoiName.Length > normalizedRelativePoiName.Length || isNew);
            // Equal lengths combined with the substring test mean identical names. If the phone
            // numbers also match, the allowed squared distance is nine times larger, which is
            // three times the distance.
            bool exactNameMatchIsSimilar = normalizedPoiName.Length == normalizedRelativePoiName.Length && poi.Phone == relativePoi.Phone;
            var maxDistanceSqr = exactNameMatchIsSimilar ? 9000000 : 1000000;
            return relativeNameIsSubstring && MathUtil.GetEstimatedDistSqr(poi.Location, relativePoi.Location) < maxDistanceSqr;
        }

        private static string NormalizeName(Poi poi)
        {
            // After normalization, "&" is replaced with "and" so "a & b" and "a and b" compare
            // equal.
            string normalizedName = StringUtil.Normalize(poi.Name);
            return normalizedName.Replace("&", "and");
        }

        /// <summary>
        /// Each POI is reverse-geocoded for its address fields. A null geocode or a missing address
        /// yields a null entry, which is filtered out at the end. Confidence is scored against the
        /// given box.
        /// </summary>
        static LocationSearchSuggestion[] ConvertSuggestions(IEnumerable<Poi> results, string query, BoundingBox searchLocation, LocationSearch.ResultType resultType)
        {
            var suggestions = results.ConvertAll(poi =>
                        {
                            GeoCodeFull geocodeResult = GeoCoder.ReverseGeoCodeFull(poi.Location);

                            if (geocodeResult == null || geocodeResult.Address == null)
                            {
                                return null;
                            }

                            Address address = geocodeResult.Address;
                            // The street number is removed, so the address describes the street
                            // around the POI rather than a specific house.
                            address.StripStreetNumber();

                            var suggestion = new LocationSearchSuggestion
                                                 {
                                                     Name = poi.Name,
                                                     ResultType = resultType,
                                                     PoiTypes = new[] { poi.Type },
                                                     Location = poi.Location,
                                                     Intersection = geocodeResult.Intersection,
                                                     BoundingBox = null,
                                                     Confidence = GetConfidenceFromPoi(poi.Name, poi.Location, query, searchLocation),

                                                     StreetName = String.IsNullOrEmpty(address.PrimaryName) ? null : address.PrimaryName,
                                                     Regions = address.Regions,
                                                     Subregions = address.SubRegions,
                                                     RegionLevel = -999,
                                                     PostCode = String.IsNullOrEmpty(address.PostalCode) ? null : address.PostalCode,
                                                     Country = address.Country,

                                                     DisplayText = GetDescriptionForPoi(poi, address, false),
                                                     DisplayTextWithCountry = GetDescriptionForPoi(poi, address, true),
                                                     Address = address.ToGeocodeResult().FoundAddress,
                                                     CustomData = CustomDataForSuggestion(poi),
                                                 };
                            suggestion.SetLink(geocodeResult.StreetLink);
                            return suggestion;
                        });

            // Removes the POIs whose reverse geocode failed.
            return suggestions.FindAll(suggestion => suggestion != null);
        }

        /// <summary>
        /// Exposes the POI's phone number to callers under the key "Phone".
        /// </summary>
        static Dictionary<string, object> CustomDataForSuggestion(Poi suggestion)
        {
            var result = new Dictionary<string, object>();
            result.Add("Phone", suggestion.Phone);

            return result;
        }

        /// <summary>
        /// Gets the confidence for a POI.
        /// </summary>
        /// <param name="poiName">The name of the POI.</param>
        /// <param name="poiLocation">The location of the POI.</param>
        /// <param name="query">The search query (optional).</param>
        /// <param name="searchLocation">The search location around which distance is weighted.</param>
        /// <returns>The confidence that the POI is correct.</returns>
        public static double GetConfidenceFromPoi(string poiName, LatLon poiLocation, string query, BoundingBox searchLocation)
        {
            // With a query, the result is 0.4 × distance + 0.4 × name + 0.2, so scores in the 0–1
            // range give 0.2 to 1.0. For example, distance 1.0 and name 0.5 give 0.4 + 0.2 + 0.2 =
            // 0.8. Without a query, the distance score is used alone.
            if (!String.IsNullOrEmpty(query))
            {
                return GetDistanceScore(poiLocation, searchLocation) * 0.4 +
                       GetNameScore(poiName, query) * 0.4 +
                       (1.0 - 0.4 - 0.4);
            }
            
            return GetDistanceScore(poiLocation, searchLocation)* 1 + 0;
        }

        /// <summary>
        /// Simplifies to d1 − (1 − d2) / 10, floored at 0. Here d1 is the dissipation score between
        /// the POI and the nearest point of the box, and d2 is that score between the box centre
        /// and that nearest point. For example, d1 = 0.8 and d2 = 0.5 give 0.8 − 0.05 = 0.75.
        /// </summary>
        static double GetDistanceScore(LatLon poiLocation, BoundingBox searchLocation)
        {
            LatLon closestPointToCenter = searchLocation.ClosestPointTo(poiLocation);

            double distanceFromPointToCenterScore = 1.0 - MathUtil.GetDistanceDissipationScore(poiLocation, closestPointToCenter);
            double distanceFromCenterToPointScore = (1.0 - MathUtil.GetDistanceDissipationScore(searchLocation.Center, closestPointToCenter)) / 10.0;
            return Math.Max(0, 1 - distanceFromPointToCenterScore - distanceFromCenterToPointScore);
        }

        /// <summary>
        /// If the query is not a substring of the name, the score is 0.30 / (0.15 × editDistance +
        /// 1). Otherwise it is 1 / (0.2 × charsBefore + 1) × 1 / (0.1 × charsAfter + 1), times 0.2
        /// when the match starts inside a word. For example, name "city pizza" with query "pizza"
        /// gives 1.0 × 1 / (5 × 0.2 + 1) × 1 = 0.5, and an exact match gives 1.0.
        /// </summary>
        static double GetNameScore(string poiName, string query)
        {
            poiName = StringUtil.Normalize(poiName);
            query = StringUtil.Normalize(query);

            int queryIndex = poiName.IndexOf(query, StringComparison.Ordinal);

            if (queryIndex < 0)
            {
                int editDistance = MathUtil.EditDistance(poiName, query);
                return MaxWeightForNoMatch / ((editDistance * LevenshteinDissipationFactor) + 1);
            }

            string previousPoiNamePart = poiName.Substring(0, queryIndex);
            string nextPoiNamePart = poiName.Substring(queryIndex + query.Length);

            double previousPoiNamePartScore = 1.0;

            // The preceding text is non-empty and does not end in whitespace (TrimEnd left its
            // length unchanged), so the match starts in the middle of a word.
            if (previousPoiNamePart.Length > 0 && previousPoiNamePart.TrimEnd().Length == previousPoiNamePart.Length)
            {
                previousPoiNamePartScore = MaxWeightForMatchInsideWord;
            }

            double prefixScore = 1.0 / ((previousPoiNamePart.Length * MaxWeightForMatchInsideWord) + 1);
            double suffixScore = 1.0 / ((nextPoiNamePart.Length * SuffixDissipationFactor) + 1);
            return previousPoiNamePartScore * prefixScore * suffixScore;
        }

        static string GetDescriptionForPoi(Poi poi, Address rgc, bool includeCountry)
        {
            // Returns "Name, address": the full address string when the country is wanted, and the
            // formatted address without it otherwise.
            return string.Format("{0}, {1}", poi.Name, includeCountry ? rgc.ToString() : rgc.FormattedAddress);
        }
    }
}
