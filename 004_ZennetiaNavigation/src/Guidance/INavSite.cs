/*
 * Describes a navigable place: its id, address text in several forms, position, access paths,
 * notes and marker data, plus distance and proximity checks against a location.
 * INavSiteAddressDataFactory builds NavSiteAddressData from a location, either synchronously or as
 * a Task.
 */
using System;
using System.Reactive;
using LanguageExt;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Navigation.Persistence;
using Zennetia.Sites.Core.Models;
using UnitsNet;

namespace Zennetia.Navigation.Guidance
{
    public interface INavSite
    {
        ulong Id { get; set; }

        IAddressData GbAddressData { get; set; }

        /// <summary>
        /// Returns the site as a SiteRouteStop for route requests.
        /// </summary>
        SiteRouteStop ToGeoBaseRouteStop();

        IAccessPath[] AccessPaths { get; }

        string Name { get; set; }

        LatLon Position { get; set; }

        string JobId { get; set; }

        string FirstLine { get; }

        string AddressDetails { get; }

        string Address { get; }

        string FirstAndSecondLine { get; }

        bool IsFavourite { get; set; }

        bool IsRecentPlace { get; set; }

        string ArrivalNotes { get; }

        string DepartureNotes { get; }

        bool IsNear(LatLon location);

        bool IsWithinArrivalOvershootThreshold(LatLon location);

        /// <summary>
        /// Returns a UnitsNet Length, so the caller chooses the unit, for example through its
        /// Meters property.
        /// </summary>
        Length DistanceTo(LatLon position);

        bool HasAccessPaths { get; }

        bool HasYard { get; }

        DateTime LastUpdated { get; }

        string FullDescription();

        /// <summary>
        /// A plain double with no unit attached, unlike the result of DistanceTo.
        /// </summary>
        double DistanceWhenLastChecked { get; set; }

        string DestinationSelectionSourceType { get; set; }

        void DeleteAccessPaths();

        string Phone { get; set; }

        PoiType[] PoiTypes { get; set; }

        CustomMarkerTypes CustomMarkerType { get; set; }

        string SiteName { get; set; }

        bool IsMarker { get; }

        string MarkerId { get; }
    }

    public interface INavSiteAddressDataFactory
    {
        NavSiteAddressData Create(LatLon location);

        /// <summary>
        /// Address is fully qualified so it binds to that exact type, even though other imported
        /// namespaces may declare an Address.
        /// </summary>
        NavSiteAddressData Create(LatLon location, Zennetia.Sites.Core.Models.Address navAddress, IAddressData gbAddressData);

        System.Threading.Tasks.Task<NavSiteAddressData> CreateAsync(LatLon location);

        /// <summary>
        /// Takes a CancellationToken to stop the reverse geocode, and a diagnosticTag string.
        /// </summary>
        System.Threading.Tasks.Task<NavSiteAddressData> CreateWithReverseGeocodeAsync(LatLon location, System.Threading.CancellationToken cancelToken, string diagnosticTag);
    }
}
