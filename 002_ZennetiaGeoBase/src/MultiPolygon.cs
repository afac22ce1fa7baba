/*
 * Splits a Polygon feature that holds several geometries into one single-geometry Polygon per
 * geometry, and presents them together as a multi-polygon feature. Each part gets the source's
 * flags, name, attribute columns and values. WKT joins the parts into one MULTIPOLYGON text, and
 * DistanceTo returns the nearest part's distance. Conversion to a native feature throws.
 */
using System;
using System.Text;

namespace Zennetia.GeoBase
{
    [Internal.JSONSerializable]
    [Obsolete("Use Polygon")]
    public class MultiPolygon : GISObject, IMapFeature
    {
        [Internal.Serialize] private Polygon[] Polygons;

        internal MultiPolygon(Polygon feature)
        {
            m_columns = feature.m_columns;
            m_values = feature.m_values;
            // The private parts array is filled only here, with one Polygon per source geometry.
            Polygons = Array.ConvertAll(feature.Geometries, polygon =>
            {
                Polygon newPolygon = new Polygon();
                newPolygon.Flags = feature.Flags;
                newPolygon.m_columns = feature.m_columns;
                newPolygon.m_name = feature.m_name;
                newPolygon.m_values = feature.m_values;
                newPolygon.Geometries = new[] {polygon};
                return newPolygon;
            });
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // With no parts the result stays double.MaxValue; each part holds one geometry, so its
            // DistanceTo never takes the null-geometry branch.
            double result = double.MaxValue;
            foreach (Polygon remotePolygon in Polygons)
            {
                result = Math.Min(result, remotePolygon.DistanceTo(location, units));
            }

            return result;
        }

        public override string WKT
        {
            get
            {
                // This has no empty check, unlike MultiLine, so no parts gives "MULTIPOLYGON()".
                var sb = new StringBuilder("MULTIPOLYGON(");
                string separator = "";
                foreach (Polygon gisObj in Polygons)
                {
                    sb.Append(separator);
                    // Each part was built with exactly one geometry, so index 0 covers it.
                    gisObj.Geometries[0].GetBareWKT(sb);
                    separator = ",";
                }
                sb.Append(")");
                return sb.ToString();
            }
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
