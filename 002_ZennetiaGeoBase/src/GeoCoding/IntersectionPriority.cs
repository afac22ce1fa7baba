/*
 * Ranks intersection matches; after None, values run from Exact down to Lowest.
 */
namespace Zennetia.GeoBase.Geocoding
{
    internal enum IntersectionPriority
    {
        None,
        Exact,
        Good,
        Medium,
        Low,
        Lowest
    }
}
