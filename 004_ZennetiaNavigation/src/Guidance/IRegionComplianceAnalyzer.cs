/*
 * Checks a trip from a start location to a destination against restricted regions, given either as
 * one string or as a GeoRegion list.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    public interface IRegionComplianceAnalyzer
    {
        RegionComplianceResult Analyze(LatLon startLocation, LatLon destination, string restrictedRegions);

        RegionComplianceResult Analyze(LatLon startLocation, LatLon destination, System.Collections.Generic.List<GeoRegion> restrictedRegions);
    }
}
