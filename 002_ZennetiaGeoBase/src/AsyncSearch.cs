/*
 * Provides incremental, cancellable search over streets and regions. When the term changes, a
 * searcher aborts any running lookup. If the new term extends the previous one, it answers at once
 * from a cache of earlier results; otherwise it starts a backend search and pushes accumulated
 * batches to OnFoundResults subscribers until the status leaves Searching. Two adapters wrap the
 * drill-down geocoder's begin, end and abort calls, one for streets and one for regions; the
 * region adapter carries the administrative level and lets a refined query be answered entirely
 * from the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Internal;
using System.Threading;

namespace Zennetia.GeoBase {
    [Unobfuscated]
    public class StreetSearchResult : Result<StreetData> { }

    [Unobfuscated]
    public class RegionSearchResult : Result<RegionData> { }

    public class AsyncSearch<T> : IAsyncResult {

        //non heavy going implementation, but saves hassel for developers (and usually increases their productivity
        #region IAsyncResult Members

        internal AsyncCallback AsyncCallback { get; set; }

        public List<T> ResultsFound { get; internal set; }

        public SearchResult Result { get; internal set; }

        public object AsyncState { get; internal set; }

        public WaitHandle AsyncWaitHandle { get; private set; }

        public bool CompletedSynchronously { get { return false; } }

        public bool IsCompleted { get; internal set; }

        #endregion

        public AsyncSearch() {
            ResultsFound = new List<T>();
            IsCompleted = false;
            // The wait handle is created in the non-signalled state, matching IsCompleted starting
            // as false.
            AsyncWaitHandle = new ManualResetEvent(false);
        }
    }
}

namespace Zennetia.GeoBase {
    [Unobfuscated]
    public class Result<ResultElementT> {
        [Unobfuscated]
        public ResultElementT[] Results { get; internal set; }

        [Unobfuscated]
        public SearchResult Status { get; internal set; }
    }

    [Unobfuscated]
    public class AsyncSearcher<ResultElementT, ResultT> 
    where ResultElementT : ISearchResult 
    where ResultT : Result<ResultElementT>,new() 
    {
        internal readonly IAsyncSearchable<ResultElementT> Searchable;

        public event Action<ResultT> OnFoundResults = a => { };

        /// <summary>
        /// Holds the results shown for the last query, either filtered from the previous cache or
        /// accumulated from backend batches; every mutation is locked because the BeginSearch
        /// callback also appends to it.
        /// </summary>
        private List<ResultElementT> _cachedResults = new List<ResultElementT>();
        /// <summary>
        /// Starts empty, so the first non-empty query can only reuse the cache when the searchable
        /// accepts empty strings.
        /// </summary>
        private string _lastQuery = "";

        /// <summary>
        /// True only for the region adapter, whose cache-filtered answers are treated as final
        /// instead of being followed by a backend search.
        /// </summary>
        private readonly bool _previousSearchMayBeFiltered;

        internal AsyncSearcher(IAsyncSearchable<ResultElementT> searchable) {
            Searchable = searchable;
            _previousSearchMayBeFiltered = searchable is DDGCAsyncRegionSearchable;
        }

#pragma warning disable 618
        // ReSharper disable UnusedMethodReturnValue.Global
        [Obsolete("DrillDownGeocoder now starts a search immediately, as it can be terminated, rather than delaying its start")]
        public int SearchDelay { get { return 0; } set { } }

        [Obsolete("Please use the Result.Status member of the object passed to subscribers of the OnFoundResults event.")]
        public SearchResult Status { get; private set; }
        // ReSharper restore UnusedMethodReturnValue.Global
#pragma warning restore 618

        protected void RaiseOnFoundResults(ResultT result){
            OnFoundResults(result);
        }

        /// <summary>
        /// Each call aborts the running search first, so batches from an older query are not
        /// grabbed after the term changes; subscribers always receive an immediate result before
        /// any backend batches arrive.
        /// </summary>
        public virtual void ChangeSearchTerm(string query) {
            Searchable.AbortSearch();

            if (!Searchable.CanSearchEmptyString && string.IsNullOrEmpty(query)) {
                var r = new ResultT {
                    Results = new ResultElementT[0],
                    Status = SearchResult.NothingToSearchFor
                };
                OnFoundResults(r);
                return;
            }

            var newResult = new ResultT();

            // The cache is reused only when the new query extends the old one case-insensitively
            // and something is cached. For example, after "Lon" cached results, "lond" filters
            // them with MatchesQuery, while "Par" starts from an empty list.
            if ((!string.IsNullOrEmpty(_lastQuery)||Searchable.CanSearchEmptyString) &&
                query.StartsWith(_lastQuery, StringComparison.OrdinalIgnoreCase) &&
                _cachedResults.Count > 0
                ) {

                newResult.Status = _previousSearchMayBeFiltered ? SearchResult.SearchCompleted : SearchResult.Searching; // subsequent filtered results

                lock (_cachedResults)
                    newResult.Results =  _cachedResults.FindAll(x => x.MatchesQuery(query)).ToArray();
            }
            else {
                newResult.Status = SearchResult.Searching;
                newResult.Results = new ResultElementT[0];
            }


            // Subscribers get the immediate answer before the cache is cleared, so backend batches
            // for this query rebuild it from nothing.
            OnFoundResults(newResult);
            lock (_cachedResults)
                _cachedResults.Clear();

            // Only the region filtering case reaches here; its filtered list becomes the new cache
            // and no backend search is started.
            if (newResult.Status != SearchResult.Searching) {
                _lastQuery = query;
                lock (_cachedResults)
                    _cachedResults.AddRange(newResult.Results);
                return;
            }



            Searchable.BeginSearch(query,
                () => {

                    SearchResult result = SearchResult.Searching;

                    // GrabResults is called repeatedly inside the single callback until the
                    // reported status is no longer Searching, for example SearchCompleted or
                    // SearchCancelled.
                    while(result == SearchResult.Searching){
                        Result<ResultElementT> gblResult = Searchable.GrabResults();

                        lock(_cachedResults)
                            _cachedResults.AddRange(gblResult.Results);

                        // Each raised result carries the whole cache rather than just the new
                        // batch: batches of 3 and then 2 elements reach subscribers as arrays of 3
                        // and then 5.
                        ResultT newNewResult = new ResultT{Status = gblResult.Status, Results = _cachedResults.ToArray()};
                        result = newNewResult.Status;
                        
                        OnFoundResults(newNewResult);
                    }
                });

            _lastQuery = query;
        }
    }

    class DDGCAsyncStreetSearchable : IAsyncSearchable<StreetData> {

        private DrillDownGeoCoder _ddgc;
        private IAsyncResult _asyncResult;

        internal DDGCAsyncStreetSearchable(DrillDownGeoCoder ddgc) {
            _ddgc = ddgc;
        }

        /// <summary>
        /// The handle is stored before the callback runs, so the callback's GrabResults can end
        /// this search.
        /// </summary>
        public void BeginSearch(string query,Action callback) {
            _ddgc.BeginGetStreets(query, result => {
                _asyncResult = result;
                callback();
            }, null); 
        }

        /// <summary>
        /// A null handle means the search was aborted or never completed its begin step, and it
        /// yields an empty SearchCancelled result.
        /// </summary>
        public Result<StreetData> GrabResults() {
            return _asyncResult == null ?
                new StreetSearchResult {Results = new StreetData[0], Status = SearchResult.SearchCancelled} :
                _ddgc.EndGetStreets(_asyncResult);
        }

        public void AbortSearch() {
            _ddgc.AbortGetStreets(_asyncResult);
            // Clearing the handle makes any later GrabResults report cancellation instead of
            // ending a stale search.
            _asyncResult = null;
        }

        public int SearchDelay { get; set; }

        public bool CanSearchEmptyString { get { return false; } }
    }

    class DDGCAsyncRegionSearchable : IAsyncSearchable<RegionData> {
        private readonly DrillDownGeoCoder _ddgc;
        private IAsyncResult _result;

        internal DDGCAsyncRegionSearchable(DrillDownGeoCoder ddgc) {
            _ddgc = ddgc;
        }

        internal int Level { get; set; }

        public void BeginSearch(string query,Action callback) {
            _ddgc.BeginGetRegions(Level, query, s => {
                _result = s;
                callback();
            }, null);
        }

        /// <summary>
        /// Same contract as the street adapter: without a stored handle the result is an empty
        /// SearchCancelled.
        /// </summary>
        public Result<RegionData> GrabResults() {
            return _result == null ? 
                new RegionSearchResult{Status = SearchResult.SearchCancelled, Results = new RegionData[0]} :
                _ddgc.EndGetRegions(_result);
        }

        public void AbortSearch() {
            _ddgc.AbortGetRegions(_result);
            _result = null;
        }

        public int SearchDelay { get; set; }

        public bool CanSearchEmptyString { get { return true; } }
    }

    public class DDGCStreetSearcher : AsyncSearcher<StreetData, StreetSearchResult> {
        internal DDGCStreetSearcher(IAsyncSearchable<StreetData> searchable) : base(searchable) { }
    }

    public class DDGCRegionSearcher : AsyncSearcher<RegionData, RegionSearchResult> {
        public int Level {
            // The cast always holds because the constructor passes a DDGCAsyncRegionSearchable to
            // the base class.
            get { return ((DDGCAsyncRegionSearchable)Searchable).Level; }
            set {((DDGCAsyncRegionSearchable)Searchable).Level =  value;}
        }

        internal DDGCRegionSearcher(DrillDownGeoCoder gc) : base(new DDGCAsyncRegionSearchable(gc)) { }
    }

    /// <summary>
    /// 按行政分区级别检索区域的接口。
    /// </summary>
    [Unobfuscated]
    public interface IRegionSearcher
    {
        [Unobfuscated]
        RegionSearchResult GetRegions(int level, string searchstring);

        RegionSearchResult GetRegions(int level);
    }
}
