using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase
{
    /// <summary>
    /// Walks the route point by point, measuring distance covered so remaining distance is route
    /// length minus that plus the gap to the next point.
    /// </summary>
    internal class DistanceRemainingCalculator
    {
        DistanceMeter distanceMeter;
        double routeLength;

        IntersectionDescription nextIntersection;
        int nextPoint;

        internal DistanceRemainingCalculator() {}

        internal DistanceRemainingCalculator(IntersectionDescription firstIntersection, double totalDistance, DistanceUnit du)
        {
            Reset(firstIntersection, totalDistance, du);
        }

        public void Reset(IntersectionDescription firstIntersection, double totalDistance, DistanceUnit du)
        {
            nextIntersection = firstIntersection;
            routeLength = MathUtil.ConvertUnits(totalDistance, du, DistanceUnit.METERS);

            // Starts at the first inbound point with zero distance, so the first point itself adds
            // nothing.
            distanceMeter = new DistanceMeter(firstIntersection.inbound.points[0], 0.0);
            nextPoint = 0;

            // Moves onto the second point so LastPoint and NextPoint form the first segment.
            AdvancePoint();
        }

        /// <summary>
        /// Go to the next route point.
        /// </summary>
        /// <returns>True if now at new point, False if at end of route.</returns>
        public bool AdvancePoint()
        {
            LatLon[] points = nextIntersection.inbound.points;
            if (nextPoint + 1 < points.Length)
            {
                nextPoint++;
                distanceMeter.Add(points[nextPoint]);
                return true;
            }
            // Move to outbound intersection, skipping empty segments
            var nextNextIntersection = nextIntersection.next;
            IntersectionDescription lastIntersection = null;

            // Intersections whose inbound has fewer than two points have no segment to walk, so
            // they are skipped.
            while (nextNextIntersection != null && nextNextIntersection.inbound.points.Length < 2)
            {
                lastIntersection = nextNextIntersection;
                nextNextIntersection = nextNextIntersection.next;
            }
            if (nextNextIntersection != null)
            {
                nextIntersection = nextNextIntersection;
                nextPoint = 0;
                AdvancePoint();
            }
            else
            {
                // At the route end, nextPoint is set to -1 so the recursive call lands on point 0
                // of the last skipped intersection; if none was skipped, the position stays put.
                if (lastIntersection != null)
                {
                    nextIntersection = lastIntersection;
                    nextPoint = -1;
                    AdvancePoint();
                }
            }
            // False means the end of the route was reached rather than a new segment.
            return nextNextIntersection != null;
        }

        /// <summary>
        /// The inboundSegment parameter exists because, if we stray from the route, the DistanceRemainingCalculator
        /// will travel along the route. This would be ok in normal cases, but if the length of the remaining route is less
        /// than the deviation length then the remaining distance will end at 0m.
        /// </summary>
        public bool AdvanceTo(IntersectionDescription newInter, int inboundSegment)
        {
            /* We should only travel forward. If we have to go backwards
             * then we have actually deviated off the route.
             */
            if (nextIntersection != newInter)
            {
                // If the current intersection lies after newInter, reaching it would mean moving
                // backwards, so the call fails without moving.
                for (var nextInter = newInter.next; nextInter != null; nextInter = nextInter.next)
                {
                    if (nextInter == nextIntersection) return false;
                }
            }
            // Advance intersection if necessary
            while (nextIntersection != newInter)
            {
                if (!AdvancePoint()) return false;
            }
            // Clamped so a segment index beyond the inbound's last segment cannot run past the
            // end.
            inboundSegment = MathUtil.Clamp(inboundSegment, 0, nextIntersection.inbound.points.Length - 2);
            // Advance points if necessary
            while (nextPoint < inboundSegment + 1)
            {
                if (!AdvancePoint()) return false;
            }
            return true;
        }

        public LatLon NextPoint
        {
            get
            {
                return nextIntersection.inbound.points[nextPoint];
            }
        }

        public LatLon LastPoint
        {
            get
            {
                // Requires nextPoint of at least 1; at 0 this indexes -1.
                return nextIntersection.inbound.points[nextPoint - 1];
            }
        }

        /// <summary>
        /// The next intersection on the route.
        /// </summary>
        public IntersectionDescription NextIntersection { get { return nextIntersection; } }

        public double DistanceToNextPoint(DistanceUnit du, LatLon pos)
        {
            // With no previous point there is no segment to project onto, so no extra distance is
            // added.
            if (nextPoint > 0)
            {
                LatLon projectedPos = MathUtil.QuickClosestPointOnLine(pos, LastPoint, NextPoint);
                return projectedPos.DistanceTo(NextPoint, du);
            }
            return 0.0;
        }

        public double DistanceRemaining(DistanceUnit du)
        {
            LatLon current;
            if (nextIntersection.inbound.points.Length == 1)
                current = nextIntersection.inbound.points[0];
            else
                current = nextIntersection.inbound.points[nextPoint - 1];
            return DistanceRemaining(du, current);
        }

        public double DistanceRemaining(DistanceUnit du, LatLon pos)
        {
            // Example: route 1000 m, 400 m walked to the next point, 30 m from pos to it gives 630
            // m.
            return MathUtil.ConvertUnits(routeLength, DistanceUnit.METERS, du) - distanceMeter.Distance(du) + DistanceToNextPoint(du, pos);
        }

        public DistanceRemainingCalculator Clone()
        {
            var c = new DistanceRemainingCalculator();
            c.nextIntersection = nextIntersection;
            c.nextPoint = nextPoint;
            c.distanceMeter = distanceMeter.Clone();
            c.routeLength = routeLength;
            return c;
        }
    }
}
