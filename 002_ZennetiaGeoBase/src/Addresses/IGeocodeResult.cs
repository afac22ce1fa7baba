/*
 * Exposes a result's raw address and its structured found address, read-only.
 */
using Zennetia.GeoBase.Addresses;

namespace Zennetia.GeoBase.Addresses {
    public interface IGeocodeResult {
        IAddressData RawAddress {
            get;
        }

        IStructuredAddressData FoundAddress {
            get;
        }
    }
}
