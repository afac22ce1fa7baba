#region

using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Measurement;

#endregion

namespace Zennetia.GeoBase
{
    /// <summary>
    ///     Represents a rectangle with sides aligned with the lines of longitude and latitude
    /// </summary>
    public class BoundingBox
    {
        private const uint HemisphereUnits = 2147483520u;

        /// <summary>
        /// Add(LatLon) treats P1._x at this value together with P2._x of 0 as a flipped whole-earth
        /// box.
        /// </summary>
        private const uint FullCircleEdge = 4294967040u;

        /// <summary>
        ///     The southwest corner of the Bounding Box.
        ///     Similar to the first point in a rectangle.
        /// </summary>
        public LatLon P1;

        /// <summary>
        ///     The northeast corner of the Bounding Box.
        ///     Similar to the second point in a rectangle.
        /// </summary>
        public LatLon P2;

        private bool m_allowCrossAntimeridian;

        /// <summary>
        ///     When set to true, enables antimeridian-crossing candidate areas also to be considered the final added-to area.
        /// </summary>
        public bool AllowCrossAntimeridian
        {
            get { return m_allowCrossAntimeridian; }

            set
            {
                // Only a box whose corners are equal, such as a new empty one, may switch modes.
                // Add(BoundingBox) reads the flag on every call, so changing it mid-build would
                // mix the two rules.
                if (value != m_allowCrossAntimeridian && P1 != P2)
                    throw new BoundingBoxOperationException("AllowCrossAntimeridian may not be changed when P1 and P2 differ.");

                m_allowCrossAntimeridian = value;
            }
        }

        /// <summary>
        ///     Represents the top left corner of the bounding box
        /// </summary>
        public LatLon TopLeft
        {
            // Writing this sets P2.Lat and P1.Lon, so TopRight's latitude and BottomLeft's
            // longitude change with it.
            get { return new LatLon(P2.Lat, P1.Lon); }
            set
            {
                P2.Lat = value.Lat;
                P1.Lon = value.Lon;
            }
        }

        /// <summary>
        ///     Represents the top right corner of the bounding box
        /// </summary>
        public LatLon TopRight
        {
            get { return P2; }
            set { P2 = value; }
        }

        /// <summary>
        /// Right, Top, Left and Bottom read and write the raw unsigned fields directly.
        /// </summary>
        internal uint Right
        {
            get { return P2._x; }
            set { P2._x = value; }
        }

        internal uint Top
        {
            get { return P2._y; }
            set { P2._y = value; }
        }

        /// <summary>
        ///     Represents the bottom left corner of the bounding box
        /// </summary>
        public LatLon BottomLeft
        {
            get { return P1; }

            set { P1 = value; }
        }

        internal uint Left
        {
            get { return P1._x; }

            set { P1._x = value; }
        }

        internal uint Bottom
        {
            get { return P1._y; }
            set { P1._y = value; }
        }

        /// <summary>
        ///     Represents the bottom right corner of the bounding box
        /// </summary>
        public LatLon BottomRight
        {
            // Writing this sets P1.Lat and P2.Lon, so BottomLeft's latitude and TopRight's
            // longitude change with it.
            get { return new LatLon(P1.Lat, P2.Lon); }
            set
            {
                P1.Lat = value.Lat;
                P2.Lon = value.Lon;
            }
        }

        /// <summary>
        ///     Create an empty bounding box
        /// </summary>
        public BoundingBox()
        {
            m_allowCrossAntimeridian = true;
        }

        /// <summary>
        ///     Gets the width of the bounding box in degrees longitude
        /// </summary>
        public double Width
        {
            // Width wraps through 360, so a box from 170 to -170 reports 20, not -340.
            get { return LonDifference(P2.x, P1.x); }
        }

        /// <summary>
        ///     Gets the height of the bounding box in degrees latitude
        /// </summary>
        public double Height
        {
            get { return P2.y - P1.y; }
        }

