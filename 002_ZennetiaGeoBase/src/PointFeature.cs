/*
 * Point feature holding a LatLon array plus a name, integer flags and an internal population
 * count. Point, WKT and DistanceTo all read the first entry of Geometries, so they need at least
 * one point.
 */
namespace Zennetia.GeoBase
{
    [Internal.JSONSerializable]
    public partial class PointFeature : GISObject, IMapFeature
    {
        [Internal.Unobfuscated, Internal.Serialize]
        internal string m_name;


        [Internal.Serialize] public int Flags;


        [Internal.Serialize, Internal.OptionalMember] public LatLon[] Geometries;

        internal int Population;

        /// <summary>
        /// Starts with an empty array, so Point, WKT and DistanceTo throw until points are
        /// assigned.
        /// </summary>
        public PointFeature()
            : this(new LatLon[0])
        {
        }

        public PointFeature(params LatLon[] points)
        {
            Geometries = points;
        }

        public override FeatureType FeatureType
        {
            get { return FeatureType.Point; }
        }

        public string Name
        {
            // The stored name takes priority; when it is null, the "name" attribute is read
            // through the indexer and cast to string.
            get { return m_name ?? (string) this["name"]; }
            set
            {
                // Both the attribute and the field are written, so later reads agree whichever
                // source the getter uses.
                this["name"] = value;
                m_name = value;
            }
        }

        [Internal.Serialize(StopAtVersion = "3.7.0")]
        public LatLon Point
        {
            get { return Geometries[0]; }
        }

        public override string WKT
        {
            get { return "POINT(" + Point.WKT + ")"; }
        }

        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            return Point.DistanceTo(location, units);
        }
    }
}
