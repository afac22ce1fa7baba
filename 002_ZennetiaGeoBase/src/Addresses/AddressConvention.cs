/*
 * Street number position; default(AddressConvention) is StreetNumFirst, not Unknown.
 */
namespace Zennetia.GeoBase.Addresses {
    public enum AddressConvention {
        StreetNumFirst = 0,
        StreetNumLast = 1,
        Unknown = 2,
    }
}