        /// <summary>
        ///     Holds valid, entire-earth bounds
        /// </summary>
        public static BoundingBox WorldBounds
        {
            get { return new BoundingBox {BottomLeft = new LatLon(-90, -180), TopRight = new LatLon(90, 180)}; }
        }

        /// <summary>
        ///     Copy constructor.  Creates a clone of this bounding box..
        /// </summary>
        public BoundingBox(BoundingBox other)
        {
            // Both corners are still default and equal at this point, so this setter cannot throw.
            AllowCrossAntimeridian = other.AllowCrossAntimeridian; //Set this first, because Add(BBox) acts differently between these modes and doesn't check it
            //Use Add(BBox) instead of assigning everything directly to ensure the branching logic happens
            Add(other);
        }

        /// <summary>
        /// Raw coordinates are copied as-is, without validation, and AllowCrossAntimeridian stays
        /// false.
        /// </summary>
        internal BoundingBox(Rectangle rect)
        {
            P1 = LatLon.FromXY(rect.x1, rect.y1);
            P2 = LatLon.FromXY(rect.x2, rect.y2);
        }

        public Rectangle Rectangle
        {
            get
            {
                Rectangle rect = new Rectangle();

                rect.x1 = P1._x;
                rect.x2 = P2._x;
                rect.y1 = P1._y;
                rect.y2 = P2._y;
                return rect;
            }

            set
            {
                P1._x = value.x1;
                P2._x = value.x2;
                P1._y = value.y1;
                P2._y = value.y2;
            }
        }

        /// <summary>
        ///     Create a new Bounding box from the points given
        /// </summary>
        /// <param name="points"></param>
        public BoundingBox(params LatLon[] points)
        {
            // This constructor leaves AllowCrossAntimeridian false, unlike BoundingBox(). Added
            // points therefore only widen the box laterally and never move it across the
            // antimeridian.
            foreach (LatLon point in points)
                Add(point);
        }

        /// <summary>
        /// Points skip validation here. The box keeps the crossing mode that BoundingBox() turns
        /// on.
        /// </summary>
        internal static BoundingBox CreateWithoutValidation(params LatLon[] points)
        {
            var point = new BoundingBox();
            foreach (LatLon point1 in points)
                point.Add(point1, false);
            return point;
        }

        /// <summary>
        ///     Taken an invalid BBox and expand it to be valid
        /// </summary>
        public void Normalize()
        {
            if (P1.IsValid && P2.IsValid)
            {
                LatLon point = P2;
                P2 = P1;

                Add(point);
            }
        }

        /// <summary>
        ///     Center of the boundingbox.
        /// </summary>
        /// <remarks>
        ///     If the bounding box spans across a hemisphere, you would expect it's midpoint to be at 179, but it IS NOT.  It is
        ///     180.
        /// This is because we are applying the bbox's center across bboxes which don't span across a hemisphere, for example,
        /// one which contains points in both NZ and Hawaii
        /// </remarks>
        public LatLon Center
        {
            get
            {
                // The average of two crossing longitudes lands on the far side and is shifted by
                // 180. Example: 160 and -170 average -5, which gives 175, the midpoint of the
                // 30-degree span.
                if (P1.Lon.CompareTo(P2.Lon) <= 0)
                    return new LatLon((P1.Lat + P2.Lat)/2, (P1.Lon + P2.Lon)/2);
                if (((P1.Lon + P2.Lon)/2).CompareTo(0) > 0)
                    return new LatLon((P1.Lat + P2.Lat)/2, -180 + (P1.Lon + P2.Lon)/2);
                return new LatLon((P1.Lat + P2.Lat)/2, 180 + (P1.Lon + P2.Lon)/2);
            }
        }

