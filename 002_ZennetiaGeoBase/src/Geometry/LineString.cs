/*
 * Holds an ordered array of LatLon points as a polyline and offers measures on it: path length
 * through a DistanceMeter, a bounding box, the distance to the nearest segment, the position along
 * the line, and WKT text in both directions. The string constructor runs the WKT Parser and keeps
 * the points of the first parsed object, while WKT and GetBareWKT write the text back out; Polygon
 * reuses GetBareWKT for each of its rings. DistanceTo and QuickDistanceTo scan every segment and
 * report the index of the nearest one, which PercentAlong then builds on. Points is a public
 * settable array, so the indexer, FirstPoint, LastPoint and ToNative all read or write that same
 * array.
 */
using System;
using System.IO;
using System.Text;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Geometry.WktParser;
using Zennetia.GeoBase.Internal;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// LineStrings represent a serial collection of many waypoints.
    /// </summary>
    [JSONSerializable]
    public class LineString : Geometry
    {
        [Serialize]
        public LatLon[] Points { get; set; }

        #region Constructor
        internal LineString()
        {
            // Starts with an empty array rather than null so that Add and the point loops can run
            // at once.
            Points = new LatLon[0];
        }

        public LineString(params LatLon[] points)
        {
            // The params array is stored as it is, so a caller that passes its own array shares it
            // with this LineString and later writes show in both.
            Points = points;
        }

        private const string WktTypeName = "LINESTRING";

        public LineString(string wkt)
        {
            using(var ms = new MemoryStream(Encoding.UTF8.GetBytes(wkt)))
            {
                var p = new Parser(new Scanner(ms));
                p.Parse();
                // Only the first parsed object is kept; the cast throws InvalidCastException when
                // that object is a Polygon or a point, and indexing an empty Objects list throws.
                var ls = (LineString)p.Objects[0];
                Points = ls.Points;
            }
        }
        #endregion

        #region Properties
        public int Length
        {
            // A null array counts as zero points, so loops bounded by Length do nothing.
            get { return Points != null ? Points.Length : 0; }
        }

        public LatLon this[int n]
        {
            get { return Points[n]; }
            set { Points[n] = value; }
        }

        public bool IsLoop
        {
            // At least four points with equal ends are needed, so A,B,C,A is a loop but A,B,A is
            // not.
            get { return Length >= 4 && Points[0] == Points[Length - 1]; }
        }

        public LineString Reverse
        {
            get
            {
                // Fills a new array from the back, so [a, b, c] becomes [c, b, a]; the original
                // array is left unchanged.
                var newPoints = new LatLon[Length];
                var b = Length - 1;
                for (var a = 0; a < Length; a++)
                    newPoints[b--] = this[a];
                return new LineString(newPoints);
            }
        }

        public void Add(LatLon point)
        {
            // Each call copies every point into an array one longer, so appending n points one at
            // a time copies about n²/2 entries.
            var newPoints = new LatLon[Points.Length + 1];
            for (var i = 0; i < Points.Length; i++)
                newPoints[i] = Points[i];
            newPoints[newPoints.Length - 1] = point;
            Points = newPoints;
        }

        public double LineLength(DistanceUnit unit)
        {
            // The meter is fed every point in order and reports the total in the requested unit.
            var d = new DistanceMeter();
            d.AddPoints(Points);
            return d.Distance(unit);
        }

        public override BoundingBox BoundingBox
        {
            get
            {
                var box = new BoundingBox();
                for (var i = 0; i < Length; i++)
                    box.Add(Points[i]);
                return box;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// A public GetEnumerator lets foreach walk a LineString directly even though the class
        /// implements no enumerable interface.
        /// </summary>
        public IEnumerator<LatLon> GetEnumerator()
        {
            foreach (var point in Points)
                yield return point;
        }

        /// <summary>
        /// Returns a copy of count points beginning at start: with Length 5, start 3 and count 2 it
        /// gives points 3 and 4, while count 3 throws because 3 + 3 &gt; 5.
        /// </summary>
        public LineString Substring(int start, int count)
        {
            if (start < 0 || start >= Length)
                throw new UnexpectedArgumentException("start must be greater than 0 and less than the length of this LineString");

            if (start + count > Length)
                throw new UnexpectedArgumentException("A section of the requested sub-string lies outside of this LineString. Ensure: count <= LineString.Length - start");

            var points = new LatLon[count];
            for (var i = start; i < start + count; i++)
                points[i - start] = Points[i];

            return new LineString(points);
        }
        #endregion

        #region DistanceTo


        /// <summary>
        /// Reads and writes go straight into the Points array, so setting FirstPoint changes this
        /// line in place, and an empty line throws IndexOutOfRangeException.
        /// </summary>
        public LatLon FirstPoint
        {
            get { return Points[0]; }
            set { Points[0] = value; }
        }

        public LatLon LastPoint
        {
            get { return Points[Points.Length - 1]; }
            set { Points[Points.Length - 1] = value; }
        }

        public double DistanceTo(LatLon point, out int segment)
        {
            // Starting at double.MaxValue means a line with fewer than two points returns that
            // value with segment 0, because the loop never runs.
            var shortestDist = double.MaxValue;
            segment = 0;
            for (var i = 0; i < Length - 1; i++)
            {
                // Segment i runs from Points[i] to Points[i + 1], and distances are measured in
                // degrees; the overload that takes a unit converts them afterwards.
                var dist = MathUtil.DistanceFromPointToLine(point, Points[i], Points[i + 1], DistanceUnit.DEGREES);
                // Strict less-than keeps the earliest segment when two are equally near.
                if (dist < shortestDist)
                {
                    shortestDist = dist;
                    segment = i;
                }
            }
            return shortestDist;
        }

        /// <summary>
        /// Uses Euclidean distance to calculate the distance to a point.
        /// </summary>
        [Obsolete("LineString.PythagoreanDistanceTo() is obsolete. Please use LineString.QuickDistanceTo() instead.")]
        public double PythagoreanDistanceTo(LatLon point, out int segment)
        {
            return QuickDistanceTo(point, out segment);
        }

        /// <summary>
        /// Uses Euclidean distance to calculate the distance to a point.
        /// </summary>
        public double QuickDistanceTo(LatLon point, out int segment)
        {
            var shortestDist = double.MaxValue;
            segment = 0;
            for (var i = 0; i < Length - 1; i++)
            {
                double dx;
                // Same scan as DistanceTo but with MathUtil's quick estimate; the dx output is not
                // used.
                var dist = MathUtil.QuickDistanceFromPointToLine(point, Points[i], Points[i + 1], DistanceUnit.DEGREES, out dx);
                if (dist < shortestDist)
                {
                    shortestDist = dist;
                    segment = i;
                }
            }
            return shortestDist;
        }

        /// <summary>
        /// Calculate the distance to a point.
        /// </summary>
        public double DistanceTo(LatLon point, out int segment, DistanceUnit unit)
        {
            // Converts from degrees, the unit in which the segment scan works.
            return MathUtil.ConvertUnits(DistanceTo(point, out  segment), DistanceUnit.DEGREES, unit);
        }


        /// <summary>
        /// Calculate the distance to a point.
        /// </summary>
        public double DistanceTo(LatLon point)
        {
            int segment;
            return DistanceTo(point, out segment);
        }

        /// <summary>
        /// Calculate the distance to a point.
        /// </summary>
        public double DistanceTo(LatLon point, DistanceUnit units)
        {
            int segment;
            return DistanceTo(point, out  segment, units);
        }

        #endregion


        #region WKT



        /// <summary>
        /// Returns the wkt format of this LineString
        /// </summary>
        public override string WKT
        {
            get
            {
                // The type name is followed directly by the bracket, with no space, giving
                // LINESTRING( then the points' WKT joined by commas and a closing bracket.
                var sb = new StringBuilder(WktTypeName);
                GetBareWKT(sb);
                return sb.ToString();
            }
        }

        internal void GetBareWKT(StringBuilder sb)
        {
            // Writes only the bracketed point list, without the type name, so that Polygon can
            // embed each ring's list in its own text.
            sb.Append("(");
            for (var i = 0; i < Length; i++)
            {
                sb.Append(Points[i].WKT);
                if (i < Length - 1)
                    sb.Append(",");
            }
            sb.Append(")");
        }

        /// <summary>
        /// Returns the wkt format of this LineString
        /// </summary>
        public string WKTWithZ
        {
            get
            {
                var sb = new StringBuilder(WktTypeName);
                GetBareWKTWithZ(sb);
                return sb.ToString();
            }
        }

        internal void GetBareWKTWithZ(StringBuilder sb)
        {
            sb.Append("(");
            for (var i = 0; i < Length; i++)
            {
                // Same layout as GetBareWKT, but each point writes its WKTWithZ form, which
                // matches the parser's Z rules that read a third number per point.
                sb.Append(Points[i].WKTWithZ);
                if (i < Length - 1)
                    sb.Append(",");
            }
            sb.Append(")");
        }

        #endregion

        /// <summary>
        /// Returns the fraction of the line's length at which the spot nearest to Loc lies, and
        /// reports through left which side of the nearest segment Loc is on.
        /// </summary>
        public double PercentAlong(LatLon Loc, out bool left)
        {
            int seg;
            // Only the index of the nearest segment is needed here; the distance itself is
            // dropped.
            DistanceTo(Loc, out seg);

            var At = 0.0;
            var d = new DistanceMeter();
            for (var i = 0; i < Length; i++)
            {
                d.Add(Points[i]);
                // At takes the meter reading at the moment Points[seg] has been added, which is
                // the path length from the first point up to the start of the nearest segment.
                if (i == seg)
                    At = d.Distance(DistanceUnit.RADIANS);
            }

            var len = d.Distance(DistanceUnit.RADIANS);

            // The projection of Loc onto the nearest segment is metered from that segment's start
            // and added to At. For three equally spaced points, with the projection halfway along
            // segment 1, At is 1.5 segment lengths out of 2, which gives 0.75.
            var closest = MathUtil.QuickClosestPointOnLine(Loc, Points[seg], Points[seg + 1]);

            d.ClearFull();
            d.Add(Points[seg]);
            d.Add(closest);
            At += d.Distance(DistanceUnit.RADIANS);

            left = MathUtil.LeftOrRight(Loc, Points[seg], Points[seg + 1]);

            return At / len;
        }
        internal unsafe GBMarshalHelper.NativeLineString* ToNative(System.IntPtr alloc)
        {
            // The header and the point buffer both come from the given allocator handle, and each
            // LatLon is copied by value into the buffer, which sizeof(LatLon) allows because
            // LatLon is a struct.
            var lineString = (GBMarshalHelper.NativeLineString*)GBMarshalHelper.Alloc(alloc, sizeof (GBMarshalHelper.NativeLineString));
            lineString->num_points = (uint)(Points.Length);
            lineString->points = (LatLon*)GBMarshalHelper.Alloc(alloc, sizeof (LatLon) * (int)lineString->num_points);
            for (var a = 0; a < Points.Length; a++)
                lineString->points[a] = Points[a];
            return lineString;
        }
    }
}
