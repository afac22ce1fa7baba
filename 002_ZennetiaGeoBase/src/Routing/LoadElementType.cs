/*
 * A JSON-serializable pair of a load type and a load weight, with both fields marked for
 * serialization.
 */
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Serialization;
using Zennetia.GeoBase.TruckAttributes;

namespace Zennetia.GeoBase.Routing
{
    [JSONSerializable]
    public struct LoadElementType
    {
        [Serialize]
        public LoadType LoadType;

        [Serialize]
        public uint LoadWeight;
    }
}
