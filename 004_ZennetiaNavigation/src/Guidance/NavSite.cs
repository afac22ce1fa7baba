using System;
using System.Linq;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.InternalAPI.Routing;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Sites.Core.Models;
using UnitsNet;

namespace Zennetia.Navigation.Guidance
{
    /// <summary>
    /// A place the driver can go to: a site (position, address, yard, access paths, notes) with
    /// what the app keeps about it (favourite, recent place, job, the POI or marker it was found
    /// as).
    /// </summary>
    public class NavSite : Site, INavSite
    {
        /// <summary>Within this distance of the vehicle a place counts as reached or near.</summary>
        public const double NearMeters = 100;

        /// <summary>A vehicle this close past its destination is still taken to have arrived.</summary>
        public const double ArrivalOvershootMeters = 300;

        public NavSite()
        {
        }

        public NavSite(ISiteData source) : base(source)
        {
        }

        public NavSite(LatLon position, string name = null)
        {
            // Only position and name are set; with no address FirstLine falls back to the name or
            // the position.
            Position = position;
            Name = name;
        }

        /// <summary>
        /// Not saved with the site.
        /// </summary>
        [JsonIgnore]
        public IAddressData GbAddressData { get; set; }

        public SiteRouteStop ToGeoBaseRouteStop() => ToRouteStop();

        /// <summary>
        /// Null values are left out of the saved form.
        /// </summary>
        [JsonProperty("jobId", NullValueHandling = NullValueHandling.Ignore)]
        public string JobId { get; set; }

        [JsonProperty("isFavourite")]
        public bool IsFavourite { get; set; }

        [JsonProperty("isRecentPlace")]
        public bool IsRecentPlace { get; set; }

        /// <summary>
        /// A new site is stamped with the time it is created (UTC); a saved value replaces it on
        /// loading.
        /// </summary>
        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; } = DateTime.UtcNow;

        [JsonProperty("siteName", NullValueHandling = NullValueHandling.Ignore)]
        public string SiteName { get; set; }

        [JsonProperty("phone", NullValueHandling = NullValueHandling.Ignore)]
        public string Phone { get; set; }

        [JsonProperty("poiTypes", NullValueHandling = NullValueHandling.Ignore)]
        public PoiType[] PoiTypes { get; set; }

        /// <summary>
        /// Always saved, even at its default.
        /// </summary>
        [JsonProperty("customMarkerType")]
        public CustomMarkerTypes CustomMarkerType { get; set; }

        [JsonProperty("markerId", NullValueHandling = NullValueHandling.Ignore)]
        public string MarkerId { get; set; }

        [JsonProperty("departureNotes", NullValueHandling = NullValueHandling.Ignore)]
        public string DepartureNotes { get; set; }

        [JsonProperty("selectionSource", NullValueHandling = NullValueHandling.Ignore)]
        public string DestinationSelectionSourceType { get; set; }

        [JsonIgnore]
        public double DistanceWhenLastChecked { get; set; }

        /// <summary>
        /// Any non-empty marker id makes the place a marker.
        /// </summary>
        [JsonIgnore]
        public bool IsMarker => !string.IsNullOrEmpty(MarkerId);

        /// <summary>The site's notes are read to the driver on arrival.</summary>
        [JsonIgnore]
        public string ArrivalNotes => Notes;

        IAddress FirstAddress => Addresses?.FirstOrDefault();

        /// <summary>The name, or the street line of the address, or the position.</summary>
        [JsonIgnore]
        public string FirstLine
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Name)) return Name;
                var street = StreetLine;
                // Name blank, number "12", street "Oak St" gives "12 Oak St"; with no address
                // either, the position's text.
                return !string.IsNullOrWhiteSpace(street) ? street : Position.ToString();
            }
        }

        string StreetLine
        {
            get
            {
                var address = FirstAddress;
                // Blank parts are dropped: no number gives just the street, and both blank gives
                // an empty line.
                return address == null ? null : string.Join(" ", new[] { address.Number, address.Street }.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
        }

        /// <summary>The address below the first line: street (when the name stands above), city, region, postcode.</summary>
        [JsonIgnore]
        public string AddressDetails
        {
            get
            {
                var address = FirstAddress;
                if (address == null) return string.Empty;
                var town = string.Join(" ", new[] { address.Region, address.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)));
                // The street appears here only under a name; without one it is already the first
                // line. "Depot" at 12 Oak St, Springfield, ST 12345 gives "12 Oak St, Springfield,
                // ST 12345".
                var parts = new[] { string.IsNullOrWhiteSpace(Name) ? null : StreetLine, address.City, town };
                return string.Join(", ", parts.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
        }

        /// <summary>
        /// Unlike AddressDetails, always starts with the street line.
        /// </summary>
        [JsonIgnore]
        public string Address => string.Join(", ", new[] { StreetLine, AddressDetailsWithoutStreet }.Where(s => !string.IsNullOrWhiteSpace(s)));

        string AddressDetailsWithoutStreet
        {
            get
            {
                var address = FirstAddress;
                if (address == null) return null;
                var town = string.Join(" ", new[] { address.Region, address.PostCode }.Where(s => !string.IsNullOrWhiteSpace(s)));
                return string.Join(", ", new[] { address.City, town }.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
        }

        [JsonIgnore]
        public string FirstAndSecondLine => string.IsNullOrWhiteSpace(AddressDetails) ? FirstLine : FirstLine + ", " + AddressDetails;

        /// <summary>
        /// Distinct drops a description equal to the name or address.
        /// </summary>
        public string FullDescription() => string.Join(", ", new[] { Name, Address, Description }.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());

        /// <summary>
        /// The bound counts as near: exactly 100 m is near.
        /// </summary>
        public bool IsNear(LatLon location) => DistanceTo(location).Meters <= NearMeters;

        public bool IsWithinArrivalOvershootThreshold(LatLon location) => DistanceTo(location).Meters <= ArrivalOvershootMeters;

        public Length DistanceTo(LatLon position) => Length.FromMeters(Position.DistanceTo(position, DistanceUnit.METERS));

        [JsonIgnore]
        public bool HasAccessPaths => AccessPaths != null && AccessPaths.Length > 0;

        /// <summary>
        /// A polygon yard needs at least three points; any other shape needs a positive radius, a
        /// missing radius counting as 0.
        /// </summary>
        [JsonIgnore]
        public bool HasYard => ShapeType == YardShape.Polygon ? Yard != null && Yard.Length > 2 : RadiusMeters.GetValueOrDefault() > 0;

        public void DeleteAccessPaths()
        {
            // Afterwards HasAccessPaths is false.
            AccessPaths = null;
        }
    }

    /// <summary>The address of a place, as the site gives it and as GeoBase read it.</summary>
    public class NavSiteAddressData
    {
        public NavSiteAddressData(LatLon location, Zennetia.Sites.Core.Models.Address navAddress, IAddressData gbAddressData)
        {
            Location = location;
            NavAddress = navAddress;
            GbAddressData = gbAddressData;
        }

        public LatLon Location { get; }

        public Zennetia.Sites.Core.Models.Address NavAddress { get; }

        public IAddressData GbAddressData { get; }
    }
}
