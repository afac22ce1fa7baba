/*
 * Groups street features that match a searched street name and loads their names, regions,
 * postcodes, geometry and house-number ranges on demand through GBMarshalHelper and GBInterop. A
 * parent StreetData collects offsets through AddOffset. Each offset becomes a child built by
 * MakeChildData, which is kept only if PrepareNames accepts it, and is then filed in
 * _individualStreets under Key (primary name, city and state), so offsets with the same key merge
 * into one child. DecomposeStreetsByGeometry splits a street into groups of touching or nearby
 * features, and CreateDecomposedStreetsArray turns each group into its own child. Most data is
 * cached in fields with sentinel values that AddOffset and region updates reset. Location and
 * intersection queries require a singular street, one whose _individualStreets holds exactly one
 * entry.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Measurement;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Works both as a parent that owns children in _individualStreets and as a child that lists
    /// itself there, so IsSingular is true for a child with a single key. IComparable sorts by
    /// first name and then by DisplayImportance, and ISearchResult exposes it as a search hit.
    /// </summary>
    public class StreetData : IComparable, ISearchResult
    {
        #region Internal classes

        /// <summary>
        /// R-tree entry for one street feature, used only while DecomposeIntoStreetGroups runs. It
        /// holds the feature offset and its shape points so that tree queries can be checked point
        /// by point.
        /// </summary>
        public class StreetTreeItem : IRTreeItem
        {
            public uint Offset;
            public LatLon[] Points;
            RTreeRect _boundingBox;

            public StreetTreeItem(uint offset, LatLon[] geometry)
            {
                Offset = offset;
                Points = geometry;
                var bbox = new BoundingBox(geometry);
                // Inflating the box by NearbyStreetMeters (150 m) means a point-sized query box,
                // as built in FindNearbyOffsets, hits every feature whose geometry could lie
                // within 150 m of the point.
                bbox.Inflate(new Distance(NearbyStreetMeters, DistanceUnit.METERS));
                _boundingBox = new RTreeRect(bbox);
            }

            public RTreeRect BoundingBox => _boundingBox;
        }


        /// <summary>
        /// Geocode result for a house number on one street feature. It keeps every name of the
        /// feature together with the index of the name to display, and it is built by
        /// NewDDGCGeocodeAddress.
        /// </summary>
        [JSONSerializable]
        class DDGCGeocodeAddress : GeocodeAddress
        {
            /// <summary>
            /// Index into street of the name shown as Street. The constructor keeps it within the
            /// array bounds.
            /// </summary>
            [Serialize] readonly int displayname;
            [Serialize] readonly string[] street;
            [Serialize] readonly string city;
            [Serialize] readonly string region;
            [Serialize] readonly string[] subregions;

            /// <summary>
            /// Maps a language code to the four localized field labels (street, city, region,
            /// postcode). It is filled once by the static constructor with six codes.
            /// </summary>
            static Dictionary<string, string[]> __langToFieldMapping = new Dictionary<string, string[]>();

            public DDGCGeocodeAddress(string[] street, int displayname, string city, string region,
                                      string[] subregions, string postcode)
            {
                this.street = street;
                this.displayname = displayname;
                // An out-of-range index, including the -1 that NewDDGCGeocodeAddress passes when
                // no feature name is among PrimaryNames, falls back to the first name.
                if (displayname < 0 || displayname >= street.Length)
                {
                    this.displayname = 0;
                }
                this.city = city;
                this.region = region;
                this.subregions = subregions;
                PostalCode = postcode;
                Confidence = 1.0f;
            }


            /// <summary>
            /// Returns the stored label array for a known code. Any code not set in the static
            /// constructor, for example "de", throws UnexpectedArgumentException instead of
            /// returning null.
            /// </summary>
            public override string[] GetFields(string lang)
            {
                if (__langToFieldMapping.ContainsKey(lang))
                {
                    return __langToFieldMapping[lang];
                }
                throw new UnexpectedArgumentException("Unrecognized language code");
            }

            static DDGCGeocodeAddress()
            {
                __langToFieldMapping["en"] = new[] { "street", "city", "region", "postcode" };
                __langToFieldMapping["es"] = new[] { "calle", "ciudad", "estado", "caigo del poste" };
                __langToFieldMapping["ms"] = new[] { "jalan", "bandar", "rantau", "poskod" };
                __langToFieldMapping["zh"] = new[] { "街头", "城市", "地区", "邮政编码" };
                __langToFieldMapping["jp"] = new[] { "街路", "市", "域", "郵便番号" };
                __langToFieldMapping["fr"] = new[] { "rue", "ville", "région", "code postal" };
            }

            public override string Street => street[displayname];

            public override string City => city;

            public override string Region => region;

            /// <summary>
            /// A null subregion array is reported as an empty array, so callers can index and count
            /// without null checks.
            /// </summary>
            public override string[] Subregions => subregions ?? new string[0];

            [Serialize]
            public override string PostalCode { get; internal set; }

            /// <summary>
            /// Moves the display name to the front and keeps the other names in their original
            /// order. For example, street {A, B, C} with displayname 2 gives {C, A, B}. When
            /// displayname is already 0, or the array is empty, the field itself is returned.
            /// </summary>
            string[] GetOrderedStreetNames()
            {
                var streetnames = street;
                if (street.Length != 0 && displayname != 0)
                {
                    var streetList = new List<string>();
                    streetList.AddRange(street);
                    var name = street[displayname];
                    streetList.RemoveAt(displayname);
                    streetList.Insert(0, name);
                    streetnames = streetList.ToArray();
                }
                return streetnames;
            }

            /// <summary>
            /// Builds a structured address whose street names start with the display name. The
            /// single region is wrapped in a one-element array, and the numbers are rendered with
            /// ToString, so an unset number appears as its default value.
            /// </summary>
            public override IGeocodeResult ToGeocodeResult()
            {
                var streets = GetOrderedStreetNames();

                var data = new StructuredAddressData
                           {
                               Building = string.Empty,
                               Units = new AddressUnit[0],
                               StreetNumber = Number.ToString(),
                               MinStreetNumber = MinNumber.ToString(),
                               MaxStreetNumber = MaxNumber.ToString(),
                               StreetNames = streets,
                               Subregions = Subregions,
                               City = City,
                               Regions = new[] { Region },
                               PostCode = PostalCode,
                               Country = Country,
                               Location = Location
                           };

                return new GeocodeResult(RawAddress, data);
            }
        }


        #endregion Internal Classes.

        #region Public Stuff

        /// <summary>
        /// Street objects for Offsets, filled by QueryStreets. LoadLocationAndLink may reorder it
        /// so that the street closest to the centre comes first.
        /// </summary>
        internal List<Street> StreetList;
        /// <summary>
        /// Link on StreetList[0] that contains _location. It is set together with _location in
        /// LoadLocationAndLink.
        /// </summary>
        StreetLink _streetLink;
        /// <summary>
        /// Base name of the first name that matched a search name, or of the approximate match.
        /// When null, PrimaryBaseName and PrimaryNames fall back to all loaded names.
        /// </summary>
        private string _primaryBasename;
        internal LatLon _location;
        /// <summary>
        /// Maps each full street name to its base name. A null value means names are not loaded
        /// yet; AddOffset resets it so the next access reloads names that include the new offset.
        /// </summary>
        internal Dictionary<string, string> _nameToBasename;
        internal Dictionary<string, string> _nameToNormalizedName;
        private List<string> _allNames;
        private List<string> _primaryNames;
        /// <summary>
        /// Set to the first name of each offset while loading, so it ends up holding the first name
        /// of the last offset enumerated.
        /// </summary>
        internal string FirstName;
        internal uint FileNo;
        /// <summary>
        /// Feature offsets inside file FileNo. Every query for names, streets and address ranges is
        /// keyed by the pair (FileNo, offset).
        /// </summary>
        internal Set<uint> Offsets = new Set<uint>();
        /// <summary>
        /// Zip identifiers from the left and right side of each street. They are passed to
        /// ReadFakeZipCached to get regions, subregions and postcodes.
        /// </summary>
        internal Set<uint> FakeZips = new Set<uint>();
        /// <summary>
        /// Children keyed by Key. A child also contains itself, which is what makes IsSingular true
        /// for it.
        /// </summary>
        internal Dictionary<string, StreetData> _individualStreets = new Dictionary<string, StreetData>();
        /// <summary>
        /// The extreme values are sentinels that mean the range has not been computed yet;
        /// MinAddress and MaxAddress compare against them.
        /// </summary>
        private int _minAddr = int.MaxValue;
        private int _maxAddr = int.MinValue;
        private const int NearbyStreetMeters = 150;
        /// <summary>
        /// Set to false when a street has no address ranges, so the sentinel getters stop querying
        /// again on every access.
        /// </summary>
        private bool _hasAddresses = true;
        /// <summary>
        /// Existing child that already holds the offset being added. AddDuplicateOffset sets it
        /// before calling the validator, so the validator can see the conflict.
        /// </summary>
        internal StreetData Duplicate;
        /// <summary>
        /// Normalized search name that produced the first match. CreateDecomposedStreetsArray
        /// copies it to the children.
        /// </summary>
        public string SearchText = string.Empty;

        internal StreetData(Country country, string[] searchedNames)
        {
            Country = country;
            SetSearchedNames(searchedNames);
        }

        /// <summary>
        /// Child constructor. It shares the parent's search name arrays by reference rather than
        /// normalizing them again.
        /// </summary>
        internal StreetData(StreetData baseData, Country country)
        {
            Country = country;
            SearchedNames = baseData.SearchedNames;
            NormalizedSearchNames = baseData.NormalizedSearchNames;
        }

        internal string[] SearchedNames { get; private set; }

        internal string[] NormalizedSearchNames { get; set; }

        internal IAddressData RawAddress { get; set; }

        public Country Country { get; private set; }

        internal void SetSearchedNames(string[] searchedNames)
        {
            SetSearchedNames(searchedNames, true);
        }

        /// <summary>
        /// With needsNormalization set, each name passes through the virtual NormalizeStreetName.
        /// Otherwise the given array is used as its own normalized form. A null array leaves both
        /// properties null, which marks a street that was not found by name.
        /// </summary>
        internal void SetSearchedNames(string[] searchedNames, bool needsNormalization)
        {
            SearchedNames = searchedNames;
            if (needsNormalization)
            {
                NormalizedSearchNames = searchedNames != null
                                        ? ArrayUtils.ConvertAll(SearchedNames, name => NormalizeStreetName(name))
                                        : null;
            }
            else
            {
                NormalizedSearchNames = searchedNames;
            }
        }

        /// <summary>
        /// Normal Street Base Name or the closest thing available.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string PrimaryBaseName
        {
            // Falls back to the first primary name, which is the first loaded full name when
            // nothing matched. This assumes at least one name has been loaded.
            get { return _primaryBasename ?? PrimaryNames[0]; }
        }

        /// <summary>
        /// Summarizes the whole street: it has no house number, its number span runs from
        /// MinAddress to MaxAddress, its name is the collated name, and it carries a postcode only
        /// when exactly one is known (for example, none when the street spans two).
        /// </summary>
        public IGeocodeResult ToGeocodeResult()
        {
            var data = new StructuredAddressData
                       {
                           Building = string.Empty,
                           Units = new AddressUnit[0],
                           StreetNumber = string.Empty,
                           MinStreetNumber = MinAddress.ToString(),
                           MaxStreetNumber = MaxAddress.ToString(),
                           StreetNames = new[] { CollatedName },
                           Subregions = Subregions,
                           City = City,
                           Regions = Regions,
                           PostCode = Postcodes.Length == 1 ? Postcodes[0] : string.Empty,
                           Country = Country,
                           Location = _location
                       };

            return new GeocodeResult(RawAddress, data);
        }

        [Unobfuscated]
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] PrimaryNames
        {
            // Without a matched base name, every loaded name is returned in dictionary order.
            // Otherwise only the names that share the matched base name are returned. Each call
            // returns a new array.
            get
            {
                PrepareNamesIfNeeded();

                if (_primaryBasename == null)
                {
                    return _nameToBasename.Keys.ToArray();
                }
                return _primaryNames.ToArray();
            }
        }

        public StreetData[] IndividualStreets
        {
            // Returns a snapshot array, so adding offsets later does not change arrays already
            // handed out.
            get { return _individualStreets.Values.ToArray(); }
        }

        [Unobfuscated]
        internal int NumberOfIndividualStreets
        {
            get { return _individualStreets.Count; }
        }

        #endregion Public Stuff

        /// <summary>
        /// Returns null when there is at most one offset, when there are no subregion levels to
        /// tell features apart, or when all features form a single connected group. Otherwise it
        /// returns one offset list per group.
        /// </summary>
        internal IEnumerable<List<uint>> DecomposeStreetsByGeometry()
        {
            if (Offsets.Count <= 1 ||// no point in decomposing this street
                AllPossibleSubregions.Length == 0) // only digraph streets and side streets are disambiguated
            {
                return null;
            }
            QueryStreets();
            var streetGroups = DecomposeIntoStreetGroups();
            if (streetGroups.Count > 1)
            {
                return streetGroups.Values;
            }
            return null;
        }

        /// <summary>
        /// Builds groups one feature at a time from the features that pass GetBestStreets. A
        /// feature joins the group of a feature it shares a point with, or of one within 150 m of
        /// its end points; otherwise it starts a new group numbered by nextGroup. If it touches
        /// features of several groups, those groups are merged into one. For example, if A and C
        /// are apart and B touches both, the sequence A, C, B ends with a single group.
        /// </summary>
        Dictionary<int, List<uint>> DecomposeIntoStreetGroups()
        {
            var offsetForPoint = new Dictionary<LatLon, uint>();
            var iGroupFromOffset = new Dictionary<uint, int>();
            var groups = new Dictionary<int, List<uint>>();
            var tree = new RTree();
            var nextGroup = 0;

            foreach (var street in GetBestStreets())
            {
                var offset = street.FeatureInfo.offset;
                var offsetPoints = street.Points;
                // FirstOrDefault on an empty set yields 0, and 0 is read as "no neighbour", so
                // this code treats offset 0 as never having a neighbour.
                var baseOffset = OffsetsNearPoints(offsetPoints, offsetForPoint, tree).FirstOrDefault();
                var groupNum = baseOffset == 0 ? nextGroup++ : iGroupFromOffset[baseOffset];
                iGroupFromOffset[offset] = groupNum;
                if (baseOffset == 0)
                {
                    groups.Add(groupNum, new List<uint>(new[] { offset }));
                }
                else
                {
                    // Asks again for every neighbour and drops the one already used, so the loop
                    // below handles only neighbours that may belong to other groups.
                    var potentialOffsets = OffsetsNearPoints(offsetPoints, offsetForPoint, tree);
                    potentialOffsets.Remove(baseOffset);
                    // Inserts the new offset next to the neighbour it touches, so that touching
                    // features stay adjacent in the list.
                    MergeOffsets(groups[groupNum], new[] { offset }, baseOffset, offset);

                    foreach (var potentialOffset in potentialOffsets)
                    {
                        // Each neighbour from a different group causes that whole group to be
                        // relabelled and appended, and its old number is removed. Neighbours that
                        // are already in this group are skipped.
                        var oldGroupNum = iGroupFromOffset[potentialOffset];
                        if (groupNum != oldGroupNum)
                        {
                            foreach (var oldOffset in groups[oldGroupNum])
                            {
                                iGroupFromOffset[oldOffset] = groupNum;
                            }
                            MergeOffsets(groups[groupNum], groups[oldGroupNum], offset, potentialOffset);
                            groups.Remove(oldGroupNum);
                        }
                    }
                }
                // Points are registered only after the neighbour search, so a feature never finds
                // itself as a neighbour.
                foreach (var point in street.Points)
                {
                    offsetForPoint[point] = offset;
                }

                //Add to tree
                tree.Insert(new StreetTreeItem(offset, street.Points));
            }
            return groups;
        }

        /// <summary>
        /// Inserts streetsToAdd next to the anchor offset. If the anchor is not at index 0,
        /// insertion goes right after it; if it is, insertion goes at the front. The list to add is
        /// reversed when both anchors are at the front or both are not. For example, streets [5, 7]
        /// with anchor 7, adding [9] with anchor 9, gives [5, 7, 9]. With anchor 5 instead, the
        /// result is [9, 5, 7].
        /// </summary>
        void MergeOffsets(List<uint> streets, IList<uint> streetsToAdd, uint offsetInStreets, uint offsetInStreetsToAdd)
        {
            // An anchor that is missing from the list (IndexOf returns -1) is treated as index 0.
            var primaryStreetIndex = Math.Max(streets.IndexOf(offsetInStreets), 0);
            var primaryStreetToAddIndex = Math.Max(streetsToAdd.IndexOf(offsetInStreetsToAdd), 0);

            var reversedSecondaryStreets = new List<uint>(streetsToAdd);
            if ((primaryStreetIndex == 0) == (primaryStreetToAddIndex == 0))
            {
                reversedSecondaryStreets.Reverse();
            }
            if (primaryStreetIndex > 0)
            {
                primaryStreetIndex++;
            }
            streets.InsertRange(primaryStreetIndex, reversedSecondaryStreets);
        }

        /// <summary>
        /// Collects the offsets of earlier features that share any exact point with this feature.
        /// Proximity through the R-tree is tested only at the two end points, and only when that
        /// end point is not already a shared point.
        /// </summary>
        Set<uint> OffsetsNearPoints(IList<LatLon> points, Dictionary<LatLon, uint> streetPoints, RTree streetTree)
        {
            var offsetsForPointsNearLocation = new Set<uint>();
            foreach (var point in points)
            {
                if (streetPoints.ContainsKey(point))
                {
                    offsetsForPointsNearLocation.Add(streetPoints[point]);
                }
            }
            // Assumes points has at least one element. A feature with a single point is tested
            // once here and once more below at the same point.
            if (!streetPoints.ContainsKey(points[0]))
            {
                offsetsForPointsNearLocation.AddRange(FindNearbyOffsets(points[0], streetTree,
                                                                        offsetsForPointsNearLocation));
            }

            if (!streetPoints.ContainsKey(points[points.Count - 1]))
            {
                offsetsForPointsNearLocation.AddRange(FindNearbyOffsets(points[points.Count - 1], streetTree,
                                                                        offsetsForPointsNearLocation));
            }
            return offsetsForPointsNearLocation;
        }

        /// <summary>
        /// Returns offsets whose shape points lie within the distance threshold of location.
        /// Offsets already in excludedOffsets are skipped. Only vertices are tested, not the
        /// segments between them.
        /// </summary>
        Set<uint> FindNearbyOffsets(LatLon location, RTree streetTree, Set<uint> excludedOffsets)
        {
            var set = new Set<uint>();
            var rect = new RTreeRect(new BoundingBox(location));
            var nearByStreets = streetTree.Query(rect);
            foreach (var item in nearByStreets)
            {
                var street = item as StreetTreeItem;
                foreach (var point in street.Points)
                {
                    if (!excludedOffsets.Contains(street.Offset))
                    {
                        var distSqr = MathUtil.GetEstimatedDistSqr(location, point);
                        // The threshold is NearbyStreetMeters squared, 150 * 150 = 22500, compared
                        // with the estimated squared distance so no square root is needed.
                        if (distSqr < NearbyStreetMeters*NearbyStreetMeters)
                        {
                            set.Add(street.Offset);
                        }
                    }
                }
            }

            return set;
        }

        /// <summary>
        /// Called after LoadLocationAndLink moves a different street to the front. In this class it
        /// reruns region and postcode initialization.
        /// </summary>
        internal virtual void UpdateRegionsForReorderedStreets()
        {
            InitializeRegionsAndPostcodes();
        }

        /// <summary>
        /// Create StreetData representing shapePoint groups of this street.
        /// </summary>
        /// <param name="streetGroups"> shapePoint collection of street offsets, where each
        ///     collection is to be turned int it's own StreetData.</param>
        /// <param name="offsetValidationFunc">Function used to check that a particular offset
        ///     has not already been assigned to another StreetData</param>
        /// <returns>Returns array containing the decomposed podstreets</returns>
        internal StreetData[] CreateDecomposedStreetsArray(IEnumerable<List<uint>> streetGroups,
                                                                   Func<StreetData, bool> offsetValidationFunc)
        {
            var arrayWithStreets = new List<StreetData>();

            foreach (var streetGroup in streetGroups)
            {
                var midGroupStreet = streetGroup.Count / 2;
                if (midGroupStreet > 0)
                {
                    var startOffset = streetGroup[midGroupStreet];
                    streetGroup.RemoveAt(midGroupStreet);
                    streetGroup.Insert(0, startOffset);
                }
                var data = MakeChildData(streetGroup.ToArray(), offsetValidationFunc);
                if (data != null)
                {
                    var key = data.Key;
                    // The child lists itself so it counts as singular, and it takes over the
                    // parent's search state so its name matching matches the parent's.
                    data._individualStreets[key] = data;
                    data.SearchText = SearchText;
                    data.SearchedNames = SearchedNames;
                    data.NormalizedSearchNames = NormalizedSearchNames;
                    arrayWithStreets.Add(data);
                }
            }

            return arrayWithStreets.ToArray();
        }

        internal delegate bool OffsetValidator(StreetData street);

        /// <summary>
        /// Adds an offset with no region validation.
        /// </summary>
        internal StreetData AddOffset(uint offsetToAdd)
        {
            return AddOffset(offsetToAdd, null);
        }

        /// <summary>
        /// Returns the new child only when the offset produces a Key not seen before. It returns
        /// null when the offset is rejected, when it is absorbed by an existing duplicate, when it
        /// does not match the searched names, or when it is merged into an existing child with the
        /// same key.
        /// </summary>
        internal virtual StreetData AddOffset(uint offsetToAdd, OffsetValidator regionValidationFunction)
        {
            // The temporary child is always built; the validator here accepts every child, so
            // validation happens below instead.
            var childData = MakeChildData(new[] { offsetToAdd },
                                          newData => true);
            if (Offsets.Contains(offsetToAdd))
            {
                // A true result means the duplicate was rejected or its names were merged into the
                // existing child, so nothing new is added.
                if (AddDuplicateOffset(offsetToAdd, childData, regionValidationFunction))
                {
                    return null;
                }
            }
            else
            {
                if (regionValidationFunction != null && !regionValidationFunction(childData))
                {
                    return null;
                }
            }

            childData.PrepareNamesIfNeeded();
            // A child whose names do not fit the search, for example searched names with no
            // matching name on the feature, is dropped before the offset is recorded.
            if (!childData.IsResult)
            {
                return null;
            }

            Offsets.Add(offsetToAdd);

            StreetData result = null;
            var key = childData.Key;
            if (!_individualStreets.ContainsKey(key))
            {
                result = AddNewChild(childData, key);
            }
            else
            {
                MergeWithExistingChild(childData, offsetToAdd, key);
            }

            // Clears the name and region caches so the parent's names and regions are rebuilt to
            // include the new offset on next access.
            _nameToBasename = null;
            _nameToNormalizedName = null;
            _regions = null;
            return result;
        }

        /// <summary>
        /// Returns true when the caller should stop. That happens either because the validator
        /// rejected the child, or because an existing child already holding the offset has had the
        /// new searched names merged into it. It returns false only when no child holds the offset
        /// and validation passed.
        /// </summary>
        bool AddDuplicateOffset(uint offsetToAdd, StreetData childData, OffsetValidator regionValidationFunction)
        {
            var dupStreet = ArrayUtils.Find(_individualStreets.Values, street =>
                                                               street.Offsets.Contains(offsetToAdd));
            childData.Duplicate = dupStreet;

            if (regionValidationFunction != null && !regionValidationFunction(childData))
            {
                return true;
            }

            if (childData.Duplicate == null)
            {
                return false;
            }

            var searchedNames = new Set<string>(dupStreet.SearchedNames);
            searchedNames.AddRange(childData.SearchedNames);
            // The names are replaced only if the union adds something. For example, a child with
            // {"MAIN"} that receives {"MAIN", "MAIN ST"} gets a two-name list, which is normalized
            // again before the names are reloaded.
            if (searchedNames.Count > dupStreet.SearchedNames.Length)
            {
                dupStreet.SetSearchedNames(searchedNames.ToArray(), true);
            }
            dupStreet.ReloadNames();
            return true;
        }

        /// <summary>
        /// Registers the child under the key and clears its location and link, so they are computed
        /// from the child's own streets on first access.
        /// </summary>
        internal virtual StreetData AddNewChild(StreetData childData, string key)
        {
            _individualStreets[key] = childData;
            childData._individualStreets[key] = childData; // a street matches itself
            childData._location = LatLon.Empty;
            childData._streetLink = null;
            return childData;
        }

        /// <summary>
        /// Moves the offset and the two zips of the temporary child into the child that already has
        /// this key, then rebuilds that child's regions. The temporary child is then no longer
        /// referenced by this code.
        /// </summary>
        internal virtual void MergeWithExistingChild(StreetData childData, uint offsetToAdd, string key)
        {
            // The temporary child was made from a single offset, so its only street is at index 0.
            var streetObject = childData.StreetList[0]; // since the data is created within itself
            var leftzip = streetObject.LeftZip;
            var rightZip = streetObject.RightZip;
            childData = _individualStreets[key];
            childData.Offsets.Add(offsetToAdd);
            childData.FakeZips.Add(leftzip);
            childData.FakeZips.Add(rightZip);
            childData._regions = null;
            childData.InitializeRegionsAndPostcodes();
        }

        /// <summary>
        /// Virtual factory for children. The base version shares this street's search names and
        /// country.
        /// </summary>
        internal virtual StreetData CreateEmptyChild()
        {
            return new StreetData(this, Country);
        }

        /// <summary>
        /// The validator runs before any street is queried, so a rejected offset costs no street
        /// lookups. Null is returned for a rejected child.
        /// </summary>
        internal StreetData MakeChildData(uint[] offsets, Func<StreetData, bool> offsetsValidationFunction)
        {
            var childData = CreateEmptyChild();
            childData.FileNo = FileNo;
            childData.Offsets.AddRange(offsets);
            if (!offsetsValidationFunction(childData))
            {
                return null;
            }
            childData.QueryStreetsAndLoadFakeZips();
            return childData;
        }

        /// <summary>
        /// Loads the streets and records the left and right zip of each one. Region and postcode
        /// lookups use these zips.
        /// </summary>
        internal void QueryStreetsAndLoadFakeZips()
        {
            QueryStreets();
            foreach (Street streetObject in StreetList)
            {
                FakeZips.Add(streetObject.LeftZip);
                FakeZips.Add(streetObject.RightZip);
            }
        }

        /// <summary>
        /// we choose the street if it has the same normal base name as the previous, 
        /// and the same city state (so City+State+Basename is the key)
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal virtual string Key
        {
            get { return PrimaryNames[0] + City + State; }
        }

        public Street[] GetStreetObjects()
        {
            QueryStreets();
            return StreetList.ToArray();
        }

        /// <summary>
        /// The list is rebuilt only when its length differs from Offsets.Count. A rebuild follows
        /// the enumeration order of Offsets and discards any reordering done by
        /// LoadLocationAndLink.
        /// </summary>
        internal void QueryStreets()
        {
            if (StreetList == null || StreetList.Count != Offsets.Count) // all of them are here
            {
                StreetList = new List<Street>();
                foreach (var offset in Offsets)
                {
                    var fi = new FeatureInfo { file = FileNo, offset = offset };
                    StreetList.Add(GBMarshalHelper.QueryStreet(fi));
                }
            }
        }

        /// <summary>
        /// Default region values per level, taken from the first fake zip. City is index 0 and
        /// State is the last index.
        /// </summary>
        internal string[] _regions, _subregions;

        internal Set<string> _postcodes;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] Subregions
        {
            get
            {
                EnsureRegionsLoaded();
                return _subregions;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] Regions
        {
            get
            {
                EnsureRegionsLoaded();
                return _regions;
            }
        }

        /// <summary>
        /// For each region or subregion level, every value seen across all fake zips. A level whose
        /// set has one value is unambiguous, which is how ToStringNoNumber decides what to print.
        /// </summary>
        internal Set<string>[] _allPossibleRegions, _allPossibleSubregions;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Set<string>[] AllPossibleRegions
        {
            get
            {
                EnsureRegionsLoaded();
                return _allPossibleRegions;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal Set<string>[] AllPossibleSubregions
        {
            get
            {
                EnsureRegionsLoaded();
                return _allPossibleSubregions;
            }
        }

        internal void EnsureRegionsLoaded()
        {
            // When FakeZips is empty, initialization leaves _regions null, so this check runs
            // initialization again on every later access.
            if (_regions == null)
            {
                InitializeRegionsAndPostcodes();
            }
        }

        /// <summary>
        /// The first fake zip fixes the default regions and subregions. Later zips only add
        /// alternatives through FixAmbiguousRegions. Postcodes are always rebuilt from scratch, but
        /// _regions is not cleared here. A caller that wants new defaults must set _regions to null
        /// first, as MergeWithExistingChild and AddOffset do.
        /// </summary>
        internal virtual void InitializeRegionsAndPostcodes()
        {
            _postcodes = new Set<string>(); // we recalculate regions and postcodes
            foreach (var fakezip in FakeZips)
            {
                var gbMarshalHelper = GBMarshalHelper.ReadFakeZipCached(FileNo, (int)fakezip);
                if (_regions == null) // first region captured becomes the default one
                {
                    // The arrays are cloned so that later changes to the defaults do not reach the
                    // cached fake zip data.
                    _regions = (string[])gbMarshalHelper.Regions.Clone();
                    _subregions = (string[])gbMarshalHelper.Subregions.Clone();
                    _allPossibleRegions = new Set<string>[gbMarshalHelper.Regions.Length];
                    _allPossibleSubregions = new Set<string>[gbMarshalHelper.Subregions.Length];
                    for (var i = 0; i < _regions.Length; i++)
                    {
                        _allPossibleRegions[i] = new Set<string>();
                        _allPossibleRegions[i].Add(gbMarshalHelper.Regions[i]);
                    }
                    for (var i = 0; i < _subregions.Length; i++)
                    {
                        _allPossibleSubregions[i] = new Set<string>();
                        _allPossibleSubregions[i].Add(gbMarshalHelper.Subregions[i]);
                    }
                }
                else
                {
                    FixAmbiguousRegions(fakezip, gbMarshalHelper.Regions, ref _regions, ref _allPossibleRegions);
                    FixAmbiguousRegions(fakezip, gbMarshalHelper.Subregions, ref _subregions,
                                        ref _allPossibleSubregions);
                }
                if (!string.IsNullOrEmpty(gbMarshalHelper.Postcode))
                {
                    InitializeFakeZipPostcode(fakezip, gbMarshalHelper.Postcode);
                }
            }
        }

        /// <summary>
        /// Hook for recording a postcode. The base version only adds it to the set, so duplicates
        /// across zips collapse.
        /// </summary>
        internal virtual void InitializeFakeZipPostcode(uint fakezip, string postcode)
        {
            _postcodes.Add(postcode);
        }

        /// <summary>
        /// The base version keeps the defaults and records each zip's value per level, up to the
        /// number of default levels. Extra levels from this zip are ignored, and fakeZip is not
        /// used here.
        /// </summary>
        internal virtual void FixAmbiguousRegions(uint fakeZip, string[] fakeZipRegions, ref string[] targetRegions,
            ref Set<string>[] targetAbsoluteRegions)
        {
            for (int i = 0; i < targetRegions.Length; i++)
            {
                targetAbsoluteRegions[i].Add(fakeZipRegions[i]);
            }
        }

        /// <summary>
        /// Recomputed on every access, for example "N/S Main St" from two names that share the base
        /// name "Main".
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string CollatedName => MakeCollatedName();

        /// <summary>
        /// Distinct full names over all offsets, loading them first if needed.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string[] Names
        {
            get
            {
                PrepareNamesIfNeeded();
                return _nameToBasename.Keys.ToArray();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal bool IsResult
        {
            // Loads names first, because _isResult is set only by PrepareNames.
            get
            {
                PrepareNamesIfNeeded();
                return _isResult;
            }
        }

        void PrepareNamesIfNeeded()
        {
            if (_nameToBasename == null)
            {
                PrepareNames();
            }
        }

        /// <summary>
        /// Unlike PrepareNamesIfNeeded, this reloads only names that were already loaded, so after
        /// searched names change it refreshes a loaded street without forcing a load for an
        /// unloaded one.
        /// </summary>
        internal void ReloadNames()
        {
            if (_nameToBasename != null)
            {
                PrepareNames();
            }
        }

        /// <summary>
        /// Loads names and then tries a word match against the searched names. If that fails, it
        /// tries the virtual approximate match. The street counts as a result when it was searched
        /// and matched, or when it was not searched by name and has no base name. A searched street
        /// with no match is not a result.
        /// </summary>
        internal void PrepareNames()
        {
            LoadBaseNames();
            if (!FindMatchingNames(PrefersExactNameMatches))
            {
                var bestName = FindApproximateNameMatch();
                if (!string.IsNullOrEmpty(bestName))
                {
                    _primaryBasename = _nameToBasename[bestName];
                    _primaryNames = new List<string> { bestName };
                }
            }

            _isResult = (_primaryBasename == null) == (SearchedNames == null);
        }

        internal virtual bool PrefersExactNameMatches
        {
            get { return false; }
        }

        /// <summary>
        /// Each offset yields names plus a start and length that locate the base name in bytes
        /// within the UTF-8 encoding of the full name. For example, "N Main St" with start 2 and
        /// length 4 gives "Main". Empty names are skipped, and a name repeated across offsets keeps
        /// the base name from the last offset.
        /// </summary>
        void LoadBaseNames()
        {
            _nameToBasename = new Dictionary<string, string>();
            _nameToNormalizedName = new Dictionary<string, string>();
            _allNames = new List<string>();
            foreach (var offset in Offsets)
            {
                var fi = new FeatureInfo { file = FileNo, offset = offset };
                var nameInfo = new GBMarshalHelper.Names();
                nameInfo.Init();
                GBInterop.GetStreetBasenames(fi, ref nameInfo);
                var names = new string[nameInfo.len.Length];
                var basenames = new string[nameInfo.len.Length];
                for (int i = 0; i < nameInfo.len.Length; ++i)
                {
                    names[i] = StringUtil.GBStringToString(nameInfo.name[i]);
                    if (i == 0)
                    {
                        FirstName = names[i];
                    }
                    var nameBytes = Encoding.UTF8.GetBytes(names[i]);
                    var basenameBytes = new byte[nameInfo.len[i]];
                    Array.Copy(nameBytes, nameInfo.start[i], basenameBytes, 0, nameInfo.len[i]);
                    basenames[i] = Encoding.UTF8.GetString(basenameBytes, 0, basenameBytes.Length);
                }

                for (int i = 0; i < names.Length; i++)
                {
                    if (!string.IsNullOrEmpty(names[i]))
                    {
                        _allNames.Add(names[i]);
                        _nameToBasename[names[i]] = basenames[i];
                        _nameToNormalizedName[names[i]] = NormalizeStreetName(names[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so that subclasses can normalize differently. SetSearchedNames and LoadBaseNames
        /// both call it, which keeps search names and street names comparable.
        /// </summary>
        protected virtual string NormalizeStreetName(string name)
        {
            return StringUtil.Normalize(name);
        }

        /// <summary>
        /// A match means the normalized search name occurs in the normalized street name at the
        /// start or right after a character in DrillDownGeoCoder.SplitChars. The first match fixes
        /// the primary base name and SearchText; later matches join _primaryNames only if they
        /// share that base name, and in exact mode only the first one joins. An exact normalized
        /// match with the same base name then replaces the list. The method returns true when no
        /// search names exist.
        /// </summary>
        bool FindMatchingNames(bool preferExactMatch)
        {
            _primaryNames = new List<string>();
            if (NormalizedSearchNames != null)
            {
                var searchNameFound = false;
                string exactMatch = null;
                foreach (var stname in _allNames)
                {
                    foreach (var normalizedSearchName in NormalizedSearchNames)
                    {
                        var normalizedStreetName = _nameToNormalizedName[stname];

                        if (preferExactMatch && normalizedStreetName == normalizedSearchName && exactMatch == null)
                        {
                            exactMatch = stname;
                        }
                        var foundMatchForStreetName = false;
                        // The callback returns false as soon as a word-start occurrence is found,
                        // and true for occurrences inside a word.
                        StringUtil.ForEachOccurrence(normalizedSearchName, normalizedStreetName, index =>
                        {
                            var foundWord = index != -1 && (index == 0 || ArrayUtils.Contains(DrillDownGeoCoder.SplitChars, normalizedStreetName[index - 1]));
                            if (foundWord)
                            {
                                foundMatchForStreetName = true;
                                AddMatchingName(stname, !searchNameFound);
                                if (!searchNameFound)
                                {
                                    _primaryBasename = _nameToBasename[stname];
                                    SearchText = normalizedSearchName;
                                    searchNameFound = true;
                                }
                                if (_primaryBasename == _nameToBasename[stname])
                                {
                                    if (!preferExactMatch || _primaryNames.Count == 0)
                                    {
                                        _primaryNames.Add(stname);
                                    }
                                }
                            }
                            return !foundWord;
                        });

                        // Once one search name matches this street name, the remaining search
                        // names are skipped for it.
                        if (foundMatchForStreetName)
                        {
                            break;
                        }
                    }
                }
                if (!string.IsNullOrEmpty(exactMatch) && _nameToBasename[exactMatch] == _primaryBasename)
                {
                    _primaryNames = new List<string> { exactMatch };
                }
                return searchNameFound;
            }
            return true;
        }

        /// <summary>
        /// Hook for a fallback match when no search name matches. The base version returns null, so
        /// the street stays a non-result.
        /// </summary>
        internal virtual string FindApproximateNameMatch()
        {
            return null;
        }

        /// <summary>
        /// Called for every word match. isFirst is true only for the match that fixes the primary
        /// base name. The base version does nothing.
        /// </summary>
        internal virtual void AddMatchingName(string name, bool isFirst)
        {
        }

        /// <summary>
        /// Ranks results; CompareTo multiplies the difference between two values by 10. Values go
        /// from 0 (Junk) to 2 (CorrectRegion).
        /// </summary>
        [FlagsAttribute]
        internal enum DisplayPriority // used as an enum, not as a flags field
        {
            Junk = 0,
            ExactName = 1,
            CorrectRegion = 2
        }

        bool _isResult;
        internal DisplayPriority DisplayImportance;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal string[] Basename
        {
            get
            {
                PrepareNamesIfNeeded();
                // Base names of all loaded names. The array can contain repeats when several names
                // share one base name.
                return _nameToBasename.Values.ToArray();
            }
        }

        /// <summary>
        /// Combines the intersection points of every street in StreetList.
        /// </summary>
        List<LatLon> GetIntersections()
        {
            var intersections = new List<LatLon>();
            QueryStreets();
            foreach (var streetObject in StreetList)
            {
                intersections.AddRange(streetObject.GetIntersections());
            }
            return intersections;
        }

        public virtual List<StreetData> GetCrossStreets()
        {
            throw new NotImplementedException("GetCrossStreets is not implemented for this geocoder.");
        }

        /// <summary>
        /// Checks every intersection by distance in meters. It returns LatLon.Empty when the street
        /// has none and throws StreetAmbiguousException when the street is not singular.
        /// </summary>
        public LatLon GetClosestIntersection(LatLon position)
        {
            CheckSingular();
            var intersections = GetIntersections();
            var closest = LatLon.Empty;
            var closestDistance = double.MaxValue;
            foreach (var intersection in intersections)
            {
                double distance = intersection.DistanceTo(position, DistanceUnit.METERS);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closest = intersection;
                }
            }
            return closest;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public virtual string[] Postcodes
        {
            get
            {
                // An empty set also triggers initialization, so a street with no postcodes reruns
                // it on every access. Because _regions is not cleared, that rerun only adds region
                // alternatives and leaves the defaults as they are.
                if (_postcodes == null || _postcodes.Count == 0)
                {
                    InitializeRegionsAndPostcodes();
                } 
                return _postcodes.ToArray();
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int MaxAddress
        {
            get
            {
                // A value is computed only while it still holds its sentinel. A street with no
                // ranges keeps int.MinValue here, and int.MaxValue for MinAddress.
                if (_maxAddr == int.MinValue && _hasAddresses)
                {
                    GetMinMaxAddr();
                }

                return _maxAddr;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int MinAddress
        {
            get
            {
                if (_minAddr == int.MaxValue && _hasAddresses)
                {
                    GetMinMaxAddr();
                }

                return _minAddr;
            }
        }

        /// <summary>
        /// Takes the smallest Min and the largest Max over all ranges. For example, odd 1–99 and
        /// even 2–50 give 1 and 99.
        /// </summary>
        void GetMinMaxAddr()
        {
            _minAddr = int.MaxValue;
            _maxAddr = int.MinValue;
            var addrRanges = GetAddressRanges();
            if (addrRanges.Length == 0)
            {
                _hasAddresses = false;
            }

            foreach (var addr in addrRanges)
            {
                _minAddr = Math.Min(addr.Min, _minAddr);
                _maxAddr = Math.Max(addr.Max, _maxAddr);
            }
        }

        public override string ToString()
        {
            // Locks on this instance, the same lock used by GetAddressRanges, GetAddressLocation
            // and CompareTo. Monitor locks are reentrant, so the nested GetAddressRanges call made
            // through MinAddress does not block.
            lock (this)
            {
                return AddressFormatter.Default.GetLongLineForm(ToGeocodeResult().FoundAddress, string.Empty);
            }
        }

        /// <summary>
        /// Joins the prefixes with "/", the base name and the suffixes with "/". A space is placed
        /// on a side when a name had one there or when that side has more than one variant. For
        /// example, "N Main St" and "S Main St" with base "Main" give prefixes {N, S} and suffix
        /// {St}, so the result is "N/S Main St". Empty parts are dropped, so a bare base name has
        /// no spaces.
        /// </summary>
        string MakeCollatedName()
        {
            var prefixSet = new Set<string>();
            var suffixSet = new Set<string>();
            var lengthofbasename = PrimaryBaseName.Length;
            string prefixSpace = null;
            string suffixSpace = null;
            GetPrefixesAndSuffixes(prefixSet, suffixSet, lengthofbasename, ref prefixSpace, ref suffixSpace);
            var prefArray = prefixSet.ToArray();
            var suffArray = suffixSet.ToArray();
            Array.Sort(prefArray);
            Array.Sort(suffArray);

            if (prefArray.Length > 1)
            {
                prefixSpace = " ";
            }
            if (suffArray.Length > 1)
            {
                suffixSpace = " ";
            }
            var data = new[]
                       {
                           string.Join("/", prefArray), prefixSpace, PrimaryBaseName, suffixSpace, string.Join("/", suffArray)
                       };
            return string.Join(string.Empty, ArrayUtils.FindAll(data, x => !string.IsNullOrEmpty(x)));
        }

        void GetPrefixesAndSuffixes(
            Set<string> prefixes, Set<string> suffixes, int lengthofbasename,
            ref string prefixSpace, ref string suffixSpace)
        {
            // A street not searched by name is collated from its first primary name only. A
            // searched street uses every primary name that contains the base name.
            if (SearchedNames == null)
            {
                GetPrefixesAndSuffixes(prefixes, suffixes, lengthofbasename, ref prefixSpace, ref suffixSpace,
                                       PrimaryNames[0]);
            }
            else
            {
                foreach (var lname in PrimaryNames)
                {
                    if (lname.IndexOf(PrimaryBaseName, StringComparison.Ordinal) >= 0)
                    {
                        GetPrefixesAndSuffixes(prefixes, suffixes, lengthofbasename, ref prefixSpace, ref suffixSpace, lname);
                    }
                }
            }
        }

        /// <summary>
        /// The text before the first occurrence of the base name is the prefix and the text after
        /// it is the suffix, both trimmed. Any space next to the base name is remembered in the ref
        /// arguments. For example, "Main St" (index 0) gives no prefix and the suffix "St".
        /// </summary>
        void GetPrefixesAndSuffixes(
            Set<string> prefixes, Set<string> suffixes, int lengthofbasename,
            ref string prefixSpace, ref string suffixSpace, string name)
        {
            var index = name.IndexOf(PrimaryBaseName, StringComparison.Ordinal);
            if (index != 0)
            {
                var prefix = name.Substring(0, index);
                if (prefix[prefix.Length - 1] == ' ')
                {
                    prefixSpace = " ";
                }
                prefixes.Add(prefix.Trim());
            }
            if (index + lengthofbasename < name.Length)
            {
                var suffix = name.Substring(index + lengthofbasename, name.Length - (index + lengthofbasename));
                if (suffix[0] == ' ')
                {
                    suffixSpace = " ";
                }
                suffixes.Add(suffix.Trim());
            }
        }

        /// <summary>
        /// Runs the whole prefix and suffix split again on every access.
        /// </summary>
        internal bool HasPrefix
        {
            get
            {
                var prefixSet = new Set<string>();
                var suffixSet = new Set<string>();
                var lengthofbasename = PrimaryBaseName.Length;
                string prefixSpace = null;
                string suffixSpace = null;
                GetPrefixesAndSuffixes(prefixSet, suffixSet, lengthofbasename, ref prefixSpace, ref suffixSpace);
                return prefixSet.Count > 0;
            }
        }

        internal bool HasSuffix
        {
            get
            {
                var prefixSet = new Set<string>();
                var suffixSet = new Set<string>();
                var lengthofbasename = PrimaryBaseName.Length;
                string prefixSpace = null;
                string suffixSpace = null;
                GetPrefixesAndSuffixes(prefixSet, suffixSet, lengthofbasename, ref prefixSpace, ref suffixSpace);
                return suffixSet.Count > 0;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string Suburb
        {
            // Returns the first subregion, or null when there are no subregion levels.
            get { return Subregions.Length == 0 ? null : Subregions[0]; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string City
        {
            // The first region level. With a single region level, City and State return the same
            // value.
            get { return Regions[0]; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public string State
        {
            get { return Regions[Regions.Length - 1]; }
        }

        [Obsolete("ToStringNoNumber is deprecated. Use ToString or AddressFormatter instead.")]
        public string ToStringNoNumber()
        {
            // Adds only the subregion and region levels whose value is the same across all fake
            // zips. A region equal to the previous entry is skipped. Postcodes are listed only
            // when there are fewer than four. Empty values are dropped before the parts are joined
            // with ", ".
            var vals = new List<string>();
            vals.Add(MakeCollatedName());
            if (Subregions != null)
            {
                for (int i = 0; i < Subregions.Length; i++)
                {
                    if (AllPossibleSubregions[i].Count == 1)
                    {
                        vals.Add(Subregions[i]);
                    }
                }
            }
            for (int i = 0; i < Regions.Length; i++)
            {
                if (AllPossibleRegions[i].Count == 1 && vals[vals.Count - 1] != Regions[i])
                {
                    vals.Add(Regions[i]);
                }
            }
            if (Postcodes.Length < 4)
            {
                vals.AddRange(Postcodes);
            }

            return string.Join(", ", ArrayUtils.FindAll(vals.ToArray(), x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>
        /// Computed once and cached in _location. Requires a singular street.
        /// </summary>
        public LatLon GetLocation()
        {
            LoadLocationAndLink();
            return _location;
        }

        internal StreetLink GetLinkForLocation()
        {
            LoadLocationAndLink();
            return _streetLink;
        }

        /// <summary>
        /// Finds the centre of the best streets, moves the street whose end-point midpoint is
        /// closest to that centre to the front of StreetList, and takes the location and link from
        /// it. The search for the closest street covers all of StreetList, not only the best
        /// streets.
        /// </summary>
        void LoadLocationAndLink()
        {
            CheckSingular();
            if (_location == LatLon.Empty)
            {
                QueryStreets();
                var bestStreets = GetBestStreets();
                var centralPoint = GetCenterOfStreets(bestStreets);
                var closestStreet = GetClosestStreetIndex(centralPoint);
                // Reordering changes which street comes first, so regions are refreshed through
                // the virtual hook.
                if (closestStreet != 0)
                {
                    var temp = StreetList[closestStreet];
                    StreetList.RemoveAt(closestStreet);
                    StreetList.Insert(0, temp);
                    UpdateRegionsForReorderedStreets();
                }
                _location = GetClosestPointOnStreet(StreetList[0], centralPoint, out _streetLink);
            }
        }

        /// <summary>
        /// Uses only the first and last point of each street. The result is the centre of their
        /// bounding box; for example, end points (10, 20) and (12, 24) give (11, 22).
        /// </summary>
        LatLon GetCenterOfStreets(IEnumerable<Street> streets)
        {
            var minLat = double.MaxValue;
            var minLon = double.MaxValue;
            var maxLat = double.MinValue;
            var maxLon = double.MinValue;
            foreach (var street in streets)
            {
                foreach (var point in new[] { street.Points[0], street.Points[street.Points.Length - 1] })
                {
                    minLat = Math.Min(point.Lat, minLat);
                    minLon = Math.Min(point.Lon, minLon);
                    maxLat = Math.Max(point.Lat, maxLat);
                    maxLon = Math.Max(point.Lon, maxLon);
                }
            }
            var centralPoint = new LatLon((minLat + maxLat) / 2, (minLon + maxLon) / 2);
            return centralPoint;
        }

        /// <summary>
        /// Compares each street's end-point midpoint with the centre using QuickDistanceTo in
        /// meters. With a single street it returns 0 without measuring.
        /// </summary>
        int GetClosestStreetIndex(LatLon centerLoc)
        {
            if (StreetList.Count == 1)
            {
                return 0;
            }
            int closetStreet = -1;
            double closestDist = double.MaxValue;
            for (int i = 0; i < StreetList.Count; i++)
            {
                var street2 = StreetList[i];
                var loc2 = new LatLon((street2.Points[0].Lat + street2.Points[street2.Points.Length - 1].Lat) / 2,
                    (street2.Points[0].Lon + street2.Points[street2.Points.Length - 1].Lon) / 2);
                var dist = loc2.QuickDistanceTo(centerLoc, DistanceUnit.METERS);
                if (dist < closestDist)
                {
                    closetStreet = i;
                    closestDist = dist;
                }
            }
            return closetStreet;
        }

        /// <summary>
        /// A two-point street returns its midpoint and its first link. Otherwise it returns the
        /// vertex nearest the centre and the highest-indexed link that contains it. The link stays
        /// null if no link holds that vertex.
        /// </summary>
        LatLon GetClosestPointOnStreet(Street street, LatLon centralPoint, out StreetLink link)
        {
            if (street.Points.Length == 2)
            {
                // if there are only two points, then there's only one link.
                link = street.Links[0];
                return MathUtil.Interpolate(street.Points[0], street.Points[1], 0.5);
            }

            var point = ArrayUtils.MinBy(
                street.Points, p => p.QuickDistanceTo(centralPoint, DistanceUnit.METERS));

            // closestPoint will be one of the several points in street.Points -- find the closest
            // link that contains the point.
            var links = street.Links;
            link = null;
            for (var i = links.Length - 1; i >= 0; i--) // lower links have priority
            {
                if (links[i].Points.Contains(point))
                {
                    link = links[i];
                    break;
                }
            }

            return point;
        }

        /// <summary>
        /// Keeps streets whose left or right zip is among the preferred fake zips. In this class
        /// every zip is preferred, so all streets pass.
        /// </summary>
        Street[] GetBestStreets()
        {
            var bestFakeZips = GetBestFakeZips();
            return ArrayUtils.FindAll(StreetList, street =>
            {
                return bestFakeZips.Contains(street.LeftZip) || bestFakeZips.Contains(street.RightZip);
            });
        }

        /// <summary>
        /// Hook that lets subclasses narrow the zips used by GetBestStreets. The base version
        /// defers to GetBestFakeZipsForRegions, which returns every fake zip.
        /// </summary>
        internal virtual Set<uint> GetBestFakeZips()
        {
            return GetBestFakeZipsForRegions();
        }

        internal virtual Set<uint> GetBestFakeZipsForRegions()
        {
            return FakeZips;
        }

        public bool IsSingular
        {
            // True only with exactly one key. A parent whose offsets all share one key therefore
            // counts as singular too.
            get { return _individualStreets.Count == 1; }
        }

        void CheckSingular()
        {
            if (!IsSingular)
            {
                throw new StreetAmbiguousException("Please call Individual Streets and retrieve data from those streets instead");
            }
        }

        /// <summary>
        /// Not supported in this class; subclasses may override.
        /// </summary>
        public virtual GeocodeAddress GetAddressForMileMarker(float mileMarkerNumber)
        {
            throw new NotImplementedException("GetAddressForMileMarker is not implemented for this geocoder.");
        }

        public virtual MileMarkerRange[] GetMileMarkerRanges()
        {
            throw new NotImplementedException("GetMileMarkerRanges is not implemented for this geocoder.");
        }

        /// <summary>
        /// The display index is the first of the feature's names that is also a primary name. When
        /// none is, the -1 is replaced by 0 in the constructor.
        /// </summary>
        DDGCGeocodeAddress NewDDGCGeocodeAddress(Street st, Address rgcAddress, LatLon location, LatLon intersection,
                                                 int number)
        {
            return new DDGCGeocodeAddress(st.Names,
                                          ArrayUtils.FindIndex(st.Names, x => ArrayUtils.Contains(PrimaryNames, x)),
                                          rgcAddress.City,
                                          rgcAddress.Region,
                                          rgcAddress.SubRegions,
                                          rgcAddress.PostalCode)
                   {
                       Location = location,
                       Intersection = intersection,
                       Country = rgcAddress.Country,
                       MatchType = GeoCodeMatch.MATCH_STREET,
                       MaxNumber = MaxAddress,
                       MinNumber = MinAddress,
                       Number = number,
                       Confidence = 1.0f,
                       RawAddress = rgcAddress.RawAddress
                   };
        }

        /// <summary>
        /// Yields at most one address per offset, skipping offsets where the number gives no valid
        /// display point. Each result is reverse geocoded at the intersection point when that is
        /// valid, otherwise at the display point, and is tagged with the street's full number
        /// range.
        /// </summary>
        public List<GeocodeAddress> GetAddressLocation(int number)
        {
            var addrs = new List<GeocodeAddress>();
            lock (this)
            {
                // The same FeatureInfo value is reused, with only its offset changed on each pass.
                var fi = new FeatureInfo { file = FileNo };
                foreach (var offset in Offsets)
                {
                    fi.offset = offset;
                    var street = LocationForStreetNumberAtOffset(fi, number, null);
                    if (!street.Display.IsValid)
                    {
                        continue;
                    }
                    var st = GBMarshalHelper.QueryStreet(fi);
                    var address = GeoCoder.ReverseGeoCode(street.Intersection.IsValid ? street.Intersection : street.Display);
                    addrs.Add(NewDDGCGeocodeAddress(st, address, street.Display, street.Intersection, number));
                }
            }
            return addrs;
        }

        /// <summary>
        /// Same lookup with the matched street number text thrown away.
        /// </summary>
        internal virtual StreetNumberLocation LocationForStreetNumberAtOffset(FeatureInfo fi, int number, string streetNumberFull)
        {
            string junk;
            return LocationForStreetNumberAtOffset(fi, number, streetNumberFull, out junk);
        }

        internal virtual StreetNumberLocation LocationForStreetNumberAtOffset(
            FeatureInfo fi, int number, string streetNumberFull, out string matchedStreetNumber)
        {
            int side; // Don't need this here, but resolver uses it.
            // GetPointAlongLinkFromNumber also reports which side of the street the number is on,
            // which this class does not use.
            return GBMarshalHelper.GetPointAlongLinkFromNumber(fi, number, streetNumberFull, out matchedStreetNumber, out side);
        }

        /// <summary>
        ///   A range is a consecutive group of either odd, even, or both house numbers
        /// </summary>
        [Unobfuscated]
        [JSONSerializable]
        public struct AddressRange : IComparable<AddressRange>
        {
            /// <summary>
            ///   The lowest numbered address in this range
            /// </summary>
            [Serialize(StartAtVersion = "3.5.2.8")]
            int min;

            /// <summary>
            ///   The highest numbered address in this range
            /// </summary>
            [Serialize(StartAtVersion = "3.5.2.8")]
            int max;

            /// <summary>
            ///   The address parity (straight, odd, even)
            /// </summary>
            [Serialize(StartAtVersion = "3.5.2.8")]
            NumberType type;

            public int Min
            {
                get { return min; }
            }

            public int Max
            {
                get { return max; }
            }

            public NumberType Type
            {
                get { return type; }
            }

            /// <summary>
            ///   If the min and max are reveresed, swap them. If the min and max have the wrong parity, adjust it appropriately.
            /// </summary>
            internal void FixAddressInformation()
            {
                // A reversed pair is swapped first, so for example 10–2 becomes 2–10.
                if (min > max)
                {
                    //the ranges in GB1000 can be swapped
                    var temp = min;
                    min = max;
                    max = temp;
                }
                // Ends with the wrong parity are moved inward. For example, Even 3–10 becomes
                // 4–10, and Odd 2–9 becomes 3–9. Straight ranges keep both parities and are left
                // unchanged.
                if (type != NumberType.Straight)
                {
                    if ((type == NumberType.Even) ^ (min%2 == 0))
                    {
                        ++min;
                    }
                    if ((type == NumberType.Even) ^ (max%2 == 0))
                    {
                        --max;
                    }
                }
            }

            /// <summary>
            ///   Returns true if the other range intersects this range or visa verca
            /// </summary>
            internal bool Intersects(AddressRange other)
            {
                // An odd range never meets an even range. Beyond that, the bounds must overlap,
                // and a single-number range must match the other range's parity unless that range
                // is Straight. For example, Odd 1–99 does not meet Straight 4–4, because 4 is
                // even.
                if ((other.Type == NumberType.Even && Type == NumberType.Odd) || (other.Type == NumberType.Odd && Type == NumberType.Even))
                {
                    return false;
                }
                if (other.Min > Max || other.Max < min)
                {
                    return false;
                }
                if (other.Min == other.Max && ((other.Min % 2 == 0) ^ (type == NumberType.Even) && type != NumberType.Straight))
                {
                    return false; // parity doesn't match
                }
                if (min == max && ((min % 2 == 0) ^ (other.type == NumberType.Even) && other.Type != NumberType.Straight))
                {
                    return false; // parity doesn't match
                }
                // else the desired address falls within this range and is the correct parity
                return true;
            }

            /// <summary>
            ///   Returns a string representation of this address range.
            ///   Does this by inserting ...'s if the address range is large.
            /// </summary>
            /// <returns> </returns>
            public override string ToString()
            {
                var val = string.Empty;
                bool first = true;
                // Straight ranges print as "5" or "1 - 99". Odd and Even ranges list up to four
                // numbers starting at min, then add ", max" when max is min + 8, or "... max" when
                // it is larger. For example, Odd 1–99 gives "1, 3, 5, 7... 99" and Odd 1–9 gives
                // "1, 3, 5, 7, 9".
                switch (type)
                {
                    case NumberType.Straight:
                        if (min == max)
                        {
                            return min.ToString();
                        }
                        else
                        {
                            return min.ToString() + " - " + max.ToString();
                        }
                    case NumberType.Even:
                    case NumberType.Odd:
                        for (var i = min; i <= Math.Min(min + 6, max); i += 2)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                val += ", ";
                            }
                            val += i.ToString();
                        }
                        if (min + 8 == max)
                        {
                            val += ", " + max.ToString();
                        }
                        else if (min + 8 < max)
                        {
                            val += "... " + max.ToString();
                        }
                        return val;
                    default:
                        throw new InternalGeoCoderException(string.Format("Got type {0}", type));
                }
            }

            /// <summary>
            /// Orders min and max but does not correct parity; FixAddressInformation does that.
            /// </summary>
            internal AddressRange(int min, int max, NumberType type)
            {
                //addresses can be backwards in some streets
                if (min > max)
                {
                    this.max = min;
                    this.min = max;
                }
                else
                {
                    this.min = min;
                    this.max = max;
                }

                this.type = type;
            }

            public int CompareTo(AddressRange other)
            {
                // Compares the rendered text ordinally, so "10 - 20" sorts before "9" because '1'
                // comes before '9'.
                return string.CompareOrdinal(ToString(), other.ToString());
            }

            internal static AddressRange Empty
            {
                get { return new AddressRange(0, 0, NumberType.Straight); }
            }
        }

        /// <summary>
        ///   Used by GetAddressRanges to help determine the parity of the 
        ///   given street(odd, even, both)
        /// </summary>
        public enum NumberType
        {
            /// <summary>
            /// Straight covers both odd and even numbers. Odd and Even cover one parity only.
            /// </summary>
            Straight,
            Odd,
            Even
        }

        /// <summary>
        /// Layout of one native range record. GeoBaseQueryAddressRanges returns these back to back,
        /// and a record with Parity 0 ends the list, so the field order must match the native data.
        /// </summary>
        internal struct AddressRangeInfo
        {
            public int Min;
            public int Max;
            public byte Parity;
        }

        [Unobfuscated]
        [JSONSerializable]
        public struct MileMarkerRange
        {
            public double StartMile { get; set; }
            public double EndMile { get; set; }

            /// <summary>
            /// Orders the bounds and then raises any negative value to 0. For example, (5, -2)
            /// becomes [0, 5], and (-3, -1) becomes [0, 0], which IsValid rejects.
            /// </summary>
            public MileMarkerRange(double startMile, double endMile)
                : this()
            {
                StartMile = Math.Min(startMile, endMile);
                EndMile = Math.Max(startMile, endMile);
                StartMile = Math.Max(0, StartMile);
                EndMile = Math.Max(0, EndMile);
            }

            public bool IsValid()
            {
                // A zero-length range is not valid, and neither is one whose start is greater than
                // or equal to its end.
                return StartMile >= 0 && EndMile > StartMile;
            }

            public override string ToString()
            {
                // Prints both miles with two decimals, for example "[1.50, 3.00]".
                return string.Format("[{0, 1:F2}, {1, 1:F2}]", StartMile, EndMile);
            }

            /// <summary>
            /// Exact comparison of both doubles, with no tolerance.
            /// </summary>
            public bool Equals(MileMarkerRange other)
            {
                return (StartMile == other.StartMile && EndMile == other.EndMile);
            }

            public bool Overlaps(MileMarkerRange other)
            {
                // Technically all of the boundries should be tested with <= and/or less than, but 
                // none of Zennetia data seems to depend on this, so it's easier to just do < on all tests, just
                // in case our data actually has such boundries there.
                return ((other.StartMile <= StartMile && StartMile < other.EndMile) ||
                    ((other.StartMile < EndMile && EndMile < other.EndMile) ||
                    (StartMile <= other.StartMile && other.StartMile < EndMile) ||
                    (StartMile < other.EndMile && other.EndMile < EndMile)));
            }

            public bool AdjacentTo(MileMarkerRange other)
            {
                // Checks one direction only: [5, 8] is not adjacent to [0, 5] by this test.
                return EndMile == other.StartMile;
            }
        }

        /// <summary>
        ///   Returns a list of AddressRanges for this StreetData, ordered
        ///   by Min and then by Max
        /// </summary>
        public AddressRange[] GetAddressRanges()
        {
            // Ranges come out per offset in Offsets enumeration order, and within an offset in the
            // order the native call returns them. No sorting is done here.
            lock (this)
            {
                var addrlist = new List<AddressRange>();
                var fi = new FeatureInfo();
                fi.file = FileNo;
                foreach (var offset in Offsets)
                {
                    AddAddressRangesToList(fi, offset, addrlist);
                }
                return addrlist.ToArray();
            }
        }

        /// <summary>
        /// Reads records from the native buffer until Parity is 0, maps parity codes 1, 2 and 3 to
        /// Odd, Even and Straight, and frees the buffer afterwards. Unknown codes throw
        /// InvalidAddressParityException.
        /// </summary>
        unsafe void AddAddressRangesToList(FeatureInfo fi, uint offset, List<AddressRange> addrlist)
        {
            fi.offset = offset;
            var AddrRange_ptr = GBInterop.GeoBaseQueryAddressRanges(fi);
            for (var info = (AddressRangeInfo*)AddrRange_ptr; info->Parity != 0; info++)
            {
                int min = Math.Min(info->Min, info->Max);
                int max = Math.Max(info->Min, info->Max);
                NumberType type;
                switch (info->Parity)
                {
                    case 1:
                        type = NumberType.Odd;
                        break;
                    case 2:
                        type = NumberType.Even;
                        break;
                    case 3:
                        type = NumberType.Straight;
                        break;
                    default:
                        throw new InvalidAddressParityException("Invalid address parity value");
                }
                // A 0–0 record is treated as having no address numbers and is not added.
                if (min != 0 || max != 0)
                {
                    var addr = new AddressRange(min, max, type);
                    addr.FixAddressInformation();
                    addrlist.Add(addr);
                }
            }
            GBInterop.GeoBaseQueryAddressRangesCleanup(AddrRange_ptr);
        }

        /// <summary>
        /// Compares first names ordinally and adds ten times the other street's importance minus
        /// this one's. With equal names, for example this ExactName (1) against other Junk (0), the
        /// result is -10, so this street sorts first.
        /// </summary>
        public int CompareTo(object obj)
        {
            lock (this)
            {
                var st1 = (StreetData)obj; // a null cast will simply return a null
                return string.CompareOrdinal(Names[0], st1.Names[0]) + (((int)st1.DisplayImportance) - ((int)DisplayImportance)) * 10;
            }
        }

        /// <summary>
        /// Case-sensitive ordinal check of each full name. Only the first occurrence of the query
        /// in a name is tested, and it must be at the start or follow a space.
        /// </summary>
        public bool MatchesQuery(string query)
        {
            foreach (var name in Names)
            {
                var index = name.IndexOf(query, StringComparison.Ordinal);
                if (index == 0 || (index > 0 && name[index - 1] == ' '))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
