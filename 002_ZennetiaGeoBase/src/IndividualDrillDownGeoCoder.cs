/*
 * Abstract base for per-country drill-down geocoders: the constructor builds a Postcoder and the
 * type-before and type-after detectors from the file number and country, while subclasses supply
 * region lookup, fakezip lookup and street extraction through the abstract members. Postcode
 * questions go straight to the Postcoder. The region level counts are set by subclasses through
 * protected setters and are read by the level-flipping helpers and the top-level region search.
 * AddStreet merges street candidates into a shared result collection and name map, counting
 * distinct streets against MAX_STREETS_RESULT. Dispose marks the instance disposed and disposes
 * the Postcoder, which GetFakezipsForPostcode checks through CheckNotDisposed.
 */
using System;
using System.Collections.Generic;

using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.IO;

namespace Zennetia.GeoBase
{
    abstract class IndividualDrillDownGeoCoder : IDisposable
    {
        #region Constants

        const int MAX_STREETS_SEARCHED              = 5000;
        const int MAX_STREETS_TO_AVOID_NEIGHBOUR_SEARCH = 200; //Don't search neighbouring postcodes if we already have enough
        /// <summary>
        /// AddStreet returns false once streetsFound reaches this count, and streetsFound only
        /// grows for new name keys, so merged duplicates do not count towards it.
        /// </summary>
        protected const int
        MAX_STREETS_RESULT                        = 100;  //Max streets returned before ending the search (some perf improvement + used for streetname only search)
        const int QUERY_LIMIT = 200;                       // Maximum number of results for a street query on a single suburb.

        #endregion

        #region Data

        /// <summary>
        /// Passed to the Postcoder (cast to int) and to both detectors in the constructor.
        /// </summary>
        internal readonly uint
        file_no;

        internal int geocoderid; // done by subclasses

        protected readonly Postcoder
        Postcoder;

        protected readonly Country
        _country;

        /// <summary>
        /// Both stay zero until a subclass sets them; with zero levels GetHighestLevelRegions asks
        /// for level -1.
        /// </summary>
        int
        _numRegionLevels,
        _numSubregionLevels;

        internal readonly TypeBeforeDetector
        tbf;

        internal readonly TypeAfterDetector
        taf;

        bool
        _isDisposed;

        #endregion

        #region Abtract methods

        internal abstract RegionData[] GetRegions          (int level, RegionElement constraint, string searchstring, RegionSearchMethod searchMethod, uint resultLimit, bool mixSuburbsAndCities, Func<bool> searchNeighbouringRegions, out SearchResult res, RequestContext.Token token);
        internal abstract RegionElement ParentOf           (RegionElement re);
        internal abstract uint[]        GetFakezipsForRegion(RegionElement re);
        internal abstract uint[]        GetNeighbouringFakezipsForRegion(RegionElement re);
        internal abstract BoundingBox[] GetBoundingBoxesForRegion(RegionElement reg);
        internal abstract List<string>  GetTopLevelRegionNames();
        internal abstract SearchResult  ExtractStreetsFromRID(string streetName, int maxResults, RequestContext.Token requestToken, List<DDGCStreetData> sdlist, List<RegionElement> regions, string suffix, bool twoPartPostcode, string currentPostcode, bool searchNeighbours);
        internal abstract SearchResult  GetStreetsInPostcode (string streetQuery, List<DDGCStreetData> fullsdlist, RequestContext.Token cancelToken, string postcode);

        #endregion

        #region Helper methods

        protected void CheckNotDisposed()
        {
            if (_isDisposed) throw new ObjectDisposedException("IndividualDrillDownGeoCoder");
        }

        #endregion

        #region Public stuff

        /// <summary>
        /// Only used for testing purposes.
        /// </summary>
        internal RegionData[] GetHighestLevelRegions(string searchstring, uint limit, RegionSearchMethod searchMethod, RequestContext.Token token)
        {
            SearchResult s;
            // The top level is the last index, NumRegionLevels - 1; the search has no constraint,
            // does not mix suburbs and cities, and its neighbour callback always answers false.
            return GetRegions(this._numRegionLevels - 1, null, searchstring, searchMethod, limit, false, () => false, out s, token);
        }

