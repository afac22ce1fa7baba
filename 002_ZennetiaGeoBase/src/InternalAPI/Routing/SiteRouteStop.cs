using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    using Polygon = Zennetia.GeoBase.Geometry.Polygon;

    /// <summary>
    /// Represents a RouteStop with metadata about the yard at the stop.
    /// This is used as stops for optimized routes with yard geometry.
    /// </summary>
    [JSONSerializable]
    [Preserve(AllMembers = true)]
    public class SiteRouteStop : RouteStop
    {
        [Serialize]
        public Polygon YardPolygon { get; set; }
        [Serialize]
        public double RadiusMeters { get; set; }

        internal SiteRouteStop()
        {
        }

        /// <summary>
        /// The ring is closed by repeating the first point when needed; a null or empty array fails
        /// inside EnsurePolygonClosed.
        /// </summary>
        public SiteRouteStop(LatLon position, LatLon[] polygonPoints) : base(position)
        {
            var lineString = new LineString(EnsurePolygonClosed(polygonPoints));
            YardPolygon = new Polygon(new[] { lineString });
        }

        public SiteRouteStop(LatLon position, double radiusMeters) : base(position)
        {
            RadiusMeters = radiusMeters;
        }

        private LatLon[] EnsurePolygonClosed(LatLon[] points)
        {
            LatLon[] newPoints;
            // For example, three distinct points A, B, C become A, B, C, A, while an array that
            // already ends with A is used unchanged.
            if (points[0].Equals(points[points.Length - 1]))
            {
                newPoints = points;
            }
            else
            {
                newPoints = new LatLon[points.Length + 1];
                points.CopyTo(newPoints, 0);
                newPoints[points.Length] = points[0];
            }

            return newPoints;
        }

        private bool CircularYardContainsPoint(LatLon point)
        {
            // The comparison is strict, so a point exactly on the radius counts as outside; with
            // radius 0, no point is ever inside.
            return Point.DistanceTo(point, DistanceUnit.METERS) < RadiusMeters;
        }

        /// <summary>
        /// Returns true if the provided point is within the yard of this stop.
        /// </summary>
        /// <param name="point">The point to test for containment</param>
        public bool ContainsPoint(LatLon point)
        {
            // A polygon yard is tried first, and the radius test is still used as a fallback even
            // when a polygon is set.
            return ((YardPolygon != null && YardPolygon.Contains(point)) || CircularYardContainsPoint(point));
        }
    }
}