        /// <summary>
        ///     Adds the specified increment to the width and height of the BoundingBox. You can shrink the Bounding box by
        ///     supplying negative xDegrees values.
        /// </summary>
        /// <param name="xDegrees"></param>
        /// <param name="yDegrees"></param>
        public void Inflate(double xDegrees, double yDegrees)
        {
            // A crossing box is unwrapped by adding 360 to its east edge so the edges can move
            // linearly. Example: 170..-170 becomes 170..190, inflating by 5 gives 165..195, and
            // that is stored as 165 and -165.
            double x1 = P1.x;
            double x2 = P2.x;
            if (x2 < x1)
                x2 += 360;
            x1 -= xDegrees;
            x2 += xDegrees;
            // Shrinking too far collapses both edges onto their midpoint rather than inverting the
            // box.
            if (x1 > x2)
            {
                x1 = x2 = (x1 + x2)*0.5;
            }
            else if (x2 - x1 >= 360)
            {
                // A width reaching 360 is clamped to the whole world instead of wrapping into a
                // thin sliver.
                x1 = -180;
                x2 = 180;
            }

            // Wraps edges back into -180..180 after the unwrap.
            if (x1 < -180)
                x1 += 360;
            if (x2 > 180)
                x2 -= 360;

            P1.x = x1;
            P2.x = x2;

            // Latitude clamps at the poles instead of wrapping and collapses the same way when
            // shrunk too far.
            double y1 = Math.Max(-90, P1.y - yDegrees);
            double y2 = Math.Min(90, P2.y + yDegrees);
            if (y1 > y2)
                y1 = y2 = (y1 + y2)*0.5;

            P1.y = y1;
            P2.y = y2;
        }

        /// <summary>
        ///     Inflates the bounding box on all edges by equal amounts in degrees
        /// </summary>
        /// <param name="degrees"></param>
        public void Inflate(double degrees)
        {
            // This is because a degree of longitude is a degree of latitude at the
            //equator, but becomes less at the poles. At sea level with earth circumference 40000km and a 360 degree circle,
            //at the equator one degree longitude meeans 111km*cos(0)=111km, but at the poles, one degree longitude means
            //111*cos(90)=0km, or none.
            double commonMul = degrees/Math.Cos(MathUtil.ToRadians(Center.y));
            double latMul = degrees;

            // At latitude 60 the cosine is 0.5, so 1 degree becomes 2 degrees of longitude. Near
            // the poles the value grows without bound, and the two-argument Inflate clamps it to
            // the whole world.
            Inflate(commonMul, latMul);
        }

        internal void Inflate(Distance distance)
        {
            Inflate(distance.Convert(DistanceUnit.DEGREES));
        }

        /// <summary>
        ///     Resizes the bounding box by the given amount.
        ///     For example, amount = 2 would double the size of the box, with the center unchanged
        /// </summary>
        /// <param name="amount"></param>
        public void InflateBy(double amount)
        {
            // An amount of 1 leaves the box unchanged, and values below 1 shrink it. Example:
            // width 10 with amount 2 moves each side by 5 and gives width 20.
            double multi = amount - 1;
            Inflate((Width*multi)/2, (Height*multi)/2);
        }


        /// <summary>
        ///     Insert the given point into the bbox.  Expand the box if necessary
        /// </summary>
        /// <param name="point"></param>
        public void Add(LatLon point)
        {
            Add(point, true);
        }

