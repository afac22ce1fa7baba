/*
 * Models a polygon as one outer Ring plus any number of inner Rings, each a closed LineString; the
 * first ring passed to the constructor becomes the outer one. Containment counts edge crossings in
 * each ring, and every inner ring that holds a point flips the answer between inside and outside.
 * The intersection tests, distance methods and area all build on that rule and on each ring's
 * edges. AllRings yields the outer ring first and then the inner ones, and the distance, area and
 * ToNative code walks it. WKT output nests each ring's bare LineString text inside one pair of
 * brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.GeoBase.Geometry.WktParser;
using Zennetia.GeoBase.Internal;
using System.IO;

namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// A polygon can contain many sub polygons while only one top level polygon
    /// Polygons are usually used to represent regions.
    /// </summary>
    [JSONSerializable]
    public class Polygon : Geometry
    {
        /// <summary>
        /// A ring is a closed LineString - or in other words, a LineString with the same start and end points.
        /// </summary>
        [JSONSerializable]
        public class Ring
        {
            [Serialize]
            public LineString Points { get; internal set; }

            #region Constructor
            internal Ring()
            {
            }

            public Ring(LineString points)
            {
                Points = points;
            }

            public Ring(params LatLon[] points)
            {
                Points = new LineString(points);
            }
            #endregion
            #region Properties
            public BoundingBox BoundingBox
            {
                get { return Points.BoundingBox; }
            }
            #endregion

            #region Methods
            /// <summary>
            /// Casts a horizontal ray from the point and counts the edges it crosses at or to the
            /// point's right; an odd count means inside. Edges run only from Points[i] to Points[i
            /// + 1], so the ring must repeat its first point at the end to be closed.
            /// </summary>
            public bool Contains(LatLon point)
            {
                var count = 0;
                for (var i = 0; i < Points.Length - 1; i++)
                {
                    // One end of the edge must be at or below the point's _y and the other
                    // strictly above it, so a vertex lying on the ray is counted for only one of
                    // its two edges, and horizontal edges are skipped.
                    if (Points[i]._y <= point._y && Points[i + 1]._y > point._y ||
                        Points[i]._y > point._y && Points[i + 1]._y <= point._y)
                    {
                        //calculate intersection of y line with current polygon segment
                        var ds = (((double)point._y - Points[i]._y) / ((double)Points[i + 1]._y - Points[i]._y));
                        // mx is the _x at which the edge meets the ray, found by linear
                        // interpolation at fraction ds along the edge.
                        var mx = (Points[i]._x + ds * ((double)Points[i + 1]._x - Points[i]._x));
                        if (point._x <= mx)
                            count++;
                    }
                }

                return (count & 1) != 0;
            }

            public bool BoundaryIntersects(BoundingBox bbox)
            {
                var points = Points.Points;
                // Returns true as soon as any edge touches the box; the loop stops one point short
                // because each step also uses the next point.
                for (var i = 0; (i + 1) < points.Length; i++)
                    if (MathUtil.BoundingBoxTouchesLine(bbox, points[i], points[i + 1]))
                        return true;
                return false;
            }

            public bool BoundaryIntersects(LatLon[] line)
            {
                return MathUtil.LinesTouch(Points.Points, line);
            }

            /// <summary>
            /// Signed shoelace formula on x and y: the unit square (0,0),(1,0),(1,1),(0,1),(0,0)
            /// gives (0 + 1 + 1 + 0) / 2 = 1, and the same square listed the other way round gives
            /// -1.
            /// </summary>
            internal double QuickArea()
            {
                var points = Points.Points;
                var prev = 0.0;
                for (var i = 0; (i + 1) < points.Length; i++)
                {
                    prev += points[i].x * points[i + 1].y;
                    prev -= points[i].y * points[i + 1].x;
                }
                return prev / 2;
            }


            [Obsolete("Ring.PythagoreanDistanceTo() is obsolete. Please use Ring.QuickDistanceTo() instead.")]
            public double PythagoreanDistanceTo(LatLon loc, DistanceUnit units)
            {
                return QuickDistanceTo(loc, units);
            }

            public double QuickDistanceTo(LatLon loc, DistanceUnit units)
            {
                // A point inside the ring is at distance 0; otherwise the result is the distance
                // to the nearest edge, converted from degrees.
                if (Contains(loc))
                    return 0;
                int seg;
                return MathUtil.ConvertUnits(Points.QuickDistanceTo(loc, out seg), DistanceUnit.DEGREES, units);
            }

            public double DistanceTo(LatLon loc, DistanceUnit units)
            {
                if (Contains(loc))
                    return 0;
                int seg;
                return MathUtil.ConvertUnits(Points.DistanceTo(loc, out seg), DistanceUnit.DEGREES, units);
            }
            #endregion
        }

        #region Constructors

        [Serialize]
        public Ring OuterRing { get; set; }

        [Serialize]
        public Ring[] InnerRings { get; set; }

        private const string WktTypeName = "POLYGON";

        public Polygon(string wkt)
        {
            using(var ms = new MemoryStream(Encoding.UTF8.GetBytes(wkt)))
            {
                var p = new Parser(new Scanner(ms));
                p.Parse();
                var poly = (Polygon)p.Objects[0];
                OuterRing = poly.OuterRing;
                InnerRings = poly.InnerRings;
            }
        }

        internal Polygon()
        {
        }

        /// <summary>
        /// rings[0] becomes the outer ring and any others become inner rings; with no arguments,
        /// both properties stay null.
        /// </summary>
        public Polygon(params LineString[] rings)
        {
            if (rings.Length == 0)
                return;
            OuterRing = new Ring(rings[0]);
            InnerRings = new Ring[rings.Length - 1];
            for (var a = 0; a < InnerRings.Length; a++)
                InnerRings[a] = new Ring(rings[a + 1]);
        }
        #endregion
        #region WKT
        #region WKT

        /// <summary>
        /// Returns the wkt format of this Polygon
        /// </summary>
        public override string WKT
        {
            get
            {
                var sb = new StringBuilder(WktTypeName);
                GetBareWKT(sb);
                return sb.ToString();
            }
        }

        internal void GetBareWKT(StringBuilder sb)
        {
            sb.Append("(");
            // Produces POLYGON((outer),(inner),...), where LineString.GetBareWKT writes each
            // ring's bracketed list.
            OuterRing.Points.GetBareWKT(sb);
            foreach (var ring in InnerRings)
            {
                sb.Append(",");
                ring.Points.GetBareWKT(sb);
            }
            sb.Append(")");
        }

        /// <summary>
        /// Returns the wkt format of this Polygon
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
            OuterRing.Points.GetBareWKTWithZ(sb);
            foreach (var ring in InnerRings)
            {
                sb.Append(",");
                ring.Points.GetBareWKTWithZ(sb);
            }
            sb.Append(")");
        }

        #endregion

        #endregion

        #region Properties
        public override BoundingBox BoundingBox
        {
            // Only the outer ring is measured; the inner rings are not included.
            get { return OuterRing.BoundingBox; }
        }

        #endregion

        #region BoundaryTouches
        public bool Intersects(BoundingBox bbox)
        {
            // Cheap checks come first: the box centre lying inside the polygon, or the outer
            // ring's first point lying inside the box, each proves an overlap.
            if (Contains(bbox.Center) || bbox.Contains(OuterRing.Points.Points[0]))
                return true;

            // Any outer edge that touches the box means the two overlap.
            if (OuterRing.BoundaryIntersects(bbox))
                return true;

            // When no outer edge touches the box and the centre lies outside the outer ring, the
            // box is wholly outside.
            if (!OuterRing.Contains(bbox.Center))
                return false;

            // At this point the box lies inside the outer ring. A hole edge that touches the box
            // means overlap, and each hole that holds the centre flips outside, so the result is
            // true only when the centre lies in an even number of holes.
            var outside = true;
            foreach (var i in InnerRings)
            {
                if (i.BoundaryIntersects(bbox))
                    return true;
                if (i.Contains(bbox.Center))
                    outside = !outside;
            }

            return outside;
        }

        public bool Intersects(LatLon[] line)
        {
            // Go through points first since they are easiest, if for some reason a point is inside the polygon.
            foreach (var item in line)
                if (Contains(item))
                    return true;

            // When no vertex of the line is inside, an overlap requires the line to touch the
            // edges of the outer ring or of some inner ring.
            if (OuterRing.BoundaryIntersects(line))
                return true;

            foreach (var i in InnerRings)
            {
                if (i.BoundaryIntersects(line))
                    return true;
            }

            return false;
        }

        #endregion

        #region Contains
        public bool Contains(LatLon point)
        {
            // A point outside the outer ring is always outside. Each inner ring that holds the
            // point flips the answer, so a point in one hole is outside, and a point in a hole
            // nested inside another hole is inside.
            if (!OuterRing.Contains(point))
                return false;

            var inside = true;
            foreach (var r in InnerRings)
            {
                if(r.Contains(point))
                    inside = !inside;
            }

            return inside;
        }
        #endregion

        #region DistanceTo

        /// <summary>
        /// Uses Euclidean distance to calculate the distance to a point.
        /// </summary>
        [Obsolete("Polygon.PythagoreanDistanceTo() is obsolete. Please use Polygon.QuickDistanceTo() instead.")]
        public double PythagoreanDistanceTo(LatLon loc, DistanceUnit units)
        {
            return QuickDistanceTo(loc, units);
        }

        public double QuickDistanceTo(LatLon loc, DistanceUnit units)
        {
            if (Contains(loc))
                return 0;

            var shortestDist = double.MaxValue;

            int seg;

            // Every ring is measured, inner ones included, so a point inside a hole gets the
            // distance to the nearest boundary of either kind; seg is discarded.
            foreach (var i in AllRings)
                shortestDist = System.Math.Min(shortestDist, i.Points.QuickDistanceTo(loc, out seg));

            return MathUtil.ConvertUnits(shortestDist, DistanceUnit.DEGREES, units);
        }

        public double DistanceTo(LatLon loc, DistanceUnit units)
        {
            if (Contains(loc))
                return 0;

            var shortestDist = double.MaxValue;

            // Same as QuickDistanceTo, but uses LineString.DistanceTo for each ring.
            foreach (var i in AllRings)
                shortestDist = System.Math.Min(shortestDist, i.Points.DistanceTo(loc));

            return MathUtil.ConvertUnits(shortestDist, DistanceUnit.DEGREES, units);
        }

        /// <summary>
        /// The outer ring is yielded first, then the inner rings in array order; InnerRings must
        /// not be null for the second part to run.
        /// </summary>
        internal IEnumerable<Ring> AllRings
        {
            get
            {
                yield return OuterRing;
                foreach (var ring in InnerRings)
                    yield return ring;
            }
        }

        [Obsolete("Polygon.GetPythagoreanArea() is obsolete. Please use Polygon.QuickArea() instead.")]
        public double GetPythagoreanArea()
        {
            return QuickArea();
        }

        public double QuickArea()
        {
            var area = 0.0;

            // Adds up the signed area of every ring, so an inner ring wound opposite to the outer
            // ring reduces the total.
            foreach (var i in AllRings)
                area += i.QuickArea();

            return area;
        }

        #endregion



        internal unsafe GBMarshalHelper.NativePolygon* ToNative(System.IntPtr alloc)
        {
            var poly = (GBMarshalHelper.NativePolygon*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativePolygon));
            // Rings go into a native list in AllRings order, outer ring first, and each is
            // converted by LineString.ToNative with the same allocator.
            poly->rings = GBMarshalHelper.ToNativeList(alloc, AllRings, ring => new System.IntPtr(ring.Points.ToNative(alloc)));
            return poly;
        }
    }
}
