/*
 * Exposes the data of a search suggestion. The same six members exist on INavSite, where Position
 * is also settable.
 */
using Zennetia.GeoBase;

namespace Zennetia.Navigation.LocationSearch
{
    public interface INavSearchSuggestion
    {
        string AddressDetails { get; }

        string FirstLine { get; }

        double DistanceWhenLastChecked { get; set; }

        LatLon Position { get; }

        bool IsMarker { get; }

        string MarkerId { get; }
    }
}
