/*
 * Converts ISO country and region codes to Country and GeoRegion values, finds a region for a
 * location, and builds full region names. ToRegions turns a single string into a list.
 */
using System.Collections.Generic;
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    public interface IGeoHelper
    {
        Country ToCountry(string isoCountryCode);

        string ToFullRegionName(string region, Country country);

        GeoRegion ToRegion(string isoCode);

        GeoRegion FindRegion(LatLon location);

        List<GeoRegion> ToRegions(string isoRegionCodes);
    }
}
