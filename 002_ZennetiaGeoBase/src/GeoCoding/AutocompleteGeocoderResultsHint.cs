/*
 * Pairs autocomplete suggestions and status with the query that produced them, for JSON
 * serialization; built either from a full result's suggestions and status or from a partial
 * suggestion list.
 */
using Zennetia.GeoBase.Internal;


namespace Zennetia.GeoBase.Geocoding
{
  [JSONSerializable]
  public class AutocompleteGeocoderResultsHint
  {
    public AutocompleteGeocoderResultsHint(AutocompleteGeocoderResult result, string query)
    {
      Suggestions = result.Suggestions;
      Status = result.Status;
      Query = query;
    }

    public AutocompleteGeocoderResultsHint(AutocompleteGeocoderSuggestion[] partialSuggestions, string query)
    {
      Suggestions = partialSuggestions;
      // Partial lists always report TooManyResults, whatever their length.
      Status = SearchResult.TooManyResults;
      Query = query;
    }

    [Serialize]
    public AutocompleteGeocoderSuggestion[] Suggestions { get; set; }
    [Serialize]
    public SearchResult Status { get; set; }
    [Serialize]
    public string Query { get; set; }
  }
}
