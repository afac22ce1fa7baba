namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// This class is used to perform geometric functions
    /// </summary>
    internal class GeometryUtil
    {
        /// <summary>
        /// Simplifies a set of points
        /// </summary>
        /// <param name="points">The points wish to be simplified</param>
        /// <param name="outMarkerArray">output the marker array</param>
        /// <param name="levelDist">The levelDist array of the the MultiLevelPointSimplifier</param>
        /// <param name="maxSimplificationDist">The max distance a point can move.</param>
        internal static LatLon[] SimplifyPoints(LatLon[] points, out int[] outMarkerArray, ref double[] levelDist, double maxSimplificationDist)
        {
            // Compacts points in place, so the caller's array is overwritten. Requires a non-empty
            // levelDist. Returns null when there are no points, or when every later point
            // duplicates the first.
            outMarkerArray = null;
            var size = points.Length;
            if (size == 0)
                return null;
            var markerArray = new int[size];

            // Both ends get the top level, so they always survive.
            markerArray[0] = levelDist.Length - 1;
            markerArray[size - 1] = levelDist.Length - 1;
            for (var i = 1; i < size - 1; i++)
            {
                // A point whose marker stays -1 is below every level and is dropped below.
                markerArray[i] = -1;
            }

            // The interior range is 1..size-2, anchored by indices 0 and size-1. A single point
            // gives an empty range.
            MarkSimplificationLevels(ref levelDist, ref points, ref markerArray, 1, size - 1, maxSimplificationDist);

            var retainedPoints = 1;

            for (var i = 1; i < size; i++)
            {
                // A consecutive duplicate of the last kept point is dropped whatever its level.
                if( points[i].Lon != points[retainedPoints-1].Lon || points[i].Lat != points[retainedPoints-1].Lat )
                {
                    if (markerArray[i] >= 0)
                    {
                        points[retainedPoints] = points[i];
                        markerArray[retainedPoints] = markerArray[i];
                        retainedPoints++;
                    }
                }
            }
            // Ok we've removed all points...
            // We are expecting the zeroth element to match the first.
            if (retainedPoints == 1)
                return null;

            var returnPoints = new LatLon[retainedPoints];
            outMarkerArray = new int[retainedPoints];
            for (var i = 0; i < retainedPoints; i++)
            {
                returnPoints[i] = points[i];
                outMarkerArray[i] = markerArray[i];
            }

            return returnPoints;
        }

        /// <summary>
        /// Marking points with their simplification level.
        /// </summary>
        internal static void MarkSimplificationLevels(ref double[] levelDist, ref LatLon[] pointList, ref int[] markers,
                                              int from, int to, double maxReductionDist)
        {
            // All points in between have had no match. So there's nothing left to search
            if (to - from <= 0)
            {
                return;
            }

            // The anchors are pointList[from-1] and pointList[to], and from..to-1 are the points
            // between them. Each call splits at one point and recurses, so depth can reach the
            // point count.
            var maxPerpDistance = -1.0;
            var splitIndex = -1;

            // A point's level is capped by the lower of its two anchors, which keeps the levels
            // nested.
            var deepestSimplification = System.Math.Min(markers[from - 1], markers[to]);
            var startPoint = pointList[from - 1];
            var endPoint = pointList[to];
            // Find the point in between, that is the furthest away from the line.
            for (var i = from; i < to; i++)
            {
                var p = pointList[i];
                var d = MathUtil.DistanceFromPointToLine(p, startPoint, endPoint, DistanceUnit.METERS);
                if (maxPerpDistance < d)
                {
                    maxPerpDistance = d;
                    splitIndex = i;
                }
            }
            int foundLevel;
            // Walks down from the cap and takes the first level whose threshold the deviation
            // exceeds, or -1 if none.
            for (foundLevel = deepestSimplification; foundLevel >= 0; foundLevel--)
            {
                if (maxPerpDistance > levelDist[foundLevel])
                    break;
            }

            // Below the top level, a span longer than maxReductionDist metres is split instead at
            // the point farthest from both anchors, kept at the cap level. For example, anchors
            // 5000 m apart with maxReductionDist 1000 keep a midway point even on a straight line.
            if (foundLevel < levelDist.Length - 1)
            {
                var totalDistance = startPoint.DistanceTo(endPoint, DistanceUnit.METERS);
                if (totalDistance > maxReductionDist)
                {
                    var maxDist = -1.0;
                    for (var i = from; i < to; i++)
                    {
                        var p = pointList[i];
                        var d = System.Math.Min(startPoint.DistanceTo(p, DistanceUnit.METERS),
                                         endPoint.DistanceTo(p, DistanceUnit.METERS));
                        if (maxDist < d)
                        {
                            maxDist = d;
                            splitIndex = i;
                        }
                    }
                    foundLevel = deepestSimplification;
                }
            }

            markers[splitIndex] = foundLevel;
            MarkSimplificationLevels(ref levelDist, ref pointList, ref markers, from, splitIndex, maxReductionDist);
            MarkSimplificationLevels(ref levelDist, ref pointList, ref markers, splitIndex + 1, to, maxReductionDist);
        }
    }
}
