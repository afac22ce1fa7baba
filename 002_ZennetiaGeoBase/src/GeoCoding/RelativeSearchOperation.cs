/*
 * Base class for "outer relation inner" searches. FindSuggestions splits the query and lets the
 * subclass prepare. It then runs a nested LocationSearch for the inner part; that search is cached
 * by search ID, and calls sharing an ID are serialized by a shared pool of lock objects. For each
 * inner suggestion, the subclass supplies outer results, which are scored against all inner
 * suggestions and merged without location duplicates until the limit is reached or the operation
 * is cancelled. TryCancel sets a flag and cancels any inner search that is running.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Mapping;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    public abstract class RelativeSearchOperation : LocationSearchOperation
    {
        /// <summary>
        /// Inner parts shorter than 3 characters yield no results.
        /// </summary>
        const int MinimumInnerQueryLength = 3;
        /// <summary>
        /// The nested inner search asks for at most 10 suggestions.
        /// </summary>
        const int InnerQueryResultsLimit = 10;
        LocationSearch _innerSearch;
        LocationSearchResult _innerResult;
        RelativeSource.RelativeQueryType _relativeType;
        bool _cancelled;

        protected abstract LocationSearchSuggestion[] SearchNearInnerSuggestion(string outerQuery, LocationSearchSuggestion innerSuggestion, RelativeSource.RelativeQueryType relativeType);
        protected abstract double GetOuterConfidence(LocationSearchSuggestion outerSuggestion, BoundingBox innerSuggestionLocation);
        protected LocationSearchArgs SearchArgs { get; set; }

        object _innerSearchLock = new Object();
        /// <summary>
        /// Filled through AddError and copied into the result's Errors.
        /// </summary>
        List<string> _errors = new List<string>();

        public RelativeSearchOperation(LocationSearchArgs args)
        {
            SearchArgs = args;
        }

        public PoiType[] PoiTypesForOuterQuery(string outerQuery)
        {
            return PoiQueryHelper.PoiTypesForQuery(outerQuery, SearchArgs.PoiTypes, false);
        }

        public sealed override LocationSearchResult FindResults()
        {
            // A result count that reaches the limit is reported as TooManyResults.
            LocationSearchSuggestion[] suggestions = FindSuggestions();
            return new LocationSearchResult()
            {
                Suggestions = suggestions,
                Errors = _errors.ToArray(),
                Status = suggestions.Length < SearchArgs.ResultsLimit ? SearchResult.SearchCompleted : SearchResult.TooManyResults
            };
        }

        private LocationSearchSuggestion[] FindSuggestions()
        {
            string outerQuery, innerQuery;

            // Also sets _relativeType, which GetConfidence and SearchNearInnerSuggestion rely on
            // later.
            if (!RelativeSource.IsRelativeQuery(SearchArgs.Query, out outerQuery, out innerQuery, out _relativeType) || innerQuery.Length < MinimumInnerQueryLength)
            {
                return new LocationSearchSuggestion[0];
            }

            if (!PrepareForQuery(outerQuery))
            {
                return new LocationSearchSuggestion[0];
            }
            
            // Stored in a field because GetConfidence scores every outer result against all inner
            // suggestions.
            _innerResult = PerformInnerSearch(innerQuery, _relativeType);

            if (_innerResult == null || _innerResult.Suggestions.Length == 0 || _cancelled)
            {
                return new LocationSearchSuggestion[0];
            }

            LocationSearchSuggestion[] suggestions = new LocationSearchSuggestion[0];

            foreach (LocationSearchSuggestion innerSuggestion in _innerResult.Suggestions)
            {
                LocationSearchSuggestion[] innerSuggestions = SearchNearInnerSuggestion(outerQuery, innerSuggestion, _relativeType);

                foreach (var innerAndOuterSuggestion in innerSuggestions)
                {
                    // Replaces each outer result's own confidence with the combined inner/outer
                    // value before merging.
                    innerAndOuterSuggestion.Confidence = GetConfidence(innerAndOuterSuggestion);
                }

                suggestions = CombineSuggestions(suggestions, innerSuggestions, SearchArgs.ResultsLimit);

                // Stops querying further inner suggestions once a full page is held or
                // cancellation was requested.
                if (suggestions.Length >= SearchArgs.ResultsLimit || _cancelled)
                {
                    break;
                }
            }

            return suggestions;
        }

        /// <summary>
        /// Drops entries of suggestions2 whose Location equals one already in suggestions1, appends
        /// the rest, sorts, and cuts to the limit. For example, 8 existing plus 5 new unique
        /// entries gives 13 sorted, of which 10 are kept. Duplicates inside suggestions2 itself are
        /// not removed.
        /// </summary>
        private LocationSearchSuggestion[] CombineSuggestions(LocationSearchSuggestion[] suggestions1, LocationSearchSuggestion[] suggestions2, int limit)
        {
            var newSuggestions = suggestions2.FindAll(suggestion =>
                                                      suggestions1.Exists(oldSuggestion => oldSuggestion.Location == suggestion.Location) == false);

            var suggestions = ArrayUtils.Concat(suggestions1, newSuggestions);

            Array.Sort(suggestions, LocationSearch.CompareSuggestions);
            suggestions = suggestions.SubArray(0, MathUtil.Min(suggestions.Length, limit));
            return suggestions;
        }

        /// <summary>
        /// A fixed pool of 100 lock objects shared across all instances. Search IDs that are equal
        /// modulo 100 share a lock, for example IDs 5 and 205.
        /// </summary>
        static object[] __lockObjects = new object[MaxLockObjects];
        const int MaxLockObjects = 100;
        const int InnerResultCacheSize = 20;
        /// <summary>
        /// Holds the 20 most recently used inner results, keyed only by search ID. Operations with
        /// the same search ID therefore reuse one inner search result.
        /// </summary>
        static LRUCache<int, LocationSearchResult> __innerResultCache = new LRUCache<int, LocationSearchResult>(InnerResultCacheSize);

        static object LockObjectForSearch(int searchId)
        {
            int i = searchId % MaxLockObjects;
            // Locking the array makes sure each slot gets exactly one lock object, even when
            // several threads ask at once.
            lock (__lockObjects)
            {
                if (__lockObjects[i] == null)
                {
                    __lockObjects[i] = new object();
                }
                return __lockObjects[i];
            }
        }

        private LocationSearchResult PerformInnerSearch(string innerQuery, RelativeSource.RelativeQueryType relativeType)
        {
            // All operations on a LocationSearch run on the same thread, so
            // allowing multiple nested queries results in interleaved operation, which
            // causes all sorts of badness. Locking is the simplest way of preventing this.
            lock (LockObjectForSearch(SearchArgs.SearchID))
            {
                LocationSearchResult innerResult;
                if (!__innerResultCache.TryGetValue(SearchArgs.SearchID, out innerResult))
                {
                    // The copy gets the inner query and the inner limit of 10, so the caller's
                    // args stay unchanged.
                    LocationSearchArgs newArgs = SearchArgs.CloneForSource(null);
                    newArgs.Query = innerQuery;
                    newArgs.ResultsLimit = InnerQueryResultsLimit;
                    if (relativeType == RelativeSource.RelativeQueryType.In)
                    {
                        // Bitwise AND keeps only address and intersection types from those already
                        // requested.
                        newArgs.ResultTypes &= LocationSearch.ResultType.Address | LocationSearch.ResultType.Intersection; // restrict to addresses and intersections
                    }

                    // Publishing _innerSearch under the lock lets TryCancel reach it. Checking
                    // _cancelled here avoids starting a search after a cancel.
                    lock (_innerSearchLock)
                    {
                        if (_cancelled)
                        {
                            return null;
                        }

                        _innerSearch = new LocationSearch(newArgs);
                    }
                    // Search runs outside _innerSearchLock, so TryCancel can take the lock and
                    // cancel it while it runs.
                    innerResult = _innerSearch.Search();
                    __innerResultCache.Add(SearchArgs.SearchID, innerResult);
                    lock (_innerSearchLock)
                    {
                        _innerSearch = null;
                    }
                }

                return innerResult;
            }
        }

        /// <summary>
        /// Confidence is the maximum over all inner suggestions of outerConfidence ×
        /// innerConfidence. For example, inner confidences 0.9 and 0.5 with outer scores 0.6 and
        /// 1.0 give max(0.54, 0.5) = 0.54.
        /// </summary>
        private double GetConfidence(LocationSearchSuggestion suggestion)
        {
            return _innerResult.Suggestions.Max(innerSuggestion =>
            {
                BoundingBox innerBoundingBox;
                // Only "In" with a known box scores against the whole area; otherwise the inner
                // result is treated as a single point.
                if (_relativeType == RelativeSource.RelativeQueryType.In && innerSuggestion.BoundingBox != null)
                {
                    innerBoundingBox = innerSuggestion.BoundingBox;
                }
                else
                {
                    innerBoundingBox = new BoundingBox();
                    innerBoundingBox.P1 = LocationForSuggestion(innerSuggestion);
                    innerBoundingBox.P2 = LocationForSuggestion(innerSuggestion);
                }
                double confidenceForOuter = GetOuterConfidence(suggestion, innerBoundingBox);
                return confidenceForOuter * innerSuggestion.Confidence;
            });
        }

        internal LatLon LocationForSuggestion(LocationSearchSuggestion suggestion)
        {
            LatLon loc = suggestion.Location;
            // When the location is empty, the box centre is used instead, so the suggestion must
            // then carry a BoundingBox.
            if (loc == LatLon.Empty)
            {
                loc = suggestion.BoundingBox.Center;
            }
            return loc;
        }

        protected virtual bool PrepareForQuery(string outerQuery)
        {
            return true;
        }

        protected void AddError(string error)
        {
            _errors.Add(error);
        }

        public override bool TryCancel()
        {
            // The flag is set before the lock is taken. Either PerformInnerSearch sees it under
            // the lock and never starts, or the running inner search is found here and cancelled.
            _cancelled = true;
            lock (_innerSearchLock)
            {
                if (_innerSearch != null)
                {
                    _innerSearch.Cancel();
                }
            }
            return true;
        }
    }
}
