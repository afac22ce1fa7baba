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

		/// <summary>The sources a search can ask: addresses by autocomplete and by the geocoder, and points of interest.</summary>
		static readonly LocationSearchSource[] __sources =
		{
			new ACGCSource(), new FGCSource(), new PoiSource(), new PoiCategorySource(), new RelativePoiSource(),
		};

		static int __lastSearchId;
		volatile bool _timedOut;

		public LocationSearch(LocationSearchBaseArgs args)
		{
			_args = args;
		}

		/// <summary>
		/// Runs the search and gathers the results of its sources. The sources that apply to the
		/// arguments run in order of priority, each on its own copy of them; a source that fails
		/// gives its error, and one that finds results may rule out the kinds the others give.
		/// The suggestions of the kinds asked for come best first, at most ResultsLimit of them.
		/// </summary>
		public LocationSearchResult Search()
		{
			var applicable = Array.FindAll(__sources, source => source.IsApplicableToSearch(_args));
			var ignored = ResultType.None;
			foreach (var source in applicable)
				ignored |= source.GetIgnoredTypesForApplicableSearches(_args);

			var wanted = _args.ResultTypes;
			var suggestions = new List<LocationSearchSuggestion>();
			var errors = new List<string>();
			var status = SearchResult.SearchCompleted;
			Array.Sort(applicable, (a, b) => a.PriorityForSearch(_args).CompareTo(b.PriorityForSearch(_args)));

			System.Threading.Timer timer = null;
			if (_args.Timeout > TimeSpan.Zero)
				timer = new System.Threading.Timer(state => { _timedOut = true; Cancel(); }, null, _args.Timeout, System.Threading.Timeout.InfiniteTimeSpan);
			try
			{
				// Each search has its id, which its sources share (RelativeSearchOperation's cache).
				if (_args.SearchID == 0)
					_args.SearchID = System.Threading.Interlocked.Increment(ref __lastSearchId);
				foreach (var source in applicable)
				{
					var types = source.HandledResultTypes & wanted & ~ignored;
					if (types == ResultType.None || _timedOut)
						continue;
					var args = _args is LocationSearchArgs ? ((LocationSearchArgs)_args).CloneForSource(source) : _args.CloneForSource(source);
					var operation = source.CreateSearchOperation(args);
					lock (_operations)
						_operations.Add(operation);

					LocationSearchResult result;
					try
					{
						result = operation.FindResults();
					}
					catch (Exception e)
					{
						errors.Add(source.Name + ": " + e.Message);
						continue;
					}
					finally
					{
						lock (_operations)
							_operations.Remove(operation);
					}

					errors.AddRange(result.Errors ?? new string[0]);
					status = AutocompleteGeocoder.CombineResults(status, result.Status);
					var found = Array.FindAll(result.Suggestions ?? new LocationSearchSuggestion[0], x => (x.ResultType & types) != 0);
					suggestions.AddRange(found);
					if (found.Length > 0)
						ignored |= source.GetIgnoredTypesForMatchingSearches(_args);
				}
			}
			finally
			{
				if (timer != null)
					timer.Dispose();
			}

			suggestions.RemoveAll(x => (x.ResultType & ignored) != 0);
			suggestions.Sort(CompareSuggestions);
			if (_args.ResultsLimit > 0 && suggestions.Count > _args.ResultsLimit)
			{
				suggestions.RemoveRange(_args.ResultsLimit, suggestions.Count - _args.ResultsLimit);
				status = AutocompleteGeocoder.CombineResults(status, SearchResult.TooManyResults);
			}
			if (_timedOut)
				status = SearchResult.Timeout;

			return new LocationSearchResult
			{
				Suggestions = suggestions.ToArray(),
				Errors = errors.ToArray(),
				Status = status,
			};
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
			return b.Confidence.CompareTo(a.Confidence);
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
