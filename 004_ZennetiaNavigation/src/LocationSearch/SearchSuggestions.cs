using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Navigation.LocationSearch
{
    /// <summary>A place found (by GeoBase or a site search), as the results list shows it.</summary>
    public class NavSiteSuggestion : INavSearchSuggestion
    {
        public NavSiteSuggestion(INavSite navSite)
        {
            // Every member reads through to the wrapped site.
            NavSite = navSite;
        }

        public INavSite NavSite { get; }

        public string AddressDetails => NavSite.AddressDetails;

        public string FirstLine => NavSite.FirstLine;

        public double DistanceWhenLastChecked
        {
            get => NavSite.DistanceWhenLastChecked;
            // The write goes to the wrapped site itself, so everything holding that site sees the
            // new distance.
            set => NavSite.DistanceWhenLastChecked = value;
        }

        public LatLon Position => NavSite.Position;

        public bool IsMarker => NavSite.IsMarker;

        public string MarkerId => NavSite.MarkerId;
    }

    /// <summary>A place NavMon suggests for what the driver typed (or a marker of the fleet).</summary>
    public class NavServiceSearchSuggestion : INavSearchSuggestion
    {
        /// <summary>
        /// JSON names as the service sends them. Missing lat or lon leave 0.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("street")]
        public string Street { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("region")]
        public string Region { get; set; }

        [JsonProperty("postCode")]
        public string PostCode { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("markerId")]
        public string MarkerId { get; set; }

        /// <summary>
        /// A new LatLon is built on each read.
        /// </summary>
        [JsonIgnore]
        public LatLon Position => new LatLon(Latitude, Longitude);

        /// <summary>
        /// Any non-empty MarkerId makes this a fleet marker.
        /// </summary>
        [JsonIgnore]
        public bool IsMarker => !string.IsNullOrEmpty(MarkerId);

        /// <summary>
        /// The first line is Name when it has text, otherwise Street.
        /// </summary>
        [JsonIgnore]
        public string FirstLine => string.IsNullOrWhiteSpace(Name) ? Street : Name;

        /// <summary>
        /// Street is listed only when Name took the first line, so it never shows twice. Name
        /// "Depot", Street "Main St 1", City "Leeds" gives "Main St 1, Leeds". With no Name the
        /// first line is "Main St 1" and this is "Leeds". Blank parts are skipped, and all blank
        /// gives "".
        /// </summary>
        [JsonIgnore]
        public string AddressDetails => string.Join(", ", new[] { string.IsNullOrWhiteSpace(Name) ? null : Street, City, Region }
            .Where(s => !string.IsNullOrWhiteSpace(s)));

        /// <summary>
        /// Not serialized. It is set by whoever last checked the distance.
        /// </summary>
        [JsonIgnore]
        public double DistanceWhenLastChecked { get; set; }

        /// <summary>The place to go to, of the POI types it was found as.</summary>
        public INavSite ToNavSite(PoiType[] poiTypes)
        {
            // The JSON carries no POI types, so they come from the caller. Name serves as both the
            // display name and SiteName.
            return new NavSite(Position, Name)
            {
                SiteName = Name,
                Phone = Phone,
                PoiTypes = poiTypes,
                MarkerId = MarkerId,
                DestinationSelectionSourceType = "NavMon",
                Addresses = new IAddress[] { new Zennetia.Sites.Core.Models.Address { Street = Street, City = City, Region = Region, PostCode = PostCode } },
            };
        }
    }

    /// <summary>A marker the marker search found.</summary>
    public class NavServiceMarkersSearchResultData
    {
        [JsonProperty("markerId")]
        public string MarkerId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("categoryId")]
        public string CategoryId { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }
    }

    /// <summary>A search of one source for one POI type (or query) near a place, as a POI search asks for it.</summary>
    public class BeginSubSearch : EventBusRequest
    {
        public BeginSubSearch(Guid requestId, string query, LatLon locationHint, PoiType[] poiTypes, double radius, int limit, DistanceUnit radiusUnit)
        {
            RequestId = requestId;
            Query = query;
            LocationHint = locationHint;
            PoiTypes = poiTypes;
            // Radius is measured in RadiusUnit.
            Radius = radius;
            Limit = limit;
            RadiusUnit = radiusUnit;
        }

        public Guid RequestId { get; }

        public string Query { get; }

        public LatLon LocationHint { get; }

        public PoiType[] PoiTypes { get; }

        public double Radius { get; }

        public int Limit { get; }

        public DistanceUnit RadiusUnit { get; }
    }

    /// <summary>One source's results of a sub-search.</summary>
    public class SubSearchComplete
    {
        public SubSearchComplete(BeginSubSearch request, IEnumerable<INavSearchSuggestion> searchResult)
        {
            Request = request;
            // The results are copied into a list and a null becomes empty, so SearchResult is
            // never null.
            SearchResult = searchResult?.ToList() ?? new List<INavSearchSuggestion>();
        }

        public BeginSubSearch Request { get; }

        public IReadOnlyList<INavSearchSuggestion> SearchResult { get; }
    }

    /// <summary>The sub-search is no longer wanted.</summary>
    public class CancelSubSearch
    {
        public CancelSubSearch(Guid requestId)
        {
            // Matches the RequestId of the BeginSubSearch it stops.
            RequestId = requestId;
        }

        public Guid RequestId { get; }
    }

    /// <summary>What one search operation found.</summary>
    public class LocationSearchOperationResult
    {
        public LocationSearchOperationResult(string operationName, IEnumerable<NavSite> sites, string error = null)
        {
            OperationName = operationName;
            // The sites are copied and a null becomes empty, so Sites is never null.
            Sites = sites?.ToList() ?? new List<NavSite>();
            Error = error;
        }

        public string OperationName { get; }

        public IReadOnlyList<NavSite> Sites { get; }

        public string Error { get; }
    }
}
