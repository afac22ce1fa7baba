/*
 * Search returns its result directly rather than as a Task; Cancel is a separate call.
 */
using LanguageExt;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.Navigation.LocationSearch
{
    public interface ILocationSearch
    {
        LocationSearchResult Search();

        void Cancel();
    }
}