        internal RegionData[] GetRegions(int level, RegionElement constraint, string searchstring, RegionSearchMethod searchMethod, uint limit, bool mixSuburbsAndCities, Func<bool> searchNeighbouringRegions, out SearchResult res)
        {
            // This overload takes no token, so it passes one started from a new RequestContext
            // instead of a caller's token.
            return GetRegions(level, constraint, searchstring, searchMethod, limit, mixSuburbsAndCities, searchNeighbouringRegions, out res, new RequestContext().StartRequest());
        }

        /// <summary>
        /// Retrieves all fakezips in the specified postcode of the current country.
        /// </summary>
        internal int[] GetFakezipsForPostcode(string postcode, out bool twoPart)
        {
            CheckNotDisposed();

            string core, suffix;
            // The split only sets twoPart; core and suffix are discarded, and the full postcode
            // rather than the core is passed on.
            twoPart = Postcoder.SplitSuffixFromPrefix(postcode, out core, out suffix);

            return Postcoder.GetFakeZipsInPostcode(postcode, _country);
        }

        public Country CodedCountry { get { return _country; } }

        public int NumRegionLevels
        {
            get { return _numRegionLevels; }
            protected set { _numRegionLevels = value; }
        }
        public int NumSubregionLevels
        {
            get { return _numSubregionLevels; }
            protected set { _numSubregionLevels = value; }
        }

        public IndividualDrillDownGeoCoder(uint file_no, Country country)
        {
            this.file_no = file_no;
            _country = country;
            Postcoder = new Postcoder((int)file_no, _country);
            tbf = new TypeBeforeDetector(file_no, _country);
            taf = new TypeAfterDetector(file_no, _country);
        }

        public LatLon GetPostCodeLocation(string postcode)
        {
            return Postcoder.GetCentroidOfPostcode(postcode);
        }

        public bool PostcodeIsValid(string postcode)
        {
            return Postcoder.PostcodeExists(postcode);
        }

        /// <summary>
        /// Maps an index counted from one end to the same index counted from the other; with 4
        /// levels, 0 becomes 3 and 3 becomes 0, and flipping twice gives back the original level.
        /// </summary>
        internal int FlipRegionLevel(int level)
        {
            return _numRegionLevels - level - 1;
        }

        internal int FlipSubregionLevel(int level)
        {
            return _numSubregionLevels - level - 1;
        }

        public bool CanGetStreet()
        {
            return true;
        }

        #endregion

