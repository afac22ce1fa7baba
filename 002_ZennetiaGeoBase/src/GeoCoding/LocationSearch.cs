using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// A search for locations (addresses, places, points of interest) by the sources the
	/// arguments ask for; Cancel stops it from another thread.
	/// </summary>
	public class LocationSearch
	{
		readonly LocationSearchBaseArgs _args;
		readonly List<LocationSearchOperation> _operations = new List<LocationSearchOperation>();

		public LocationSearch(LocationSearchBaseArgs args)
		{
			_args = args;
		}

		/// <summary>Runs the search and gathers the results of its sources.</summary>
		public LocationSearchResult Search()
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>Asks every running operation of the search to stop.</summary>
		public void Cancel()
		{
			lock (_operations)
			{
				foreach (var operation in _operations)
					operation.TryCancel();
			}
		}

		/// <summary>The order suggestions are listed in, best first.</summary>
		public static int CompareSuggestions(LocationSearchSuggestion a, LocationSearchSuggestion b)
		{
			throw new NotImplementedException("issue 9");
		}

		/// <summary>The kinds of result a search gives; a search asks for any combination.</summary>
		[Flags]
		public enum ResultType
		{
			None = 0,
			Street = 1 << 0,
			Address = Street,
			Region = 1 << 1,
			PostCode = 1 << 2,
			Intersection = 1 << 3,
			ReverseGeocode = 1 << 4,
			IndividualPointOfInterest = 1 << 5,
			IndividualLocalPointOfInterest = 1 << 6,
			PointOfInterestCategory = 1 << 7,
			LocalPointOfInterestCategory = 1 << 8,
			RelativePointOfInterest = 1 << 9,
			RelativeLocalPointOfInterest = 1 << 10,
			AllAddresses = Street | Region | PostCode | Intersection,
			All = AllAddresses | ReverseGeocode | IndividualPointOfInterest | IndividualLocalPointOfInterest
				| PointOfInterestCategory | LocalPointOfInterestCategory | RelativePointOfInterest | RelativeLocalPointOfInterest,
		}

		/// <summary>
		/// How hard a search looks; the values match AutocompleteGeocoder.SearchDepth, and Default
		/// leaves the choice to the search (a full query gets Medium).
		/// </summary>
		public enum SearchDepth
		{
			Low = 0,
			Default = 1,
			Medium = 10,
			High = 20,
		}

		/// <summary>The form of the query text.</summary>
		public enum QueryForm
		{
			/// <summary>Text still being typed: its last word may be cut short.</summary>
			Prefix,
			/// <summary>Finished text.</summary>
			Full,
			/// <summary>Separate fields (StructuredLocationSearchArgs).</summary>
			Structured,
		}
	}
}
