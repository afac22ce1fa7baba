using Zennetia.GeoBase;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>A country or one of its regions, by ISO code (e.g. "US-CO").</summary>
    public class GeoRegion
    {
        public GeoRegion(string isoCode, Country country)
        {
            IsoCode = isoCode;
            Country = country;
        }

        public string IsoCode { get; }

        public Country Country { get; }
    }

    /// <summary>Whether a route between two places stays out of the restricted regions.</summary>
    public class RegionComplianceResult
    {
        public RegionComplianceResult(bool isCompliant)
        {
            IsCompliant = isCompliant;
        }

        public bool IsCompliant { get; }
    }

    /// <summary>How far ahead of a turn its announcement may come: from the earliest to the latest distance.</summary>
    public class NotificationDistanceWindow
    {
        public NotificationDistanceWindow(double earliestMeters, double latestMeters)
        {
            EarliestMeters = earliestMeters;
            LatestMeters = latestMeters;
        }

        public double EarliestMeters { get; }

        public double LatestMeters { get; }
    }
}
