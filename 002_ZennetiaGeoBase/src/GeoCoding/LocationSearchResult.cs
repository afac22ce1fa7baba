namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// What a location search found: its suggestions, the errors of the sources that failed, and
	/// how the search ended.
	/// </summary>
	public class LocationSearchResult
	{
		public LocationSearchSuggestion[] Suggestions { get; set; }

		public string[] Errors { get; set; }

		public SearchResult Status { get; set; }
	}
}
