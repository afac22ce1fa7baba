/*
 * Collects the run of street links that continues a starting link, as one ordered list.
 * GetExpandedStreet first walks the base street outward from the base link's first point. It keeps
 * links whose speed matches the base, unless speed changes are allowed, and queues each street end
 * it reaches. With ContinuesOnGeoBaseStreetChange set, it then searches each queued end for
 * streets of the same type and a similar name and processes them the same way. Streets with a
 * different speed are held back until the queue first runs dry. A shared set of seen link ids
 * keeps a street from being accepted twice, and the first result is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// This is a private class to encapulate the StreetExpansion process.
    /// This class represents a single execution of the StreetExpansion process.
    /// </summary>
    internal class StreetExpander
    {
        /// <summary>
        /// Result size at which searching stops, unless ContinuesWhenHittingLinkCap is set. It is
        /// checked only before each queued location, so one pass can push the result past it.
        /// </summary>
        private const int LinkCap = 250;

        /// <summary>
        /// Null until the first GetExpandedStreet call; afterwards it holds the result, so later
        /// calls return a copy without searching again.
        /// </summary>
        private List<LogicalStreetLink> matchedLinks;
        private StreetLink baseLink;
        private ExpansionFlags expansionFlags;

        /// <summary>
        /// Ids of every vehicle link on each street already looked at; a street whose first link id
        /// is here is rejected.
        /// </summary>
        private Set<ulong> allLinkIds = new Set<ulong>();
        /// <summary>
        /// Street ends reached by matched links, searched first in, first out for connecting
        /// streets.
        /// </summary>
        private Queue<LatLon> SearchLocations = new Queue<LatLon>();
        /// <summary>
        /// Once set, streets with a different speed are processed at once instead of being
        /// postponed.
        /// </summary>
        private bool isSearchingPostponedStreets;
        private List<StreetNode> postponedSearchStreets = new List<StreetNode>();

        public StreetExpander(StreetLink baseLink, ExpansionFlags flags)
        {
            this.baseLink = baseLink;
            expansionFlags = flags;
        }

        public LogicalStreetLink[] GetExpandedStreet()
        {
            if (matchedLinks != null)
                return matchedLinks.ToArray();

            matchedLinks = new List<LogicalStreetLink>();
            // LatLon.Empty means no known end yet, so the base street is not required to touch any
            // particular point.
            ProcessStreet(baseLink.Street, LatLon.Empty, baseLink.FirstPoint);

            var baseStreetType = baseLink.Street.StreetType;

            if ((expansionFlags & ExpansionFlags.ContinuesOnGeoBaseStreetChange) > 0) {
                // Each pass searches one queued end; ends found during the pass are queued behind
                // it, giving a breadth-first walk along the street.
                while (SearchLocations.Count > 0 && !HasReachedSegmentCap()) {
                    var loc = SearchLocations.Dequeue();
                    var box = new BoundingBox(new LatLon[] { loc });
                    var streets = DataQuery.QueryStreets(box, baseStreetType);

                    foreach (var street in streets) {
                        if (IsStreetNameSimilarToLinkName(street, baseLink)) {
                            // Streets whose speed differs from the base are held back so
                            // same-speed continuations are claimed first.
                            if (!StreetHasSameSpeedAsBase(street) && !isSearchingPostponedStreets)
                                postponedSearchStreets.Add(new StreetNode(street, loc));
                            else
                                ProcessStreet(street, loc, loc);
                        }
                    }

                    // Called after every pass, but it acts only the first time the queue is empty.
                    // Ends enqueued by the postponed streets keep the loop going.
                    CheckPostponedStreets();
                }
            }

            return matchedLinks.ToArray();
        }

        private bool HasReachedSegmentCap()
        {
            return matchedLinks.Count >= LinkCap && (expansionFlags & ExpansionFlags.ContinuesWhenHittingLinkCap) == 0;
        }

        private bool StreetHasSameSpeedAsBase(Street street)
        {
            // Any vehicle link with another speed makes this false; a street with no vehicle links
            // counts as the same speed.
            var links = StreetLinksForStreet(street);

            foreach (var link in links) {
                if (link.SpeedLimit != baseLink.Flags.ImpliedSpeedLimit)
                    return false;
            }

            return true;
        }

        private void CheckPostponedStreets()
        {
            if (SearchLocations.Count == 0 && !isSearchingPostponedStreets) {
                isSearchingPostponedStreets = true;

                foreach (var node in postponedSearchStreets)
                    ProcessStreet(node.Street, node.Location, node.Location);
            }
        }

        private void ProcessStreet(Street street, LatLon knownStreetEnd, LatLon searchLoc)
        {
            var links = StreetLinksForStreet(street);
            // Must run before the links join allLinkIds, since it rejects streets whose first link
            // is already seen.
            var hitEnds = ValidStreetLinksFromList(links, knownStreetEnd, searchLoc, out IList<LatLon> endsHit);
            // Marked seen even when nothing matched, so a rejected street is not retried from
            // another end.
            AddLinksToObservedSet(links, allLinkIds);

            if (hitEnds.Count == 0)
                return;

            // Dropping the end the walk came in through keeps it from being searched again.
            endsHit.Remove(knownStreetEnd);
            AddLinksToObservedSet(links, allLinkIds);
            AddLinksToResults(hitEnds, matchedLinks);
            EnqueueHitStreetEnds(endsHit);
        }

        private IList<LogicalStreetLink> ValidStreetLinksFromList(IList<LogicalStreetLink> streetLinks,
            LatLon knownEndPoint, LatLon searchStartPoint, out IList<LatLon> endsHit)
        {
            endsHit = new List<LatLon>();

            if (streetLinks.Count == 0)
                return new List<LogicalStreetLink>();

            var beginningEnd = streetLinks[0].StartPoint;
            var endEnd = streetLinks[streetLinks.Count - 1].EndPoint;

            if (IsStreetInObservedSet(streetLinks, allLinkIds))
                return new List<LogicalStreetLink>();

            // A known end must be one of the street's two outer ends, otherwise the street does
            // not join there.
            if (!knownEndPoint.Equals(LatLon.Empty)
                && !(beginningEnd.Equals(knownEndPoint) || endEnd.Equals(knownEndPoint)))
                return new List<LogicalStreetLink>();

            return SimilarStreetLinks(streetLinks, baseLink, searchStartPoint, out endsHit);
        }

        private bool IsStreetNameSimilarToLinkName(Street street, StreetLink link)
        {
            var linkStreet = link.Street;

            if ((expansionFlags & ExpansionFlags.ContinuesOnNameChange) > 0)
                return true;

            // Only the first entry of each name array is compared.
            if (street.Name.Length == 0 || linkStreet.Name.Length == 0)
                return false;

            string streetName = street.Name[0];
            string linkName = linkStreet.Name[0];

            if ((expansionFlags & ExpansionFlags.ContinuesOnCompassNameChange) > 0)
                return StripCompassDirectionsFromStreetName(streetName)
                    .Equals(StripCompassDirectionsFromStreetName(linkName));

            return streetName.Equals(linkName);
        }

        private string StripCompassDirectionsFromStreetName(string streetName)
        {
            // At most one direction is stripped, e.g. "N Main St" and "Main St N" both become
            // "Main St"; each letter's suffix is tested before its prefix.
            string[] compassDirections = { "N", "E", "S", "W" };
            foreach (var direction in compassDirections) {
                if (streetName.EndsWith(" " + direction, StringComparison.Ordinal))
                    return streetName.Substring(0, streetName.Length - 2);

                if (streetName.StartsWith(direction + " ", StringComparison.Ordinal))
                    return streetName.Substring(2);
            }

            return streetName;
        }

        private static bool IsStreetInObservedSet(IList<LogicalStreetLink> streetLinks, Set<ulong> observedLinkIds)
        {
            // Only the first link's id is checked; an empty list counts as seen.
            return streetLinks.Count <= 0 || observedLinkIds.Contains(streetLinks[0].LinkId);
        }

        private IList<LogicalStreetLink> SimilarStreetLinks(IList<LogicalStreetLink> streetLinks,
            StreetLink baseLink, LatLon searchStartPoint, out IList<LatLon> endsHit)
        {
            var res = new List<LogicalStreetLink>();
            endsHit = new List<LatLon>();
            // Index of the link where the walk starts, or -1 if the search point is not a link
            // boundary, in which case nothing matches.
            var searchStartIndex = SearchStartIndexInLinks(streetLinks, searchStartPoint);

            if (searchStartIndex >= 0) {
                // Example: links A(p0-p1), B(p1-p2), C(p2-p3) searched from p1 give index 1.
                // Forward adds B and C and reaches the end. Backward skips B and inserts A, giving
                // [A,B,C] with both p3 and p0 hit.
                bool beginHit = AddSimilarLinksToList(streetLinks, baseLink, res, searchStartIndex, 1);
                bool endHit = AddSimilarLinksToList(streetLinks, baseLink, res, searchStartIndex, -1);

                // beginHit means the forward walk reached the last link, so the far EndPoint is
                // the end hit.
                if (beginHit)
                    endsHit.Add(streetLinks[streetLinks.Count - 1].EndPoint);

                if (endHit)
                    endsHit.Add(streetLinks[0].StartPoint);
            }

            return res;
        }

        private int SearchStartIndexInLinks(IList<LogicalStreetLink> streetLinks, LatLon searchPoint)
        {
            int searchStartIndex = -1;
            // Assumes a non-empty list. The last EndPoint maps to the last index so a walk
            // starting there can still go backward; any other point must match some link's
            // StartPoint.
            if (searchPoint.Equals(streetLinks[streetLinks.Count - 1].EndPoint))
                searchStartIndex = streetLinks.Count - 1;
            else
                for (int i = 0; i < streetLinks.Count; i++) {
                    if (searchPoint.Equals(streetLinks[i].StartPoint)) {
                        searchStartIndex = i;
                        break;
                    }
                }

            return searchStartIndex;
        }

        private bool AddSimilarLinksToList(IList<LogicalStreetLink> candidateLinks, StreetLink baseLink,
            IList<LogicalStreetLink> similarLinks, int searchStartIndex, int increment)
        {
            // Walks from the start index in the given direction until a link differs from the base
            // or the list ends; true means the list's end was reached.
            for (int i = searchStartIndex; i >= 0 && i < candidateLinks.Count; i += increment) {
                if (AreStreetLinksSimilar(candidateLinks[i], baseLink)) {
                    if (increment > 0)
                        similarLinks.Add(candidateLinks[i]);
                    else if (i != searchStartIndex)
                        similarLinks.Insert(0, candidateLinks[i]);
                }
                else
                    return false;
            }

            return true;
        }

        private bool AreStreetLinksSimilar(LogicalStreetLink link1, StreetLink link2)
        {
            // With ContinuesOnSpeedLimitChange set, every link counts as similar.
            return (expansionFlags & ExpansionFlags.ContinuesOnSpeedLimitChange) > 0 || link1.SpeedLimit == link2.Flags.ImpliedSpeedLimit;
        }

        private void AddLinksToObservedSet(IList<LogicalStreetLink> streetLinks, Set<ulong> observedLinkIds)
        {
            foreach (var link in streetLinks)
                observedLinkIds.Add(link.LinkId);
        }

        private void AddLinksToResults(IList<LogicalStreetLink> streetLinks, List<LogicalStreetLink> resultsList)
        {
            double streetHeading = 0;
            double resultHeading = 0;
            double useHeading = 0;

            // With no results yet, the headings stay zero and the links go into an empty list,
            // where inserting and appending give the same order.
            if (resultsList.Count > 0 && streetLinks.Count > 0) {
                var resultMidPoint = MathUtil.Interpolate(resultsList[0].StartPoint, resultsList[0].EndPoint, 0.5);
                streetHeading = MathUtil.GetHeading(streetLinks[0].StartPoint, streetLinks[0].EndPoint);
                useHeading = MathUtil.GetHeading(streetLinks[0].StartPoint, resultMidPoint);
                // Direction of the results' first link: toward the second link's start, or toward
                // its own end when it is the only link.
                var searchLocation = (resultsList.Count > 1) ? resultsList[1].StartPoint : resultsList[0].EndPoint;
                resultHeading = MathUtil.GetHeading(resultsList[0].StartPoint, searchLocation);

                // A new street running more than 90 degrees against the results is reversed, and
                // its heading is turned too, e.g. 350 becomes (350 + 180) % 360 = 170.
                if (Math.Abs(MathUtil.HeadingDiff(streetHeading, resultHeading)) > 90) {
                    streetLinks = ArrayUtils.Reverse(streetLinks);
                    streetHeading = (streetHeading + 180) % 360;
                }
            }

            // If the new street heads toward the midpoint of the first result link, it lies before
            // the results and is prepended; otherwise it is appended.
            if (Math.Abs(MathUtil.HeadingDiff(streetHeading, useHeading)) < 90)
                resultsList.InsertRange(0, streetLinks);
            else
                resultsList.AddRange(streetLinks);
        }

        private void EnqueueHitStreetEnds(IList<LatLon> hitEnds)
        {
            foreach (var point in hitEnds)
                SearchLocations.Enqueue(point);
        }

        private bool HasVehicleFlag(LogicalStreetLink link)
        {
            // A link is kept if any one of these vehicle access flags is set.
            return
                link.Flags.AR_AUTO ||
                link.Flags.AR_BUS ||
                link.Flags.AR_CARPOOL ||
                link.Flags.AR_DELIV ||
                link.Flags.AR_EMERVEH ||
                link.Flags.AR_TAXIS ||
                link.Flags.AR_TRUCK;
        }

        private IList<LogicalStreetLink> StreetLinksForStreet(Street street)
        {
            var wholeStreet = LogicalStreetLink.Get(street);
            // Links without vehicle access are dropped, so every speed, start and end test sees
            // only drivable links.
            return new List<LogicalStreetLink>(ArrayUtils.FindAll(wholeStreet, HasVehicleFlag));
        }

        /// <summary>
        /// Pairs a postponed street with the queued location where it was found, so it can later be
        /// walked from that point.
        /// </summary>
        private class StreetNode
        {
            private Street _street;
            private LatLon _location;

            public StreetNode(Street street, LatLon location)
            {
                _street = street;
                _location = location;
            }

            public Street Street
            {
                get { return _street; }
            }

            public LatLon Location
            {
                get { return _location; }
            }
        }
    }
}
