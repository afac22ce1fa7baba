/*
 * Turns a directions polyline and its stops into chains of intersection appearances, one chain per
 * stop-to-stop leg. Each polyline point is snapped onto a nearby street link, and virtual
 * intersections and links are added to the routing network wherever the path lacks them.
 * BuildIntersectionAppearances walks one shared point list leg by leg, then CleanAppearances
 * simplifies each chain. CostAppearances assigns cumulative distance and time scaled to the leg's
 * known duration and can collect matching constraint violations. The finished chain is handed to a
 * caller-supplied delegate, and the native reverse-geocoder records behind virtual intersections
 * are kept until ClearStoredGbas or disposal releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.RegionalSpeedLimits;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.USA.Routing.DirectionsGenerationHelperClasses
{
    /// <summary>
    /// An instance holds the native address records gathered while building appearances, so it
    /// should be disposed once those results are finished with; the finalizer performs the same
    /// release if Dispose is never called.
    /// </summary>
    internal class DirectionsForPoints : IDisposable
    {
        /// <summary>
        /// Invoked once per leg, after that leg has been cleaned and costed, with the leg's
        /// appearance array, its start and end stops, and the same cancellation token the builder
        /// uses.
        /// </summary>
        internal delegate void GetDirectionsExImpl(Directions dir, IntersectionAppearance[] route, RouteStop start,
            RouteStop end, CancellationToken cancelToken);

        /// <summary>
        /// Ten meters expressed as an angle. GetClosestStreetLink uses five of these (50 m) as the
        /// cap on its scoring bound and a single one as the minimum split threshold.
        /// </summary>
        private static readonly double _tenMetersInRadians =
            MathUtil.ConvertUnits(10d, DistanceUnit.METERS, DistanceUnit.RADIANS);

        /// <summary>
        /// Every record filled by CreateVirtualIntersectionAt is appended here, so that it can
        /// later be passed to the native cleanup call.
        /// </summary>
        private List<GBMarshalHelper.gb_address> _gbasToCleanUp;

        public DirectionsForPoints()
        {
            _gbasToCleanUp = new List<GBMarshalHelper.gb_address>();
        }

        /// <summary>
        /// Runs the same release as Dispose when the object is collected without having been
        /// disposed.
        /// </summary>
        ~DirectionsForPoints()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // After an explicit release, the finalizer is suppressed so collection doesn't repeat
            // the work.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag isn't consulted, so the Dispose path and the finalizer path release
        /// the stored records in exactly the same way.
        /// </summary>
        public void Dispose(bool disposing)
        {
            ClearStoredGbas();
        }

        public void ClearStoredGbas()
        {
            // Each record goes to the native cleanup in list order. The list is emptied
            // afterwards, so a second call, for example Dispose after an explicit clear, releases
            // nothing twice.
            for (var i = 0; i < _gbasToCleanUp.Count; i++)
            {
                // A List element can't be passed by ref in C#, so the record is first copied into
                // a local for the interop call.
                var gba = _gbasToCleanUp[i];
                GBInterop.GeoBase_ReverseGeoCoder_Cleanup(ref gba);
            }

            _gbasToCleanUp.Clear();
        }

        /// <summary>
        /// Reports whether travel can pass from sl1 into sl2 through one shared endpoint, and
        /// returns that endpoint. The four cases cover each pairing of ends. As these checks read
        /// DIR_TRAVEL, 'F' allows travel only from FirstPoint toward LastPoint and 'T' only the
        /// reverse. So sl1 must allow arriving at the shared point and sl2 must allow leaving it.
        /// Pairs whose other ends also coincide are rejected, which excludes two links joining the
        /// same two points.
        /// </summary>
        private static bool Touching(StreetLink sl1, StreetLink sl2, out LatLon intersection)
        {
            if (sl1.FirstPoint == sl2.FirstPoint && sl1.LastPoint != sl2.LastPoint &&
                sl1.Flags.DIR_TRAVEL != 'F' && sl2.Flags.DIR_TRAVEL != 'T')
            {
                intersection = sl1.FirstPoint;
                return true;
            }

            if (sl1.FirstPoint == sl2.LastPoint && sl1.LastPoint != sl2.FirstPoint &&
                sl1.Flags.DIR_TRAVEL != 'F' && sl2.Flags.DIR_TRAVEL != 'F')
            {
                intersection = sl1.FirstPoint;
                return true;
            }

            if (sl1.LastPoint == sl2.FirstPoint && sl1.FirstPoint != sl2.LastPoint &&
                sl1.Flags.DIR_TRAVEL != 'T' && sl2.Flags.DIR_TRAVEL != 'T')
            {
                intersection = sl1.LastPoint;
                return true;
            }

            if (sl1.LastPoint == sl2.LastPoint && sl1.FirstPoint != sl2.FirstPoint &&
                sl1.Flags.DIR_TRAVEL != 'T' && sl2.Flags.DIR_TRAVEL != 'F')
            {
                intersection = sl1.LastPoint;
                return true;
            }

            intersection = LatLon.Empty;
            return false;
        }

        /// <summary>
        /// Moves the location until no intersection is registered there, alternating one-unit steps
        /// in _y and _x for at most 100 tries. Trace: the first occupied check leaves i at 99
        /// (odd), so _y rises first, then _x on 98, and so on. After the last try the position is
        /// returned even if it is still occupied.
        /// </summary>
        private LatLon GetLocationForNewVirtualInter(IRouting routing, LatLon location)
        {
            var i = 100;
            while (i-- > 0 && routing.QueryIntersection(location) != null)
            {
                if (i % 2 == 0)
                    location._x++;
                else
                    location._y++;
            }
            return location;
        }

        /// <summary>
        /// Moves an appearance that was reached off the street onto sLink and rewires the network
        /// around it. Its incoming link is re-ended, and its outgoing links re-started, at the new
        /// spot. The result is a new appearance with the same predecessor. The input comes back
        /// unchanged when it has no predecessor or incoming link, is a real intersection, or sits
        /// on an unsnappable location.
        /// </summary>
        private IntersectionAppearance OffstreetRecovery(IRouting routing, IntersectionAppearance interApp,
            Set<LatLon> unsnappable, StreetLink sLink, double snapThresholdRadians)
        {
            if (interApp.Route == null || interApp.RouteTo == null || interApp.isRealIntersection() ||
                unsnappable.Contains(interApp.Location))
            {
                return interApp;
            }

            var snapToVertex = false;
            var segmentNo = 0;
            // Only the index of the nearest segment is used from this call; the point is then
            // projected onto that segment.
            MathUtil.Distance(sLink.Points, out segmentNo, interApp.Location);
            var location = MathUtil.ClosestPoint(interApp.Location, sLink.Points[segmentNo], sLink.Points[segmentNo + 1]);

            // Near the start of the link, the projection snaps onto FirstPoint when it is nearer
            // to it than to the second vertex and within the threshold. For example, 4 m from
            // FirstPoint, 30 m from the second vertex and a 10 m threshold snaps.
            if (segmentNo == 0)
            {
                var distToFirst = sLink.Points[0].DistanceTo(location, DistanceUnit.RADIANS);
                var distToSecond = sLink.Points[1].DistanceTo(location, DistanceUnit.RADIANS);

                if (distToFirst < distToSecond && distToFirst <= snapThresholdRadians)
                {
                    location = sLink.FirstPoint;
                    snapToVertex = true;
                }
            }
            // This check is not an else. On a two-point link, segment 0 is also the last segment,
            // so both checks run. After a snap to FirstPoint this one fails, because the distance
            // to Points[0] is then zero.
            if (segmentNo == sLink.Points.Length - 2)
            {
                var distToLast = sLink.Points[sLink.Points.Length - 1].DistanceTo(location, DistanceUnit.RADIANS);
                var distToBeforeLast = sLink.Points[sLink.Points.Length - 2].DistanceTo(location, DistanceUnit.RADIANS);

                if (distToLast < distToBeforeLast && distToLast <= snapThresholdRadians)
                {
                    location = sLink.LastPoint;
                    snapToVertex = true;
                }
            }
            // The underlying links, the incoming link, the intersection and the network are
            // captured before anything changes, so they can be re-added at the new location.
            var oldLinks = interApp.UnderlyingIntersectionLinks;
            var oldOutgoing = interApp.RouteTo;
            var oldInter = interApp.Inter;
            var network = interApp.RoutingNetwork;

            // The link count is read before the incoming link is removed, and read again
            // afterwards to decide whether the old intersection itself is cleared from the
            // network.
            if (oldInter.NumLinks <= 1)
            {
                network.ClearOutgoingLinksFrom(interApp.Location);
            }
            network.RemoveLink(oldOutgoing);
            if (oldInter.NumLinks == 0)
            {
                network.ClearIntersectionAt(interApp.Location);
            }

            // An intersection already at the new spot is reused when the point snapped to a vertex
            // or when that intersection is virtual. Otherwise the old intersection object is moved
            // to the spot and registered there. It is first nudged aside if a real intersection
            // occupies the spot without a vertex snap.
            var intersectionAtLocation = routing.QueryIntersection(location);
            if (intersectionAtLocation != null && (snapToVertex || !intersectionAtLocation.isRealIntersection))
            {
                oldInter = intersectionAtLocation;
            }
            else
            {
                if (intersectionAtLocation != null)
                {
                    location = GetLocationForNewVirtualInter(routing, location);
                }
                oldInter.Location = location;
                network.IncludeIntersection(oldInter);
            }

            // The incoming link keeps its start and now ends at the new location. Each former
            // outgoing link now starts there and keeps its end.
            network.AddLink(oldOutgoing, oldOutgoing.Start, location);
            foreach (var link in oldLinks)
            {
                network.AddLink(link, location, link.End);
            }
            // The new appearance keeps the old predecessor and unmanaged route pointer, so the
            // chain stays linked when the caller stores it in place of the old one.
            var newappearance = IntersectionAppearance.ConstructIntersectionAppearance(location, oldInter,
                interApp.routing);
            newappearance.Route = interApp.Route;
            newappearance.unmanaged_route = interApp.unmanaged_route;
            return newappearance;
        }

        /// <summary>
        /// Reverse geocodes the location through the native geocoder, builds a virtual intersection
        /// from the result and registers it in the routing network. It counts as real only when the
        /// location equals an endpoint of the street link that the geocoder matched.
        /// </summary>
        private VirtualIntersection CreateVirtualIntersectionAt(IRouting routing, LatLon location)
        {
            var gba = new GBMarshalHelper.gb_address();
            var gei = new GBMarshalHelper.geocode_extra_info();

            GBMarshalHelper.WithArgsAsInteropArgs(new ReverseGeoCodeArgs(location),
                newArgs => GBInterop.GeoBase_ReverseGeoCoder_RgcFull(ref gba, ref gei, ref newArgs));

            // The record is stored right after the native call, so ClearStoredGbas releases it
            // even if a later step here throws.
            _gbasToCleanUp.Add(gba);

            // The street is looked up by the record's offset, and the link by the link number in
            // the extra info.
            var street = GBMarshalHelper.QueryStreet(gba.offset);
            var streetLink = street.Links[(int) gei.link_no];

            var result = new VirtualIntersection
            {
                isRealIntersection = streetLink.FirstPoint == location || streetLink.LastPoint == location,
                Location = location,
                routing = routing,
                LinksInited = true
            };
            // The same native record is also passed to SetInfo and to a new AddressEx for the
            // intersection.
            result.SetInfo(gba, gei);
            result._gcAddress = new AddressEx(gba);

            routing.RoutingNetwork.IncludeIntersection(result);
            return result;
        }

        /// <summary>
        /// Picks the link nearest priority1 and breaks exact ties by nearness to priority2. Two-way
        /// ('B') links always take part. One-way links take part only when whether they run from
        /// priority1's projection toward priority2's matches dirIs1To2. Returns null when the array
        /// is empty or no link qualifies.
        /// </summary>
        private static StreetLink GetStreetLinkClosestByPriority(StreetLink[] streetLinks, LatLon priority1,
            LatLon priority2, bool dirIs1To2)
        {
            StreetLink result = null;
            var dist1 = double.MaxValue;
            var dist2 = double.MaxValue;
            foreach (var link in streetLinks)
            {
                int justDiscard;
                var newDist1 = MathUtil.Distance(link.Points, out justDiscard, priority1);
                var newDist2 = MathUtil.Distance(link.Points, out justDiscard, priority2);
                if (link.Flags.DIR_TRAVEL != 'B')
                {
                    int segNo1;
                    int segNo2;
                    MathUtil.Distance(link.Points, out segNo1, priority1);
                    MathUtil.Distance(link.Points, out segNo2, priority2);

                    var loc1 = MathUtil.ClosestPoint(priority1, link.Points[segNo1], link.Points[segNo1 + 1]);
                    var loc2 = MathUtil.ClosestPoint(priority2, link.Points[segNo2], link.Points[segNo2 + 1]);
                    bool linkIsFromFirstToLast;

                    // Order along the link comes from the segment indices: priority1 on an earlier
                    // segment than priority2 means the path runs first-to-last.
                    if (segNo1 < segNo2)
                    {
                        linkIsFromFirstToLast = true;
                    }
                    else if (segNo2 < segNo1)
                    {
                        linkIsFromFirstToLast = false;
                    }
                    else
                    {
                        // On a shared segment, the projection nearer the segment's start vertex
                        // comes first. For example, loc1 2 m and loc2 8 m from that vertex gives
                        // first-to-last.
                        linkIsFromFirstToLast = link.Points[segNo1].DistanceTo(loc1, DistanceUnit.RADIANS) <
                                                link.Points[segNo2].DistanceTo(loc2, DistanceUnit.RADIANS);
                    }
                    // 'F' counts as running priority1 to priority2 only when that order is
                    // first-to-last, and 'T' only when it is the reverse. Any other flag on a
                    // non-'B' link gives false.
                    var linkDirIs1To2 = (linkIsFromFirstToLast && link.Flags.DIR_TRAVEL == 'F') ||
                                        (!linkIsFromFirstToLast && link.Flags.DIR_TRAVEL == 'T');
                    if (dirIs1To2 != linkDirIs1To2)
                    {
                        continue;
                    }
                }
                // A strictly nearer link wins. On an exact tie for priority1, only dist2 needs
                // updating because dist1 is already equal.
                if (newDist1 < dist1)
                {
                    result = link;
                    dist1 = newDist1;
                    dist2 = newDist2;
                }
                else if (newDist1 == dist1 && newDist2 < dist2)
                {
                    result = link;
                    dist2 = newDist2;
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the link that best carries the step from prev to target. Each link is scored by
        /// its distance to both points plus a heading penalty, and the best link for each point
        /// alone is also tracked. When those two single bests differ, fit better together than any
        /// one link, and touch near the step, the step is split: target moves to their shared point
        /// and splitStreetOverride is set. The result can be null when nothing scores under the
        /// bound and no split applies.
        /// </summary>
        private static StreetLink GetClosestStreetLink(StreetLink[] streetLinks, ref LatLon target, Set<LatLon> unsnappable,
            LatLon prev, LatLon prevInter, out bool splitStreetOverride, out double splitRadianThreshold)
        {
            splitStreetOverride = false;

            StreetLink orthogonal = null;
            StreetLink orthogonalNoOffset = null;
            StreetLink orthogonalNoOffsetNoUnsnappable = null;
            var headingFromPrev = MathUtil.GetHeading(prev, target);
            // The bound on a link's total score is 70% of the step length, capped at 50 m; a 20 m
            // step gives 14 m and a 100 m step gives 50 m. The epsilon only changes the bound when
            // prev equals target, making it non-zero.
            var result = Math.Min(target.DistanceTo(prev, DistanceUnit.RADIANS) * .7, _tenMetersInRadians*5) + double.Epsilon;
            // The heading-penalty weight grows with step length and is full from 15 m; a 6 m step
            // gives 0.4.
            var mul = Math.Min(1, target.DistanceTo(prev, DistanceUnit.METERS)/15);
            // The single-point bests start at the same bound, so a link becomes a single best only
            // if it lies that close to its point.
            var distfromNoOffset = result;
            var distFromNoOffsetDist1 = double.MaxValue;
            var distfromOrth = result;
            var distFromOrthDist2 = double.MaxValue;

            foreach (var link in streetLinks)
            {
                int segNo2;
                int segNo1;
                var newDist2 = MathUtil.Distance(link.Points, out segNo2, target);
                var newDist1 = MathUtil.Distance(link.Points, out segNo1, prev);
                var sumDist = newDist2 + newDist1;

                var loc1 = MathUtil.ClosestPoint(prev, link.Points[segNo1], link.Points[segNo1 + 1]);
                var loc2 = MathUtil.ClosestPoint(target, link.Points[segNo2], link.Points[segNo2 + 1]);

                // One-way links whose permitted direction runs against the step from prev to
                // target are skipped. Order along the link is read the same way as in
                // GetStreetLinkClosestByPriority.
                if (link.Flags.DIR_TRAVEL != 'B')
                {
                    bool linkIsFromFirstToLast;
                    if (segNo1 < segNo2)
                    {
                        linkIsFromFirstToLast = true;
                    }
                    else if (segNo2 < segNo1)
                    {
                        linkIsFromFirstToLast = false;
                    }
                    else
                    {
                        linkIsFromFirstToLast = link.Points[segNo1].DistanceTo(loc1, DistanceUnit.RADIANS) <
                                                link.Points[segNo2].DistanceTo(loc2, DistanceUnit.RADIANS);
                    }
                    if ((linkIsFromFirstToLast && link.Flags.DIR_TRAVEL != 'F') ||
                        (!linkIsFromFirstToLast && link.Flags.DIR_TRAVEL != 'T'))
                    {
                        continue;
                    }
                }

                // The penalty compares the step's heading with the heading between the link
                // projections, treating the difference times mul as meters. A difference of 30
                // with mul 1 adds the radian equivalent of 30 m, half to each point's distance.
                var heading = MathUtil.GetHeading(loc1, loc2);
                var changeInHeading = Math.Abs(MathUtil.HeadingDiff(headingFromPrev, heading));
                var penalty = MathUtil.ConvertUnits(changeInHeading * mul, DistanceUnit.METERS,
                    DistanceUnit.RADIANS);
                newDist2 += penalty / 2;
                newDist1 += penalty / 2;
                sumDist += penalty;

                // orthogonal keeps the lowest combined score. The next two checks keep the link
                // closest to target and the link closest to prev, each breaking exact ties by the
                // other distance.
                if (sumDist < result)
                {
                    orthogonal = link;
                    result = sumDist;
                }
                if (newDist2 < distfromOrth || (newDist2 == distfromOrth && newDist1 < distFromOrthDist2))
                {
                    orthogonalNoOffsetNoUnsnappable = link;
                    distfromOrth = newDist2;
                    distFromOrthDist2 = newDist1;
                }
                if (newDist1 < distfromNoOffset || (newDist1 == distfromNoOffset && newDist2 < distFromNoOffsetDist1))
                {
                    orthogonalNoOffset = link;
                    distfromNoOffset = newDist1;
                    distFromNoOffsetDist1 = newDist2;
                }
            }

            if (orthogonalNoOffset != null && orthogonalNoOffsetNoUnsnappable != null &&
                //Check these two streets are actually different, as well as not closer together (since all tiebreakers arent present when depening on adding the distances.
                orthogonalNoOffset != orthogonalNoOffsetNoUnsnappable &&
                distfromOrth + distfromNoOffset < result)
            {
                LatLon intersection;
                // The split needs a shared endpoint through which travel passes from the prev-side
                // link into the target-side link. It also needs target to be snappable, and that
                // endpoint to lie off the prev-target line by less than the step's length.
                if (Touching(orthogonalNoOffset, orthogonalNoOffsetNoUnsnappable, out intersection) &&
                    !unsnappable.Contains(target))
                {
                    var offDist = MathUtil.DistanceFromPointToLine(intersection, prev, target, DistanceUnit.RADIANS);
                    var dist = prev.DistanceTo(target, DistanceUnit.RADIANS);
                    if (offDist < dist)
                    {
                        // When the shared point is where the previous appearance already stands,
                        // no split is made and the target's own link is used.
                        if (intersection == prevInter)
                        {
                            orthogonal = orthogonalNoOffsetNoUnsnappable;
                        }
                        else
                        {
                            splitStreetOverride = true;
                            orthogonal = orthogonalNoOffset;
                            target = intersection;
                        }
                    }
                }
            }

            // Used later for snapping to link ends. For example, best distances of 3 m to target
            // and 4 m to prev give 7 m, which is raised to the 10 m minimum; if no single best was
            // found, the sum comes from the bound values.
            splitRadianThreshold = Math.Max(distfromOrth + distfromNoOffset, _tenMetersInRadians);

            return orthogonal;
        }

        /// <summary>
        /// Drops points less than 1 m from the previous kept point, except points protected around
        /// stops. Each stop location, and every point on its approach and departure paths, goes
        /// into the caller's unsnappable set. The points directly before and after each occurrence
        /// of a stop location are also kept.
        /// </summary>
        private void RemoveExcessPoints(List<LatLon> points, RouteStopFull[] stops, Set<LatLon> unsnappable)
        {
            var doNotRemove = new Set<LatLon>();

            foreach (var stop in stops)
            {
                var idx = points.IndexOf(stop.theStop.Location);
                while (idx != -1)
                {
                    if (idx > 0)
                    {
                        doNotRemove.Add(points[idx - 1]);
                    }
                    unsnappable.Add(points[idx]);
                    if (idx < points.Count - 1)
                    {
                        doNotRemove.Add(points[idx + 1]);
                    }
                    idx = points.IndexOf(stop.theStop.Location, idx + 1);
                }
                foreach (var path in stop.theStop.Approaches.Concat(stop.theStop.Departures))
                {
                    foreach (var pathPoint in path.Points)
                    {
                        unsnappable.Add(pathPoint.Point);
                    }
                }
            }

            // idx stays put after a removal, so the next point is compared with the last kept one.
            // For example, with A, then B 0.5 m after A, then C 1.2 m from A, B is removed, and C
            // is then checked against A and stays.
            for (var idx = 1; idx < points.Count;)
            {
                if (points[idx - 1].DistanceTo(points[idx], DistanceUnit.METERS) < 1 &&
                    !unsnappable.Contains(points[idx]) && !doNotRemove.Contains(points[idx]))
                {
                    points.RemoveAt(idx);
                }
                else
                {
                    idx++;
                }
            }
        }

        /// <summary>
        /// Builds, cleans and costs one appearance chain per pair of consecutive stops, and passes
        /// each chain to getDirectionsExImpl. ptIdx runs through one copy of the directions points
        /// across all legs. Each leg's cost starts from the previous leg's final cost. A leg's
        /// point walk ends at the first point equal to the next stop's location.
        /// </summary>
        internal void BuildIntersectionAppearances(IRouting routing, Directions directions, bool lookupViolations,
            RouteStopFull[] stops, CancellationToken cancelToken, GetDirectionsExImpl getDirectionsExImpl)
        {
            var legToLegViolationsUntyped = new List<List<ConstraintLinks>>();
            // The violation arrays start empty and are replaced after the last leg.
            directions.legToLegViolations = new ConstraintLinks[0][];
            directions.m_Violations = new ConstraintLinks[0];
            directions.m_allViolations = new ConstraintLinks[0];
            directions._discardedAPs = new Directions.StopIdxAndDiscardedAccessPathIdxs[0];
            // The points are copied, so the removals below leave directions.Points as it was.
            var points = new List<LatLon>(directions.Points);
            var initialCost = new LinkCost(0,0,0);
            var unsnappable = new Set<LatLon>();

            RemoveExcessPoints(points, stops, unsnappable);

            // 10 m is the reach for reusing the last intersection's links and for taking a
            // following point onto the same link. Five times it is the reverse-geocode search
            // radius.
            const double threshold = 10d;
            var thresholdInRadians = MathUtil.ConvertUnits(threshold, DistanceUnit.METERS, DistanceUnit.RADIANS);
            var ptIdx = 0;

            for (var connectionNo = 1; connectionNo < stops.Length; connectionNo++)
            {
                var route = new List<IntersectionAppearance>();
                // Each leg begins at the previous stop. A stop with no intersection yet gets a
                // stop intersection registered for it.
                var stopInter = routing.QueryIntersection(stops[connectionNo - 1].theStop.Location);
                if (stopInter == null)
                {
                    var stopUnmanagedInter = new IntersectionUnmanaged
                    {
                        isEndPoint = 1,
                        location = stops[connectionNo - 1].theStop.Location,
                        type = IntersectionClass.StopIntersection,
                        isRealIntersection = 0,
                        isWaypoint = 0,
                    };
                    stopInter = routing.RoutingNetwork.AddIntersection(routing, stopUnmanagedInter);
                }
                route.Add(IntersectionAppearance.ConstructIntersectionAppearance(
                    stops[connectionNo - 1].theStop.Location, stopInter,
                    routing));
                if (route.Count > 1)
                {
                    route[route.Count - 1].Route = route[route.Count - 2];
                    route[route.Count - 1].unmanaged_route = new IntPtr(int.MaxValue);
                    if (route[route.Count - 2].Inter.LinkTo(stopInter) == null)
                    {
                        var streetLink = GeoCoder.ReverseGeoCodeFull(stops[connectionNo - 1].theStop.Location).StreetLink;
                        routing.RoutingNetwork.AddLink(
                            new Intersection.Link
                            {
                                flags = streetLink.Flags,
                                LinkId = 1,
                                LinkNo = Convert.ToUInt16(streetLink.linkno),
                                Street = streetLink.Street.FeatureInfo
                            }, route[route.Count - 2].Location, stops[connectionNo - 1].theStop.Location);
                    }
                }

                // Only the first leg skips index 0. Later legs already start one past the previous
                // stop's point because of the increment at the end of each leg, so points[ptIdx -
                // 1] serves as prev.
                if (connectionNo == 1)
                    ptIdx++;
                // Cancellation only ends this walk; the leg is still closed off at its end stop,
                // costed and delivered below.
                while (ptIdx < points.Count && points[ptIdx] != stops[connectionNo].theStop.Location &&
                       !cancelToken.IsCancellationRequested)
                {
                    var next = points[ptIdx];
                    var prev = points[ptIdx - 1];
                    // True when the last appearance has no incoming link or arrived off the
                    // street. It widens the link search and triggers OffstreetRecovery of that
                    // appearance once a street is found.
                    var priorIsOffst = route[route.Count - 1].RouteTo == null ||
                                       route[route.Count - 1].RouteTo.IsOffStreet;
                    var realStreets = new List<StreetLink>();
                    var distToPrevInter = route[route.Count - 1].Location.DistanceTo(prev, DistanceUnit.RADIANS);
                    // When the last appearance is a real intersection within 10 m of prev, its own
                    // on-street links are tried first as candidates.
                    if (route[route.Count - 1].Inter != null && route[route.Count - 1].Inter.isRealIntersection &&
                        distToPrevInter < thresholdInRadians)
                    {
                        foreach (var link in route[route.Count - 1].UnderlyingIntersectionLinks)
                        {
                            if (!link.IsOffStreet)
                            {
                                realStreets.Add(GBMarshalHelper.QueryStreet(link.Street).Links[link.LinkNo]);
                            }
                        }
                    }

                    var splitStreetOverride = false;
                    var splitRadianThreshold = 0d;
                    StreetLink streetly = null;
                    StreetLink[] links = null;
                    if (realStreets.Count > 0)
                    {
                        links = realStreets.ToArray();
                        streetly = GetClosestStreetLink(links, ref next, unsnappable, prev,
                            route[route.Count - 1].Location, out splitStreetOverride, out splitRadianThreshold);
                    }

                    // Otherwise, or when none of those fit, links are queried in a box around
                    // next, prev and the last appearance. After an off-street step the box gets
                    // five times the margin.
                    if (streetly == null)
                    {
                        var bb = new BoundingBox(next, prev, route[route.Count - 1].Location);
                        if (priorIsOffst)
                        {
                            bb.Inflate(.0005);
                        }
                        else
                        {
                            bb.Inflate(.0001);
                        }
                        links = DataQuery.QueryLinks(bb, cancelToken);
                        streetly = GetClosestStreetLink(links, ref next, unsnappable, prev,
                            route[route.Count - 1].Location, out splitStreetOverride, out splitRadianThreshold);
                    }

                    // A link with fewer than two points can't be projected on, so it goes to the
                    // off-street branch below.
                    if (streetly != null && streetly.Points.Length >= 2)
                    {
                        var overrideIsFirstOrLast = false;
                        Intersection inter;

                        // Unless the step was split at a shared point, following points are
                        // absorbed onto this link while they stay near it. The absorbing stops at
                        // an unsnappable point or at the end of the list.
                        if (!splitStreetOverride)
                        {
                            while (ptIdx + 1 < points.Count && !unsnappable.Contains(next))
                            {
                                int segmentNo;
                                MathUtil.Distance(streetly.Points, out segmentNo, next);

                                // Vertex snapping is skipped when the following point is the leg's
                                // end stop.
                                if (points[ptIdx + 1] != stops[connectionNo].theStop.Location)
                                {
                                    // This uses the same end-snap rule as OffstreetRecovery, but
                                    // with the threshold returned by GetClosestStreetLink. A snap
                                    // ends the absorbing.
                                    if (segmentNo == 0)
                                    {
                                        var distToFirst = streetly.Points[0].DistanceTo(next, DistanceUnit.RADIANS);
                                        var distToSecond = streetly.Points[1].DistanceTo(next, DistanceUnit.RADIANS);

                                        if (distToFirst < distToSecond && distToFirst <= splitRadianThreshold)
                                        {
                                            next = streetly.FirstPoint;
                                            overrideIsFirstOrLast = true;
                                            break;
                                        }
                                    }
                                    if (segmentNo == streetly.Points.Length - 2)
                                    {
                                        var distToLast =
                                            streetly.Points[streetly.Points.Length - 1].DistanceTo(
                                                next, DistanceUnit.RADIANS);
                                        var distToBeforeLast = 
                                            streetly.Points[streetly.Points.Length - 2].DistanceTo(
                                                next, DistanceUnit.RADIANS);

                                        if (distToLast < distToBeforeLast && distToLast <= splitRadianThreshold)
                                        {
                                            next = streetly.LastPoint;
                                            overrideIsFirstOrLast = true;
                                            break;
                                        }
                                    }
                                }

                                // next is projected onto its nearest segment. A following point
                                // within 10 m of the link replaces it and is consumed, and the
                                // loop repeats with that point.
                                next = MathUtil.ClosestPoint(next, streetly.Points[segmentNo],
                                    streetly.Points[segmentNo + 1]);
                                var nextNext = points[ptIdx + 1];
                                if (nextNext != stops[connectionNo].theStop.Location)
                                {
                                    int justDiscard;
                                    if (MathUtil.Distance(streetly.Points, out justDiscard, nextNext) < thresholdInRadians)
                                    {
                                        next = nextNext;
                                        ptIdx++;
                                    }
                                    else
                                    {
                                        // A farther following point is reverse geocoded within 50
                                        // m, converted to degrees. If it lies on the same link it
                                        // is consumed; on a touching link, next moves to the
                                        // shared endpoint. Any other result, including no match,
                                        // ends the absorbing.
                                        var gc =
                                            GeoCoder.ReverseGeoCodeFull(
                                                new ReverseGeoCodeArgs(nextNext)
                                                {
                                                    MaxDistance =
                                                        MathUtil.ConvertUnits(thresholdInRadians*5,
                                                            DistanceUnit.RADIANS, DistanceUnit.DEGREES)
                                                });
                                        if (gc == null)
                                        {
                                            break;
                                        }
                                        if (gc.StreetLink.Equals(streetly))
                                        {
                                            next = nextNext;
                                            ptIdx++;
                                        }
                                        else if (Touching(streetly, gc.StreetLink, out nextNext))
                                        {
                                            next = nextNext;
                                            break;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                        // After an end snap, the walk skips points nearer to the snapped vertex
                        // than the point at ptIdx was when this loop started, without passing the
                        // end stop.
                        if (overrideIsFirstOrLast)
                        {
                            double nextDist = points[ptIdx].DistanceTo(next, DistanceUnit.RADIANS);
                            while (ptIdx + 1 < points.Count && points[ptIdx + 1].DistanceTo(next, DistanceUnit.RADIANS) < nextDist && points[ptIdx + 1] != stops[connectionNo].theStop.Location)
                            {
                                ptIdx++;
                            }
                        }
                        // A next that lands where the last appearance already is gets skipped. A
                        // match that ignores Z only counts when streetly's first and last points
                        // differ ignoring Z.
                        if (points[ptIdx + 1] != stops[connectionNo].theStop.Location &&
                            (next == route[route.Count - 1].Location ||
                             next.EqualsNoZ(route[route.Count - 1].Location) &&
                             !streetly.FirstPoint.EqualsNoZ(streetly.LastPoint)))
                        {
                            ptIdx++;
                            continue;
                        }
                        // The appearance's intersection is the one already registered at next, or
                        // else a new virtual one.
                        inter = routing.QueryIntersection(next);
                        if (inter == null)
                        {
                            inter = CreateVirtualIntersectionAt(routing, next);
                        }
                        if (route.Count > 2 && route[route.Count - 3] is StopIntersectionAppearance)
                        {
                            //Dont let the first appearance of a route be offstreeted.
                            splitRadianThreshold = 0;
                        }
                        // When no link yet joins the last intersection to this one, one is added
                        // along streetly. First, if either end is a real intersection away from
                        // streetly's endpoints, the step is split in two through an intermediate
                        // point.
                        if (route[route.Count - 1].Inter.LinkTo(inter) == null)
                        {
                            var oldLocation = route[route.Count - 1].Location;
                            var pInterReal = route[route.Count - 1].Inter.isRealIntersection &&
                                             route[route.Count - 1].Location != streetly.FirstPoint &&
                                             route[route.Count - 1].Location != streetly.LastPoint;
                            var nInterReal = inter.isRealIntersection && inter.Location != streetly.FirstPoint &&
                                             inter.Location != streetly.LastPoint;
                            // streetly becomes a candidate leaving oldLocation toward next, and
                            // prevStreet one arriving at next from oldLocation. Both are chosen
                            // from the same candidate links.
                            if (pInterReal || nInterReal)
                            {
                                var prevStreet = streetly;
                                if (pInterReal)
                                {
                                    streetly = GetStreetLinkClosestByPriority(links, oldLocation, next, true);
                                }
                                if (nInterReal)
                                {
                                    prevStreet = GetStreetLinkClosestByPriority(links, next, oldLocation, false);
                                }

                                // Each picks the endpoint farther from its reference location. For
                                // example, streetly's FirstPoint 5 m and LastPoint 80 m from
                                // oldLocation gives LastPoint.
                                var currentStreetCloserPoint =
                                    streetly.FirstPoint.DistanceTo(oldLocation, DistanceUnit.METERS) >
                                    streetly.LastPoint.DistanceTo(oldLocation, DistanceUnit.METERS)
                                        ? streetly.FirstPoint
                                        : streetly.LastPoint;
                                var nextStreetCloserPoint =
                                    prevStreet.FirstPoint.DistanceTo(next, DistanceUnit.METERS) >
                                    prevStreet.LastPoint.DistanceTo(next, DistanceUnit.METERS)
                                        ? prevStreet.FirstPoint
                                        : prevStreet.LastPoint;

                                //Sometimes the new intersection is off the direct line (as you'd need to be in the middle of the road)
                                //For this we move it closer slightly but enough that its not misleading to compare locations
                                var intersectionOfCloserPoints =
                                    MathUtil.MoveAhead(currentStreetCloserPoint,
                                        MathUtil.GetHeading(currentStreetCloserPoint, nextStreetCloserPoint),
                                        currentStreetCloserPoint.DistanceTo(nextStreetCloserPoint, DistanceUnit.METERS)/2,
                                        DistanceUnit.METERS);

                                var closeStreetPointClosestToRealWayPointClosestToOther =
                                    MathUtil.DistanceFromPointToLine(intersectionOfCloserPoints, oldLocation, next,
                                        DistanceUnit.METERS);
                                var inter1ToInter2Dist = oldLocation.DistanceTo(next, DistanceUnit.METERS);

                                var normalHeading = MathUtil.GetHeading(oldLocation, next);
                                var closestToCurrentHeading = MathUtil.GetHeading(oldLocation,
                                    intersectionOfCloserPoints);
                                var closestTiMineHeading = MathUtil.GetHeading(intersectionOfCloserPoints, next);

                                var diff1 = Math.Abs(MathUtil.HeadingDiff(normalHeading, closestToCurrentHeading));
                                var diff2 = Math.Abs(MathUtil.HeadingDiff(normalHeading, closestTiMineHeading));
                                var diffs = diff1 + diff2;

                                // The endpoint midpoint is replaced by the plain midpoint of
                                // oldLocation and next in two cases. One is when it lies farther
                                // from that line than the line is long. The other is when the two
                                // legs through it turn away from the direct heading by more than
                                // 100 combined.
                                if (closeStreetPointClosestToRealWayPointClosestToOther > inter1ToInter2Dist || diffs > 100)
                                {
                                    intersectionOfCloserPoints = MathUtil.MoveAhead(oldLocation,
                                        MathUtil.GetHeading(oldLocation, next),
                                        oldLocation.DistanceTo(next, DistanceUnit.METERS)/2,
                                        DistanceUnit.METERS);
                                }

                                var intersectionIntermediate = routing.QueryIntersection(intersectionOfCloserPoints);

                                if (intersectionIntermediate == null)
                                {
                                    intersectionIntermediate = CreateVirtualIntersectionAt(routing,
                                        intersectionOfCloserPoints);
                                }

                                // streetly carries oldLocation to the intermediate point. After
                                // the swap below, the link added next uses prevStreet from there
                                // to next.
                                routing.RoutingNetwork.AddLink(
                                    new Intersection.Link
                                    {
                                        flags = streetly.Flags,
                                        LinkId = streetly.LinkId,
                                        LinkNo = Convert.ToUInt16(streetly.linkno),
                                        Street = streetly.Street.FeatureInfo
                                    }, oldLocation, intersectionOfCloserPoints);

                                route.Add(
                                    IntersectionAppearance.ConstructIntersectionAppearance(
                                        intersectionOfCloserPoints,
                                        intersectionIntermediate,
                                        routing));
                                // Because splitRadianThreshold is zeroed when a stop lies two
                                // appearances back, OffstreetRecovery then only snaps to a vertex
                                // when the projection lies exactly on it.
                                if (priorIsOffst)
                                {
                                    route[route.Count - 2] = OffstreetRecovery(routing,
                                        route[route.Count - 2], unsnappable, streetly, splitRadianThreshold);
                                }
                                // The previous appearance is now followed by an on-street step, so
                                // it isn't recovered a second time after next is added.
                                priorIsOffst = false;
                                route[route.Count - 1].Route = route[route.Count - 2];
                                route[route.Count - 1].unmanaged_route = new IntPtr(int.MaxValue);
                                streetly = prevStreet;
                            }
                            routing.RoutingNetwork.AddLink(
                                new Intersection.Link
                                {
                                    flags = streetly.Flags,
                                    LinkId = streetly.LinkId,
                                    LinkNo = Convert.ToUInt16(streetly.linkno),
                                    Street = streetly.Street.FeatureInfo
                                }, route[route.Count - 1].Location, next);
                        }
                        route.Add(IntersectionAppearance.ConstructIntersectionAppearance(next, inter, routing));
                        if (priorIsOffst)
                        {
                            route[route.Count - 2] = OffstreetRecovery(routing,
                                route[route.Count - 2], unsnappable, streetly, splitRadianThreshold);
                        }
                        // Every new appearance points back to its predecessor, and unmanaged_route
                        // gets the int.MaxValue pointer that is set wherever appearances are
                        // linked here.
                        route[route.Count - 1].Route = route[route.Count - 2];
                        route[route.Count - 1].unmanaged_route = new IntPtr(int.MaxValue);
                    }
                    else
                    {
                        // When no link fits and the last appearance is real, next is skipped if it
                        // is closer to that appearance than prev was.
                        if (route[route.Count - 1].isRealIntersection())
                        {
                            var distPrev = route[route.Count - 1].Location.DistanceTo(next, DistanceUnit.RADIANS);
                            if (distToPrevInter > distPrev)
                            {
                                ptIdx++;
                                continue;
                            }
                        }

                        var inter2 = routing.QueryIntersection(next);
                        if (inter2 == null)
                        {
                            inter2 = CreateVirtualIntersectionAt(routing, next);
                        }

                        //Bad but probably un-avoidable situation where we route off the street network
                        if (route[route.Count - 1].Inter.LinkTo(inter2) == null)
                        {
                            // The link for this off-street step is taken from the candidates when
                            // leaving a real intersection, or else from reverse geocoding next.
                            // With neither, building stops with NotSupportedException.
                            if (route[route.Count - 1].Inter.isRealIntersection)
                            {
                                streetly = GetStreetLinkClosestByPriority(links, route[route.Count - 1].Location, next,
                                    true);
                            }
                            else
                            {
                                streetly = GeoCoder.ReverseGeoCodeFull(next).StreetLink;
                            }

                            if (streetly != null)
                            {
                                routing.RoutingNetwork.AddLink(
                                    new Intersection.Link
                                    {
                                        flags = streetly.Flags,
                                        LinkId = 1,
                                        LinkNo = Convert.ToUInt16(streetly.linkno),
                                        Street = streetly.Street.FeatureInfo
                                    }, route[route.Count - 1].Location, next);
                            }
                            else
                            {
                                throw new NotSupportedException("Trying to route too far away from known streets.");
                            }
                        }

                        route.Add(IntersectionAppearance.ConstructIntersectionAppearance(next, inter2, routing));
                        route[route.Count - 1].Route = route[route.Count - 2];
                        route[route.Count - 1].unmanaged_route = new IntPtr(int.MaxValue);
                    }
                    ptIdx++;
                }
                // Each leg ends at its next stop, even after cancellation. The stop's intersection
                // is created if missing, and linked from the last appearance using the street link
                // reverse geocoded at the stop.
                var lastInter = routing.QueryIntersection(stops[connectionNo].theStop.Location);
                if (lastInter == null)
                {
                    var lastUnmanagedInter = new IntersectionUnmanaged
                    {
                        isEndPoint = 1,
                        location = stops[connectionNo].theStop.Location,
                        type = IntersectionClass.StopIntersection,
                        isRealIntersection = 0,
                        isWaypoint = 0,
                    };
                    lastInter = routing.RoutingNetwork.AddIntersection(routing, lastUnmanagedInter);
                }
                if (route[route.Count - 1].Inter.LinkTo(lastInter) == null)
                {
                    var streetLink = GeoCoder.ReverseGeoCodeFull(stops[connectionNo].theStop.Location).StreetLink;
                    routing.RoutingNetwork.AddLink(
                        new Intersection.Link
                        {
                            flags = streetLink.Flags,
                            LinkId = 1,
                            LinkNo = Convert.ToUInt16(streetLink.linkno),
                            Street = streetLink.Street.FeatureInfo
                        }, route[route.Count - 1].Location, stops[connectionNo].theStop.Location);
                }
                route.Add(IntersectionAppearance.ConstructIntersectionAppearance(stops[connectionNo].theStop.Location, lastInter, routing));
                route[route.Count - 1].Route = route[route.Count - 2];
                route[route.Count - 1].unmanaged_route = new IntPtr(int.MaxValue);
                // Cleaning runs before costing, so costs and violations are computed on the
                // simplified chain.
                CleanAppearances(routing, ref route);
                legToLegViolationsUntyped.Add(new List<ConstraintLinks>());
                // Each leg gets its own violation list, and its costs are scaled to this leg's
                // stop-to-stop time; the final cost then seeds the next leg.
                CostAppearances(routing, route, directions.GetStopToStopTimes()[connectionNo - 1], initialCost,
                    lookupViolations, legToLegViolationsUntyped[connectionNo - 1]);
                initialCost = route[route.Count - 1].Cost;
                // This is set for each leg just before the delegate runs, so during the call it
                // holds the current leg's first appearance.
                directions.StartAppearance = route[0];
                getDirectionsExImpl(directions, route.ToArray(), stops[connectionNo - 1].theStop,
                    stops[connectionNo].theStop, cancelToken);
                // Steps past the point that equalled the end stop, so the next leg's prev is that
                // stop point.
                ptIdx++;
            }
            // The per-leg violation lists become a jagged array. Their concatenation fills both
            // violation fields with the same array.
            directions.legToLegViolations =
                ArrayUtils.ConvertAll(
                    legToLegViolationsUntyped,
                    (List<ConstraintLinks> list) =>
                        list.ToArray());
            directions.m_Violations = ArrayUtils.Concat(directions.legToLegViolations);
            directions.m_allViolations = directions.m_Violations;
        }

        /// <summary>
        /// Gives each appearance a cumulative cost: the previous appearance's cost plus the time
        /// and meters of its own incoming link. The leg's times are then rescaled so they add up to
        /// the known stop-to-stop time. Times are in hundredths of a second: the speed-limit lookup
        /// adds Time/100 seconds, and the target is milliseconds divided by 10.
        /// </summary>
        private void CostAppearances(IRouting routing, List<IntersectionAppearance> route, TimeSpan timeSpan,
            LinkCost startingCost, bool doViolations, List<ConstraintLinks> legViolations)
        {
            var strategy = RoutingInterop.FindRoutingUnmanagedProfileWithVehicleSpec(routing.Strategy.UnmanagedStrategy,
                routing.VehicleSpec);
            // The first appearance carries the previous leg's final cost, so costs stay cumulative
            // across legs.
            route[0]._cost = startingCost;

            for (var i = 1; i < route.Count; i++)
            {
                var appearance = route[i];
                double speedInKmh = 0;
                uint time = 0;
                uint meters = 0;

                if (appearance.RouteTo != null)
                {
                    uint speedCat;
                    // Only links whose SPEED_CAT text parses as an unsigned number are measured;
                    // other steps add zero time and zero meters.
                    if (uint.TryParse(appearance.RouteTo.Flags.SPEED_CAT.ToString(), out speedCat))
                    {
                        var routeLink = GBMarshalHelper.QueryStreet(appearance.RouteTo.Street).Links[appearance.RouteTo.LinkNo];
                        bool isFromFirstToLast;
                        int segmentNo1, segmentNo2;
                        // Travel direction on the link is read from the order of the two ends'
                        // projections, as in GetStreetLinkClosestByPriority. It selects the speed
                        // limit for that direction.
                        MathUtil.Distance(routeLink.Points, out segmentNo1, appearance.Route.Location);
                        MathUtil.Distance(routeLink.Points, out segmentNo2, appearance.Location);
                        var loc1 = MathUtil.ClosestPoint(appearance.Route.Location, routeLink.Points[segmentNo1],
                            routeLink.Points[segmentNo1 + 1]);
                        var loc2 = MathUtil.ClosestPoint(appearance.Location, routeLink.Points[segmentNo2],
                            routeLink.Points[segmentNo2 + 1]);
                        if (segmentNo1 < segmentNo2)
                        {
                            isFromFirstToLast = true;
                        }
                        else if (segmentNo2 < segmentNo1)
                        {
                            isFromFirstToLast = false;
                        }
                        else
                        {
                            isFromFirstToLast = routeLink.Points[segmentNo1].DistanceTo(loc1, DistanceUnit.RADIANS) <
                                                routeLink.Points[segmentNo2].DistanceTo(loc2, DistanceUnit.RADIANS);
                        }
                        // The limit is looked up for the moment the previous appearance is
                        // reached: the routing's current time plus that appearance's accumulated
                        // time.
                        var speedLimit =
                            GBMarshalHelper.GetSpeedLimit(appearance.RouteTo.Street, appearance.RouteTo.LinkNo, isFromFirstToLast,
                                routing.VehicleSpec, RegionalSpeedLimitProfile.Default, routing.CurrentTime + TimeSpan.FromSeconds(route[i-1].Cost.Time/100d));
                        if (speedLimit.Source != SpeedLimitSource.None && speedLimit.Source != SpeedLimitSource.None &&
                            speedLimit.Speed.IsValid)
                        {
                            // speedInKmh ends up in meters per second on both branches. The
                            // profile speed is divided by 3.6, so 50 km/h becomes about 13.9 m/s.
                            speedInKmh =
                                MathUtil.ConvertUnits(speedLimit.Speed.Value, speedLimit.Speed.Units,
                                    SpeedUnit.MetersPerSecond);
                        }
                        else
                        {
                            RoutingInterop.RoutingProfileGetSpeedKmh(strategy, speedCat, appearance.RouteTo.Flags.FUNC_CLASS,
                                out speedInKmh);
                            speedInKmh /= 3.6;
                        }
                        // Off-street steps use straight-line distance, and a step between two real
                        // intersections uses the whole link. A step touching a virtual
                        // intersection measures only the geometry from PointsToEnd between the two
                        // intersections.
                        if (appearance.RouteTo.IsOffStreet)
                        {
                            meters = Convert.ToUInt32(appearance.Route.Location.DistanceTo(appearance.Location,
                                DistanceUnit.METERS));
                        }
                        else
                        {
                            if (appearance.Route.isRealIntersection() && appearance.isRealIntersection())
                            {
                                if (routeLink is LocalStreetLink)
                                {
                                    // For a local street link, the stored Distance is doubled
                                    // here.
                                    meters = Convert.ToUInt32((routeLink as LocalStreetLink).Distance)*2;
                                }
                                else
                                {
                                    var dm = new DistanceMeter();
                                    dm.AddPoints(routeLink.Points);
                                    meters = Convert.ToUInt32(dm.Distance(DistanceUnit.METERS));
                                }
                            }
                            else
                            {
                                var virt = appearance.Route.Inter as VirtualIntersection ??
                                           appearance.Inter as VirtualIntersection;
                                var dm = new DistanceMeter();
                                dm.AddPoints(virt.PointsToEnd(routeLink.Street.FeatureInfo, (ushort) routeLink.linkno, appearance.Route.Inter, appearance.Inter));
                                meters = Convert.ToUInt32(dm.Distance(DistanceUnit.METERS));
                            }
                        }

                        // The link's distance field receives half of meters, while the cost below
                        // adds the full meters.
                        route[i].RouteTo.distance = meters/2;
                    }
                }
                // The step time is in hundredths of a second; 139 m at 13.9 m/s gives 1000. With
                // no speed, the step adds meters but no time.
                if (speedInKmh > 0)
                    time = Convert.ToUInt32(meters/speedInKmh*100);


                // Cost and Time both grow by the step time, and Meters grows by the step length.
                route[i]._cost = new LinkCost(route[i - 1].Cost.Cost + time,
                    route[i - 1].Cost.Meters + meters,
                    route[i - 1].Cost.Time + time);
            }
            // percent scales this leg's time to the known duration. A computed 1200 against a
            // known 15 s (1500) gives 1.25, moving an appearance from 600 past the start to 750. A
            // known time of zero gives 0, which collapses every cost and time to the starting
            // values.
            var initial = route[route.Count - 1].Cost.Time - startingCost.Time;
            var final = timeSpan.TotalMilliseconds / 10;
            var percent = 1d;
            if (final == 0)
            {
                percent = 0;
            }
            else
            {
                percent = final/initial;
            }
            // When the computed time is zero but the known time isn't, percent is infinite. In
            // that case only the last appearance is set, to the starting values plus the known
            // time.
            if (!double.IsNaN(percent) && !double.IsInfinity(percent))
            {
                foreach (var appearance in route)
                {
                    appearance._cost =
                        new LinkCost(Convert.ToUInt32((appearance.Cost.Cost - startingCost.Cost)*percent + startingCost.Cost),
                            appearance.Cost.Meters,
                            Convert.ToUInt32((appearance.Cost.Time - startingCost.Time)*percent + startingCost.Time));
                }
            }
            else if (route.Count > 0)
            {
                route[route.Count - 1]._cost = new LinkCost(Convert.ToUInt32(final + startingCost.Cost),
                    route[route.Count - 1].Cost.Meters,
                    Convert.ToUInt32(final + startingCost.Time));
            }
            // Every appearance except the last is checked against the constraints along the links
            // that follow it.
            if (doViolations)
            {
                for (var i = 0; i + 1 < route.Count; i++)
                {
                    ApplyViolations(legViolations, routing, route, i);
                }
            }
        }

        /// <summary>
        /// Keeps only those constraints from GetConstraints at appearance i whose link sequence the
        /// route actually follows from appearance i+1 onward; the sequence is fromLinkId followed
        /// by links. The lookup uses i's accumulated time and the time zone of the link leaving i.
        /// Runs of appearances reached over the same LinkId are passed over. For example, ids 7, 9
        /// against incoming ids 7, 7, 9 match fully, while 7, 8, 9 stops at 8.
        /// </summary>
        private void ApplyViolations(List<ConstraintLinks> legViolations, IRouting routing,
            List<IntersectionAppearance> route, int i)
        {
            var violations = routing.GetConstraints(route[i].Location, route[i].Cost.Time,
                GBMarshalHelper.QueryStreet(route[i + 1].RouteTo.Street).Links[route[i + 1].RouteTo.LinkNo].TimeZone, true);
            foreach (var violation in violations)
            {
                var involvedLinks = new[] {violation.fromLinkId}.Concat(violation.links).ToArray();
                var linkToCheck = 0;
                var apToCheck = i + 1;
                while (linkToCheck < involvedLinks.Length && apToCheck < route.Count)
                {
                    if (involvedLinks[linkToCheck] == route[apToCheck].RouteTo.LinkId)
                    {
                        apToCheck++;
                        linkToCheck++;
                        continue;
                    }
                    if (route[apToCheck - 1].RouteTo.LinkId == route[apToCheck].RouteTo.LinkId)
                    {
                        apToCheck++;
                        continue;
                    }
                    break;
                }
                if (linkToCheck == involvedLinks.Length)
                {
                    legViolations.Add(violation);
                }
            }
        }

        /// <summary>
        /// A link that starts and ends at the same point is kept when a stop intersection sits
        /// there. Every other link is removed from the network.
        /// </summary>
        private void RemoveLink(IRouting routing, Intersection.Link link)
        {
            if (link.Start == link.End)
            {
                if (routing.RoutingNetwork.GetExistingVirtualIntersection(link.Start) is StopIntersection)
                {
                    return;
                }
            }
            routing.RoutingNetwork.RemoveLink(link);
        }

        /// <summary>
        /// Repeats five simplification passes until a full round changes nothing. The first two
        /// passes only remove interior indices, so they keep the leg's first and last appearances.
        /// </summary>
        private void CleanAppearances(IRouting routing, ref List<IntersectionAppearance> route)
        {
            var foundSomething = true;

            while (foundSomething)
            {
                foundSomething = false;

                //Remove useless virtual appearances
                var i = 1;

                while (i < route.Count - 1)
                {
                    // A virtual appearance is bypassed when the appearance before it already has
                    // an underlying link to the one after it. The bypassed incoming link is
                    // removed unless it is that direct link.
                    if (route[i] is VirtualIntersectionAppearance)
                    {
                        if (route[i - 1].UnderlyingIntersectionLinkTo(route[i + 1]) != null)
                        {
                            route[i + 1].Route = route[i - 1];
                            route[i + 1].unmanaged_route = new IntPtr(int.MaxValue);
                            if (route[i].RouteTo != null && route[i].RouteTo != route[i - 1].UnderlyingIntersectionLinkTo(route[i + 1]))
                            {
                                RemoveLink(routing, route[i].RouteTo);
                            }
                            route.RemoveAt(i);
                            foundSomething = true;
                        }
                        else if (i < route.Count - 2 && route[i + 1] is VirtualIntersectionAppearance &&
                                 route[i - 1].UnderlyingIntersectionLinkTo(route[i + 2]) != null &&
                                 route[i - 1].isRealIntersection() && route[i + 2].isRealIntersection() &&
                                 route[i - 1].Location != route[i + 2].Location)
                        {
                            // Two consecutive virtual appearances are bypassed the same way, but
                            // only between real intersections at different locations. Both of
                            // their incoming links are removed.
                            route[i + 2].Route = route[i - 1];
                            route[i + 2].unmanaged_route = new IntPtr(int.MaxValue);
                            if (route[i].RouteTo != null)
                                RemoveLink(routing, route[i].RouteTo);
                            if (route[i + 1].RouteTo != null)
                                RemoveLink(routing, route[i + 1].RouteTo);
                            route.RemoveAt(i + 1);
                            route.RemoveAt(i);
                            foundSomething = true;
                        }
                        else if (i < route.Count - 3 &&
                                 route[i + 1] is VirtualIntersectionAppearance &&
                                 route[i + 2] is VirtualIntersectionAppearance &&
                                 route[i - 1].UnderlyingIntersectionLinkTo(route[i + 3]) != null &&
                                 route[i - 1].isRealIntersection() && route[i + 3].isRealIntersection() &&
                                 route[i - 1].Location != route[i + 3].Location)
                        {
                            // Three consecutive virtual appearances follow the same rule as two,
                            // with all three incoming links removed.
                            route[i + 3].Route = route[i - 1];
                            route[i + 3].unmanaged_route = new IntPtr(int.MaxValue);
                            if (route[i].RouteTo != null)
                                RemoveLink(routing, route[i].RouteTo);
                            if (route[i + 1].RouteTo != null)
                                RemoveLink(routing, route[i + 1].RouteTo);
                            if (route[i + 2].RouteTo != null)
                                RemoveLink(routing, route[i + 2].RouteTo);
                            route.RemoveAt(i + 2);
                            route.RemoveAt(i + 1);
                            route.RemoveAt(i);
                            foundSomething = true;
                        }
                        else
                        {
                            i++;
                        }
                    }
                    else
                    {
                        i++;
                    }
                }

                i = 1;

                // An appearance at the same location as its predecessor is dropped, and its
                // successor is relinked to that predecessor.
                while (i < route.Count - 1)
                {
                    if (route[i].Location == route[i - 1].Location)
                    {
                        route[i + 1].Route = route[i - 1];
                        route[i + 1].unmanaged_route = new IntPtr(int.MaxValue);
                        if (route[i].RouteTo != null)
                            RemoveLink(routing, route[i].RouteTo);
                        route.RemoveAt(i);
                        foundSomething = true;
                    }
                    else
                    {
                        i++;
                    }
                }

                i = 1;

                for (; i < route.Count - 1; i++)
                {
                    //Move ints that are touching into one another
                    LatLon locationNewInt;
                    var outgoing = route[i].RouteTo;
                    var newIncoming = route[i + 1].RouteTo;

                    // A virtual appearance between two real ones, reached and left on different
                    // on-street links that touch, is replaced by the intersection at the touching
                    // point. This happens only if that intersection already links from the
                    // predecessor and to the successor.
                    if (route[i] is VirtualIntersectionAppearance &&
                        !outgoing.IsOffStreet &&
                        !newIncoming.IsOffStreet &&
                        route[i - 1].isRealIntersection() &&
                        route[i + 1].isRealIntersection())
                    {
                        if (outgoing.Street != newIncoming.Street || outgoing.LinkNo != newIncoming.LinkNo)
                        {
                            if (Touching(GBMarshalHelper.QueryStreet(outgoing.Street).Links[outgoing.LinkNo],
                                GBMarshalHelper.QueryStreet(newIncoming.Street).Links[newIncoming.LinkNo],
                                out locationNewInt))
                            {
                                var newInter = routing.QueryIntersection(locationNewInt);

                                if (newInter != null && newInter != route[i].Inter &&
                                    route[i - 1].Inter.LinkTo(newInter) != null && newInter.LinkTo(route[i + 1].Inter) != null)
                                {
                                    var newAppearance = IntersectionAppearance.ConstructIntersectionAppearance(locationNewInt,
                                        newInter,
                                        routing);
                                    newAppearance.Route = route[i].Route;
                                    newAppearance.unmanaged_route = route[i].unmanaged_route;

                                    // Both links through the virtual appearance are removed, and
                                    // the chain then runs through the touching intersection's
                                    // existing links.
                                    RemoveLink(routing, outgoing);
                                    RemoveLink(routing, newIncoming);
                                    route[i + 1].Route = newAppearance;
                                    route[i + 1].unmanaged_route = new IntPtr(int.MaxValue);
                                    route[i] = newAppearance;
                                    foundSomething = true;
                                }
                            }
                        }
                    }
                }

                i = 1;

                for (; i < route.Count - 2; i++)
                {
                    Intersection.Link outgoing = route[i + 1].RouteTo;
                    // Add a virtualinter to help fix looped intersections
                    if (route[i].isRealIntersection() && !outgoing.IsOffStreet &&
                        !route[i + 1].isRealIntersection() &&
                        ArrayUtils.Count(route[i].UnderlyingIntersectionLinks,
                            link => link.Street == outgoing.Street && link.LinkNo == outgoing.LinkNo) == 1)
                    {
                        // If not touching intersection, find a may halfway betwen previous approach and where we'll be going next
                        // That position should be defiitely ont he road we came from
                        var loc =
                            MathUtil.MoveAhead(route[i - 1].Location,
                                MathUtil.GetHeading(route[i - 1].Location, route[i + 1].Location),
                                route[i - 1].Location.DistanceTo(route[i + 1].Location, DistanceUnit.METERS)/2,
                                DistanceUnit.METERS);
                        // The new point lies halfway from the real intersection toward the
                        // midpoint of its neighbors. For example, with neighbors 100 m apart, loc
                        // is 50 m along and otherLoc is half the way from the intersection to loc.
                        var otherLoc = MathUtil.MoveAhead(route[i].Location,
                            MathUtil.GetHeading(route[i].Location, loc),
                            route[i].Location.DistanceTo(loc, DistanceUnit.METERS)/2, DistanceUnit.METERS);
                        var incoming = route[i].RouteTo;
                        // A link whose far end is a virtual intersection is removed and re-added
                        // at the new point. Otherwise a copy holding only the link's attributes
                        // and far end is added, and the original link stays.
                        if (routing.RoutingNetwork.GetExistingVirtualIntersection(outgoing.End) != null)
                        {
                            RemoveLink(routing, outgoing);
                        }
                        else
                        {
                            outgoing = new Intersection.Link
                            {
                                flags = outgoing.flags,
                                LinkId = outgoing.LinkId,
                                LinkNo = outgoing.LinkNo,
                                Street = outgoing.Street,
                                End = outgoing.End
                            };
                        }
                        if (routing.RoutingNetwork.GetExistingVirtualIntersection(incoming.Start) != null)
                        {
                            RemoveLink(routing, incoming);
                        }
                        else
                        {
                            incoming = new Intersection.Link
                            {
                                flags = incoming.flags,
                                LinkId = incoming.LinkId,
                                LinkNo = incoming.LinkNo,
                                Street = incoming.Street,
                                Start = incoming.Start
                            };
                        }
                        // The new point is nudged off any existing intersection. Its virtual
                        // appearance then replaces the real one in the chain.
                        otherLoc = GetLocationForNewVirtualInter(routing, otherLoc);
                        var vinter = CreateVirtualIntersectionAt(routing, otherLoc);
                        routing.RoutingNetwork.AddLink(incoming, incoming.Start, otherLoc);
                        routing.RoutingNetwork.AddLink(outgoing, otherLoc, outgoing.End);
                        var newInterApp = IntersectionAppearance
                            .ConstructIntersectionAppearance(otherLoc, vinter, routing);
                        newInterApp.Route = route[i].Route;
                        newInterApp.unmanaged_route = route[i].unmanaged_route;
                        route[i] = newInterApp;
                        route[i + 1].Route = newInterApp;
                        route[i + 1].unmanaged_route = new IntPtr(int.MaxValue);
                        foundSomething = true;
                    }
                }

                // Scans from the first real appearance, remembering the last two stretch starts,
                // and asks TryFixAppearancesOnSameOrTouchingStreets to rebuild the stretch up to
                // the current real appearance. That happens when the current one arrived
                // off-street from another real appearance. It also happens when it follows a
                // non-real stretch whose start is entered, and whose current appearance is left,
                // on street links.
                i = route.FindIndex(interApp => interApp.isRealIntersection());
                if (i != -1)
                {
                    //MeSwitch off before real to fix off street turn arounds
                    var startPrevRealIdx = i;
                    var startPrevRealIdx2 = startPrevRealIdx;
                    i++;

                    var lastWasARealIntersetion = false;

                    for (; i < route.Count - 1; i++)
                    {
                        var changedAppearance = false;
                        if (route[i].isRealIntersection() && route[i - 1].isRealIntersection() && route[i].RouteTo.IsOffStreet)
                        {
                            // i is passed by ref, so after a rebuild the scan continues from the
                            // rebuilt current appearance.
                            changedAppearance = TryFixAppearancesOnSameOrTouchingStreets(routing, ref route, startPrevRealIdx, ref i);
                        }
                        if (!changedAppearance && route[i].isRealIntersection() && lastWasARealIntersetion &&
                            route[startPrevRealIdx].RouteTo != null &&
                            !route[startPrevRealIdx].RouteTo.IsOffStreet && route[i + 1].RouteTo != null &&
                            !route[i + 1].RouteTo.IsOffStreet && route[startPrevRealIdx].Location != route[i].Location)
                        {
                            changedAppearance = TryFixAppearancesOnSameOrTouchingStreets(routing, ref route, startPrevRealIdx, ref i);
                        }
                        if (!changedAppearance && route[i].isRealIntersection() && lastWasARealIntersetion &&
                            route[startPrevRealIdx2].RouteTo != null &&
                            !route[startPrevRealIdx2].RouteTo.IsOffStreet && route[i + 1].RouteTo != null &&
                            !route[i + 1].RouteTo.IsOffStreet && route[startPrevRealIdx2].Location != route[i].Location)
                        {
                            changedAppearance = TryFixAppearancesOnSameOrTouchingStreets(routing, ref route, startPrevRealIdx2, ref i);
                        }
                        foundSomething |= changedAppearance;

                        // The flag is true when appearance i isn't real, or when it is left by a
                        // ramp after a non-real predecessor. Only when it is false does i become
                        // the new stretch start, with the older start kept as a second try.
                        lastWasARealIntersetion = !route[i].isRealIntersection() ||
                                                  (route[i + 1].RouteTo.Flags.RAMP && !route[i - 1].isRealIntersection());

                        if (!lastWasARealIntersetion)
                        {
                            startPrevRealIdx2 = startPrevRealIdx;
                            startPrevRealIdx = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the appearances between a real start and the current appearance with one
        /// appearance per street link. This applies when the link entering the start and the link
        /// leaving the current appearance share a street, or when one of those streets ends at the
        /// other appearance. Returns false untouched when the walk would begin or end on the wrong
        /// side. Otherwise returns whether anything changed, with idxCurrent left on the rebuilt
        /// current appearance.
        /// </summary>
        private bool TryFixAppearancesOnSameOrTouchingStreets(IRouting routing,
            ref List<IntersectionAppearance> route, int idxStartReal, ref int idxCurrent)
        {
            var foundSomething = false;
                //MeSwitch off before real to fix off street turn arounds
            var incomingRouteTo = route[idxStartReal].RouteTo;
            var outgoingRouteTo = route[idxCurrent + 1].RouteTo;
            var incomingStreet = GBMarshalHelper.QueryStreet(incomingRouteTo.Street);
            var outgoingStreet = GBMarshalHelper.QueryStreet(outgoingRouteTo.Street);
            var sameStreet = incomingRouteTo.Street == outgoingRouteTo.Street;
            var isFirstLastLink = outgoingStreet.Links[0].FirstPoint == route[idxStartReal].Location ||
                             outgoingStreet.Links[outgoingStreet.Links.Length - 1].LastPoint == route[idxStartReal].Location;
            var isFirstLastLink2 = incomingStreet.Links[0].FirstPoint == route[idxCurrent].Location ||
                             incomingStreet.Links[incomingStreet.Links.Length - 1].LastPoint == route[idxCurrent].Location;

            if (sameStreet || isFirstLastLink || isFirstLastLink2)
            {
                // To correct for if the incoming link is a/the last/first link of the incoming street
                var street = sameStreet || isFirstLastLink2 ? incomingStreet : outgoingStreet;
                // dir is +1 or -1 along the street's link numbers, i is the first link to add, and
                // final is the index the walk stops before.
                int dir = 0, i = 0, final = 0;

                if (sameStreet)
                {
                    // On the same street, the walk goes from the link after the incoming one to
                    // the outgoing one; incoming 3 and outgoing 6 give dir 1, i 4 and final 6,
                    // adding links 4 and 5. It is rejected when the start sits at the incoming
                    // link's back end, or the current appearance at the outgoing link's far end.
                    if (incomingRouteTo.LinkNo == outgoingRouteTo.LinkNo)
                        return false;
                    if (incomingRouteTo.LinkNo < outgoingRouteTo.LinkNo)
                        dir = 1;
                    else
                        dir = -1;
                    i = incomingRouteTo.LinkNo + dir;
                    final = outgoingRouteTo.LinkNo;
                    if ((dir == 1 && route[idxStartReal].Location == incomingStreet.Links[incomingRouteTo.LinkNo].FirstPoint)
                        || (dir == -1 && route[idxStartReal].Location == incomingStreet.Links[incomingRouteTo.LinkNo].LastPoint)
                        || (dir == 1 && route[idxCurrent].Location == outgoingStreet.Links[outgoingRouteTo.LinkNo].LastPoint)
                        || (dir == -1 && route[idxCurrent].Location == outgoingStreet.Links[outgoingRouteTo.LinkNo].FirstPoint))
                    {
                        return false;
                    }
                }
                else if (isFirstLastLink2)
                {
                    // When the incoming street ends at the current appearance, the walk runs from
                    // the link after the incoming one to that end of the street, with final one
                    // past the last valid index.
                    if (incomingStreet.Links[0].FirstPoint == route[idxCurrent].Location)
                    {
                        dir = -1;
                        final = -1;
                    }
                    else
                    {
                        dir = 1;
                        final = incomingStreet.Links.Length;
                    }
                    i = incomingRouteTo.LinkNo + dir;
                    if ((dir == 1 && route[idxStartReal].Location == incomingStreet.Links[incomingRouteTo.LinkNo].FirstPoint)
                        || (dir == -1 && route[idxStartReal].Location == incomingStreet.Links[incomingRouteTo.LinkNo].LastPoint))
                    {
                        return false;
                    }
                }
                else if (isFirstLastLink)
                {
                    // When the outgoing street ends at the start, the walk runs from the street's
                    // end link there up to, but not including, the outgoing link.
                    if (outgoingStreet.Links[0].FirstPoint == route[idxStartReal].Location)
                    {
                        dir = 1;
                        i = 0;
                    }
                    else
                    {
                        dir = -1;
                        i = outgoingStreet.Links.Length - 1;
                    }
                    final = outgoingRouteTo.LinkNo;
                    if ((dir == 1 && route[idxCurrent].Location == outgoingStreet.Links[outgoingRouteTo.LinkNo].LastPoint)
                        || (dir == -1 && route[idxCurrent].Location == outgoingStreet.Links[outgoingRouteTo.LinkNo].FirstPoint))
                    {
                        return false;
                    }
                }

                // Removes every appearance strictly between start and current, along with its
                // incoming link unless both ends of that link are real. idxCurrent ends one past
                // the start.
                while (idxCurrent - 1 > idxStartReal)
                {
                    idxCurrent = idxCurrent - 1;
                    if (route[idxCurrent].RouteTo != null &&
                        (!route[idxCurrent].isRealIntersection() || !route[idxCurrent - 1].isRealIntersection()))
                    {
                        RemoveLink(routing, route[idxCurrent].RouteTo);
                    }
                    route.RemoveAt(idxCurrent);
                    foundSomething = true;
                }
                // Each step links the previous appearance to the far end of link i in the walking
                // direction, and marks that intersection real. Every step but the last inserts a
                // new appearance; the last step relinks the current appearance instead.
                while (i != final)
                {
                    foundSomething = true;
                    Intersection inter;
                    if (dir > 0)
                    {
                        inter = routing.QueryIntersection(street.Links[i].LastPoint);
                    }
                    else
                    {
                        inter = routing.QueryIntersection(street.Links[i].FirstPoint);
                    }
                    inter.isRealIntersection = true;
                    routing.RoutingNetwork.AddLink(
                        new Intersection.Link
                        {
                            flags = street.Links[i].Flags,
                            LinkId = street.Links[i].LinkId,
                            LinkNo = Convert.ToUInt16(i),
                            Street = street.Links[i].Street.FeatureInfo
                        }, route[idxCurrent - 1].Location, inter.Location);
                    if (i + dir != final)
                    {
                        route.Insert(idxCurrent, IntersectionAppearance.ConstructIntersectionAppearance(
                            inter.Location, inter, routing));
                       
                        route[idxCurrent].Route = route[idxCurrent - 1];
                        route[idxCurrent].unmanaged_route = new IntPtr(int.MaxValue);
                        idxCurrent++;
                    }
                    else
                    {
                        // The current appearance's old incoming link is removed when it is
                        // off-street, or when it or its predecessor isn't real.
                        if (route[idxCurrent].RouteTo != null &&
                            (!route[idxCurrent].isRealIntersection() || !route[idxCurrent].Route.isRealIntersection() || route[idxCurrent].RouteTo.IsOffStreet))
                        {
                            RemoveLink(routing, route[idxCurrent].RouteTo);
                        }
                        route[idxCurrent].Route = route[idxCurrent - 1];
                        route[idxCurrent].unmanaged_route = new IntPtr(int.MaxValue);
                        // If the current appearance has no incoming link and a different
                        // intersection ended the walk, it is replaced by an appearance at that
                        // intersection. The following appearance is then relinked to the
                        // replacement.
                        if (route[idxCurrent].RouteTo == null && route[idxCurrent].Inter != inter)
                        {
                            route[idxCurrent] = IntersectionAppearance.ConstructIntersectionAppearance(inter.Location,
                                inter, routing);
                            route[idxCurrent].Route = route[idxCurrent - 1];
                            route[idxCurrent].unmanaged_route = new IntPtr(int.MaxValue);
                            route[idxCurrent + 1].Route = route[idxCurrent];
                            route[idxCurrent + 1].unmanaged_route = new IntPtr(int.MaxValue);
                        }
                    }
                    i += dir;
                }
            }
            return foundSomething;
        }
    }
}