        internal void Add(LatLon point, bool validated)
        {
            // Only the public path validates. CreateWithoutValidation passes false.
            if (validated && !point.IsValid)
                throw new InvalidLatLonException("Cannot add invalid point " + point + " to BoundingBox");

            //If we don't even have one point yet, then the bbox is just that
            if (!P1.IsValid)
            {
                // P1's validity is the test for an empty box, so the first point becomes both
                // corners.
                P1 = point;
                P2 = point;
                return;
            }

            //If box is normal (doesn't cross antimeridian)
            if (P1._x <= P2._x)
            {
                //check Left edge
                if (P1._x > point._x)
                {
                    // With crossing allowed, a point west of the left edge instead becomes the new
                    // east edge, across the antimeridian, when it lies more than HemisphereUnits
                    // below P1._x; requiring P1._x above HemisphereUnits first keeps the unsigned
                    // subtraction from wrapping past zero.
                    if (AllowCrossAntimeridian && P1._x > HemisphereUnits && (P1._x - HemisphereUnits > point._x))
                        P2._x = point._x; //Cross the antimeridian and laterally extend the rectangle
                    else
                        P1._x = point._x; //Laterally extend the rectangle
                }
                    //check right edge
                else if (P2._x < point._x)
                {
                    // Mirror of the left-edge case. P2._x below HemisphereUnits keeps P2._x +
                    // HemisphereUnits under twice that value, so the uint sum cannot overflow.
                    if (AllowCrossAntimeridian && P2._x < HemisphereUnits && (P2._x + HemisphereUnits < point._x))
                        P1._x = point._x; //Cross the antimeridian and laterally extend the rectangle
                    else
                        P2._x = point._x; //Laterally extend the rectangle
                }
            }
                //check if the point lies within the rectangle
            else if (P1._x > point._x && P2._x < point._x)
            {
                // For a box that crosses, a point in the uncovered gap moves whichever edge is
                // nearer in raw units. A tie moves the left edge.
                if (P1._x - point._x <= point._x - P2._x)
                    P1._x = point._x; // point lies within left gap
                else
                    P2._x = point._x; // point lies within right gap
            }

            // if the bbox is the entire earth, make sure it's flipped 
            if (P1._x == FullCircleEdge && P2._x == 0)
            {
                // Swapped into the ordered form so later checks see a box that does not cross.
                P1._x = 0;
                P2._x = FullCircleEdge;
            }

            // vertical expansion
            if (P1._y > point._y)
                P1._y = point._y;
            else if (P2._y < point._y)
                P2._y = point._y;
        }

        /// <summary>
        ///     Adds one bbox to another, expanding the current one as needed to contain all of both.
        /// </summary>
        /// <param name="box">BoundingBox to expand by</param>
        public virtual void Add(BoundingBox box)
        {
            Add(box, true);
        }

        private double LonDifference(double lon1, double lon2)
        {
            // Eastward distance from lon2 to lon1, in the range 0 up to but not including 360.
            // Example: (-170, 170) gives 20, and equal inputs give 0.
            var num = lon1 - lon2;
            if (num < 0)
                return num + 360;
            return num;
        }

