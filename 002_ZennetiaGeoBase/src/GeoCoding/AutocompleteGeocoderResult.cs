/*
 * Holds an autocomplete search's suggestion array and its status, both marked for JSON
 * serialization.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
  [JSONSerializable]
  public class AutocompleteGeocoderResult
  {
    [Serialize]
    public AutocompleteGeocoderSuggestion[] Suggestions { get; set; }

    [Serialize]
    public SearchResult Status { get; set; }
  }
}
