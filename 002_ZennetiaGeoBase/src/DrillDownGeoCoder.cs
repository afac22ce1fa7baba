using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase
{
    public class DrillDownGeoCoder : IDisposable, IRegionSearcher
    {
        /// <summary>
        /// The maximum number of street results returned when searching for streets.
        /// </summary>
        internal const int StreetResultLimit = 220;
        
        /// <summary>
        /// The maximum number of regions returned when searching for Regions.
        /// </summary>
        internal const int RegionResultLimit = 100;

        /// <summary>
        /// When using GetRegions, this limit effectively means 'no limit' since the underlying data is at most a few thousand rows long.
        /// </summary>
        internal const int UnlimitedResults = int.MaxValue;
        
        /// <summary>
        /// The geocoders that this class geocodes on.
        /// </summary>
        internal readonly List<IndividualDrillDownGeoCoder> Geocoders;
        
        /// <summary>
        /// The lowest region set. If this is null, it suggests that no region is set.
        /// </summary>
        private RegionData _lowestRegion;
        
        /// <summary>
        /// Stores whether a region has been explicitly set or implicitly set.
        /// </summary>
        private bool[] _setExplicitly;

        private int _sizeOfLargestHierarchy;

        internal bool IsShuttingDown;

        internal bool AsyncSearchThreadRunning = true;

        private readonly SearchThread<DDGCStreetData> _streetSearcher;

        /// <summary>
        /// Thread that will perform any region searches that are required.
        /// </summary>
        private readonly SearchThread<RegionData> _regionSearcher;

        private string _postcode;

        private IndividualDrillDownGeoCoder _postcodeGeocoder;

        private readonly LazyInstance<DDGCStreetSearcher> _ddgcSearcher = new LazyInstance<DDGCStreetSearcher>();
        private readonly LazyInstance<DDGCRegionSearcher> _ddgcRegionSearcher = new LazyInstance<DDGCRegionSearcher>();
        private bool _mixSuburbsAndCities = true;
        
        // Characters that are not returned as part of searches but do still logically split the search string.
        // RoadNetwork has arrays of its own but does not have access to g_fuzzymatching_specialchars
        // which this array is created from and needs not remain the same in versions of RoadNetwork as it is
        // only used for searching on the client.
        private static char[] _splitChars;
        [Unobfuscated] internal static char[] SplitChars
        {
            get
            {
                // Built from the native string on first use and shared by all instances.
                if (_splitChars == null)
                {
                    IntPtr ptr = GBInterop.DdgcSplitChars();
                    string str = GBMarshal.PtrToStringAnsi(ptr);
                    _splitChars = str.ToCharArray();
                }
                return _splitChars;
            }
        }

        public DDGCStreetSearcher GetStreetSearcher()
        {
            return _ddgcSearcher.Object;
        }

        public DDGCRegionSearcher GetRegionSearcher()
        {
            return _ddgcRegionSearcher.Object;
        }

        public static bool HasDrillDownGeoCoder(Country country)
        {
            // Always false for a GeoStream repository, matching the constructor, which refuses
            // one.
            if (Repository.IsCurrentRepositoryGeoStream)
                return false;
            else
                return ((LocalRepository) Repository.CurrentThreadRepository).HasDrillDownGeoCoder(country);
        }

        public bool SearchNeighbouringRegions
        {
            get
            {
                return _shouldSearchNeighbouringRegions;
            }
            set
            {
                _shouldSearchNeighbouringRegions = value;
            }
        }

        bool _shouldSearchNeighbouringRegions = true;

        /// <summary>
        /// Hands out a delegate that reads the field each time it is called. Changing
        /// SearchNeighbouringRegions during a running search is therefore seen by its later checks.
        /// </summary>
        Func<bool> ShouldSearchNeighboursFunc
        {
            get
            { 
                return () =>
                {
                    return _shouldSearchNeighbouringRegions;
                };
            }
        }

        public Country Country { get; private set; }

        public DrillDownGeoCoder(Country country)
        {
            if (Repository.IsCurrentRepositoryGeoStream)
                throw new NotSupportedException("Cannot use a drill-down geocoder with a GeoStream repository");

            GeoBaseLicense.CheckCanGeoCode();
            
            Country = country;

            _sizeOfLargestHierarchy = 0;

            var cr = Repository.CurrentThreadRepository as LocalRepository;

            Geocoders = new List<IndividualDrillDownGeoCoder>(cr.GetDrillDownGeoCoders(country));

            foreach (var coder in Geocoders)
            {
                if (coder.NumRegionLevels > _sizeOfLargestHierarchy)
                    _sizeOfLargestHierarchy = coder.NumRegionLevels;
            }

            // Must come before anything that reads NumRegionLevels or NumSubregionLevels, because
            // both index Geocoders[0].
            if (Geocoders.Count == 0)
                throw new CountryUnavailableException (string.Format("Data is not installed for {0}", Country));

            _ddgcSearcher = new LazyInstance<DDGCStreetSearcher>(() => new DDGCStreetSearcher(new DDGCAsyncStreetSearchable(this)));
            _ddgcRegionSearcher = new LazyInstance<DDGCRegionSearcher>(() => new DDGCRegionSearcher(this));

            // Street searches have no level, so the level argument is ignored.
            _streetSearcher = new SearchThread<DDGCStreetData>(this, (ss, list, level) => Search(ss, list));
            _regionSearcher = new SearchThread<RegionData>(this, Search);

            // Both search threads run from construction onward. Only Dispose() stops them, because
            // the finalizer path does nothing.
            _streetSearcher.Start();
            _regionSearcher.Start();

            // Sized for visible and hidden levels together. Reset(int) accepts any index in that
            // range.
            _setExplicitly = new bool[NumRegionLevels + NumSubregionLevels];
        }

        /// <summary>
        /// Converts between the user-visible level, where 0 is the top, and the reversed numbering
        /// the per-geocoder queries take. With 3 region levels, 0 becomes 2 and 2 becomes 0.
        /// </summary>
        int FlipRegionLevel(int level)
        {
            return NumRegionLevels - level - 1;
        }

        /// <summary>
        /// The number of region levels expected to be user-visible.
        /// </summary>
        public int NumRegionLevels
        {
            // Taken from the first geocoder. _sizeOfLargestHierarchy holds the largest count
            // across all of them.
            get { return Geocoders[0].NumRegionLevels; }
        }

        /// <summary>
        /// The number of region levels that are hidden to the user. These are levels that are used internally for geocoding.
        /// </summary>
        internal int NumSubregionLevels
        {
            get { return Geocoders[0].NumSubregionLevels; }
        }

        /// <summary>
        /// Determines whether the start of a chain of calls to GetStreetsBegin and GetStreetsEnd is valid or whether an
        /// exception should be thrown due to regions not having been set correctly.
        /// </summary>
        public bool CanGetStreet()
        {
            // Streets can be searched once either a region or a valid postcode is set.
            return (_lowestRegion != null || _postcode != null);
        }

        /// <summary>
        /// Determines the next level a region should be set for in the 0 based, user visible sense.
        /// e.g. if state and city have been set in the United States, it will return 2.
        /// </summary>
        public int GetLargestUnsetLevel()
        {
            // With 3 levels and a lowest region whose UserVisibleLevel is 1, this gives 3 - 1 - 1
            // + 1 = 2.
            if (_lowestRegion == null)
                return 0;
            else
                return FlipRegionLevel(_lowestRegion.UserVisibleLevel) + 1;
        }

        internal RegionSearchResult GetExactRegions(int level, string searchTerm)
        {
            // Exact-name match with no cap on results.
            return GetRegions(level, searchTerm, UnlimitedResults, RegionSearchMethod.NameEqualTo);
        }

        public RegionSearchResult GetRegions(int level, string searchTerm)
        {
            return GetRegions(level, searchTerm, RegionResultLimit);
        }

        public RegionSearchResult GetRegions(int level, string searchTerm, int maxResults)
        {
            // A null or empty term switches to a stringless query.
            return GetRegions(level, searchTerm, (uint )maxResults,
                string.IsNullOrEmpty(searchTerm) ? RegionSearchMethod.Stringless : RegionSearchMethod.NameBeginsWith);
        }

        public RegionSearchResult GetRegions(int level)
        {
            return GetRegions(level, RegionResultLimit);
        }

        public RegionSearchResult GetRegions(int level, int maxResults)
        {
            return GetRegions(level, string.Empty, (uint)maxResults, RegionSearchMethod.Stringless);
        }

        /// <summary>
        /// Gets a list of regions at a given level that commence with the given searchTerm.
        /// Also provides a further limit on the number of results as well as whether the query
        /// involves no text and is thus an extremely fast query.
        /// </summary>
        RegionSearchResult GetRegions(int level, string searchTerm, uint maxResults, RegionSearchMethod searchMethod)
        {
            // Every geocoder query below receives this task. If it has been cancelled by the time
            // the queries finish, the status is SearchCancelled no matter what the queries
            // reported.
            var task = _regionSearcher.CurrentRequest.StartRequest();

            // Accents are replaced and the term is trimmed and upper-cased only when it is
            // non-empty. A null term stays null.
            if (!string.IsNullOrEmpty(searchTerm))
            {
                StringUtil.ReplaceAccentedChars(ref searchTerm);

                searchTerm = searchTerm.Trim();

                searchTerm = searchTerm.ToUpper();
            }

            List<RegionData> returnList = new List<RegionData>();

            RegionSearchResult result = new RegionSearchResult();

            SearchResult searchResult = SearchResult.SearchCompleted;

            int revlevel = FlipRegionLevel(level);

            // For each geocoder, repeat the search.
            if (_lowestRegion == null && level != 0)
            {
                foreach (IndividualDrillDownGeoCoder ddgc in Geocoders)
                {
                    returnList.AddRange(ddgc.GetRegions(revlevel,
                        null, searchTerm, searchMethod,
                        maxResults, _mixSuburbsAndCities, ShouldSearchNeighboursFunc, out searchResult, task));
                }

            }
            else if (level == 0)
            {
                foreach (IndividualDrillDownGeoCoder ddgc in Geocoders)
                {
                    returnList.AddRange(ddgc.GetHighestLevelRegions(searchTerm,
                        maxResults, searchMethod, task));
                }
            }
            else
            {
                // Searches are confined to each region element that the set region stands for in
                // each geocoder.
                foreach (KeyValuePair<IndividualDrillDownGeoCoder, List<RegionElement>> kvp in _lowestRegion.regionsRepresented)
                {
                    foreach (RegionElement re in kvp.Value)
                    {
                        returnList.AddRange(kvp.Key.GetRegions(revlevel,
                             re, searchTerm, searchMethod,
                            maxResults, _mixSuburbsAndCities, ShouldSearchNeighboursFunc, out searchResult, task));
                    }
                }
            }

            // Ordinal sort by name before Combine, so regions with the same name from different
            // geocoders sit next to each other.
            returnList.Sort(
                delegate(RegionData x, RegionData y)
                {
                    // Use StringComparison.Ordinal rather than just CompareTo because we don't require any
                    // language aware comparison and thus it will be faster.
                    return String.CompareOrdinal(x.Name, y.Name);
                }
            );

            result.Results = returnList.ToArray();

            result.Results = RegionData.Combine(result.Results, ShouldSearchNeighboursFunc);

            result.Status = !task.Cancelled ? searchResult : SearchResult.SearchCancelled;

            // maxResults is unsigned, so 0 means no cap. A negative int from the public overload
            // wraps to a huge value (-1 becomes 4294967295), which also means no cap. Each
            // geocoder is given the limit separately, so the cut is applied here after combining.
            // For example, 130 combined results with a limit of 100 keep the first 100 by name and
            // report TooManyResults, even if the search was cancelled.
            if (maxResults > 0 && result.Results.Length > maxResults)
            {
                result.Status = SearchResult.TooManyResults;
                RegionData[] temp = new RegionData[maxResults];
                Array.Copy(result.Results, temp, (int)maxResults);
                result.Results = temp;
            }

            return result;
        }

        /// <summary>
        /// Asynchronously gets a list of regions at a given level that commence with the given
        /// searchString.
        /// </summary>
        public IAsyncResult BeginGetRegions(int level, string searchstring, AsyncCallback asyncCallback, object asyncstate)
        {
            // Wait for the currently executing search to finish if there is one.
            // Otherwise this could result in two separate outcomes of the two searches being written to the same AsyncSearch object.
            
            _regionSearcher.CurrentRequest.Cancel(); // Cancel any current work
            //Make sure the CurrentAsyncSearch has been fully cancelled and the resulting regions have been discarded before sending a new search request
            if (_regionSearcher.CurrentAsyncSearch != _regionSearcher.NoSearch)
                Thread.Sleep(0); // Allow the task that invoked cancel to continue.

            //Make sure the search is committed before we request a new one.
            _regionSearcher.ThreadWaiting.WaitOne();

            //We don't want any other search being performed at our search settings
            lock (_regionSearcher.CurrentSearchLock)
            {
                // The new AsyncSearch and its parameters must be in place before
                // SearchRequestEvent is set, or the search thread could wake and run with the
                // previous search's values.
                _regionSearcher.CurrentAsyncSearch = new AsyncSearch<RegionData>{AsyncCallback = asyncCallback, AsyncState = asyncstate};
                _regionSearcher.SearchString = searchstring;
                _regionSearcher.Level = level;
            }

            // Wakes the region search thread, which reads the parameters stored under the lock
            // above.
            _regionSearcher.SearchRequestEvent.Set();

            return _regionSearcher.CurrentAsyncSearch;
        }

        /// <summary>
        /// The method that should be called when BeginGetRegions
        /// has completed.
        /// 
        /// WaitOne will be invoked on the IAsyncResult gained from BeginGetRegions.
        /// </summary>
        /// <param name="result">The IAsyncResult that is returned by
        ///                      BeginGetRegions</param>
        public RegionSearchResult EndGetRegions(IAsyncResult result)
        {
            lock (_regionSearcher.CurrentSearchLock)
            {
                // This shouldn't happen in practice as a new search will never have completed when this is called.
                if (!result.IsCompleted && (_regionSearcher.CurrentAsyncSearch == _regionSearcher.NoSearch || result != _regionSearcher.CurrentAsyncSearch))
                {
                    var searchResult = new RegionSearchResult();
                    searchResult.Results = new RegionData[0];
                    searchResult.Status = SearchResult.SearchCancelled;
                    return searchResult;
                }

                // Wait for a search to finish.
                result.AsyncWaitHandle.WaitOne();

                RegionSearchResult results = new RegionSearchResult();
                results.Results = ((AsyncSearch<RegionData>)result).ResultsFound.ToArray();
                results.Status = ((AsyncSearch<RegionData>)result).Result;
                return results;
            }
        }

        /// <summary>
        /// Cancels the last asynchronous search for regions.
        /// </summary>
        public bool AbortGetRegions(IAsyncResult asyncresult)
        {
            // Cancelling the request stops the running query. The checks below only decide whether
            // there was an unfinished search to report as aborted.
            _regionSearcher.CurrentRequest.Cancel();

            // If there is an asynchronous region search
            //  and it has not completed.
            if (_regionSearcher.CurrentAsyncSearch != _regionSearcher.NoRegionSearch
                && !_regionSearcher.CurrentAsyncSearch.IsCompleted)
            {
                // If no regions were actually loaded then don't do anything.
                if (_regionSearcher.CurrentAsyncSearch == _regionSearcher.NoRegionSearch)
                    return false;
                
                // Feign completion of search process.
                ((System.Threading.ManualResetEvent)_regionSearcher.CurrentAsyncSearch.AsyncWaitHandle).Set();

                // Create a 'blank' search object so that the AsyncResult object does not contain anymore results.
                lock (_regionSearcher.CurrentSearchLock)
                {
                    _regionSearcher.CurrentAsyncSearch = _regionSearcher.NoRegionSearch;
                }

                // True only when an unfinished search was actually stopped.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Begins a search for streets and returns immediately. Use the IAsyncResult object to detect
        /// when the search has finished, then call EndGetStreets.
        /// </summary>
        /// <param name="searchstring"></param>
        /// <param name="asyncCallback"></param>
        /// <param name="asyncstate"></param>
        public IAsyncResult BeginGetStreets(string searchstring, AsyncCallback asyncCallback, object asyncstate)
        {
            // Wait for the currently executing search to finish if there is one.
            // Otherwise this could result in two separate outcomes of the two searches being written to the same AsyncSearch object.
            _streetSearcher.CurrentRequest.Cancel();

            //Make sure the CurrentAsyncSearch has been fully cancelled and the resulting regions have been discarded before sending a new search request
            if (_streetSearcher.CurrentAsyncSearch != _streetSearcher.NoSearch)
                Thread.Sleep(0); // Give the task that invoked cancel a chance to end

            //Make sure the search is committed before we request a new one.
            _streetSearcher.ThreadWaiting.WaitOne();

            //We don't want any other search being performed at our search settings
            lock (_streetSearcher.CurrentSearchLock)
            {
                _streetSearcher.CurrentAsyncSearch = new AsyncSearch<DDGCStreetData>{AsyncCallback = asyncCallback, AsyncState = asyncstate};
                _streetSearcher.SearchString = searchstring;
            }

            _streetSearcher.SearchRequestEvent.Set();

            return _streetSearcher.CurrentAsyncSearch;
        }

        /// <summary>
        /// This call should be placed into a callback function registered in BeginGetStreets.
        /// 
        /// This returns an AsyncSearch object that needs to be disposed (or not garbage collected) at some stage.
        /// </summary>
        public StreetSearchResult EndGetStreets(IAsyncResult result)
        {
            lock (_streetSearcher.CurrentSearchLock)
            {

                if (!result.IsCompleted && (_streetSearcher.CurrentAsyncSearch == _streetSearcher.NoSearch || result != _streetSearcher.CurrentAsyncSearch))
                {
                    var searchResult = new StreetSearchResult();
                    searchResult.Results = new StreetData[0];
                    searchResult.Status = SearchResult.SearchCancelled;
                    return searchResult;
                }

                result.AsyncWaitHandle.WaitOne();

                var res = new StreetSearchResult();
                res.Results = ((AsyncSearch<DDGCStreetData>)result).ResultsFound.ToArray();
                res.Status = ((AsyncSearch<DDGCStreetData>)result).Result;

                return res;
            }
        }

        public bool AbortGetStreets(IAsyncResult asyncresult)
        {
            _streetSearcher.CurrentRequest.Cancel();

            // If there is an asynchronous street search
            //  and it has not completed.
            if (_streetSearcher.CurrentAsyncSearch != _streetSearcher.NoSearch
                && !_streetSearcher.CurrentAsyncSearch.IsCompleted)
            {
                _streetSearcher.OnSearchComplete();

                // If no streets were actually loaded then don't do anything.
                if (_streetSearcher.CurrentAsyncSearch == _streetSearcher.NoSearch)
                    return false;

                // Feign completion of search process.
                ((System.Threading.ManualResetEvent)_streetSearcher.CurrentAsyncSearch.AsyncWaitHandle).Set();

                // Create a 'blank' search object so that the AsyncResult object does not contain anymore results.
                lock (_streetSearcher.CurrentSearchLock)
                {
                    _streetSearcher.CurrentAsyncSearch = _streetSearcher.NoSearch;
                }

                return true;
            }
            return false;
        }

        SearchResult Search(string ss, List<RegionData> regionList, int level)
        {
            RegionSearchResult searchResult = GetRegions(level, ss);
            regionList.AddRange(searchResult.Results);
            return searchResult.Status;
        }

        private SearchResult Search(string ss, List<DDGCStreetData> fullsdlist)
        {
            // A postcode takes precedence over any region that is set. Only this path fills
            // RawAddress on the results.
            if (_postcode != null)
            {
                var status = _postcodeGeocoder.GetStreetsInPostcode(ss, fullsdlist,
                    _streetSearcher.CurrentRequest.StartRequest(), _postcode);

                // Only the first region element held for the postcode's geocoder is used. With no
                // region set, state, county and city are empty strings and the subregions are an
                // empty array.
                SetRawAddress(fullsdlist, ss, _postcodeGeocoder);

                return status;
            }

            if (_lowestRegion != null)
                return _lowestRegion.
                    GetStreets(ss, StreetResultLimit,
                               _streetSearcher.CurrentRequest.StartRequest(), fullsdlist);
            else
                return SearchResult.NothingToSearchFor;
        }

        void SetRawAddress(List<DDGCStreetData> streetDataList, string searchString, IndividualDrillDownGeoCoder ddgc)
        {
            List<string> names = new List<string>();

            if (_lowestRegion != null && _lowestRegion.regionsRepresented.TryGetValue(ddgc, out var re) && re.Count > 0)
            {
                names = _lowestRegion.regionsRepresented[ddgc][0].GetRegionNames();
            }

            // Names run from lowest to highest, so the last three are taken as state, county and
            // city. For example, [S1, S2, city, county, state] leaves [S1, S2] as subregions.
            var state = names.Count > 0 ? names[names.Count - 1] : string.Empty;
            var county = names.Count > 1 ? names[names.Count - 2] : string.Empty;
            var city = names.Count > 2 ? names[names.Count - 3] : string.Empty;

            string[] subregionNames = new string[0];

            if (names.Count > 3)
            {
                names.RemoveRange(names.Count - 3, 3);
                subregionNames = names.ToArray();
            }

            foreach (var streetData in streetDataList)
            {
                var sd = streetData;

                sd.RawAddress = new StructuredAddressData
                {
                    StreetNames = new[] { searchString },
                    County = county,
                    State = state,
                    City = city,
                    Subregions = subregionNames,
                    PostCode = _postcode,
                    Country = Country
                };
            }
        }

        public StreetSearchResult GetStreets(string streetName)
        {
            return GetStreets(streetName, -1);
        }

        public StreetSearchResult GetStreets(string streetName, int timeOut)
        {

            // A timeout of -1 gives an infinite due time, so the timer never fires. A timeout of 0
            // cancels at once.
            Timer timer = new Timer(state => _streetSearcher.CurrentRequest.Cancel(), null,
                                    TimeSpan.FromMilliseconds(timeOut), TimeSpan.FromMilliseconds(-1));
            var fullsdlist = new List<DDGCStreetData>();
            var status = Search(streetName, fullsdlist);

            // Disarms the timer so a late tick cannot cancel a later search on the same
            // CurrentRequest.
            timer.Change(-1, -1);

            return new StreetSearchResult
            {
                Results = fullsdlist.ToArray(),
                Status = status
            };
        }

        /// <summary>
        /// Tests whether the region at the given level has been set.
        /// If no state has been set then isSet(0) will return false.
        /// </summary>
        public bool IsSet(int level)
        {
            if (_lowestRegion == null)
                return false;

            // A level counts as set when it is at or above the lowest set region's level.
            if (FlipRegionLevel(_lowestRegion.UserVisibleLevel) >= level)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Setting whether suburbs (which are optional) should be mixed with cities 
        /// or should be secondary to them where applicable during street querying.
        /// With mix cities and suburbs not set, this means that if two streets match
        /// and one of them is in a suburb and another in a city, the one in the 
        /// city will be returned first.
        /// </summary>
        public bool MixSuburbsAndCities
        {
            get { return _mixSuburbsAndCities; }
            set { _mixSuburbsAndCities = value; }
        }

        /// <summary>
        /// Returns a list of RegionData objects representing the current set state.
        /// </summary>
        public RegionData[] ListSetRegions()
        {
            RegionData[] returnregions = new RegionData[0];

            if (_lowestRegion != null)
            {
                // Sized by Level + 1. If GetWholeSet returns fewer entries, the remaining slots
                // stay null.
                returnregions = new RegionData[_lowestRegion.Level + 1];
                var regiongenealogy = _lowestRegion.GetWholeSet();
                Array.Copy(regiongenealogy, returnregions, regiongenealogy.Length);
            }

            return returnregions;
        }

        /// <summary>
        /// Resets the state of the drilldowngeocoder to nothing having been set.
        /// </summary>
        public void Reset()
        {
            // Leaves any postcode in place. SetPostcode(null) clears it.
            _lowestRegion = null;
            _setExplicitly = new bool[NumRegionLevels + NumSubregionLevels];
        }

        public void SetRegion(RegionData rd)
        {
            if (rd == null)
                throw new NullRegionException();

            _lowestRegion = rd;

            // Only the level passed here is marked explicit. Levels above it that come with the
            // region stay unmarked, so Reset(int) skips past them.
            _setExplicitly[FlipRegionLevel(rd.UserVisibleLevel)] = true;
        }

        public void Reset(int level)
        {
            if (level < 0 || level > NumRegionLevels + NumSubregionLevels - 1)
                throw new InvalidLevelNumberException();

            // Nothing to clear when no region is set or the set region lies above the given level.
            if (_lowestRegion == null || _lowestRegion.Level < level)
                return;

            _setExplicitly[level] = false;

            //Reset back to the last level explicitly set

            for (int i = level - 1; i >= 0; i--)
            {
                if (_setExplicitly[i])
                {
                    // We could probably do this from the level of the most recent explicit set but I'm not
                    // sure if there are weird cases when that might not work.

                    RegionData[] regiongenealogy = _lowestRegion.GetWholeSet();
                    _lowestRegion = regiongenealogy[i];
                    return;
                }
            }
            
            // If we didn't set any levels explicitly we can just wipe everything out.

            Reset();
        }

        /// <summary>
        /// Clears any previously set postcode, then sets the postcode
        /// so that streets can be queried with no region information.
        /// </summary>
        /// <param name="postcode"></param>
        public void SetPostcode(string postcode)
        {
            // First reset the postcode state regardless of whether a valid postcode has been passed.
            _postcodeGeocoder = null;
            _postcode = null;

            // If no postcode or only whitespace is passed, then don't break or give false positives and just return.
            if (postcode == null || postcode.Trim().Length == 0)
                return;

            // Find a country where postcode is valid and store it.
            foreach (IndividualDrillDownGeoCoder ddgc in Geocoders)
            {
                if (ddgc.PostcodeIsValid(postcode))
                {
                    _postcodeGeocoder = ddgc;
                    _postcode = postcode;

                    return;
                }
            }
        }

        public string GetCurrentPostcode()
        {
            return _postcode;
        }

        public LatLon GetPostCodeLocation()
        {
            // Returns LatLon.Empty when no valid postcode is set.
            if (_postcode == null)
                return LatLon.Empty;

            return _postcodeGeocoder.GetPostCodeLocation(_postcode);
        }

        internal RegionData[] GetSuburbs(string search, uint limit, int regtype)
        {
            List<RegionData> returnList = new List<RegionData>();

            foreach (IndividualDrillDownGeoCoder ddgc in Geocoders)
            {
                // regtype is passed through without flipping, with no parent region and no
                // cancellation task. The per-geocoder status is discarded, and results are neither
                // sorted, combined nor capped overall.
                returnList.AddRange(ddgc.GetRegions(regtype,
                    null,
                    search,
                    RegionSearchMethod.NameBeginsWith,
                    limit, _mixSuburbsAndCities,ShouldSearchNeighboursFunc,
                    out SearchResult sr));
            }

            return returnList.ToArray();
        }

        public override string ToString()
        {
            return string.Format("DrillDownGeoCoder[{0}]", Country);
        }

        #region IDisposable Members

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                AsyncSearchThreadRunning = false;

                IsShuttingDown = true;

                // The shutdown flags are set first so that the threads woken here see them and
                // exit. Each join waits at most 10 seconds.
                _streetSearcher.SearchRequestEvent.Set();
                _regionSearcher.SearchRequestEvent.Set();

                _streetSearcher.Join(TimeSpan.FromSeconds(10));
                _regionSearcher.Join(TimeSpan.FromSeconds(10));
            }
        }

        ~DrillDownGeoCoder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
