/*
 * Specialises street data for drill-down geocoding by remembering the region element the user
 * searched in. That region is used in three ways: to drop individual streets whose regions do not
 * include the searched region's display name, to scope mile-marker lookups, and to pass on to
 * cross-street and child instances. When two-part postcodes are enabled, the postcode prefixes are
 * expanded into full postcodes through a native callback, optionally keeping only those that begin
 * with the searched postcode.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Debug = System.Diagnostics.Debug;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase {
    internal sealed class DDGCStreetData : StreetData {
        private readonly RegionElement _region_searched;

        internal DDGCStreetData(Country country, string[] searchedNames, RegionElement regions) : base(country, searchedNames) { _region_searched = regions; }

        internal DDGCStreetData(StreetData baseData, Country country, RegionElement regions) : base(baseData, country) { _region_searched = regions; }

        /// <summary>
        /// Children copy the country, the searched region and both postcode settings, so postcode
        /// expansion and region filtering behave the same in them.
        /// </summary>
        internal override StreetData CreateEmptyChild() { return new DDGCStreetData(this, Country, _region_searched) { TwoPartPostcode = TwoPartPostcode, SearchedPostcodeStripped = SearchedPostcodeStripped }; }

        /// <summary>
        /// Streets are queried first. The same two dictionaries are passed to every street's call,
        /// so those calls share their record of seen and rejected cross streets. The list from the
        /// final call is what gets converted; an empty StreetList yields an empty result.
        /// </summary>
        public override List<StreetData> GetCrossStreets() {
            QueryStreets();
            List<CrossStreet> cross = new List<CrossStreet>();
            List<StreetData> ret = new List<StreetData>();
            Dictionary<string, CrossStreet> checkCrossStreet = new Dictionary<string, CrossStreet>();
            Dictionary<string, CrossStreet> checkRejectedCross = new Dictionary<string, CrossStreet>();
            foreach (Street street in StreetList)
                cross = street.GetCrossStreetData(checkCrossStreet, checkRejectedCross);

            foreach (CrossStreet cs in cross)
                ret.Add(MakeCrossStreetData(cs.Street, cs.Intersection));

            return ret;
        }

        private StreetData MakeCrossStreetData(Street cross, LatLon point) {
            DDGCStreetData ret = new DDGCStreetData(Country, null, _region_searched);
            ret.PrepareForCrossStreetData(cross, point);
            return ret;
        }

        /// <summary>
        /// The cross-street instance takes the cross street's file, a single fake zip (its left
        /// zip) and the intersection point as its location before its names are prepared and its
        /// offset added.
        /// </summary>
        private void PrepareForCrossStreetData(Street cross, LatLon point) {
            FileNo = cross.FeatureInfo.file;
            FakeZips = new Set<uint>();
            FakeZips.Add(cross.LeftZip);
            _location = point;
            PrepareNames();
            AddOffset(cross.FeatureInfo.offset);
        }

        //StreetData
        public override GeocodeAddress GetAddressForMileMarker(float mileMarkerNumber) {
            // Without a searched region no lookup is made; otherwise the first mile marker found
            // for this street name within the region's display name wins, and the empty address is
            // returned when none match.
            GeocodeAddress fail = new GeocodeMileMarkerAddress();
            string streetName = CollatedName;
            if (_region_searched == null)
                return fail;
            foreach (GeocodeUtility.MileMarkerInfo mileMarker in GeocodeUtility.SearchForMileMarkers(Repository.CurrentThreadRepository, Country, streetName, _region_searched.Displayname, mileMarkerNumber))
                return new GeocodeMileMarkerAddress(mileMarker, mileMarkerNumber);
            return fail;
        }

        //StreetData
        public override MileMarkerRange[] GetMileMarkerRanges() {
            if (_region_searched == null)
                return new MileMarkerRange[0];

            return GeocodeUtility.GetRangesForMileMarker(Repository.CurrentThreadRepository, Country, CollatedName, _region_searched.Displayname);
        }

        /// <summary>
        /// Once any offset arrives with a validator, this flag stays true and region filtering is
        /// skipped for every later offset.
        /// </summary>
        private bool _validatesUsingFunction;

        //StreetData
        internal override StreetData AddOffset(uint offsetToAdd, OffsetValidator validationFunction) {
            StreetData ret = base.AddOffset(offsetToAdd, validationFunction);
            if (validationFunction != null)
                _validatesUsingFunction = true;
            // Filtering runs after each added offset, so the individual street set is narrowed as
            // it grows.
            if (!_validatesUsingFunction)
                RemoveRegionIncorrectStreets();
            return ret;
        }

        /// <summary>
        /// If geometry decomposition yields nothing, the street is returned alone; otherwise every
        /// decomposed part is accepted and each is cast to DDGCStreetData.
        /// </summary>
        internal DDGCStreetData[] DecomposeStreetsBySuburb() {
            IEnumerable<List<uint>> decomposed = DecomposeStreetsByGeometry();
            if (decomposed == null)
                return new DDGCStreetData[] { this };
            StreetData[] streets = CreateDecomposedStreetsArray(decomposed, newData => true);

            return Array.ConvertAll<StreetData, DDGCStreetData>(streets, result => (DDGCStreetData)result);
        }

        private void RemoveRegionIncorrectStreets() {
            if (_region_searched == null)
                return;

            // Only individual streets whose regions exactly include the searched region are kept.
            // If none qualify, the existing set stays unchanged and AllAreOutsideRequestedRegion
            // is raised instead of leaving the street empty.
            StreetData[] matchingStreets = ArrayUtils.FindAll(ArrayUtils.ToArray(_individualStreets.Values), x => ((DDGCStreetData)x).HasExactRegions);

            if (matchingStreets.Length > 0)
                SetIndividualStreets(matchingStreets);
            else
                AllAreOutsideRequestedRegion = true;
        }

        /// <summary>
        /// Offsets and fake zips are rebuilt from the new streets. With duplicate keys, the later
        /// street replaces the earlier one in the dictionary, but both contribute offsets and zips.
        /// </summary>
        internal void SetIndividualStreets(StreetData[] newStreets) {
            _individualStreets = new Dictionary<string, StreetData>();
            Offsets.Clear(); FakeZips.Clear();
            foreach (StreetData i in newStreets) {
                _individualStreets[i.Key] = i;
                Offsets.AddRange(i.Offsets);
                FakeZips.AddRange(i.FakeZips);
            }
        }

        internal bool TwoPartPostcode;
        internal bool HasTwoPartPostcodeThatMatches;
        internal bool AllAreOutsideRequestedRegion;

        internal bool HasExactRegions {
            get {
                // Regions are loaded before the null check, so reading this property always
                // triggers loading.
                EnsureRegionsLoaded();
                if (_region_searched == null)
                    return false;
                // Negative levels index the subregion lists: level -1 reads index 0 and level -2
                // reads index 1. Non-negative levels index the region lists directly.
                if (_region_searched.Level < 0)
                    return AllPossibleSubregions[-1 - _region_searched.Level].Contains(_region_searched.Displayname);
                else
                    return AllPossibleRegions[_region_searched.Level].Contains(_region_searched.Displayname);
            }
        }

        internal override void InitializeRegionsAndPostcodes() {
            base.InitializeRegionsAndPostcodes();
            // Each postcode prefix is combined with each street name, and the pair is sent as ANSI
            // strings to the native call, which reports full-postcode suffixes through the
            // callback.
            if (TwoPartPostcode) {
                Set<string> fullPostcodes = new Set<string>();
                foreach (string prefix in _postcodes) {
                    IntPtr prefixPtr = GBMarshal.StringToHGlobalAnsi(prefix);
                    try {
                        foreach (string i in Names) {
                            IntPtr iPtr = GBMarshal.StringToHGlobalAnsi(i);
                            try {
                                Exception internalDelegateException = null;

                                GBInterop.GeoBaseGetFullPostcodesOnStreet(prefixPtr, iPtr, (int)FileNo, (int)Country, (min, max, suffixptr, suffixlen) => {
                                    try {
                                        if (suffixptr != IntPtr.Zero) {
                                            string suffix = GBMarshal.PtrToStringAnsi(suffixptr, suffixlen);
                                            string postcode = prefix + suffix;
                                            // The candidate is kept only if, with spaces removed
                                            // and upper-cased, it starts with the searched
                                            // postcode. For example, "AB1 2CD" becomes "AB12CD": a
                                            // search of "AB12" matches at index 0 and keeps it,
                                            // while "B12" matches at index 1 and drops it.
                                            if (SearchedPostcodeStripped != null && postcode.Replace(" ", string.Empty).ToUpper().IndexOf(SearchedPostcodeStripped, StringComparison.OrdinalIgnoreCase) != 0)
                                                return;
                                            fullPostcodes.Add(postcode);
                                        }
                                    }
                                    catch (Exception e) {
                                        // Exceptions are caught inside the callback and rethrown
                                        // once the native call returns, so they surface on the
                                        // managed side; if several occur, only the last one is
                                        // kept.
                                        internalDelegateException = e;
                                    }
                                });

                                if (internalDelegateException != null)
                                    throw internalDelegateException;
                            }
                            finally {
                                // The unmanaged strings are freed in finally blocks, so a rethrown
                                // callback exception does not leak them.
                                GBMarshal.FreeHGlobal(iPtr);
                            }
                        }
                    }
                    finally {
                        GBMarshal.FreeHGlobal(prefixPtr);
                    }
                }
                // If no full postcode was produced, the original prefixes remain in place.
                if (fullPostcodes.Count > 0)
                    _postcodes = fullPostcodes;
            }
        }

        internal string SearchedPostcodeStripped;

        private readonly Set<string> _otherPossibleNames = new Set<string>();

        internal Set<string> OtherPossibleBasenames {
            get {
                PrepareNames();
                return _otherPossibleNames;
            }
        }

        /// <summary>
        /// The first matching name marks the street as an exact-name match; every other match
        /// contributes its basename to the set returned by OtherPossibleBasenames.
        /// </summary>
        internal override void AddMatchingName(string name, bool isFirst) {
            if (isFirst) {
                DisplayImportance |= DisplayPriority.ExactName;
            }
            else
                _otherPossibleNames.Add(_nameToBasename[name]);
        }
    }
}
