/*
 * Contract for an outside geocoder that turns an address, either one string or split into city,
 * region and postcode, into candidates for one country.
 */
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
    [Unobfuscated]
    interface IExternalGeocoder
    {
        [Unobfuscated]
        Dictionary<string, string> Arguments { get; }

        [Unobfuscated]
        GeocodeAddress[] Geocode(string address, Country cntry);

        [Unobfuscated]
        GeocodeAddress[] Geocode(string address, string city, string region, string postalCode, Country country);
    }
}
