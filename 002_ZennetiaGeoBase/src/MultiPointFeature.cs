/*
 * Presents a PointFeature's point list as one multipoint feature, taking the source's attribute
 * columns, values and Geometries array. WKT writes each point inside MULTIPOINT, and DistanceTo
 * returns the distance to the nearest point. Conversion to a native feature throws.
 */
using System;

namespace Zennetia.GeoBase
{
    [Obsolete("Use PointFeature")]
    [Internal.JSONSerializable]
    public class MultiPointFeature : GISObject, IMapFeature
    {
        [Internal.Serialize] public LatLon[] Points;

        internal MultiPointFeature(PointFeature point)
        {
            m_columns = point.m_columns;
            m_values = point.m_values;
            Points = point.Geometries;
        }

        public override string WKT
        {
            get
            {
                // Each point's own WKT is wrapped in parentheses, so two points give
                // MULTIPOINT((p1),(p2)), and an empty array gives MULTIPOINT().
                string[] pointsWKT = Array.ConvertAll(Points, p => "(" + p.WKT + ")");
                return string.Format("MULTIPOINT({0})", string.Join(",", pointsWKT));
            }
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // With no points the loop never runs and double.MaxValue is returned.
            double result = double.MaxValue;
            foreach (var geometry in Points)
            {
                result = Math.Min(result, geometry.DistanceTo(location, units));
            }
            return result;
        }

        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
