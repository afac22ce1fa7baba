namespace Zennetia.Navigation.NavMon.CommsRequests
{
    // The NavMon search requests and answers. The search (destination search, markers) fills
    // them; the comms layer sends them as JSON.

    /// <summary>What the driver typed, for NavMon's suggestions.</summary>
    public class SearchGetSuggestionsData
    {
    }

    /// <summary>NavMon's suggestions (also the answer to a marker search by category).</summary>
    public class SearchGetSuggestionsResponse
    {
    }

    /// <summary>Asks NavMon for the fleet's marker categories.</summary>
    public class SearchGetMarkerCategoriesData
    {
    }

    /// <summary>The fleet's marker categories.</summary>
    public class SearchGetMarkerCategoriesResponse
    {
    }

    /// <summary>A marker search within one category.</summary>
    public class MarkerSearchByCategoryData
    {
    }

    /// <summary>A marker search.</summary>
    public class MarkersSearchRequestParameters
    {
    }

    /// <summary>The markers found.</summary>
    public class MarkersSearchResponse
    {
    }
}
