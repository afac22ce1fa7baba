/*
 * Turns locations into addresses. Single calls return an Address or a GeoCodeFull synchronously.
 * Bulk calls take arrays and return a Task of an Option, so a whole batch can yield none.
 */
using System.Threading.Tasks;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;

namespace Zennetia.Navigation.Guidance
{
    public interface IReverseGeoCoder
    {
        Address ReverseGeoCode(LatLon location);

        GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args);

        GeoCodeFull ReverseGeoCodeFull(LatLon location);

        Task<Option<Address[]>> BulkReverseGeoCodeAsync(LatLon[] locations);

        Task<Option<GeoCodeFull[]>> BulkReverseGeoCodeFullAsync(ReverseGeoCodeArgs[] args);
    }
}
