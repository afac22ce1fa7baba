/*
 * Parts of an address query that a token can be assigned to.
 */
namespace Zennetia.GeoBase.Geocoding
{
    internal enum QueryComponentType
    {
        Unit,
        StreetNumber,
        CrossStreet,
        StreetName,
        Region,
        Postcode
    }
}
