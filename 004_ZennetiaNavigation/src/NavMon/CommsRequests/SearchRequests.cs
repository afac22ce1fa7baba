using System.Collections.Generic;
using Newtonsoft.Json;
using Zennetia.Navigation.CustomMarkerSearch;
using Zennetia.Navigation.LocationSearch;

namespace Zennetia.Navigation.NavMon.CommsRequests
{
    // The NavMon search requests and answers. The search (destination search, markers) fills
    // them; the comms layer sends them as JSON.

    /// <summary>What the driver typed (or the POI types looked for), for NavMon's suggestions near a place.</summary>
    public class SearchGetSuggestionsData
    {
        [JsonProperty("query", NullValueHandling = NullValueHandling.Ignore)]
        public string Query { get; set; }

        [JsonProperty("poiTypes", NullValueHandling = NullValueHandling.Ignore)]
        public string[] PoiTypes { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("radiusMeters")]
        public double RadiusMeters { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }
    }

    /// <summary>NavMon's suggestions (also the answer to a marker search by category).</summary>
    public class SearchGetSuggestionsResponse
    {
        [JsonProperty("suggestions")]
        public List<NavServiceSearchSuggestion> Suggestions { get; set; } = new List<NavServiceSearchSuggestion>();
    }

    /// <summary>Asks NavMon for the fleet's marker categories.</summary>
    public class SearchGetMarkerCategoriesData
    {
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }
    }

    /// <summary>The fleet's marker categories.</summary>
    public class SearchGetMarkerCategoriesResponse
    {
        [JsonProperty("categories")]
        public List<MarkerCategory> Categories { get; set; } = new List<MarkerCategory>();
    }

    /// <summary>A marker search within categories, near a place.</summary>
    public class MarkerSearchByCategoryData
    {
        [JsonProperty("categoryIds")]
        public string[] CategoryIds { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }
    }

    /// <summary>A marker search: the main categories looked for, near a place.</summary>
    public class MarkersSearchRequestParameters
    {
        [JsonProperty("mainCategories")]
        public string[] MainCategories { get; set; }

        [JsonProperty("lat")]
        public double Latitude { get; set; }

        [JsonProperty("lon")]
        public double Longitude { get; set; }

        [JsonProperty("limit")]
        public int Limit { get; set; }
    }

    /// <summary>The markers found.</summary>
    public class MarkersSearchResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("totalMatches")]
        public int TotalMatches { get; set; }

        [JsonProperty("matches")]
        public List<NavServiceMarkersSearchResultData> Matches { get; set; } = new List<NavServiceMarkersSearchResultData>();
    }
}