        internal virtual void Add(BoundingBox box, bool validated)
        {
            // An empty box takes the other box's corners. With crossing disabled, a crossing
            // source becomes the full longitude range.
            if (!P1.IsValid)
            {
                P1 = box.P1;
                P2 = box.P2;

                if (!AllowCrossAntimeridian && P2.Lon < P1.Lon)
                {
                    P1.Lon = -180;
                    P2.Lon = 180;
                }
            }
            else
            {
                if (AllowCrossAntimeridian)
                {
                    //Check made to fix the bug where unioning two bounding boxes encompassing a full hemisphere would
                    //make the union bounding box encompass a full globe, without checking and updating all points contained
                    //within the bounding box to be within the bounding box

                    //create two comparison bounding boxes (the new bounding box with the point that lead to the bounding box
                    //being updated as a candidate for lat/lon) and determine whether they contain a point on the middle
                    //latitude of the bounding box, if one does, it is the (eastern/western)most neighbor of the other and
                    //can ignored. If they do not contain the mid lat of the their neighbours, we can safely expand laterally
                    //towards one corner of the neighbouring bounding box, provided that both do not contain the middle latitude
                    //of each other.

                    double easternMod = Contains(new LatLon(Center.Lat, box.P1.Lon)) ? 0 : LonDifference(box.P1.Lon, P2.Lon);
                    // Each value is the eastward gap to the other box, from this box's east edge
                    // or from the other box's east edge. It is zero when the other box's edge
                    // already falls inside this box at the centre latitude.
                    double westernMod = Contains(new LatLon(Center.Lat, box.P2.Lon)) ? 0 : LonDifference(P1.Lon, box.P2.Lon);

                    // Longitude is extended toward the smaller nonzero gap. Ties, including both
                    // gaps zero, leave the edges to the widening steps below.
                    if (easternMod < westernMod && easternMod > 0)
                    {
                        P2.Lon = box.P2.Lon;
                    }
                    else if (westernMod < easternMod && westernMod > 0)
                    {
                        P1.Lon = box.P1.Lon;
                    }

                    // P1 is moved back from P2 by the wider of the current width and the span to
                    // the other box's west edge, then wrapped into -180..180. Example: this box
                    // -10..10 and another box 30..40 give an eastern gap of 20 and a western gap
                    // of 310. P2 becomes 40, the width becomes 50, and P1 stays -10.
                    double size = Math.Max(Width, LonDifference(P2.Lon, box.P1.Lon));
                    double ny = P2.Lon - size;

                    P1.Lon = (ny < -180) ? ny + 360 : ny;

                    // Same step for P2, measured from the P1 just computed, so the order of the
                    // two steps matters.
                    size = Math.Max(Width, LonDifference(box.P2.Lon, P1.Lon));
                    double nx = P1.Lon + size;

                    P2.Lon = (nx > 180) ? nx - 360 : nx;
                }
                else
                {
                    //The added box crosses the antimeridian, so span the whole globe
                    if (box.P2.Lon < box.P1.Lon)
                    {
                        P1.Lon = -180;
                        P2.Lon = 180;

                    }
                    else
                    {
                        if (box.P1.Lon < P1.Lon)
                            P1.Lon = box.P1.Lon;

                        if (box.P2.Lon > P2.Lon)
                            P2.Lon = box.P2.Lon;
                    }
                }

                if (box.P1.Lat < P1.Lat)
                    P1.Lat = box.P1.Lat;

                if (box.P2.Lat > P2.Lat)
                    P2.Lat = box.P2.Lat;
            }
        }

        /// <summary>
        ///     Determines whether a given point lies within the bounding box
        /// </summary>
        /// <param name="point">Point to check if bbox contains</param>
        /// <returns>True if point is within BBOX bounds, false otherwise</returns>
        public bool Contains(LatLon point)
        {
            // An empty box contains nothing. All four edges are inclusive.
            return P1.IsValid && ContainsPointLat(point) && ContainsPointLon(point);
        }

        private bool ContainsPointLat(LatLon point)
        {
            return P1._y <= point._y && !(P2._y < point._y);
        }

        private bool ContainsPointLon(LatLon point)
        {
            if (P1._x <= P2._x)
                return P1._x <= point._x && !(P2._x < point._x);
            // For a crossing box, a point is inside when it is at or east of P1, or at or west of
            // P2.
            return P1._x <= point._x || !(P2._x < point._x);
        }

        [Unobfuscated]
        internal LatLon ClosestPointTo(LatLon point)
        {
            // Invalid points and points already inside are returned unchanged.
            if (Contains(point) || !point.IsValid)
                return point;

            var newPoint = new LatLon(point);

            if (point._y > Top)
                newPoint.Lat = P2.Lat;
            else if (point._y < Bottom)
                newPoint.Lat = P1.Lat;

            // Longitude snaps to whichever edge is nearer going either way around the globe. A tie
            // goes to P2.
            if (!ContainsPointLon(point))
            {
                var diffP1 = Math.Min(LonDifference(P1.Lon, point.Lon), LonDifference(point.Lon, P1.Lon));
                var diffP2 = Math.Min(LonDifference(P2.Lon, point.Lon), LonDifference(point.Lon, P2.Lon));

                if (diffP1 < diffP2)
                    newPoint.Lon = P1.Lon;
                else
                    newPoint.Lon = P2.Lon;
            }

            return newPoint;
        }