        /// <summary>
        /// The finalizer calls this with false, which does nothing, so the Postcoder is only
        /// disposed by an explicit Dispose call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _isDisposed = true;
                Postcoder.Dispose();
            }
        }

        ~IndividualDrillDownGeoCoder()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region nested class SearchWord
        /// <summary>
        /// The raw string can only be written; readers get the normalised form through
        /// GetSearchString.
        /// </summary>
        internal class SearchWord
        {
            private string _SearchString;

            internal string SearchString
            {
                set
                {
                    _SearchString = value;
                }
            }

            internal bool IsExactMatch { get; set; }

            public SearchWord(string searchString)
            {
                this.SearchString = searchString;
                this.IsExactMatch = false;
            }

            /// <summary>
            /// Returns the searchstring with all accents removed, and made lowercase.
            /// </summary>
            internal string GetSearchString()
            {
                string ss = _SearchString;
                StringUtil.ReplaceAccentedChars(ref ss);
                // Accents are replaced before trimming and lowercasing, and the parameterless
                // ToLower uses the current culture.
                return ss.Trim().ToLower();
            }

            /// <summary>
            /// For an exact match this appends "a" to the normalised string, so " Main " gives
            /// "maina"; otherwise StringUtil.LexicalIncrement produces the value.
            /// </summary>
            internal string GetLexicalIncrement()
            {
                if (IsExactMatch)
                {
                    return this.GetSearchString() + "a";
                }
                else
                {
                    return (StringUtil.LexicalIncrement(this.GetSearchString()));
                }
            }
        }
        #endregion

        /// <summary>
        /// Null and empty input is returned unchanged. Only leading whitespace is removed, and
        /// trailing spaces stay. Runs of spaces collapse by repeated replacement: "  A   St " loses
        /// its lead to become "A   St ", then "A  St ", then "A St ". Tabs inside the name are not
        /// collapsed.
        /// </summary>
        internal static string SmartStreetTrim(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            while (name.Length > 0 && char.IsWhiteSpace(name, 0))
                name = name.Substring(1);

            while (name.IndexOf("  ", StringComparison.InvariantCultureIgnoreCase) > -1)
                name = name.Replace("  ", " ");

            return name;
        }

        /// <summary>
        /// Every street in the list gets the same names, taken from the first region only. Names
        /// are read from the end: the last is the state, then the county, then the city, and any
        /// earlier names become subregions in their original order. For example, [suburb, city,
        /// county, state] gives subregions [suburb]. With no regions, all these fields are empty.
        /// </summary>
        protected void SetRawAddress(List<RegionElement> regions, List<DDGCStreetData> streetDataList, string streetName, string postCode)
        {
            foreach (var data in streetDataList)
            {
                List<string> regionnames = new List<string>();
                if (regions.Count > 0)
                    regionnames = regions[0].GetRegionNames();
                string state = regionnames.Count > 0 ? regionnames[regionnames.Count - 1] : string.Empty;
                string county = regionnames.Count > 1 ? regionnames[regionnames.Count - 2] : string.Empty;
                string city = regionnames.Count > 2 ? regionnames[regionnames.Count - 3] : string.Empty;
                string[] subregions = new string[] { };
                if (regionnames.Count > 3)
                {
                    regionnames.RemoveRange(regionnames.Count - 3, 3);
                    subregions = regionnames.ToArray();
                }
                data.RawAddress = new StructuredAddressData
                {
                    StreetNames = new[] { streetName },
                    County = county,
                    State = state,
                    City = city,
                    Subregions = subregions,
                    PostCode = postCode,
                    Country = _country,
                };
            }
        }

        /// <summary>
        /// The fakezips are appended to sd before anything else, whether or not sd later turns out
        /// to be a duplicate.
        /// </summary>
        internal static bool AddStreet(bool twoPartPostcode, ICollection<DDGCStreetData> resultStreets, bool mainsearch, IDictionary<string, DDGCStreetData> nameToStreetListMap, ref int streetsFound, string currentPostcodeStripped, uint offset, uint[] fakezips, DDGCStreetData sd)
        {
            foreach (var fz in fakezips)
                sd.FakeZips.Add(fz);

            sd.TwoPartPostcode = twoPartPostcode;
            sd.SearchedPostcodeStripped = currentPostcodeStripped;

            if (twoPartPostcode && currentPostcodeStripped != null)
            {
                foreach (var pc in sd.Postcodes)
                {
                    // Compared with spaces removed and in upper case as a prefix match, so "SW1A
                    // 1AA" matches a stripped "SW1A".
                    if (pc.Replace(" ", string.Empty).ToUpper().IndexOf(currentPostcodeStripped, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        sd.HasTwoPartPostcodeThatMatches = true;
                        break;
                    }
                }
            }

            // Streets that are not results are left out of the map and the count, and the method
            // returns true for them.
            if (sd.IsResult)
            {
                // The key joins the name with the text of two booleans, e.g. "HighFalseTrue", so
                // the same name with different prefix or suffix flags is kept as a separate
                // street.
                var key = sd.PrimaryBaseName + sd.HasPrefix + sd.HasSuffix;

                if (!nameToStreetListMap.ContainsKey(key))
                {
                    nameToStreetListMap[key] = sd;
                    resultStreets.Add(sd);
                    ++streetsFound;
                }
                else
                {
                    // On a duplicate, the stored street takes the new fakezips and the offset, and
                    // the incoming sd is dropped.
                    sd = nameToStreetListMap[key];
                    foreach (var fz in fakezips)
                        sd.FakeZips.Add(fz);

                    sd.AddOffset(offset);
                }
                // This is checked before the CorrectRegion flag is set, so the street that reaches
                // the cap does not get the flag.
                if (streetsFound >= MAX_STREETS_RESULT)
                    return false;

                //All streets that matched this query are coded in the right region
                if (mainsearch)
                {
                    // Sets the flag on the stored record, which is the earlier one when the key
                    // was already present.
                    sd.DisplayImportance |= StreetData.DisplayPriority.CorrectRegion;
                }
            }

            return true;
        }
    }
}
