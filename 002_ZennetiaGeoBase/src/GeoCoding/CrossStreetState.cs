/*
 * Pairs candidate streets for the two names in a cross-street query and finds the points where
 * they meet. Each state splices the street-name query graph into the outer search's graph and runs
 * its own inner search for street 1. Candidates for either street go into a per-street dictionary
 * and R-tree, and each new one is checked against the other street's R-tree using bounding boxes
 * inflated by 400 m. Each overlapping pair is tested for a shared vertex, a roundabout, or a chain
 * of inter-intersection or ramp links, and any points found go to the outer search's
 * ReportCrossStreetCandidate, where IntersectionPoint ranks them by kind. A state built with no
 * previous state is primary; later states register with it and are fed the primary's street 1
 * completion nodes.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Indexes;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Measurement;

namespace Zennetia.GeoBase.Geocoding
{  
    /// <summary>
    /// One state per spliced street-name query; the outer search reports street candidates into it
    /// and reads CandidatesImpossible and FinishedInnerSearch back out.
    /// </summary>
    internal class CrossStreetState
    {
        public LocationTrieSearchOperation OuterSearchOperation;
        public LocationTrieSearchOperation InnerSearchOperation;
        public AddressQueryGraph QueryGraph;
        /// <summary>
        /// First search node recorded for each street 2 candidate id. Later duplicates are ignored,
        /// and Count drives Street2CandidateLimitExceeded.
        /// </summary>
        public Dictionary<uint, LocationTrieSearchOperation.SearchNode> Street2SearchNodes;
        /// <summary>
        /// First search node recorded for each street 1 candidate id. VerifyCandidates looks nodes
        /// up here, so an id must be added before its candidate enters the R-tree.
        /// </summary>
        public Dictionary<uint, LocationTrieSearchOperation.SearchNode> Street1SearchNodes;
        /// <summary>
        /// Set only when a primary state's inner search runs out without recording any street 1
        /// completion node; SearchForStreet1Candidates then returns false.
        /// </summary>
        public bool CandidatesImpossible;
        /// <summary>
        /// Street 1 completions from the primary query, with AvoidTrieTraversalPastLabel set,
        /// replayed into every dependent state's inner search.
        /// </summary>
        public List<LocationTrieSearchOperation.SearchNode> Street1PrimaryQueryCompletionNodes;

        /// <summary>
        /// States built with this one as previousState; only a primary state pushes completion
        /// nodes to them.
        /// </summary>
        private List<CrossStreetState> _dependentStates = new List<CrossStreetState>();
        private bool _isPrimaryState;
        private RTree _street1RTree;
        private RTree _street2RTree;
        /// <summary>
        /// Per-street cap. A street reaching this many recorded candidates counts as exceeded
        /// (&gt;=), which ends the inner search.
        /// </summary>
        private int _maxCandidatesForEachStreet;
        /// <summary>
        /// Once true, SearchForStreet1Candidates stops calling the inner search; set on exhaustion
        /// or when the street 1 limit is reached.
        /// </summary>
        public bool FinishedInnerSearch;

        /// <summary>
        /// A null previousState makes this the primary state; any other value registers this state
        /// as a dependent of previousState.
        /// </summary>
        public CrossStreetState(LocationTrieSearchOperation outerOp, AddressQueryGraph streetNameQueryGraph, 
            ref AddressQueryGraph.Index endOfPrimaryQueryIndex, CrossStreetState previousState, int maxCandidatesForEachStreet)
        {
            _isPrimaryState = previousState == null;
            _maxCandidatesForEachStreet = maxCandidatesForEachStreet;

            if(!_isPrimaryState)
                previousState._dependentStates.Add(this);

            OuterSearchOperation = outerOp;

            Dictionary<int, int> terminalToLinkedChildMappings;
            // endOfPrimaryQueryIndex is passed by ref so Splice can move it. The terminal mappings
            // it returns are used twice: to link the graphs and to build the inner search.
            QueryGraph = streetNameQueryGraph.Splice(outerOp.QueryGraph, ref endOfPrimaryQueryIndex, 
                                                         true, out terminalToLinkedChildMappings);
            outerOp.QueryGraph.AddLinkedQueryGraph(QueryGraph, terminalToLinkedChildMappings);

            FinishedInnerSearch = false;

            _street1RTree = new RTree();
            _street2RTree = new RTree();
            Street1SearchNodes = new Dictionary<uint, LocationTrieSearchOperation.SearchNode>();
            Street2SearchNodes = new Dictionary<uint, LocationTrieSearchOperation.SearchNode>();
            Street1PrimaryQueryCompletionNodes = new List<LocationTrieSearchOperation.SearchNode>();

            // The final argument is true only for the primary state, matching _isPrimaryState.
            InnerSearchOperation = new LocationTrieSearchOperation(outerOp, QueryGraph, 
                terminalToLinkedChildMappings, this, false, previousState == null);

            // Force the first search for each state to not expand the intersection query as much as the primary query
            InnerSearchOperation.PrimaryQueryPrefixAllowed = InnerSearchOperation.SupportsNameComponents
                                                                 ? LocationTrieSearchOperation.PrefixAllowance.AllowedIfStandalone
                                                                 : LocationTrieSearchOperation.PrefixAllowance.SuffixOnly;

            // Zero means no component-change rule was set, so the inner search gets
            // AllowImplicitInSubtree as its default.
            if(InnerSearchOperation.ComponentBoundaries == 0)
                InnerSearchOperation.ComponentBoundaries = LocationTrieSearchOperation.AllowedComponentChanges.AllowImplicitInSubtree;

            if (!_isPrimaryState)
            {
                // This replays only the completion nodes the previous state already holds; ones
                // recorded later reach this state through RecordStreet1PrimaryQueryCompletion.
                foreach (var node in previousState.Street1PrimaryQueryCompletionNodes)
                    InnerSearchOperation.QueueNode(node);
            }
        }

        /// <summary>
        /// A link oriented to start at the current traversal point, with its travel direction
        /// narrowed to what the traversal allows.
        /// </summary>
        private class LinkInfo
        {
            public LatLon FirstPoint;
            public LatLon LastPoint;
            public LatLon LastPointWithoutZ;
            public LinkDirection Direction;
        }

        /// <summary>
        /// None is 0, InterInter 1 and Ramp 2, so OR-ing None into a mask adds nothing and each
        /// type can be tested with &amp;.
        /// </summary>
        [Flags]
        private enum LinkMatchType
        {
            None,
            InterInter,
            Ramp,
        }

        /// <summary>
        /// Both equals Forwards | Backwards, so AND-ing two directions gives the directions both
        /// allow, or None.
        /// </summary>
        [Flags]
        private enum LinkDirection
        {
            None,
            Forwards = 1,
            Backwards = 2,
            Both = 3,
        }

        /// <summary>
        /// A queued point in the link search. Depth counts links from the starting point of street
        /// 2 and limits what IsRamp accepts.
        /// </summary>
        private class TraversalPoint
        {
            public LatLon Location;
            public LinkDirection Direction;
            public int Depth;

            public TraversalPoint(LatLon location, LinkDirection direction, int depth)
            {
                Location = location;
                Direction = direction;
                Depth = depth;
            }
        }

        /// <summary>
        /// Returns false when the candidate is new and either the limit is reached or the outer
        /// search rejected a pair. Only after a new candidate is accepted is the street 1 search
        /// run, so candidatesPossible stays true on rejection.
        /// </summary>
        public bool RecordStreet2Candidate(uint candidate, LocationTrieSearchOperation.SearchNode searchNode, out bool candidatesPossible)
        {
            candidatesPossible = true;
            var recorded = RecordStreetCandidate(candidate, searchNode, Street2SearchNodes,
                                                 _street2RTree, _street1RTree, false);
            
            if(!recorded)
                return recorded;

            // Advances the street 1 search to this street 2 node's cost, so street 1 candidates
            // grow in step with street 2 ones.
            candidatesPossible = SearchForStreet1Candidates(searchNode.Cost);
            return recorded;
        }

        /// <summary>
        /// Street 1 candidates are checked against existing street 2 candidates as they arrive; no
        /// further search is started here.
        /// </summary>
        public bool RecordStreet1Candidate(uint candidate, LocationTrieSearchOperation.SearchNode searchNode)
        {
            return RecordStreetCandidate(candidate, searchNode, Street1SearchNodes, _street1RTree, _street2RTree, true);
        }

        /// <summary>
        /// Dependent states ignore this call; only the primary state collects completion nodes and
        /// forwards them.
        /// </summary>
        public void RecordStreet1PrimaryQueryCompletion(LocationTrieSearchOperation.SearchNode searchNode)
        {
            if(!_isPrimaryState)
                return;

            var clone = searchNode;

            // A node that already has the flag is shared as is. Otherwise a clone carries it,
            // leaving the caller's node unchanged.
            if (!clone.AvoidTrieTraversalPastLabel)
            {
                clone = clone.Clone();
                clone.AvoidTrieTraversalPastLabel = true;
            }
         	
            Street1PrimaryQueryCompletionNodes.Add(clone);

            foreach (var state in _dependentStates)
            {
                state.InnerSearchOperation.QueueNode(clone);
                // A dependent's inner search is marked finished whenever this primary state has
                // reached its street 1 candidate limit.
                state.FinishedInnerSearch = Street1CandidateLimitExceeded;
            }
        }
            
        /// <summary>
        /// Adds a new candidate to existingNodes and rTree, then checks it against every
        /// overlapping candidate in altRTree. reportAsFirstCandidate says which argument position
        /// the new candidate takes in VerifyCandidates.
        /// </summary>
        public bool RecordStreetCandidate(uint candidate, LocationTrieSearchOperation.SearchNode searchNode, 
            Dictionary<uint, LocationTrieSearchOperation.SearchNode> existingNodes, RTree rTree, RTree altRTree, bool reportAsFirstCandidate)
        {
            // A repeated candidate id counts as accepted and is not paired again.
            if (existingNodes.ContainsKey(candidate))
                return true;

            existingNodes.Add(candidate, searchNode);
            int streetFlags;
            bool isRoundabout;
            // The false call gives the geometry used for the bounding box. The true call, deferred
            // in the lambda, gives the link end points that the link search needs.
            var points = InnerSearchOperation.CandidateGeometryFunc(candidate, false, out streetFlags, out isRoundabout);
            var streetCandidate = new StreetCandidate(candidate, points, streetFlags, isRoundabout, 
                                                      () => InnerSearchOperation.CandidateGeometryFunc(candidate, true, out streetFlags, out isRoundabout));
            rTree.Insert(streetCandidate);

            var altCandidates = altRTree.Query(streetCandidate.BoundingBox);
            // Starts false when this insert brings the street's count to the cap. For example,
            // with a cap of 5 the fifth candidate starts false.
            var maxStreetCandidatesReported = existingNodes.Count < _maxCandidatesForEachStreet;
            foreach (var altCandidate in altCandidates)
            {
                var altStreetCandidate = (StreetCandidate)altCandidate;
                // VerifyCandidates sits on the left of &&, so every overlapping pair is still
                // reported after the result has turned false.
                if (reportAsFirstCandidate)
                    maxStreetCandidatesReported = VerifyCandidates(streetCandidate, altStreetCandidate) && maxStreetCandidatesReported;
                else
                    maxStreetCandidatesReported = VerifyCandidates(altStreetCandidate, streetCandidate) && maxStreetCandidatesReported;
            }

            return maxStreetCandidatesReported;
        }

        /// <summary>
        /// A pair with no intersection points counts as fine. Otherwise the outer search decides,
        /// and a false from it makes the recording call fail.
        /// </summary>
        private bool VerifyCandidates(StreetCandidate street1Candidate, StreetCandidate street2Candidate)
        {
            var intersections = GetIntersectionPoints(street1Candidate, street2Candidate);
            return intersections.Count <= 0 || OuterSearchOperation.ReportCrossStreetCandidate(street1Candidate.Candidate, street2Candidate.Candidate,
                                                                          Street1SearchNodes[street1Candidate.Candidate],
                                                                          Street2SearchNodes[street2Candidate.Candidate],
                                                                          street1Candidate.StreetType, street2Candidate.StreetType, 
                                                                          intersections);
        }

        /// <summary>
        /// maxCost is raised by the inner search's CostHandicap before searching. Returns false
        /// only once CandidatesImpossible is set.
        /// </summary>
        public bool SearchForStreet1Candidates(int maxCost)
        {
            if (!FinishedInnerSearch)
            {
                // A false return from Search ends the inner search for good.
                if (!InnerSearchOperation.Search(maxCost + InnerSearchOperation.CostHandicap))
                {
                    FinishedInnerSearch = true;
                    // Only a primary state can conclude that no candidates exist; a dependent
                    // state may still be fed nodes from the primary.
                    if(_isPrimaryState && Street1PrimaryQueryCompletionNodes.Count == 0)
                        CandidatesImpossible = true;
                }
            }

            // Reaching the street 1 cap ends the search even if Search could go further.
            if(Street1CandidateLimitExceeded)
                FinishedInnerSearch = true;

            return !CandidatesImpossible;
        }

        /// <summary>
        /// Margin added to each candidate's bounding box, so streets within about 400 m of each
        /// other are paired even if their own boxes do not overlap.
        /// </summary>
        static readonly Distance IntersectionSizeAllowance = new Distance(400, DistanceUnit.METERS);

        /// <summary>
        /// A candidate street as stored in the R-trees. Its flags are decoded once, and its link
        /// ends are fetched only when first needed.
        /// </summary>
        public class StreetCandidate : IRTreeItem 
        {
            public uint Candidate;
            public LatLon[] Points;
            public StreetType StreetType;
            public bool IsRamp;
            public bool IsRoundabout;

            private RTreeRect _boundingBox;
            private LatLon[] _linkEnds;
            Func<LatLon[]> _linkEndsFunc;
            
            public StreetCandidate(uint candidate, LatLon[] geometry, int streetFlags, bool isRoundabout, Func<LatLon[]> linkEndsFunc)
            {
                Candidate = candidate;
                Points = geometry;
                _linkEndsFunc = linkEndsFunc;
                
                StreetType = Street.StreetTypeFromFlags(streetFlags);
                IsRamp = Street.IsRampFromFlags(streetFlags);
                IsRoundabout = isRoundabout;

                // The R-tree box is the geometry's bounds grown by IntersectionSizeAllowance.
                var bBox = new BoundingBox(geometry);
                bBox.Inflate(IntersectionSizeAllowance);
                _boundingBox = new RTreeRect(bBox);
            }

            public RTreeRect BoundingBox
            {
                get { return _boundingBox; }
            }

            /// <summary>
            /// Filled on first read from the geometry function, then cached. Only the link search
            /// reads it.
            /// </summary>
            public LatLon[] LinkEnds
            {
                get
                {
                    if (_linkEnds == null)
                        _linkEnds = _linkEndsFunc();

                    return _linkEnds;
                }
            }

            /// <summary>
            /// Every StreetType ordered at or before SEC_HWY counts as a highway.
            /// </summary>
            public bool IsHighway
            {
                get { return StreetType <= StreetType.SEC_HWY; }
            }
        }

        /// <summary>
        /// An exact shared point wins outright; otherwise the list from the link search is
        /// returned, which may be empty.
        /// </summary>
        List<IntersectionPoint> GetIntersectionPoints(StreetCandidate street1Candidate, StreetCandidate street2Candidate)
        {
            IntersectionPoint exactMatch;
            if (TryGetExactPointMatch(street1Candidate, street2Candidate, out exactMatch))
                return new List<IntersectionPoint> {exactMatch};

            List<IntersectionPoint> matchedViaLinks;
            TryGetMatchViaNearbyLinks(street1Candidate, street2Candidate, out matchedViaLinks);
            return matchedViaLinks;
        }

        /// <summary>
        /// Compares vertices with Z level removed, so streets crossing at different levels still
        /// match. The returned point keeps the Z level of the shorter street's vertex.
        /// </summary>
        bool TryGetExactPointMatch(StreetCandidate street1Candidate, StreetCandidate street2Candidate, out IntersectionPoint intersection)
        {
            var points1 = street1Candidate.Points;
            var points2 = street2Candidate.Points;

            // Builds the set from the longer array and scans the shorter one.
            if (points2.Length > points1.Length)
            {
                var temp = points1;
                points1 = points2;
                points2 = temp;
            }

            var points1Set = new Set<LatLon>(ArrayUtils.ConvertAll(points1, point => point.WithNoZLevel));

            foreach (var candidatePoint in points2)
            {
                if (points1Set.Contains(candidatePoint.WithNoZLevel))
                {
                    if (street1Candidate.IsRoundabout || street2Candidate.IsRoundabout)
                    {
                        var otherPoint = street1Candidate.IsRoundabout ? street1Candidate.Points[0] : street2Candidate.Points[0];
                        // Passing 0 excludes no street, and the success check always passes, so
                        // any connected roundabout gives its centre instead of the shared vertex.
                        var roundaboutCenter = GetCenterOfRoundabout(otherPoint, 0, (roundaboutPoints) => true);
                        if (roundaboutCenter != LatLon.Empty)
                        {
                            intersection = new IntersectionPoint(roundaboutCenter, IntersectionType.Roundabout);
                            return true;
                        }
                    }
                    // A ramp on either side takes precedence over a highway, and a highway over a
                    // plain exact point.
                    var intersectType = street1Candidate.IsRamp || street2Candidate.IsRamp ? IntersectionType.RampExactPoint : 
                        (street1Candidate.IsHighway || street2Candidate.IsHighway ? IntersectionType.HighwayExactPoint : IntersectionType.ExactPoint);
                    intersection = new IntersectionPoint(candidatePoint, intersectType);
                    return true;
                }
            }

            intersection = IntersectionPoint.Empty;
            return false;
        }

        /// <summary>
        /// Compares link ends by grid proximity: 120 m cells always, and 500 m cells when either
        /// street is a highway. On a hit it tries a roundabout first, then a link chain. Returns at
        /// the first roundabout or 120 m connector match. 500 m ramp matches add to the list and
        /// the scan goes on.
        /// </summary>
        bool TryGetMatchViaNearbyLinks(StreetCandidate street1Candidate, StreetCandidate street2Candidate, out List<IntersectionPoint> intersections)
        {
            var containsHighway = street1Candidate.IsHighway || street2Candidate.IsHighway;

            var linkEnds1 = street1Candidate.LinkEnds;
            var linkEnds2 = street2Candidate.LinkEnds;
            var points1 = street1Candidate.Points;
            var points2 = street2Candidate.Points;

            // Link ends and geometry are swapped together, so the larger set of link ends is
            // indexed and the smaller one is scanned.
            if (linkEnds2.Length > linkEnds1.Length)
            {
                var temp = linkEnds1;
                linkEnds1 = linkEnds2;
                linkEnds2 = temp;

                temp = points1;
                points1 = points2;
                points2 = temp;
            }

            // The 120 m and 500 m grids around the indexed link ends are built once and reused for
            // every scanned link end.
            var linkEnds1Set = new Set<LatLon>(ArrayUtils.ConvertAll(linkEnds1, point => point.WithNoZLevel));
            var searchGrid = GetNearbyPoints(linkEnds1Set, LatLon.NearbyPointsGridDensity.Density120m);
            var extendedSearchGrid = containsHighway ? GetNearbyPoints(linkEnds1Set, LatLon.NearbyPointsGridDensity.Density500m) : searchGrid;

            int p2Index = 0;
            intersections = new List<IntersectionPoint>();

            for (int linkEnds2Index = 0; linkEnds2Index < linkEnds2.Length; linkEnds2Index++)
            {
                var point = linkEnds2[linkEnds2Index];
                // p2Index only moves forward, so it finds each link end at or after the previous
                // link end's vertex in points2.
                while (!points2[p2Index].Equals(point))
                    p2Index++;

                var initialSearchPoints = point.GetNearbyPointsOnGrid(LatLon.NearbyPointsGridDensity.Density120m);
                // Highways search for ramps only through the 500 m pass, so the 120 m pass looks
                // for ramps only when neither street is a highway.
                var linkTypes = LinkMatchType.InterInter | (containsHighway ? LinkMatchType.None : LinkMatchType.Ramp);
                StreetLink[] initialLinks = null;

                // Any shared grid cell means the two link ends are close enough to run the more
                // costly searches.
                foreach (var searchPoint in initialSearchPoints)
                {
                    if (searchGrid.Contains(searchPoint))
                    {
                        IntersectionPoint roundaboutIntersection;
                        if (CheckPossibleRoundaboutMatch(linkEnds1Set, point, street2Candidate.Candidate, 
                            out roundaboutIntersection))
                        {
                            intersections.Add(roundaboutIntersection);
                            return true;
                        }

                        initialLinks = QueryLinksCached(points2[p2Index].WithNoZLevel);

                        List<IntersectionPoint> connectorIntersections;
                        if (CheckPossibleConnectorLinkMatch(linkTypes, linkEnds1Set, points1, points2, p2Index, street2Candidate.Candidate, initialLinks, out connectorIntersections))
                        {
                            intersections.AddRange(connectorIntersections);
                            return true;
                        }
                        // Only the first grid hit is used, whether or not it produced a match.
                        break;
                    }
                }

                // This pass runs for every scanned link end of a highway pair, even when the 120 m
                // pass found nothing.
                if (containsHighway)
                {
                    var extSearchPoints = point.GetNearbyPointsOnGrid(LatLon.NearbyPointsGridDensity.Density500m);
                    foreach (var searchPoint in extSearchPoints)
                    {
                        if (extendedSearchGrid.Contains(searchPoint))
                        {
                            List<IntersectionPoint> rampIntersection;
       
                            // initialLinks may still be null here; the connector search then
                            // queries links itself.
                            if (!CheckPossibleConnectorLinkMatch(LinkMatchType.Ramp, linkEnds1Set, points1, points2, p2Index, 
                                street2Candidate.Candidate, initialLinks, out rampIntersection))
                                break;

                            intersections.AddRange(rampIntersection);
                            break;
                        }
                    }
                }
            }

            return intersections.Count > 0;
        }

        /// <summary>
        /// Union of the grid points near each input point at the given density.
        /// </summary>
        Set<LatLon> GetNearbyPoints(IEnumerable<LatLon> points, LatLon.NearbyPointsGridDensity density)
        {
            var set = new Set<LatLon>();

            foreach (var point in points)
            {
                var searchPoints = point.GetNearbyPointsOnGrid(density);
                set.AddRange(searchPoints);
            }

            return set;
        }

        /// <summary>
        /// Walks roundabout streets from point2, never counting street2Candidate itself, and
        /// succeeds if any roundabout vertex, ignoring Z, is among points1.
        /// </summary>
        bool CheckPossibleRoundaboutMatch(Set<LatLon> points1, LatLon point2, uint street2Candidate, out IntersectionPoint intersection)
        {
            var roundaboutCenter = GetCenterOfRoundabout(point2, street2Candidate,
                (roundaboutPoints) =>
                ArrayUtils.Any(roundaboutPoints, roundaboutPoint => points1.Contains(roundaboutPoint.WithNoZLevel))
                );

            var found = roundaboutCenter != LatLon.Empty;
            intersection = found ? new IntersectionPoint(roundaboutCenter, IntersectionType.Roundabout) : IntersectionPoint.Empty;
            return found;
        }

        /// <summary>
        /// Breadth-first walk over connected roundabout streets, starting at startPoint. The result
        /// is the centre of their combined bounds, or LatLon.Empty if successFunc accepted none of
        /// them.
        /// </summary>
        LatLon GetCenterOfRoundabout(LatLon startPoint, uint initialCandidate, Func<LatLon[], bool> successFunc)
        {
            var processedStreets = new Set<uint>();
            var seenPoints = new Set<LatLon>();
            // 0 means no street is excluded from the walk.
            if(initialCandidate != 0)
                processedStreets.Add(initialCandidate);

            var queue = new Queue<LatLon>();
            queue.Enqueue(startPoint.WithNoZLevel);
            seenPoints.Add(startPoint.WithNoZLevel);
            var anySuccess = false;
            var boundingBox = new BoundingBox();

            while (queue.Count > 0)
            {
                var point = queue.Dequeue();
                var streets = QueryStreetsCached(point);

                foreach (var street in streets)
                {
                    if (!processedStreets.Contains(street.FeatureInfo.offset))
                    {
                        processedStreets.Add(street.FeatureInfo.offset);
                        // Only the street's first link is checked for the roundabout flag.
                        // Non-roundabout streets stop the walk along that branch.
                        if (street.Links[0].Flags.ROUNDABOUT)
                        {
                            boundingBox.Add(new BoundingBox(street.Points));
                            // Once one street succeeds, successFunc is not called again, but the
                            // walk still adds later streets to the bounds.
                            anySuccess = anySuccess || successFunc(street.Points);
                            var firstPoint = street.Points[0];
                            var lastPoint = street.Points[street.Points.Length - 1];
                            // A street whose first and last points are equal closes on itself, so
                            // its ends add nothing new.
                            if (!firstPoint.Equals(lastPoint))
                            {
                                EnqueuePoint(firstPoint, queue, seenPoints);
                                EnqueuePoint(lastPoint, queue, seenPoints);
                            }
                        }
                    }
                }
            }

            if (!anySuccess)
                return LatLon.Empty;

            return boundingBox.Center;
        }

        /// <summary>
        /// Breadth-first search along inter-intersection links from the street 2 point at p2Index.
        /// It stops at links whose far end is a street 1 link end; each such link adds a preferred
        /// and a non-preferred point. Only links that pass GetValidatedLinkInfo are followed.
        /// </summary>
        bool CheckPossibleConnectorLinkMatch(LinkMatchType linkTypes, Set<LatLon> points1Set, LatLon[] points1, LatLon[] points2, 
            int p2Index, uint street2Candidate, StreetLink[] initialLinks, out List<IntersectionPoint> intersections)
        {
            intersections = new List<IntersectionPoint>();
            var traversedLinks = new Set<ulong>();
            var traversedPoints = new Set<TraversalPoint>();
            var queue = new Queue<TraversalPoint>();
            var p2 = points2[p2Index].WithNoZLevel;
            var initialTraversalPoint = new TraversalPoint(p2, LinkDirection.Both, 0);
            queue.Enqueue(initialTraversalPoint);
            traversedPoints.Add(initialTraversalPoint);
            StreetLink p2Link = null;

            while (queue.Count > 0)
            {
                var traversalPoint = queue.Dequeue();
                var queryPoint = traversalPoint.Location;

                // The caller's links serve only the first dequeued point; every later point
                // queries its own.
                var linksFromQueryPoint = initialLinks ?? QueryLinksCached(queryPoint.WithNoZLevel);
                initialLinks = null;

                foreach (var link in linksFromQueryPoint)
                {
                    // Links are kept only if one of their ends is exactly at the query point, Z
                    // level included.
                    if(!(link.FirstPoint.Equals(queryPoint) || link.LastPoint.Equals(queryPoint)))
                        continue;

                    // Key is the link id offset in the upper 32 bits plus the link number. Each
                    // key is handled once, which also keeps the search from looping.
                    ulong linkKey = ((ulong)link.linkid.offset << 32) + link.linkno;
                    if (traversedLinks.Contains(linkKey)) continue;
                    traversedLinks.Add(linkKey);

                    // Ignore existing link continuations, since we don't want to make cross streets going along the same road
                    if (link.linkid.offset == street2Candidate) continue;

                    // Null means a wrong link type, or a travel direction that cannot continue the
                    // current path.
                    var linkInfo = GetValidatedLinkInfo(link, linkTypes, traversalPoint);
                    if (linkInfo == null)
                        continue;

                    // Ignore the link if it isn't directly connected to one of the query points, to prevent spurious links. 
                    // The link should be shared by two split links on the segment, or should be coming from the start point
                    // on one side.

                    if(!queryPoint.Equals(p2) && linkInfo.FirstPoint.ZLevel != queryPoint.ZLevel)
                        continue;

                    // A link with both ends on street 2 only joins two points of the same street.
                    var queriedPoint2Count = ArrayUtils.Count(points2, p => p.Equals(queryPoint) || p.Equals(linkInfo.LastPointWithoutZ));
                    if (queriedPoint2Count == 2)
                        continue;

                    // The first accepted link is kept as street 2's reference link for every later
                    // angle comparison.
                    if (p2Link == null)
                        p2Link = link;
                    
                    if (points1Set.Contains(linkInfo.LastPointWithoutZ))
                    {
                        // Index of the matched end in street 1's geometry, used as the pivot of
                        // street 1's angle.
                        var p1Index = ArrayUtils.FindIndex(points1, p => p.Equals(linkInfo.LastPointWithoutZ));
                       
                        var p1Angle = GetBiggestTurnAngle(points1,
                            p1Index, link);

                        var p2Angle = GetBiggestTurnAngle(points2,
                            p2Index, p2Link);

                        // Each angle is how far the link deviates from the street's line, from 0
                        // (collinear) to π/2 (perpendicular). The street that meets the link more
                        // sharply gets the preferred point.
                        var choseP1 = p1Angle > p2Angle;

                        // Read as (Direction == Forwards) == choseP1. When that holds, the chosen
                        // point is RampExitNonPreferred and the other is RampEntry; otherwise the
                        // chosen point is RampExit and the other is RampEntryNonPreferred.
                        var intType1 = IsRamp(link, traversalPoint.Depth) && (linkTypes & LinkMatchType.Ramp) != 0
                            ? linkInfo.Direction == LinkDirection.Forwards == choseP1
                                  ? IntersectionType.RampExitNonPreferred
                                  : IntersectionType.RampExit
                            : IntersectionType.InterInter;
                        // The preferred point is street 1's vertex when choseP1, otherwise street
                        // 2's starting point; the non-preferred one is the other.
                        var intersection1 = choseP1 ? linkInfo.LastPointWithoutZ : p2;
                        intersections.Add(new IntersectionPoint(intersection1, intType1));

                        var intType2 = IsRamp(link, traversalPoint.Depth) && (linkTypes & LinkMatchType.Ramp) != 0
                            ? linkInfo.Direction == LinkDirection.Forwards == choseP1
                                  ? IntersectionType.RampEntry
                                  : IntersectionType.RampEntryNonPreferred
                            : IntersectionType.InterInterNonPreferred;
                        var intersection2 = choseP1 ? p2 : linkInfo.LastPointWithoutZ;
                        intersections.Add(new IntersectionPoint(intersection2, intType2));
                    }
                    else
                    {
                        // The far end keeps its Z level and the narrowed direction, one link
                        // deeper.
                        EnqueuePoint(new TraversalPoint(linkInfo.LastPoint, linkInfo.Direction, traversalPoint.Depth + 1), queue, traversedPoints);
                    }
                }
            }
               
            return intersections.Count > 0;
        }

        /// <summary>
        /// Orients the link so FirstPoint is at the traversal point, ignoring Z. It needs the
        /// INTERINTER flag, plus either InterInter in the mask or a ramp with Ramp in the mask.
        /// </summary>
        private LinkInfo GetValidatedLinkInfo(StreetLink link, LinkMatchType linkTypes, TraversalPoint pointInfo)
        {
            LinkInfo linkInfo = null;

            if (link.Flags.INTERINTER && ((linkTypes & LinkMatchType.InterInter) > 0 ||
                                          (IsRamp(link, pointInfo.Depth) && (linkTypes & LinkMatchType.Ramp) > 0)))
            {
                var firstPoint = link.FirstPoint;
                firstPoint = firstPoint.WithNoZLevel;

                // If the link does not start at the traversal point it is taken to end there, so
                // its points are swapped and its direction flipped.
                if (firstPoint.Equals(pointInfo.Location.WithNoZLevel))
                {
                    linkInfo = new LinkInfo
                        {
                            FirstPoint = link.FirstPoint,
                            LastPoint = link.LastPoint,
                            Direction = GetDirection(link.Flags.DIR_TRAVEL, false),
                        };
                }
                else
                {
                    linkInfo = new LinkInfo
                        {
                            FirstPoint = link.LastPoint,
                            LastPoint = link.FirstPoint,
                            Direction = GetDirection(link.Flags.DIR_TRAVEL, true),
                        };
                }
                // For example, a path allowing only Forwards that meets a link allowing only
                // Backwards gives None, and the link is rejected.
                linkInfo.Direction = pointInfo.Direction & linkInfo.Direction;
                if (linkInfo.Direction == LinkDirection.None)
                    return null;
                   
                linkInfo.LastPointWithoutZ = linkInfo.LastPoint.WithNoZLevel;
            }
            return linkInfo;
        }

        /// <summary>
        /// Flagged ramps always count. Unflagged links count only if one-way, not a roundabout,
        /// unnamed and fewer than five links from the start.
        /// </summary>
        bool IsRamp(StreetLink link, int traversalDepth)
        {
            return link.Flags.RAMP || ((link.Flags.DIR_TRAVEL != 'B') && !link.Flags.ROUNDABOUT 
                && link.Names.Length == 0 && traversalDepth < 5);
        }

        /// <summary>
        /// 'B' is both ways; 'F' is Forwards, or Backwards when flipped; any other flag is the
        /// opposite of 'F'.
        /// </summary>
        LinkDirection GetDirection(char flag, bool flipped)
        {
            if (flag == 'B')
                return LinkDirection.Both;
            return (flag == 'F') != flipped ? LinkDirection.Forwards : LinkDirection.Backwards;
        }


        /// <summary>
        /// Only a LocalRepository on the current thread can answer; otherwise no links come back,
        /// so connector matches cannot be found.
        /// </summary>
        static StreetLink[] QueryLinksCached(LatLon location)
        {
            var localRepository = Repository.CurrentThreadRepository as LocalRepository;
            if (localRepository != null)
                return localRepository.QueryLinksCached(location);

            return new StreetLink[0];
        }

        /// <summary>
        /// As with links, any repository other than a LocalRepository gives no streets, so
        /// roundabout walks find nothing.
        /// </summary>
        static Street[] QueryStreetsCached(LatLon location)
        {
            var localRepository = Repository.CurrentThreadRepository as LocalRepository;
            if (localRepository != null)
                return localRepository.QueryStreetsCached(location);

            return new Street[0];
        }

        /// <summary>
        /// Angle at the vertex between the street's neighbouring vertex and the link's second point
        /// from the vertex end.
        /// </summary>
        double GetBiggestTurnAngle(LatLon[] points, int pointIndex, StreetLink link)
        {
            var intersectionPoint = points[pointIndex];
            // Uses the previous vertex, or vertex 1 when the point is first, so the street needs
            // at least two points.
            var otherRoadPoint = points[pointIndex > 0 ? pointIndex - 1: 1];
            var linkPoint = link.FirstPoint.Equals(intersectionPoint) ? link.Points[1] : link.Points[link.Points.Length - 2];

            return GetAngle(intersectionPoint, otherRoadPoint, linkPoint);
        }

        /// <summary>
        /// Works on raw latitude and longitude differences, with bearings taken from north via
        /// Atan2(dx, dy).
        /// </summary>
        double GetAngle(LatLon pivot, LatLon p1, LatLon p2)
        {
            var p1dx = p1.Lon - pivot.Lon;
            var p1dy = p1.Lat - pivot.Lat;
            var p2dx = p2.Lon - pivot.Lon;
            var p2dy = p2.Lat - pivot.Lat;

            var bearingDelta = Math.Atan2(p1dx, p1dy) - Math.Atan2(p2dx, p2dy);
            // Folding by π treats opposite bearings as the same line. For example, a difference of
            // π gives 0, and π/2 gives π/2.
            var adjustedBearingDelta = (bearingDelta + Math.PI * 2) % Math.PI;
            return Math.Min(adjustedBearingDelta, Math.PI - adjustedBearingDelta);
        }

        /// <summary>
        /// Adds a point only once, so each point is queued at most once for each set passed in.
        /// </summary>
        void EnqueuePoint<T>(T point, Queue<T> queue, Set<T> traversedPoints)
        {
            if (!traversedPoints.Contains(point))
            {
                queue.Enqueue(point);
                traversedPoints.Add(point);
            }
        }

        /// <summary>
        /// True once the street 1 count reaches the cap; the street 2 property uses the same test.
        /// </summary>
        public bool Street1CandidateLimitExceeded 
        {
            get { return Street1SearchNodes.Count >= _maxCandidatesForEachStreet; }
        }

        public bool Street2CandidateLimitExceeded
        {
            get { return Street2SearchNodes.Count >= _maxCandidatesForEachStreet; }
        }
    }

    /// <summary>
    /// A candidate meeting point and how it was found; the kind decides its priority.
    /// </summary>
    internal class IntersectionPoint 
    {
        static readonly IntersectionType[] __rampTypes = new[]{ IntersectionType.RampEntry, IntersectionType.RampEntryNonPreferred,
            IntersectionType.RampExit, IntersectionType.RampExitNonPreferred, IntersectionType.RampExactPoint};

        public LatLon Location;
        IntersectionType _intersectionType;

        public IntersectionPoint(LatLon location, IntersectionType type)
        {
            Location = location;
            _intersectionType = type;
        }

        /// <summary>
        /// Builds a new instance on each read, with an empty location and type None.
        /// </summary>
        public static IntersectionPoint Empty
        {
            get { return new IntersectionPoint(LatLon.Empty, IntersectionType.None); }
        }

        public bool IsEmpty
        {
            get { return Location == LatLon.Empty; }
        }

        public bool IsRampIntersection
        {
            get { return ArrayUtils.Contains(__rampTypes, _intersectionType); }
        }

        /// <summary>
        /// Shared points, whether plain or on a highway, rank with inter-intersection links as
        /// Exact. Any type not listed, including None, gives None.
        /// </summary>
        public IntersectionPriority Priority
        {
            get
            {
                switch (_intersectionType)
                {
                    case IntersectionType.ExactPoint:
                    case IntersectionType.HighwayExactPoint:
                    case IntersectionType.InterInter:
                        return IntersectionPriority.Exact;

                    case IntersectionType.Roundabout:
                        return IntersectionPriority.Good;
                   
                    case IntersectionType.RampExit:
                    case IntersectionType.RampEntry:
                    case IntersectionType.RampExactPoint:
                        return IntersectionPriority.Medium;

                    case IntersectionType.InterInterNonPreferred:
                        return IntersectionPriority.Low;
                   
                    case IntersectionType.RampExitNonPreferred:
                    case IntersectionType.RampEntryNonPreferred:
                        return IntersectionPriority.Lowest;
                }

                return IntersectionPriority.None;
            }
        }
    }
}