        /// <summary>
        ///     Determines whether this bounding box intersects another one
        /// </summary>
        /// <param name="other">Other Bounding box for comparison</param>
        /// <returns>True if two bounding boxes intersect, false otherwise</returns>
        public bool Intersects(BoundingBox other)
        {
            if (!P1.IsValid)
                return false;
            if (P1._y > other.P2._y)
                return false;
            if (P2._y < other.P1._y)
                return false;
            if (P1._x <= P2._x)
            {
                if (other.P1._x <= other.P2._x)
                {
                    // Edges are inclusive, so boxes that only touch still intersect.
                    if (P1._x > other.P2._x)
                        return false;
                    if (P2._x < other.P1._x)
                        return false;
                    return true;
                }
                return other.P1._x < P2._x || other.P2._x > P1._x;
            }
            return other.P1._x > other.P2._x || (P1._x < other.P2._x || P2._x > other.P1._x);
        }

        /// <summary>
        ///     Finds the intersection between two bounding boxes
        /// </summary>
        /// <param name="other">The bboc to intersect against.</param>
        /// <returns>A new BoundingBox representing the intersection.</returns>
        public BoundingBox[] Intersection(BoundingBox other)
        {
            // Disjoint boxes give an empty array. A crossing box overlapping a non-crossing one at
            // both ends gives two pieces.
            if (!Intersects(other))
                return new BoundingBox[0];

            double lat1 = Math.Max(P1.Lat, other.P1.Lat);
            double lat2 = Math.Min(P2.Lat, other.P2.Lat);

            if (P1.Lon > P2.Lon && other.P1.Lon < other.P2.Lon)
            {
                var boundingBoxes = new List<BoundingBox>();
                if (P2.Lon > other.P1.Lon)
                {
                    var bbox = new BoundingBox();
                    bbox.P1.Lat = lat1;
                    bbox.P2.Lat = lat2;
                    bbox.P1.Lon = other.P1.Lon;
                    bbox.P2.Lon = Math.Min(P2.Lon, other.P2.Lon);
                    boundingBoxes.Add(bbox);
                }

                if (P1.Lon < other.P2.Lon)
                {
                    var bbox = new BoundingBox();
                    bbox.P1.Lat = lat1;
                    bbox.P2.Lat = lat2;
                    bbox.P1.Lon = Math.Max(P1.Lon, other.P1.Lon);
                    bbox.P2.Lon = other.P2.Lon;
                    boundingBoxes.Add(bbox);
                }
                return boundingBoxes.ToArray();
            }
            if (other.P1.Lon > other.P2.Lon && P1.Lon < P2.Lon)
                return other.Intersection(this);
            var box = new BoundingBox();
            box.P1.Lat = lat1;
            box.P2.Lat = lat2;
            box.P1.Lon = Math.Max(P1.Lon, other.P1.Lon);
            box.P2.Lon = Math.Min(P2.Lon, other.P2.Lon);
            return new[] {box};
        }

        /// <summary>
        ///     Determines if the bounding box is valid (both p1 and p2 are valid)
        /// </summary>
        public bool IsValid
        {
            get { return P1.IsValid && P2.IsValid; }
        }

        /// <summary>
        ///     Determines whether a given BBox lies within the bounding box
        /// </summary>
        /// <param name="box">BBOX to compare to</param>
        /// <returns>True if the given BBOX is within this BBOX, false otherwise</returns>
        public bool Contains(BoundingBox box)
        {
            return Contains(box.P1) && Contains(box.P2);
        }

        /// <summary>
        ///     Creates a copy of this bounding box
        /// </summary>
        /// <returns>A new instance with the same properties as this one</returns>
        public BoundingBox Clone()
        {
            // Only the corners are copied. AllowCrossAntimeridian goes back to true, whereas the
            // copy constructor carries it over.
            return new BoundingBox {P1 = P1, P2 = P2};
        }

