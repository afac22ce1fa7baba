/*
 * Creates an ILocationSearch for the given LocationSearchArgs.
 */
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.Navigation.LocationSearch
{
    public interface ILocationSearchFactory
    {
        ILocationSearch CreateSearch(LocationSearchArgs args);
    }
}
