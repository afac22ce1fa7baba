/*
 * Holds the ordered PathPoints that lead between the street network and a route stop, built from a
 * point list, from XML, or from an AccessPathRequest. For a request, the path is either fetched
 * from a GeoStream server or built locally. In the local case each request point is reverse
 * geocoded and snapped, consecutive points are grouped into on-street and off-street PathSegments,
 * on-street segments are routed with Route, and the routed shape points are merged into Points
 * with link ids on key points. Assigning Points clears the u-turn flag and validates the list.
 * Validation reads key points through GetOnlyKeyPoints, which first runs the u-turn pass; that
 * pass can mark extra points in Points as key points. The finished path can be written out as XML
 * or as unmanaged structures.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.GeoStream;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Routing;
using static Zennetia.GeoBase.Routing.Intersection;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
    /// <summary>
    /// A set of geographical points specifiying the path a traveller will take in order to make a stop.
    /// </summary>
    [JSONSerializable]
    public class AccessPath
    {
        /// <summary>
        /// When route points are determined to be on street, off street, or the same as the prior point, they can
        /// still be close enough that they should be routed to the same point. The threshold on which to perform
        /// this calculation is 3 meters. (10 feet is the default LinkThreshold defined as a C constant in base.dll)
        /// </summary>
        internal const double OnStreetInferenceThresholdMeters = 3.0;

        /// <summary>
        /// Snap threshold given to every RequestPoint that GetAPRequestFromExistingControlPoints
        /// builds from this path's points.
        /// </summary>
        internal const float DefaultSnapThreshold = 10f;

        /// <summary>
        /// The AccessPathRequest of which this is an answer.
        /// </summary>
        public AccessPathRequest AccessPathRequest
        {
            get { return apr; }
            internal set { apr = value; }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4.5.0")]
        internal string Id
        {
            get
            {
                if (AccessPathRequest != null)
                    return AccessPathRequest.Id;
                return String.Empty;
            }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4.5.0")]
        internal bool IsApproach
        {
            get { return (AccessPathRequest != null) && AccessPathRequest.IsApproach; }
        }

        [OptionalMember, Serialize(StartAtVersion = "4.4.5.0")]
        internal bool IsDeparture
        {
            get { return (AccessPathRequest != null) && AccessPathRequest.IsDeparture; }
        }

        /// <summary>
        /// The points along the path.
        /// </summary>
        [Serialize]
        public List<PathPoint> Points
        {
            get { return _points; }
            // The u-turn flag is cleared so that ValidateAccessPath, through GetOnlyKeyPoints,
            // re-runs the u-turn pass on the new list. That pass may mark extra points as key
            // points before the link ids are checked.
            set
            {
                _points = value;
                _uTurnsHaveBeenChecked = false;
                ValidateAccessPath();
            }
        }

        public readonly Version MinVersion = InternalJSONFormatter.MIN_VERSION_4_3_0_0;

        private AccessPathRequest apr;

        /// <summary>
        /// Set only by the XML constructor, when the element had no PathPoint children and the path
        /// was rebuilt by routing its AccessPathRequest.
        /// </summary>
        internal bool GeneratedFromAPR;

        /// <summary>
        /// Creates an empty AccessPath.
        /// </summary>
        public AccessPath()
        {
            GeoBaseLicense.CheckCanUseAccessPaths();
            // Going through the setter validates the empty list, which passes because it has no
            // key points.
            Points = new List<PathPoint>();
        }

        /// <summary>
        /// Key points must satisfy the link-id rules of ValidateKeyPoints in at least one
        /// direction: as listed (an approach) or reversed (a departure). An ArgumentException
        /// carrying both messages is thrown only when both orders fail.
        /// </summary>
        public void ValidateAccessPath()
        {
            List<PathPoint> fwdKeyPoints = GetOnlyKeyPoints();

            var fwdValidationCheck = ValidateKeyPoints(fwdKeyPoints);

            // GetOnlyKeyPoints returns a new list, so reversing it here leaves Points untouched.
            fwdKeyPoints.Reverse();

            var bkdValidationCheck = ValidateKeyPoints(fwdKeyPoints);

            if (fwdValidationCheck != String.Empty && bkdValidationCheck != String.Empty)
                throw new ArgumentException("Not a valid Approach:\n" + fwdValidationCheck + "\n\nOr Departure:\n" + bkdValidationCheck);


            // Implicit points must be on street. When the path has more than two points, an
            // Implicit point also needs at least one on-street neighbour.
            for (int i = 0; i < Points.Count; i++)
            {
                if (Points[i].Type == PathPoint.PointType.Implicit)
                {
                    if (!Points[i].IsOnStreet)
                        throw new ArgumentException(string.Format("'Implicit' PathPoint in position {0} of {1} must be onstreet.", i + 1, Points.Count));
                }

                if (Points[i].Type == PathPoint.PointType.Implicit && Points.Count > 2)
                {
                    if (!Points[i + 1].IsOnStreet)
                    {
                        if (!Points[i - 1].IsOnStreet)
                            throw new ArgumentException(string.Format("'Implicit' PathPoint in position {0} of {1}" +
                                                                      " must have an OnStreet PathPoint adjacent to" +
                                                                      " itself."
                                                                      , i + 1, Points.Count));
                    }
                }
            }
        }

        /// <summary>
        /// Returns String.Empty when every key point passes, otherwise the message for the first
        /// failure found. Off-street key points must carry OffStreetLinkId on both sides. For
        /// adjacent on-street key points A then B, their shared link must appear as A.PrevLinkID
        /// and as B.NextLinkID; for example, A.PrevLinkID 42 requires B.NextLinkID 42. Run on the
        /// reversed list, the same test demands the opposite pairing, which is how
        /// ValidateAccessPath accepts either orientation.
        /// </summary>
        internal string ValidateKeyPoints(List<PathPoint> keyPoints)
        {
            for (int ii = 0; ii < keyPoints.Count; ii++)
            {
                if (!keyPoints[ii].IsOnStreet)
                {
                    if (keyPoints[ii].NextLinkID != Link.OffStreetLinkId)
                        return String.Format("Extraneous Next Link Id on Point {0}.", keyPoints[ii].Point.ToStringWithZ());
                    if (keyPoints[ii].PrevLinkID != Link.OffStreetLinkId)
                        return String.Format("Extraneous Previous Link Id on Point {0}.", keyPoints[ii].Point.ToStringWithZ());
                }
                else
                {
                    // Checks the pair with the following point. A missing id is reported before a
                    // mismatch, so the message names the point that lacks its id.
                    if (ii < keyPoints.Count - 1)
                        if (keyPoints[ii + 1].IsOnStreet)
                        {
                            if (keyPoints[ii].PrevLinkID == Link.OffStreetLinkId)
                                return String.Format("Missing previous Link Id on Point {0}.", keyPoints[ii].Point.ToStringWithZ());
                            if (keyPoints[ii].PrevLinkID != keyPoints[ii + 1].NextLinkID)
                            {
                                if (keyPoints[ii + 1].NextLinkID == Link.OffStreetLinkId)
                                    return String.Format("Missing next Link Id on Point {0}.", keyPoints[ii + 1].Point.ToStringWithZ());
                                return String.Format("Mismatch Link Id:\n" +
                                                     "Point\t{0} prev:\t{1}\n" +
                                                     "Other\t{2} next:\t{3}", keyPoints[ii].Point.ToStringWithZ(), keyPoints[ii].PrevLinkID, keyPoints[ii + 1].Point.ToStringWithZ(), keyPoints[ii + 1].NextLinkID);
                            }
                        }
                    // Checks the same kind of pair from the later point's side: its NextLinkID
                    // must equal the earlier point's PrevLinkID.
                    if (ii > 0)
                        if (keyPoints[ii - 1].IsOnStreet)
                        {
                            if (keyPoints[ii].NextLinkID == Link.OffStreetLinkId)
                                return String.Format("Missing next Link Id on Point {0}.", keyPoints[ii].Point.ToStringWithZ());
                            if (keyPoints[ii].NextLinkID != keyPoints[ii - 1].PrevLinkID)
                            {
                                if (keyPoints[ii - 1].NextLinkID == Link.OffStreetLinkId)
                                    return String.Format("Missing previous Link Id on Point {0}.", keyPoints[ii - 1].Point.ToStringWithZ());
                                return String.Format("Mismatch Link Id:\n" +
                                                     "Point\t{0} next:\t{1}\n" +
                                                     "Other\t{2} prev:\t{3}", keyPoints[ii].Point.ToStringWithZ(), keyPoints[ii].PrevLinkID, keyPoints[ii - 1].Point.ToStringWithZ(), keyPoints[ii - 1].NextLinkID);
                            }
                        }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Creates an AccessPath from a List of PathPoints.
        /// </summary>
        public AccessPath(List<PathPoint> points)
        {
            // The setter validates the list and throws ArgumentException when neither orientation
            // of its key points is valid.
            Points = points;
        }

        /// <summary>
        /// Creates an AccessPath from a Request and a structure or list of RequestPoints.
        /// </summary>
        public AccessPath(AccessPathRequest request, CancellationToken cancelToken = null)
        {
            GeoBaseLicense.CheckCanUseAccessPaths();
            // The request is checked before it is attached, so a faulty request fails before any
            // geocoding or server call.
            request.CheckForErrors();
            AccessPathRequest = request;

            // If the current thread's repository is a GeoStream repository, the server computes
            // the path. Any other repository builds it locally by snapping and routing.
            var repo = Repository.CurrentThreadRepository as GeoStreamRepository;
            if (repo != null)
                InitializeAccessPathFromRemoteServer(request);
            else
            {
                // Points starts empty and is then filled in place by RoutePathSegments, so the
                // routed result does not pass through the setter's validation.
                Points = new List<PathPoint>();

                //Snap points
                var segments = SnapAndSegmentPoints(request);

                //Route between them
                RoutePathSegments(segments, cancelToken);

                // Points were produced in the order given by the request's enumerator for
                // IsApproach, and NeedsReversal decides whether that order must be flipped.
                // Reversing in place leaves the u-turn flag set.
                if (request.NeedsReversal(request.IsApproach))
                {
                    Points.Reverse();
                }
            }
        }

        /// <summary>
        /// A run of consecutive snapped points that share one on-street or off-street status. Only
        /// on-street runs with more than one point are routed.
        /// </summary>
        internal class PathSegment
        {
            public List<PathPoint> Points { get; private set; }
            public bool IsOnStreet { get; private set; }

            public PathSegment(bool isOnStreet)
            {
                Points = new List<PathPoint>();
                IsOnStreet = isOnStreet;
            }
        }

        private List<PathSegment> SnapAndSegmentPoints(AccessPathRequest request)
        {
            // LatLon.Empty in lastPoint marks that no point has been kept yet. It is replaced by
            // each snapped point that is not merged away.
            PathPoint lastPoint = new PathPoint(PathPoint.PointType.Control, LatLon.Empty, false, false);

            var segments = new List<PathSegment>();

            // Enumerator to use
            var requestPoints = new List<RequestPoint>(request.GetEnumerator(request.IsApproach));

            for (int ii = 0; ii < requestPoints.Count; ii++)
            {
                RequestPoint requestPoint = requestPoints[ii];
                PathPoint? implicitPathPoint = null;
                // Snapping can also yield an Implicit intersection point, which is produced only
                // for Insert request points.
                PathPoint snapPathPoint = SnapCheckIfOnStreet(requestPoint, request.StopLocation, out implicitPathPoint);

                // The else below belongs to the lastPoint test. When a point has been kept, the
                // implicit point is dropped if that point is off street or within merge distance
                // of it. When none has been kept yet, the next request point is snapped as a
                // look-ahead (it is snapped again on its own pass), and the implicit point is
                // dropped if that next point is off street or close to it.
                if(implicitPathPoint != null)
                    if (lastPoint.Point != LatLon.Empty)
                    {
                        if (!lastPoint.IsOnStreet || request.PointsWithinMergeDistance(lastPoint, implicitPathPoint.Value))
                            implicitPathPoint = null;
                    }
                    else if (ii < requestPoints.Count - 1)
                    {
                        PathPoint? nextImplicitPathPoint;
                        PathPoint nextPoint = SnapCheckIfOnStreet(requestPoints[ii + 1],
                                                                                    request.StopLocation,
                                                                                    out nextImplicitPathPoint);

                        if (!nextPoint.IsOnStreet || request.PointsWithinMergeDistance(implicitPathPoint.Value, nextPoint))
                            implicitPathPoint = null;
                    }

                // An on-street point within merge distance of the last kept on-street point is
                // skipped, unless it is the stop location or its snapping is prohibited. lastPoint
                // does not advance on a skip, so in a chain of close points the third point is
                // compared with the first kept one, not with the skipped second.
                if (lastPoint.Point != LatLon.Empty 
                    && lastPoint.IsOnStreet 
                    && snapPathPoint.IsOnStreet 
                    && snapPathPoint.Point != request.StopLocation
                    && requestPoint.SnapBehavior != RequestPoint.Snap.Prohibit
                    && request.PointsWithinMergeDistance(lastPoint, snapPathPoint))
                {
                    // This point will be merged into the last point
                    continue;
                }

                // Only kept points become lastPoint.
                lastPoint = snapPathPoint;

                PathSegment currentSegment;

                if (segments.Count > 0)
                {
                    currentSegment = segments[segments.Count - 1];
                    // An Insert point's implicit intersection is placed just before the snapped
                    // point, and only at the end of an on-street segment. If the current segment
                    // is off street, it is discarded.
                    if (requestPoint.SnapBehavior == RequestPoint.Snap.Insert  && implicitPathPoint != null && currentSegment.IsOnStreet)
                        currentSegment.Points.Add(implicitPathPoint.Value);
                    // A change of on-street status starts a new segment, so consecutive segments
                    // alternate between on street and off street.
                    if (currentSegment.IsOnStreet != snapPathPoint.IsOnStreet)
                    {
                        currentSegment = new PathSegment(snapPathPoint.IsOnStreet);
                        segments.Add(currentSegment);
                    }
                    currentSegment.Points.Add(snapPathPoint);
                }
                else
                {
                    currentSegment = new PathSegment(snapPathPoint.IsOnStreet);
                    currentSegment.Points.Add(snapPathPoint);
                    segments.Add(currentSegment);
                    // For the very first point, an off-street Insert point is followed by a new
                    // on-street segment that starts at its implicit intersection.
                    if (requestPoint.SnapBehavior == RequestPoint.Snap.Insert && implicitPathPoint != null && !currentSegment.IsOnStreet)
                    {
                        currentSegment = new PathSegment(true);
                        segments.Add(currentSegment);
                        currentSegment.Points.Add(implicitPathPoint.Value);
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Routes the segment's points in order with u-turns disallowed: the first and last become
        /// RouteStops and interior points become Waypoints. The Route is disposed once the
        /// directions are returned, and a null token selects the overload without cancellation.
        /// </summary>
        internal static Directions GetAPDirectionsForSegment(PathSegment segment, CancellationToken cancelToken = null)
        {
            using (Route route = new Route())
            {
                route.Strategy.AllowUTurns = false;

                for (int ii = 0; ii < segment.Points.Count; ii++)
                {
                    PathPoint point = segment.Points[ii];
                    // Add the first and last waypoints with routestop properties set
                    if (ii == 0 || ii == segment.Points.Count - 1)
                        route.AddStopAtEnd(new RouteStop(point.Point));
                    else
                        route.AddStopAtEnd(new Waypoint(point.Point));
                }

                if (cancelToken == null)
                    return route.GetQuickDirections();
                return route.GetQuickDirections(cancelToken);
            }
        }

        /// <summary>
        /// Walks every shape point of every routed link in order and appends PathPoints to
        /// ap.Points. Requested points are matched one after another by exact location and typed
        /// Control or Implicit; all other shape points are Direction. Key points are link ends plus
        /// the first and last shape point. At a link's last point PrevLinkID is that link, and at
        /// its first point NextLinkID is that link. When adjacent links share an end location, such
        /// as the end of link 7 and the start of link 9, MergePointIfDuplicateOfPrevious folds them
        /// into one point with PrevLinkID 7 and NextLinkID 9.
        /// </summary>
        internal static void AddSegmentToPoints(AccessPath ap, DirectionLink[] dirLinks, PathSegment segment)
        {

            int segmentPointIndex = 0;
            // Carries the type of a point skipped at the start of an off-street link into the next
            // shape point. That point becomes a key point whose NextLinkID is the link after its
            // own direction link.
            PathPoint.PointType? forceNextType = null;
            for (int dlIndex = 0; dlIndex < dirLinks.Length; dlIndex++)
            {
                DirectionLink dirLink = dirLinks[dlIndex];
                for (int pointIndex = 0; pointIndex < dirLink.Points.Length; pointIndex++)
                {
                    LatLon point = dirLink.Points[pointIndex];

                    bool MergeWithPrevious = false;
                    ulong LinkPrevious = Link.OffStreetLinkId;
                    ulong LinkNext = Link.OffStreetLinkId;
                    StreetLink streetLink = dirLink.GetStreetLink();
                    // just how duplicating points in the direction's code
                    bool IsKeyPoint = streetLink.FirstPoint == point || streetLink.LastPoint == point ||
                                      (dlIndex == 0 && pointIndex == 0) ||
                                      (dlIndex == dirLinks.Length - 1 && pointIndex == dirLink.Points.Length - 1) ||
                                      forceNextType != null;
                    // This assumes the routed shape contains every requested point in order. Once
                    // the last requested point is matched, later shape points are treated as
                    // direction points.
                    bool isRequestedPoint = segmentPointIndex < segment.Points.Count &&
                                            segment.Points[segmentPointIndex].Point.Equals(point);
                    PathPoint.PointType pathPointType = isRequestedPoint
                                                        ? GetPointType(true, point, segment.Points[segmentPointIndex])
                                                        : PathPoint.PointType.Direction;

                    if (isRequestedPoint)
                        segmentPointIndex++;


                    if (forceNextType != null)
                    {
                        // The deferred type replaces the current one only when GetHighestPointType
                        // ranks it higher.
                        pathPointType = GetHighestPointType(pathPointType, forceNextType.Value);
                        LinkNext = dirLink.Next.LinkId;
                        forceNextType = null;
                    }
                    if (IsKeyPoint)
                    {

                        //Figure out the link Ids
                        if (dirLink.Points[dirLink.Points.Length - 1] == point)
                        {
                            // At a link's last point, a street link becomes PrevLinkID. At the end
                            // of an off-street link that follows a street link, the point itself
                            // is not added. Instead, the previously added point, unless it is
                            // already a key point, is rewritten as an on-street key point with
                            // that street link as PrevLinkID and the higher of the two types.
                            if (dirLink.LinkId != Link.OffStreetLinkId)
                            {
                                LinkPrevious = dirLink.LinkId;
                            }
                            else if(dirLink.Prev != null)
                            {
                                if (dirLink.Prev.LinkId != Link.OffStreetLinkId)
                                {
                                    var point2 = ap.Points[ap.Points.Count - 1];
                                    if (!point2.IsKeyPoint)
                                    {
                                        var type = GetHighestPointType(pathPointType, point2.Type);
                                        var newPointType = new PathPoint(type, point2.Point, true, true,
                                                                         dirLink.Prev.LinkId, point2.NextLinkID);
                                        ap.Points.RemoveAt(ap.Points.Count - 1);
                                        ap.Points.Add(newPointType);
                                    }
                                    MergeWithPrevious = true;
                                }
                            }
                        }
                        // At a link's first point, a street link becomes NextLinkID. At the start
                        // of an off-street link that leads into a street link, the point is
                        // skipped and its type is deferred through forceNextType.
                        if (dirLink.Points[0] == point)
                        {
                            if (dirLink.LinkId != Link.OffStreetLinkId)
                            {
                                LinkNext = dirLink.LinkId;
                            }
                            else if(dirLink.Next != null)
                            {
                                if (dirLink.Next.LinkId != Link.OffStreetLinkId)
                                {
                                    forceNextType = pathPointType;
                                    MergeWithPrevious = true;
                                    continue;
                                }
                            }
                        }
                    }
                    // Points merged into a neighbour are not appended. The rest go through
                    // duplicate merging, so shared link ends are not repeated.
                    if (!MergeWithPrevious)
                    {
                        PathPoint newPoint = new PathPoint(pathPointType, point, true, IsKeyPoint, LinkPrevious, LinkNext);
                        ap.MergePointIfDuplicateOfPrevious(newPoint, ap.Points);
                    }
                }
            }
        }

        /// <summary>
        /// Ranks Control over Implicit over Direction and returns the higher of the two; any other
        /// pair yields Direction.
        /// </summary>
        private static PathPoint.PointType GetHighestPointType(PathPoint.PointType pointType, PathPoint.PointType otherType)
        {
            var highest = PathPoint.PointType.Direction;
            if (pointType == PathPoint.PointType.Control || otherType == PathPoint.PointType.Control)
                highest = PathPoint.PointType.Control;
            else if (pointType == PathPoint.PointType.Implicit || otherType == PathPoint.PointType.Implicit)
                highest = PathPoint.PointType.Implicit;
            return highest;
        }

        /// <summary>
        /// Inspects all KeyPoints in Points checking to see if any multiple KeyPoints are on the same street port
        /// link. If so, all intermediary Points on the path will be rerouted to ensure the path is a true and
        /// accurate u-turn around the KeyPoints defining the intersection.
        /// </summary>
        internal List<PathPoint> GetOnlyKeyPoints()
        {
            CheckAndFixUTurns();
            // Runs the u-turn pass first, which may turn more points of Points into key points,
            // then returns a new list so callers can reorder it freely.
            return new List<PathPoint>(ArrayUtils.FindAll(Points, point => point.IsKeyPoint));
        }


        /// <summary>
        /// Indexes into Points of two consecutive on-street key points, plus the link id taken from
        /// the first of them.
        /// </summary>
        private struct KeyPointIndexsForLinkAndId
        {
            public int FirstIndex;
            public int SecondIndex;
            public ulong LinkId;
        }

        internal void CheckAndFixUTurns()
        {
            // Skipped once the flag is set. The Points setter clears the flag, and
            // RoutePathSegments bypasses it by calling the unchecked pass directly.
            if (!_uTurnsHaveBeenChecked)
                CheckAndFixUTurnsUnchecked();
        }

        private void CheckAndFixUTurnsUnchecked()
        {
            // For each pair, the points between the two key points are scanned as sliding triples.
            // Where the path folds back on itself, the middle point of the triple becomes a key
            // point tied to the pair's link on both sides, so the turn-around survives when only
            // key points are used.
            var keyPointPairs = GetAllPairsOfConsecutiveOnstreetKeyPointIndexs();
            
            foreach (var keyPointIndex in keyPointPairs)
            {
                LatLon beginLat = Points[keyPointIndex.FirstIndex].Point;
                LatLon endLat = Points[keyPointIndex.FirstIndex + 1].Point;

                // beginLat and endLat start at the first key point and the point after it. When
                // the two key points are adjacent, the loop does not run.
                for(int testIndex = keyPointIndex.FirstIndex + 2; testIndex <= keyPointIndex.SecondIndex; testIndex++)
                {
                    PathPoint previousPoint = Points[testIndex - 1];

                    LatLon testLat = Points[testIndex].Point;

                    // If outside of segment
                    if (CheckPointsForUTurn(beginLat, endLat, testLat))
                    {
                        // PathPoint is a value type (it is used as PathPoint?), so the changed
                        // copy must be written back into Points.
                        previousPoint.IsKeyPoint = true;
                        previousPoint.PrevLinkID = keyPointIndex.LinkId;
                        previousPoint.NextLinkID = keyPointIndex.LinkId;
                        Points[testIndex - 1] = previousPoint;
                    }

                    // The window slides forward by one point whether or not a u-turn was found.
                    beginLat = endLat;
                    endLat = testLat;
                }
            }
            _uTurnsHaveBeenChecked = true;
        }

        private List<KeyPointIndexsForLinkAndId> GetAllPairsOfConsecutiveOnstreetKeyPointIndexs()
        {
            List<KeyPointIndexsForLinkAndId> keyPointPairs = new List<KeyPointIndexsForLinkAndId>();

            int lastOnStreetKeyPointIndex = -1; // -1 indicates that there are no previous on street key points
                                           // which would allow for the set of key points to contain points
                                           // on the same street port link
            bool lastLinkIsPrev = true;

            // An off-street key point breaks the run. The first on-street key point of a run
            // decides whether the shared link is read from PrevLinkID (when it has one) or from
            // NextLinkID, and that choice holds for every later pair in the run. Each further
            // on-street key point pairs with the one before it.
            for (int index = 0; index < Points.Count; index++)
            {
                if(Points[index].IsKeyPoint)
                {
                    if(!Points[index].IsOnStreet)
                    {
                        lastOnStreetKeyPointIndex = -1;
                        continue;
                    }

                    if(lastOnStreetKeyPointIndex == -1)
                    {
                        lastLinkIsPrev = Points[index].PrevLinkID != Link.OffStreetLinkId;
                    }
                    else
                    {
                        keyPointPairs.Add(new KeyPointIndexsForLinkAndId()
                                              {
                                                  FirstIndex = lastOnStreetKeyPointIndex, 
                                                  SecondIndex = index, 
                                                  LinkId = (lastLinkIsPrev)? 
                                                            Points[lastOnStreetKeyPointIndex].PrevLinkID : 
                                                            Points[lastOnStreetKeyPointIndex].NextLinkID 
                                              });
                    }
                    lastOnStreetKeyPointIndex = index;
                }
            }

            return keyPointPairs;
        }

        private bool CheckPointsForUTurn(LatLon previous, LatLon current, LatLon next)
        {
            double factor;

            // A triple whose line factor cannot be computed counts as a u-turn. Otherwise it is
            // one when the factor from MathUtil.GetPointLineFactor is at or beyond 0 or 1 and one
            // of the two PointTouchesLine tests holds.
            if (!MathUtil.GetPointLineFactor(current, previous, next, out factor))
                return true;

            return ((factor >= 1.0 || factor <= 0.0) &&
                    (MathUtil.PointTouchesLine(previous, current, next) || MathUtil.PointTouchesLine(next, previous, current)));
        }

        private void RouteOnStreetPathSegment(PathSegment segment, CancellationToken cancelToken)
        {
            // The routed links go straight into AddSegmentToPoints, so their shape points are
            // appended after whatever earlier segments added to this path.
            Directions apDirs = GetAPDirectionsForSegment(segment, cancelToken);

            AccessPath.AddSegmentToPoints (this, apDirs.GetDirectionLinks (), segment);

            // Paranoid GC.KeepAlive
            GC.KeepAlive (apDirs);
        }

        /// <summary>
        /// Called only with isRequestedPoint true, from AddSegmentToPoints. Returns Implicit only
        /// when the requested point was Implicit at exactly this location, otherwise Control.
        /// </summary>
        private static PathPoint.PointType GetPointType(bool isRequestedPoint, LatLon point, PathPoint pathPoint)
        {
            if (!isRequestedPoint) //This is a shape point generated by routing, it's just a direction
                return PathPoint.PointType.Direction;

            if (pathPoint.Type == PathPoint.PointType.Implicit && pathPoint.Point == point)
                return PathPoint.PointType.Implicit;

            return PathPoint.PointType.Control;

        }

        /// <summary>
        /// Uses AT to route each segment, then merges them into a single AccessPath.
        /// </summary>
        private void RoutePathSegments(List<PathSegment> segments, CancellationToken cancelToken)
        {
            // Cancellation is checked before each segment, and the token is also passed on to
            // routing.
            foreach (PathSegment segment in segments)
            {
                if (cancelToken != null && cancelToken.IsCancelled)
                    throw new RouteCanceledException();

                // On-street segments with two or more points are routed. Off-street segments and
                // lone on-street points are copied as Control key points, with neighbouring
                // duplicates merged.
                if (segment.IsOnStreet && segment.Points.Count > 1)
                    RouteOnStreetPathSegment(segment, cancelToken);
                else
                {
                    foreach (PathPoint requestPoint in segment.Points) 
                    {
                        PathPoint point = new PathPoint(
                            PathPoint.PointType.Control,
                            requestPoint.Point,
                            requestPoint.IsOnStreet,
                            true);
                        MergePointIfDuplicateOfPrevious (point, Points);

                    }
                }
            }
            // The list was filled without the Points setter, so the u-turn pass is forced here. It
            // also sets the flag, so later validation does not repeat it.
            CheckAndFixUTurnsUnchecked();
        }

        private void InitializeAccessPathFromRemoteServer(AccessPathRequest request)
        {
            // Asks the server for a route stop carrying the access path for a single-element
            // request array, then takes its first approach or departure. Assigning Points
            // validates the returned list.
            var call = new JSONCall(@"Route.ashx");
            var geoStreamRepo = Repository.CurrentThreadRepository as GeoStreamRepository;
            var stop = (RouteStop)call.Invoke(geoStreamRepo, "GetRouteStopWithAccessPaths", GeoStreamMode.NotSpecified, new object[] { new AccessPathRequest[] { request } });

            if (request.IsApproach)
                Points = stop.Approaches[0].Points;
            else
                Points = stop.Departures[0].Points;
        }

        private void MergePointIfDuplicateOfPrevious(PathPoint point, List<PathPoint> list)
        {
            // Points at LatLon.Empty and a null list are ignored. A point at the same location as
            // the last one is merged rather than appended: the earlier point keeps its type and
            // location, becomes a key point if either was one, and fills any OffStreetLinkId side
            // from the new point. For example, a last point with PrevLinkID 7 and no next link,
            // plus a new point with NextLinkID 9, gives one point with 7 and 9.
            if (point.Point != LatLon.Empty && list != null)
            {
                if (list.Count == 0)
                {
                    list.Add(point);
                    return;
                }

                PathPoint previous = list[list.Count - 1];
                if (point.Point != previous.Point)
                {
                    list.Add(point);
                    return;
                }

                previous.IsKeyPoint = previous.IsKeyPoint || point.IsKeyPoint;
                if (previous.PrevLinkID == Link.OffStreetLinkId)
                    previous.PrevLinkID = point.PrevLinkID;
                if (previous.NextLinkID == Link.OffStreetLinkId)
                    previous.NextLinkID = point.NextLinkID;

                // The merged copy replaces the last entry because PathPoint is a value type.
                list.RemoveAt(list.Count - 1);
                list.Add(previous);
            }
        }

        /// <summary>
        /// Checks if the passed point is on a street or not.
        /// </summary>
        /// <returns>True if point is on a street.</returns>
        internal static PathPoint SnapCheckIfOnStreet (RequestPoint reqPoint, LatLon stopLocation, out PathPoint? implicitPathPoint)
        {
            // Reverse geocodes the request point against roads open to vehicles. When nothing is
            // found, it returns the unsnapped point as off-street Control. The returned point is
            // never a key point.
            implicitPathPoint = null;

            var reverseGeoArgs = new ReverseGeoCodeArgs(reqPoint.LatLon);
            reverseGeoArgs.Mode = ReverseGeoCodeMode.VehiclesAllowedOnly;

            GeoCodeFull geocode = GeoCoder.ReverseGeoCodeFull(reverseGeoArgs);

            if (geocode != null)
            {

                bool onStreet = false;
                // Both distances are computed up front but are only used when the matching
                // intersection is valid.
                LatLon snapped = reqPoint.LatLon;
                double distIntersection = reqPoint.LatLon.DistanceTo(geocode.Intersection, DistanceUnit.METERS);
                double distCrossStreet = reqPoint.LatLon.DistanceTo(geocode.CrossStreetIntersection, DistanceUnit.METERS);


                // Insert points propose an implicit on-street point at Intersection, or at
                // CrossStreetIntersection when only that one is valid. No point is proposed when
                // the request point already sits there, ignoring overlay and Z level.
                if (reqPoint.SnapBehavior == RequestPoint.Snap.Insert)
                {
                    if (geocode.Intersection.IsValid || geocode.CrossStreetIntersection.IsValid)
                    {
                        LatLon intersection = geocode.Intersection;
                        if (!geocode.Intersection.IsValid && geocode.CrossStreetIntersection.IsValid)
                            intersection = geocode.CrossStreetIntersection;

                        if (!reqPoint.LatLon.WithNoOverlay.WithNoZLevel.Equals(intersection.WithNoOverlay.WithNoZLevel))
                        {
                            implicitPathPoint = new PathPoint(
                                    PathPoint.PointType.Implicit,
                                    intersection,
                                    true, true);
                        }
                    }
                }

                // The stop location and Prohibit or Insert points are never moved. They count as
                // on street only when they coincide with Intersection, ignoring overlay and Z
                // level.
                if (reqPoint.LatLon == stopLocation ||
                    reqPoint.SnapBehavior == RequestPoint.Snap.Prohibit ||
                    reqPoint.SnapBehavior == RequestPoint.Snap.Insert)
                {
                    return new PathPoint(PathPoint.PointType.Control,
                        reqPoint.LatLon,
                        reqPoint.LatLon.WithNoOverlay.WithNoZLevel.Equals(
                            geocode.Intersection.WithNoOverlay.WithNoZLevel),
                        false);
                }

                // Snapping prefers CrossStreetIntersection within
                // SnapStreetLinkToIntersectionThresholdMeter, then Intersection within
                // SnapStreetLinkThresholdMeter. For example, with both thresholds at 10, a cross
                // street 25 m away and Intersection 6 m away, the point snaps to Intersection and
                // is on street.
                if (geocode.CrossStreetIntersection.IsValid &&
                            distCrossStreet <= reqPoint.SnapStreetLinkToIntersectionThresholdMeter)
                {
                    onStreet = true;
                    snapped = geocode.CrossStreetIntersection;
                }
                else if (geocode.Intersection.IsValid &&
                         distIntersection <= reqPoint.SnapStreetLinkThresholdMeter)
                {
                    onStreet = true;
                    snapped = geocode.Intersection;
                }
                else if (reqPoint.SnapBehavior == RequestPoint.Snap.Force)
                {
                    // Force snaps regardless of distance: to Intersection when it is valid, and to
                    // CrossStreetIntersection only when that alone is valid.
                    if (geocode.CrossStreetIntersection.IsValid && !geocode.Intersection.IsValid)
                    {
                        onStreet = true;
                        snapped = geocode.CrossStreetIntersection;
                    }
                    else if (geocode.Intersection.IsValid)
                    {
                        onStreet = true;
                        snapped = geocode.Intersection;
                    }
                }

                // A point that was not snapped stays at its own location, off street.
                return new PathPoint(PathPoint.PointType.Control, snapped, onStreet, false);
            }

            return new PathPoint(PathPoint.PointType.Control, reqPoint.LatLon, false, false);
        }


        /// <summary>
        /// Retrieves a pointer to the unmanaged form of this AccessPath.
        /// </summary>
        internal IntPtr /* AccessPathUnmanaged* */ MakeUnmanaged(RouteStop routeStop, List<IntPtr> allocated)
        {
            GeoBaseLicense.CheckCanUseAccessPaths();

            AccessPathUnmanaged msg = new AccessPathUnmanaged();

            // Uses only key points, taken after the u-turn pass. The path must start or end at the
            // stop, and one that starts there is reversed, so the unmanaged list always ends at
            // the stop location.
            List<PathPoint> keyPoints = GetOnlyKeyPoints();

            if (keyPoints[0].Point != routeStop.Location)
            {
                if (keyPoints[keyPoints.Count - 1].Point != routeStop.Location)
                    throw new InvalidOperationException("AccessPath must begin or end at the route stop.");
            }

            if (keyPoints[0].Point == routeStop.Location)
            {
                //backwards ap
                keyPoints.Reverse();
            }

            msg.NumIntersectionPoints = (uint)keyPoints.Count;
            msg.IntersectionPoints = PathPoint.MakeUnmanaged(keyPoints, allocated);

            // Every block allocated here and for the points is recorded in allocated so the caller
            // can release them.
            var msgPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AccessPathUnmanaged)));
            allocated.Add(msgPointer);
            Marshal.StructureToPtr(msg, msgPointer, false);

            return msgPointer;
        }

        /// <summary>
        /// Allocates an array of IntPtr to unmanaged AccessPaths and returns a pointer to it.
        /// </summary>
        internal static IntPtr /* PointerToUnmanagedAccessPathList */ MakeUnmanaged(RouteStop routeStop,
                                                                                    List<AccessPath> paths,
                                                                                    List<IntPtr> allocated)
        {
            // Returns IntPtr.Zero for a null or empty list. Otherwise it returns an array with one
            // pointer per path, each filled by the instance MakeUnmanaged in list order.
            IntPtr ptr = IntPtr.Zero;

            if (paths == null || paths.Count < 1)
                return ptr; //NULL

            ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(IntPtr)) * paths.Count);
            allocated.Add(ptr);

            for (int i = 0; i < paths.Count; i++)
                Marshal.WriteIntPtr(ptr,
                                    Marshal.SizeOf(typeof(IntPtr)) * i,
                                    paths[i].MakeUnmanaged(routeStop, allocated));

            return ptr;
        }

        /// <summary>
        /// Constructs an AccessPath from the information contained in an <Path> element in an XML document.
        /// </summary>
        internal AccessPath(XmlElement pathNode, CancellationToken cancelToken = null)
        {
            GeoBaseLicense.CheckCanUseAccessPaths();

            // Reads child elements in order. An AccessPathRequest child is parsed and attached,
            // and each PathPoint child must have IsOnStreet, PointType and IsKeyPoint. PointType
            // is parsed ignoring case, booleans are true only for the text true in any case, and a
            // missing PrevLinkId or NextLinkId becomes OffStreetLinkId.
            List<PathPoint> newPoints = new List<PathPoint>();

            foreach (XmlElement child in pathNode.ChildNodes)
            {
                if (child.Name == "AccessPathRequest")
                    AccessPathRequest = new AccessPathRequest(child);

                if (child.Name != "PathPoint") continue;
                string loc = child.GetAttribute("Location");

                if (child.HasAttribute("IsOnStreet")
                    && child.HasAttribute("PointType")
                    && child.HasAttribute("IsKeyPoint"))
                {
                    PathPoint.PointType type =
                        (PathPoint.PointType)
                        Enum.Parse(typeof(PathPoint.PointType), child.GetAttribute("PointType"), true);
                    LatLon loc0 = new LatLon(loc);
                    bool isOnStreet = child.GetAttribute("IsOnStreet").ToLower().Equals("true");
                    bool isKeyPoint = child.GetAttribute("IsKeyPoint").ToLower().Equals("true");
                    ulong previousLink = child.HasAttribute("PrevLinkId")
                                         ? Convert.ToUInt64(child.
                                                                GetAttribute("PrevLinkId"))
                                         : Link.OffStreetLinkId;
                    ulong nextLink = child.HasAttribute("NextLinkId")
                                     ? Convert.ToUInt64(child.
                                                            GetAttribute("NextLinkId"))
                                     : Link.OffStreetLinkId;
                    newPoints.Add(new PathPoint(type, loc0, isOnStreet, isKeyPoint, previousLink, nextLink));
                }
                else
                {
                    throw new ArgumentException("Invalid XML. PathPoint element requires attributes IsOnStreet," 
                                                +" PointType and IsKeyPoint.");
                }
            }

            // Explicit PathPoints take precedence over the request and are validated by the
            // setter.
            if (newPoints.Count != 0)
            {
                Points = newPoints;
                return;
            }


            // Without PathPoints, a request with control points is turned into a new path, locally
            // or by the server as the request constructor decides, and its points are adopted.
            if (AccessPathRequest != null && AccessPathRequest.ControlPoints.Count != 0)
            {
                var temp = new AccessPath(AccessPathRequest, cancelToken);
                Points = temp.Points;
                GeneratedFromAPR = true;
            }
            else
                throw new ArgumentException("Invalid XML. <AccessPath> Elements must contain a list of" 
                + " <PathPoint> elements.\nOr an <AccessPathResquest>.");
        }

        /// <summary>
        /// Creates an XMLElement from the instance's data.
        /// </summary>
        internal XmlElement GetXml(XmlDocument doc)
        {

            // Writes the request first, then one PathPoint element per point. Booleans are written
            // as True or False, which the XML constructor reads back case-insensitively.
            var fullAccessPath = doc.CreateElement("AccessPath");

            if (AccessPathRequest != null)
            {
                var requestNode = AccessPathRequest.GetXml(doc);
                fullAccessPath.AppendChild(requestNode);
            }

            foreach (PathPoint point in Points)
            {
                var node = doc.CreateElement("PathPoint");
                var pointNode = doc.CreateAttribute("Location");
                var onStreetNode = doc.CreateAttribute("IsOnStreet");
                var isKeyPointNode = doc.CreateAttribute("IsKeyPoint");
                var pointTypeNode = doc.CreateAttribute("PointType");
                pointNode.Value = point.Point.ToStringWithZ();
                onStreetNode.Value = point.IsOnStreet.ToString();
                isKeyPointNode.Value = point.IsKeyPoint.ToString();
                pointTypeNode.Value = point.Type.ToString();
                node.Attributes.Append(pointNode);
                node.Attributes.Append(onStreetNode);
                node.Attributes.Append(isKeyPointNode);
                node.Attributes.Append(pointTypeNode);
                // Link ids are written only for on-street key points, and only when set. The XML
                // constructor restores an absent id as OffStreetLinkId, so these points round-trip
                // unchanged.
                if(point.IsKeyPoint && point.IsOnStreet)
                {
                    if(point.PrevLinkID != Link.OffStreetLinkId)
                    {
                        var prevNode = doc.CreateAttribute("PrevLinkId");
                        prevNode.Value = point.PrevLinkID.ToString();
                        node.Attributes.Append(prevNode);
                    }
                    if(point.NextLinkID != Link.OffStreetLinkId)
                    {
                        var nextNode = doc.CreateAttribute("NextLinkId");
                        nextNode.Value = point.NextLinkID.ToString();
                        node.Attributes.Append(nextNode);
                    }
                }
                fullAccessPath.AppendChild(node);
            }

            return fullAccessPath;
        }

        /// <summary>
        /// Cleared by the Points setter and set after the u-turn pass, so that pass runs once per
        /// assigned list.
        /// </summary>
        private bool _uTurnsHaveBeenChecked;
        /// <summary>
        /// Backing store for Points. Routing, u-turn fixing and reversal modify it in place.
        /// </summary>
        private List<PathPoint> _points;
        /// <summary>
        /// Determines if the path that the AccessPath defines should be traveled starting from either its beginning or end
        /// based on whether the provided stop is arriving or departing
        /// </summary>
        public IEnumerable<PathPoint> PointsInTravelOrder(RouteStop stop, bool isDeparting)
        {
            // The path counts as starting at the stop when its first point equals stop.Location. A
            // departure must start at the stop and an arrival must end there, so the order is
            // flipped otherwise; for example, an arrival whose first point is the stop is returned
            // reversed. The reversed case returns a copy, while the unreversed case returns the
            // live list.
            if (Points.Count != 0)
            {
                bool matchAtStart = (Points[0].Point == stop.Location);
                if ((isDeparting && !matchAtStart) || (!isDeparting && matchAtStart))
                {
                    var reversed = new List<PathPoint>(Points);
                    reversed.Reverse();
                    return reversed;
                }
            }

            return Points;
        }

        public AccessPathRequest GetAPRequestFromExistingControlPoints(string id, AccessPathRequest.Type type, LatLon stopLocation)
        {
            // Keeps only Control and Implicit points, each turned into a RequestPoint with
            // snapping prohibited and DefaultSnapThreshold, so routing the new request leaves
            // their locations unmoved. Direction points are dropped.
            var request = new AccessPathRequest(id, type, stopLocation, Points.FindAll(
                pathPoint => (pathPoint.Type == PathPoint.PointType.Control || pathPoint.Type == PathPoint.PointType.Implicit))
                .ConvertAll(pathPoint => new RequestPoint(){ LatLon = pathPoint.Point, SnapBehavior = RequestPoint.Snap.Prohibit, SnapStreetLinkThresholdMeter = DefaultSnapThreshold}));// conserving old functionality
            return request;
        }
    }
}
