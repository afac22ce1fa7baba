/*
 * Polygon feature holding one or more geometry polygons with a name, abbreviation, type flags, and
 * height and clearance in meters. Contains and DistanceTo check every geometry, stopping at the
 * first hit or keeping the smallest distance. WKT gives a single polygon's own text, or one
 * MULTIPOLYGON text when there are several. The obsolete Geometry and Rings properties and the
 * nested Ring class read and write only the first geometry. Serialize attributes limit some
 * members to ranges of format versions.
 */
using System;
using System.Text;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Measurement;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase
{
    [Internal.JSONSerializable]
    public partial class Polygon : GISObject
    {
        /// <summary>
        /// Values count from 0 up to Buildings at 5, then jump to Airports at 8, leaving 6 and 7
        /// unnamed; the rest follow on, so Cemeteries is 9 and MergedWaterPolygons is 26.
        /// </summary>
        public enum Flag
        {
            Oceans = 0,
            States,
            Cities,
            Bays,
            Water,
            Buildings,
            Airports = 8,
            Cemeteries,
            Hospitals,
            IndustrialComplexes,
            MilitaryBases,
            NationalParks,
            StateParks,
            CountyParks,
            ShoppingCenters,
            SportsComplexes,
            Colleges,
            AircraftRoads,
            GolfCourses,
            NativeAmericanReservations,
            Countries,
            Counties,
            Islands,
            MergedLandPolygons,
            MergedWaterPolygons
        };

        [Internal.Serialize(StartAtVersion = "4.41"), Internal.OptionalMember]
        internal short _height;

        [Internal.Serialize(StartAtVersion = "4.41"), Internal.OptionalMember]
        internal short _clearance;

        [Internal.Serialize] internal string m_name;

        [Internal.Serialize, Internal.OptionalMember] internal string m_abbrev;

        [Internal.Serialize] public int Flags;

        public Polygon()
            : this(new Geometry.Polygon[0])
        {
        }

        public Polygon(params Geometry.Polygon[] polygons)
        {
            Geometries = polygons;
        }

        public Distance Height
        {
            // The stored short is taken as meters, so a stored 12 becomes a Distance of 12 meters.
            get { return new Distance {Value = _height, Unit = DistanceUnit.METERS}; }
        }

        public Distance Clearance
        {
            get { return new Distance {Value = _clearance, Unit = DistanceUnit.METERS}; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string Abbreviation
        {
            get { return m_abbrev; }
        }

        public Flag Type
        {
            // This is a plain cast, so a Flags value with no named member, such as 6, still comes
            // back as an unnamed Flag value.
            get { return (Flag) Flags; }
        }

        [Internal.Serialize(StartAtVersion = "3.8.0.0")]
        public Geometry.Polygon[] Geometries { get; set; }

        [Obsolete("Use Geometries")]
        public Geometry.Polygon Geometry
        {
            get
            {
                // Null and empty arrays both give null here, unlike Rings, which indexes the first
                // geometry directly.
                if (Geometries != null && Geometries.Length > 0)
                    return Geometries[0];
                return null;
            }
            // Setting this replaces all existing geometries with a one-element array.
            set { Geometries = new[] {value}; }
        }

        [Obsolete("Use Polygon.Geometries")]
        [Internal.Serialize(StartAtVersion = "3.6.0.5", StopAtVersion = "3.8.0.0")]
        public Ring[] Rings
        {
            get
            {
                // The outer ring comes first, followed by the inner rings in order, so a polygon
                // with two holes gives three rings; Geometries must be non-empty.
                var rings = new Ring[Geometries[0].InnerRings.Length + 1];
                rings[0] = new Ring(Geometries[0].OuterRing);
                for (int i = 0; i < Geometries[0].InnerRings.Length; i++)
                {
                    rings[i + 1] = new Ring(Geometries[0].InnerRings[i]);
                }
                return rings;
            }
            set
            {
                // Each ring's points become a LineString, and the set replaces all geometries with
                // a single polygon built from them.
                LineString[] converted = ArrayUtils.ConvertAll(value, ring => new LineString(ring.Points));
                Geometries = new[] {new Geometry.Polygon(converted)};
            }
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.Polygon; }
        }

        public bool Contains(LatLon point)
        {
            // A null Geometries array, like an empty one, contains no point.
            if (Geometries == null)
                return false;
            foreach (var geometry in Geometries)
            {
                if (geometry.Contains(point))
                    return true;
            }
            return false;
        }

        public override string WKT
        {
            get
            {
                // Null gives an empty string, one geometry gives its own WKT, and an empty array
                // falls through to "MULTIPOLYGON()".
                if (Geometries == null)
                    return string.Empty;
                if (Geometries.Length == 1)
                    return Geometries[0].WKT;

                var sb = new StringBuilder("MULTIPOLYGON(");
                string separator = "";
                foreach (Geometry.Polygon simplePolygon in Geometries)
                {
                    sb.Append(separator);
                    simplePolygon.GetBareWKT(sb);
                    separator = ",";
                }
                sb.Append(")");
                return sb.ToString();
            }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            // A null array gives PositiveInfinity, while an empty array gives double.MaxValue from
            // the loop's starting value.
            if (Geometries == null)
                return double.PositiveInfinity;

            double result = double.MaxValue;
            foreach (var geometry in Geometries)
            {
                result = Math.Min(result, geometry.DistanceTo(location, units));
            }

            return result;
        }

        [Internal.JSONSerializable, Obsolete]
        public class Ring
        {
            private Geometry.Polygon.Ring ring;

            internal Ring()
            {
                // The parameterless constructor fills the inner ring with an empty LineString, so
                // Points can be read and set at once.
                ring = new Geometry.Polygon.Ring();
                ring.Points = new LineString();
            }

            internal Ring(Geometry.Polygon.Ring ring)
            {
                this.ring = ring;
            }

            [Internal.Serialize(StopAtVersion = "3.8.0.0")]
            public LatLon[] Points
            {
                get { return ring.Points.Points; }
                set { ring.Points.Points = value; }
            }

            [Obsolete]
            public bool Contains(LatLon point)
            {
                // A temporary one-ring polygon is built from this ring's points on each call, and
                // the test is made against it.
                return new Geometry.Polygon(new[] {new LineString(Points)}).Contains(point);
            }
        }
    }
}
