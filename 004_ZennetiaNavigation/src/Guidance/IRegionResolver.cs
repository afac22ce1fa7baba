/*
 * Finds a GeoRegion for a location, and the name of a region within a country.
 */
using LanguageExt;
using Zennetia.GeoBase;
using static Zennetia.Navigation.Guidance.NavigationManager;

namespace Zennetia.Navigation.Guidance
{
    public interface IRegionResolver
    {
        GeoRegion FindRegin(LatLon location);

        string GetRegionName(string region, Country country);
    }
}
