/*
 * Plain data holder with no logic, grouping an extended and a plain address, two coordinates, link
 * data and several flag fields.
 */
namespace Zennetia.GeoBase
{
    internal class AddrFullInfo
    {
        public AddressEx gcAddress;
        public Address gcAddressPlain;
        public LatLon Intersection;
        public LatLon Location;
        internal FeatureInfo LinkId;
        public uint LinkNo;
        public int on_segment;
        public bool is_left;
        public int TimeZoneNum;
        public bool globalFallback;
    }
}
