/*
 * Holds a query string together with its suggestions, keyed by integer.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Geocoding
{
	public class AutocompleteGeocoderPartialResult
	{
		public Dictionary<int, AutocompleteGeocoderSuggestion> Suggestions
		{
			get;
			set;
		}

		public string Query
		{
			get;
			set;
		}
	}
}