        /// <summary>
        ///     Convert the bounding box to WKT format (A Polygon Format string)
        /// </summary>
        public string WKT
        {
            get
            {
                // Vertices go SW, SE, NE, NW, and P1 is repeated at the end because a WKT polygon
                // ring must be closed.
                var builder = new StringBuilder(@"Polygon((");
                builder.Append(P1.WKT);
                builder.Append(',');
                builder.Append(new LatLon(P1.Lat, P2.Lon).WKT);
                builder.Append(',');
                builder.Append(P2.WKT);
                builder.Append(',');
                builder.Append(new LatLon(P2.Lat, P1.Lon).WKT);
                builder.Append(',');
                builder.Append(P1.WKT);
                builder.Append(@"))");
                return builder.ToString();
            }
        }

        /// <summary>
        ///     Clips this bounding box to the given box and reports which sides were clipped
        /// </summary>
        /// <param name="boundingBoxClip"></param>
        /// <returns></returns>
        internal BoxSides ClipWith(BoundingBox boundingBoxClip)
        {
            // Modifies this box in place and returns the set of sides that were clipped.
            var clippedEdges = BoxSides.None;

            // If neither box crosses the antimeridian
            if (Left <= Right && boundingBoxClip.Left <= boundingBoxClip.Right)
            {
                //Check to see if the Left edge of the box is west of the Left edge of the clipping Box
                if (Left < boundingBoxClip.Left)
                {
                    // If the clip's left edge is past this box's right edge, the left edge
                    // collapses onto the right edge instead of inverting.
                    if (boundingBoxClip.Left < Right)
                        Left = boundingBoxClip.Left;
                    else
                        Left = Right;
                    clippedEdges |= BoxSides.Left;
                }

                // See if the eastern edge of the Bounding box is clipped by the eastern clipping edge
                if (Right > boundingBoxClip.Right)
                {
                    // Same collapse rule for the east edge.
                    if (boundingBoxClip.Right > Left)
                        Right = boundingBoxClip.Right;
                    else
                        Right = Left;
                    clippedEdges |= BoxSides.Right;
                }
            }
                // If we cross the antimeridian also check for clipping sides
            else if (boundingBoxClip.Left <= boundingBoxClip.Right)
            {
                Left = boundingBoxClip.Left;
                clippedEdges |= BoxSides.Left;
                if (Right > boundingBoxClip.Right)
                {
                    Right = boundingBoxClip.Right;
                    clippedEdges |= BoxSides.Right;
                }
            }
            else if (Left <= Right)
            {
                if (Right > boundingBoxClip.Right)
                {
                    Right = boundingBoxClip.Right;
                    clippedEdges |= BoxSides.Right;
                }
            }
            else
            {
                if (Left < boundingBoxClip.Left)
                {
                    Left = boundingBoxClip.Left;
                    clippedEdges |= BoxSides.Left;
                }
                if (Right > boundingBoxClip.Right)
                {
                    Right = boundingBoxClip.Right;
                    clippedEdges |= BoxSides.Right;
                }
            }

            //Check for top and bottom edge clipping

            if (Bottom < boundingBoxClip.Bottom)
            {
                Bottom = boundingBoxClip.Bottom;
                clippedEdges |= BoxSides.Bottom;
            }
            if (Top > boundingBoxClip.Top)
            {
                Top = boundingBoxClip.Top;
                clippedEdges |= BoxSides.Top;
            }

            return clippedEdges;
        }

        /// <summary>
        ///     Returns whether or not the passed object equal the box exactly
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var box = obj as BoundingBox;

            if (obj == null)
                return false;

            return Equals(box);
        }

        /// <summary>
        ///     Returns whether or not the passed object equal the box exactly
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(BoundingBox other)
        {
            if (other == null)
                return false;

            // Corners must match exactly. AllowCrossAntimeridian is not compared.
            return P1 == other.P1 && P2 == other.P2;
        }

        /// <summary>
        ///     Gets the hash code for this object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Boxes that are equal under Equals always produce the same hash.
            return (int) (P1.AsInt64 ^ P2.AsInt64);
        }
    }
}
