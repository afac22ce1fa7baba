/*
 * Registry of outside geocoders: one default plus per-country choices, looked up by country and
 * cleared all at once.
 */
namespace Zennetia.GeoBase.Geocoding
{
    interface IExternalGeocoders
    {
        void SetDefaultExternalGeocoder(IExternalGeocoder defaultGeocoder);
        void SetExternalGeocoderForCountry(IExternalGeocoder externalGeocoder, Country country);
        IExternalGeocoder GetExternalGeocoderForCountry(Country country);
        void RemoveAllExternalGeocoders();
    }
}
