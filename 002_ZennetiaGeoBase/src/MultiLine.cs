/*
 * Splits a Line feature that holds several line strings into one Line per line string, and
 * presents them together as a single multi-line feature. The constructor gives every part the
 * source's flags, name, attribute columns and values, and exactly one geometry. WKT joins the
 * parts into one MULTILINESTRING text, and DistanceTo returns the nearest part's distance.
 * Conversion to a native feature is not supported and throws.
 */
using System;
using System.Text;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    [Obsolete("Use Line")]
    [Internal.JSONSerializable]
    public class MultiLine : GISObject, IMapFeature
    {
        [Internal.Serialize] public Line[] Lines;

        internal MultiLine(Line line)
        {
            m_columns = line.m_columns;
            m_values = line.m_values;
            // Each LineString of the source becomes its own Line with a one-element Geometries
            // array, so a source with three line strings yields three parts.
            Lines = ArrayUtils.ConvertAll(line.Geometries, (LineString ls) =>
            {
                var newline = new Line();
                newline.Flags = line.Flags;
                newline.m_columns = line.m_columns;
                newline.m_name = line.m_name;
                newline.m_values = line.m_values;
                newline.Geometries = new[] {ls};
                return newline;
            });
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.None; }
        }

        public override string WKT
        {
            get
            {
                // With no parts this returns an empty string rather than the text
                // "MULTILINESTRING()".
                if (Lines.Length == 0)
                    return string.Empty;

                var sb = new StringBuilder();
                sb.Append("MULTILINESTRING(");
                // The separator is empty for the first part, so commas fall only between parts,
                // giving MULTILINESTRING(a,b) for two parts.
                string separator = "";
                foreach (Line gisObj in Lines)
                {
                    sb.Append(separator);
                    // Index 0 covers the whole part, because the constructor gives each part
                    // exactly one geometry.
                    gisObj.Geometries[0].GetBareWKT(sb);
                    separator = ",";
                }
                sb.Append(")");

                return sb.ToString();
            }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // Starting at MaxValue means an empty Lines array returns double.MaxValue.
            double result = double.MaxValue;
            foreach (GISObject gisObj in Lines)
            {
                result = Math.Min(result, gisObj.DistanceTo(location, units));
            }

            return result;
        }

        internal override unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            throw new NotSupportedException();
        }
    }
}
