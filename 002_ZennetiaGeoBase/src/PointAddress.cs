/*
 * Read-only address point exposing an address number, link ids and side flags from private fields,
 * plus two locations taken from the geometries array. StreetLocation is entry 0 and
 * DisplayLocation is entry 1, so the array must hold at least two points before either is read.
 * WKT is built from the street location, while DistanceTo measures from the display location.
 */
namespace Zennetia.GeoBase
{
    [Internal.JSONSerializable]
    public partial class PointAddress : GISObject, IMapFeature
    {
        private string address;
        private ulong linkId;
        private ulong arrivalLinkId;
        private bool isRightSide;
        private bool isArrivalRightSide;
        /// <summary>
        /// StreetLocation needs at least one entry and DisplayLocation needs two; reading past the
        /// end of the array throws.
        /// </summary>
        [Internal.Serialize, Internal.OptionalMember]
        private LatLon[] geometries;

        public override FeatureType FeatureType
        {
            get { return FeatureType.Point; }
        }

        public string AddressNumber
        {
            get { return address; }
        }

        public LatLon StreetLocation
        {
            get { return geometries[0]; }
        }

        public LatLon DisplayLocation
        {
            get { return geometries[1];  }
        }

        public ulong LinkId
        {
            get { return linkId; }
        }

        public ulong ArrivalLinkId
        {
            get { return arrivalLinkId; }
        }

        public bool IsRightSide
        {
            get { return isRightSide; }
        }

        public bool IsArrivalRightSide
        {
            get { return isArrivalRightSide; }
        }

        public override string WKT
        {
            get { return "POINT(" + StreetLocation.WKT + ")"; }
        }

        /// <summary>
        /// Distance is measured from the display point, not from the street point used by WKT.
        /// </summary>
        public override double DistanceTo(LatLon location, DistanceUnit units)
        {
            return DisplayLocation.DistanceTo(location, units);
        }
    }
}
