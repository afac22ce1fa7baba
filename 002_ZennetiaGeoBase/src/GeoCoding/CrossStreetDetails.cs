/*
 * Collects candidate intersection points between two streets and reduces them to one coordinate.
 * Adding or removing candidates drops the cached filtered lists, and EnsureGoodLocationsCalculated
 * rebuilds them lazily in stages. It keeps candidates whose street-type score is within one of the
 * best, then points at the smallest priority among those, then the points with the most
 * primary-name matches. GetBestLocation narrows those points to the ones near the overall
 * bounding-box center and returns the center of their box.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
    internal class CrossStreetDetails
    {
        // -- global properties for all locations -->
        public uint Offset;
        public string CrossStreetNameMatched;
        public List<MatchError> CrossStreetMatchErrors;
        public ACGCStreetData CrossStreet;
        public List<IntersectionPoint> Locations;

        // -- useful information for merging -->
        public LocationTrieSearchOperation.SearchNode OtherNode; // the node to continue the other search from
        public StreetType BaseStreetType1;
        public StreetType BaseStreetType2;

        // -- quick access lists -->
        private List<CrossStreetCandidate> _goodCandidates;
        private List<PointCandidate> _goodPoints;
        private IntersectionPriority _bestIntersectionPriority;


        /// <summary>
        /// Forces the cache rebuild, then reports whether any surviving good point came from a
        /// candidate flagged as a street merge.
        /// </summary>
        public bool IsStreetMerge { get
        {
            EnsureGoodLocationsCalculated();
            return _goodPoints.Exists(candidate => candidate.IsStreetMerge);
        } }
        public IntersectionPriority BestIntersectionPriority { get
        {
            EnsureGoodLocationsCalculated();
            return _bestIntersectionPriority;
        } }

        #region -- CrossStreetCandidate -->

        internal class CrossStreetCandidate
        {
            public List<IntersectionPoint> Locations;
            public uint Offset1;
            public uint Offset2;
            public bool IsStreetMerge;
            public StreetType StreetType1;
            public StreetType StreetType2;
            public bool IntersectsSelf;
            public bool IsStreet1PrimaryNameMatch;
            public bool IsStreet2PrimaryNameMatch;
        }

        /// <summary>
        /// Source list for all derived data; each mutator below clears the caches so the next read
        /// recomputes from it.
        /// </summary>
        private List<CrossStreetCandidate> _allLocations = new List<CrossStreetCandidate>();

        public void AddLocation(CrossStreetCandidate candidate)
        {
            _allLocations.Add(candidate);
            ClearGoodCandidates();
        }

        public void AddLocations(CrossStreetDetails other)
        {
            _allLocations.AddRange(other._allLocations);
            ClearGoodCandidates();
        }

        public void RemoveLocation(CrossStreetCandidate candidate)
        {
            _allLocations.Remove(candidate);
            ClearGoodCandidates();
        }

        public CrossStreetCandidate FindLocation(Predicate<CrossStreetCandidate> predicate)
        {
            return _allLocations.Find(predicate);
        }

        /// <summary>
        /// A null _goodCandidates is the staleness flag EnsureGoodLocationsCalculated checks, so
        /// all three caches are reset together.
        /// </summary>
        private void ClearGoodCandidates()
        {
            _goodCandidates = null;
            _goodPoints = null;
            _boundingBox = null;
        }
        #endregion

        #region -- PointCandidate -->

        private class PointCandidate
        {
            public IntersectionPoint Point;
            public bool IsStreetMerge;
            public int StreetNameScore;
        }

        #endregion

        public List<CrossStreetCandidate> AllCandidates { get{return _allLocations;}}
        public bool IsValid { get { return _allLocations.Count > 0; }}
        private BoundingBox _boundingBox;


        public LatLon GetBestLocation()
        {
            // With no candidates, returns LatLon.Empty before any cache work.
            if (!IsValid)
                return LatLon.Empty;

            EnsureGoodLocationsCalculated();
            var searchBounds = new BoundingBox(_goodPoints.ConvertAll(locCandidate => locCandidate.Point.Location).ToArray());

            // If the overall center falls inside the good points' box, the search is anchored on
            // that center.
            if(searchBounds.Contains(_boundingBox.Center))
                searchBounds = BoundingBoxForCandidatesNearPoint(_boundingBox.Center, _goodPoints, _boundingBox, searchBounds);

            else
            {
                // Otherwise the good point closest to the overall center, by quick distance in
                // meters, becomes the anchor.
                var avgCenter = _boundingBox.Center;
                var distanceToCenter = double.MaxValue;
                var pointNearestCenter = LatLon.Empty;
                foreach(var locCandidate in _goodPoints)
                {
                    var distance = avgCenter.QuickDistanceTo(locCandidate.Point.Location, DistanceUnit.METERS);
                    if (distance < distanceToCenter)
                    {
                        distanceToCenter = distance;
                        pointNearestCenter = locCandidate.Point.Location;
                    }
                }
                searchBounds = BoundingBoxForCandidatesNearPoint(pointNearestCenter, _goodPoints, _boundingBox, searchBounds);
                
            }

            // The result is the center of the narrowed box, or of the whole good-point box when no
            // good point lay near the anchor.
            return searchBounds.Center;
        }

        public void EnsureGoodLocationsCalculated()
        {
            if (_goodCandidates != null)
                return;

            var allLocations = new List<IntersectionPoint>();
            foreach(var candidate in _allLocations) allLocations.AddRange(candidate.Locations);

            // The overall box spans every location of every candidate, not only the good ones; it
            // later sets the anchor and the search radius.
            _boundingBox = new BoundingBox(allLocations.ConvertAll(loc => loc.Location).ToArray());

            _goodPoints = new List<PointCandidate>();
            if(!IsValid)
            {
                _goodCandidates = new List<CrossStreetCandidate>();
                return;
            }

            // -- split out the candidates that are worth looking at from all of them -->
            var maxScore = 0;
            foreach (var candidate in _allLocations)
                maxScore = Math.Max(maxScore, GetStreetScore(candidate.StreetType1) + GetStreetScore(candidate.StreetType2));

            // Keeps near-best candidates: if the best pair scores 10 (both streets 5), the
            // threshold is 9, so pairs scoring 9 or 10 stay and a pair scoring 8 is dropped.
            var threshold = maxScore-1;
            _goodCandidates = _allLocations.FindAll(candidate => GetStreetScore(candidate.StreetType1) + GetStreetScore(candidate.StreetType2) >= threshold);

            // -- find minimum valid intersection priority -->
            _bestIntersectionPriority = ArrayUtils.Min(_goodCandidates, candidate => ArrayUtils.Min(candidate.Locations, location => location.Priority));

            // Only points whose priority equals the best one survive. Each carries a name score of
            // 0 to 2, counting how many of its two streets matched by primary name.
            foreach(var candidate in _goodCandidates)
                foreach (var location in candidate.Locations)
                    if(location.Priority == _bestIntersectionPriority)
                        _goodPoints.Add(new PointCandidate() { Point = location, IsStreetMerge = candidate.IsStreetMerge, StreetNameScore = (candidate.IsStreet1PrimaryNameMatch ? 1 : 0) + (candidate.IsStreet2PrimaryNameMatch ? 1 : 0) });

            // Ties are broken by name score: points scoring 2, 1, 2 leave just the two scoring 2.
            if (_goodPoints.Count > 1)
            {
                var maxNameScore = ArrayUtils.Max(_goodPoints, point => point.StreetNameScore);
                _goodPoints = _goodPoints.FindAll(point => point.StreetNameScore == maxNameScore);
            }
        }

        private BoundingBox BoundingBoxForCandidatesNearPoint(LatLon point, List<PointCandidate> goodPoints, BoundingBox overallBbox, BoundingBox goodCandidateBbox)
        {
            // Search radius is a quarter of the larger side of the overall box, e.g. 400 m tall
            // and 200 m wide gives 100 m.
            var inflateBy = Math.Max(overallBbox.TopLeft.DistanceTo(overallBbox.BottomLeft, DistanceUnit.METERS),
                                    overallBbox.TopLeft.DistanceTo(overallBbox.TopRight, DistanceUnit.METERS)) * 0.25;

            var targetBbox = new BoundingBox(new[] {point});
            targetBbox.Inflate(new Measurement.Distance(inflateBy, DistanceUnit.METERS));

            var candidatePoints = goodPoints.FindAll(candidate => targetBbox.Contains(candidate.Point.Location)).ConvertAll(candidate => candidate.Point);
            // When no good point lies inside the inflated box around the anchor, the caller's
            // good-candidate box is returned unchanged.
            return candidatePoints.Count <= 0 ? goodCandidateBbox : new BoundingBox(candidatePoints.ConvertAll(loc => loc.Location).ToArray());
        }

        private int GetStreetScore(StreetType type)
        {
            const int MAX_STREETTYPE = 6;
            // Scores by the lowest set bit among the first five flag bits: 1 gives 5, 2 gives 4, 4
            // gives 3, 8 gives 2, 16 gives 1. A type value of 6 scores 4, and no low bits set
            // gives 0.
            for (int offset = 1, index = 1; index < MAX_STREETTYPE; offset <<= 1, index++)
                if (((int)type & offset) != 0)
                    return MAX_STREETTYPE - index;
            return 0;
        }
    }
}
