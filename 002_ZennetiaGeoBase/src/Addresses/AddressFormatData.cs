/*
 * Bundles unit name groups, address format groups and field names into one serializable object,
 * filled by AddressFormatter.GetAddressFormats for a client version.
 */
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Addresses
{
    [Unobfuscated][JSONSerializable]
    internal class AddressFormatData
    {
        [Serialize]
        public UnitNameGroup[] UnitNameGroups { get; internal set; }

        [Serialize]
        public AddressFormatGroup[] AddressFormatGroups { get; internal set; }

        [Serialize]
        public string[] FieldNames { get; internal set; }
    }
}
