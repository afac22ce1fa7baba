/*
 * Finds where a straight segment AB crosses each segment of a LineString, treating Lat and Lon as
 * coordinates on a flat plane. One point is collected for each crossing segment, in line order.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geometry
{
    /// <summary>
    /// Extensions specific to geometric LineStrings
    /// </summary>
    public static class LineStringExtensions
    {
        public static List<LatLon> LineSegmentIntersections(this LineString lineString, LatLon A, LatLon B)
        {
            var results = new List<LatLon>();

            for (var segment = 0; segment < lineString.Length - 1; segment++)
            {
                var C = lineString[segment];
                var D = lineString[segment + 1];
                var intersection = default(LatLon);
                if (LineSegmentLineSegmentIntersection(A, B, C, D, ref intersection))
                    results.Add(intersection);
            }
            return results;
        }

        /// <summary>
        /// Solves A + t(B - A) = C + s(D - C) with 2D cross products, where fraction1 is t along AB
        /// and fraction2 is s along CD. For A=(0,0), B=(2,0), C=(1,-1) and D=(1,1) as (lon, lat),
        /// denom is 4, both fractions are 0.5, and the result is (1, 0).
        /// </summary>
        private static bool LineSegmentLineSegmentIntersection(LatLon A, LatLon B, LatLon C, LatLon D, ref LatLon result)
        {
            var distAB = -D.Lat*A.Lon - D.Lon*C.Lat + D.Lat*C.Lon + C.Lat*A.Lon + D.Lon*A.Lat - C.Lon*A.Lat;
            var denom = D.Lat*B.Lon - D.Lat*A.Lon - C.Lat*B.Lon + C.Lat*A.Lon - D.Lon*B.Lat + D.Lon*A.Lat + C.Lon*B.Lat - C.Lon*A.Lat;

            var distanceC_AB = -(C.Lat*B.Lon - C.Lat*A.Lon - A.Lat*B.Lon - C.Lon*B.Lat + A.Lon*B.Lat + C.Lon*A.Lat);

            var denom_t2 = D.Lat*B.Lon - D.Lat*A.Lon - C.Lat*B.Lon + C.Lat*A.Lon - D.Lon*B.Lat + D.Lon*A.Lat + C.Lon*B.Lat - C.Lon*A.Lat;

            // A near-zero cross product means the segments are parallel or one of them has no
            // length, so no single crossing exists.
            if (-0.0000000001 < denom && denom < 0.0000000001 || -0.0000000001 < denom_t2 && denom_t2 < 0.0000000001)
            {
                // Parallel to far away
                return false;
            }

            // "time"
            var fraction1 = distAB/denom;
            var fraction2 = distanceC_AB/denom_t2;

            // The 0.0001 margin accepts crossings that fall just past an endpoint, so segments
            // that meet end to end still report a point.
            if (fraction1 >= 0 - 0.0001 && fraction1 <= 1 + 0.0001
                && fraction2 >= 0 - 0.0001 && fraction2 <= 1 + 0.0001)
            {
                result.Lon = A.Lon + fraction1*(B.Lon - A.Lon);
                result.Lat = A.Lat + fraction1*(B.Lat - A.Lat);
                return true;
            }
            return false;
        }
    }
}
