/*
 * Exposes a location as a read-only coordinate.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.Types
{
    public interface ILocationSource
    {
        LatLon Location { get; }
    }
}
