using System;
using System.Linq;
using System.Collections.Generic;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// Handles autocomplete geocoding requests.
	/// </summary>
	internal class AutocompleteGeocoderOperation : IDisposable
	{
		#region fields

		const double MaxMetresForGoodLocationMatch = 50000;

		//-------------------------------------------------------------------------------------

		IndividualAutocompleteGeocoder _geocoder;
		readonly TokenizedQuery _tokenizedQuery;
		RequestContext.Token _cancelToken;
		readonly Country _country;
		readonly LatLon _locationHint;
		readonly AutocompleteGeocoder.SearchDepth _searchDepth;
		readonly AutocompleteGeocoder.AllowedMatches _allowedMatches;
		readonly AutocompleteGeocoder.ExcludedResults _excludedResultTypes;

		/// <summary>
		/// Pending results are intermediate suggestions that may subsequently replace each other
		/// </summary>
		List<AutocompleteGeocoderSuggestion> _pendingRegionResults = new List<AutocompleteGeocoderSuggestion>();
		int _pendingRegionResultsOverLimit;
		List<AutocompleteGeocoderSuggestion> _pendingStreetResults = new List<AutocompleteGeocoderSuggestion>();
		int _pendingStreetResultsOverLimit;
		readonly object _pendingResultsLock = new object();

		/// <summary>
		/// Results that are potentially replaced by other results that are found later in search.
		/// E.g. a fuzzy match city will be replaced by an exact match suburb.
		/// </summary>
		List<ACGCStreetData> _pendingInexactStreetResults = new List<ACGCStreetData>();
		
		/// <summary>
		/// Results that were determined to be final, but could include invalid street numbers or cross streets
		/// </summary>
		List<ACGCStreetData> _processedStreets = new List<ACGCStreetData>();

		/// <summary>
		/// Gets or sets the max number of cross street suggestions.
		/// </summary>
		/// <value>The max cross street results.</value>
		internal int MaxCrossStreetResults;
		/// <summary>
		/// Gets the num cross street results.
		/// </summary>
		/// <value>The num cross street results.</value>
		internal int NumCrossStreetResults;

		ACGCRegionProvider _regionProvider;
		bool _regionSearchCompleted;
		bool _regionSearchStarted;

		// search "frontier" variables must be declared near the bottom of the file so they are not unintentionally stomped on
		bool _streetSearchInitialized;
		ISearchProgress _streetSearchProgress;
		ACGCStreetData _allInOneStreetData;
		ACGCStreetProvider _streetsProvider;
		bool _streetSearchCompleted;
		#endregion

		public AutocompleteGeocoderOperation(IndividualAutocompleteGeocoder geocoder, TokenizedQuery tokenizedQuery,
		                                       RequestContext.Token cancelToken, Country country,
																			LatLon locationHint, AutocompleteGeocoder.SearchDepth searchDepth, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                       AutocompleteGeocoder.ExcludedResults excludedResultTypes)
		{
			_geocoder = geocoder;
			_streetsProvider = geocoder.NewStreetProvider();

			// Prepare runs on this operation's own copy, not on the query object the caller passed
			// in.
			_tokenizedQuery = tokenizedQuery.Copy();
			geocoder.Prepare(_tokenizedQuery, searchDepth, allowedMatches);
			_cancelToken = cancelToken;
			_country = country;
			_locationHint = locationHint;
			_searchDepth = searchDepth;
			_allowedMatches = allowedMatches;
			_excludedResultTypes = excludedResultTypes;
			ResultsOutputList = new List<AutocompleteGeocoderSuggestion>();
		}

		/// <summary>
		/// The cost of continuing to find region results
		/// </summary>
		public int RegionsCost
		{
			get
			{
				// A finished search reports int.MaxValue and an unstarted one 0. When costs are
				// compared, an unstarted search ranks cheapest and a finished one most expensive.
				if (_regionSearchCompleted)
					return int.MaxValue;

				if (_regionProvider == null || !_regionSearchStarted)
				{
					return 0;
				}

				return _regionProvider.FrontierCost;
			}
		}

		/// <summary>
		/// The cost of continuing to find street results
		/// </summary>
		public int StreetsCost
		{
			get
			{
				// Same scheme as RegionsCost; the cost is 0 until PrepareStreetSearch has run.
				if (_streetSearchCompleted)
					return int.MaxValue;

				if (_streetSearchProgress == null)
				{
					return 0;
				}

				return _streetSearchProgress.FrontierCost;
			}
		}

		public int MaximumNodeCost
		{
			get { 
				// int.MaxValue when neither provider exists yet.
				return Math.Min(_streetSearchProgress != null ? _streetSearchProgress.MaxOperationCost : int.MaxValue,
					_regionProvider != null ? _regionProvider.MaxOperationCost : int.MaxValue);
			}
			// Only providers that already exist take the value. One created later by
			// RegionProvider or PrepareStreetSearch does not get it.
			set
			{
				if(_streetSearchProgress != null)
					_streetSearchProgress.MaxOperationCost = value;
				if(_regionProvider != null)
					_regionProvider.MaxOperationCost = value;
			}
		}

		/// <summary>
		/// The results that this operation has contributed to the final results list.
		/// </summary>
		public List<AutocompleteGeocoderSuggestion> ResultsOutputList { get; set; }

		public TokenizedQuery TokenizedQuery { 
			get { return _tokenizedQuery; } 
		}

		public ACGCRegionProvider RegionProvider {
			get {
				// Created on first use. FindStreetResultsInIndex also hands this getter to the
				// street provider, so a street search can create it too.
				if(_regionProvider == null)
					_regionProvider = _geocoder.NewRegionProvider(_searchDepth);
				return _regionProvider; 
			}
		}

		internal bool IsRegionSearchCompleted {
			get { return _regionSearchCompleted; }
		}
		
		#region Find methods

		internal SearchResult FindRegionResults(ref int resultLimitRemaining, int maxCost)
		{
			// The postcode suggestion is added only on the first call, ahead of any region.
			if (!_regionSearchStarted && (_excludedResultTypes & AutocompleteGeocoder.ExcludedResults.PostCodes) == 0)
			{
				AddPostcodeResult(ref resultLimitRemaining);
			}
			_regionSearchStarted = true;

			var result = SearchResult.SearchCompleted;
			if ((_excludedResultTypes & AutocompleteGeocoder.ExcludedResults.Regions) == 0)
			{
				var regionProvider = RegionProvider;
				
				// Recomputed on each call as the pending suggestions beyond the remaining limit.
				// Example: 4 pending with 1 slot left gives 3.
				_pendingRegionResultsOverLimit = Math.Max(_pendingRegionResults.Count - resultLimitRemaining, 0);

				if (resultLimitRemaining <= 0)
					result = SearchResult.TooManyResults;
				else
				{
					int resultsAllowedFromProvider = resultLimitRemaining;
					int resultsFromProvider = 0;
					result = regionProvider.GetRegionResults(
						_tokenizedQuery, _locationHint, _searchDepth, _allowedMatches, _cancelToken, maxCost,
						suggestion =>
						{
							resultsFromProvider += AddRegionResult(suggestion);
							// Stops the provider as soon as the slots available at the start of
							// this call are filled.
							return resultsAllowedFromProvider - resultsFromProvider > 0;
						});
					resultLimitRemaining = resultLimitRemaining - resultsFromProvider;
				}
				
				_regionSearchCompleted = regionProvider.Completed;
			}
			else
			{
				_regionSearchCompleted = true;
			}

			// Region results are always finalized, so every call moves its pending regions into
			// ResultsOutputList.
			return FinalizeRegionResults(result, ref resultLimitRemaining, isFinal: true);
		}

		/// <summary>
		/// Gets the number of pending region suggestions.
		/// </summary>
		/// <value>The count.</value>
		internal int PendingRegionResultCount
		{
			get { return _pendingRegionResults.Count; }
		}

		void AddPostcodeResult(ref int resultLimitRemaining)
		{
			// This needs a free slot and a valid postcode centroid, and the suggestion goes to the
			// pending region list.
			if (resultLimitRemaining > 0 &&
			    _tokenizedQuery.PrimaryQueryPostcode != null &&
			    _tokenizedQuery.PrimaryQueryPostcode.PostCodeCentroid.IsValid)
			{
				var results = new List<AutocompleteGeocoderSuggestion>();
				results.Add(CreatePostCodeSuggestion(_tokenizedQuery.PrimaryQueryPostcode));
				resultLimitRemaining -= AddSuggestions(results, ref _pendingRegionResults, ref _pendingRegionResultsOverLimit, resultLimitRemaining);
			}
		}		

		internal SearchResult FindStreetResults(ref int resultLimitRemaining, int maxCost)
		{
			// Returns before any finalization, so pending street suggestions stay pending.
			if (resultLimitRemaining <= 0)
			{
				return SearchResult.TooManyResults;
			}

			// On later calls the pending street suggestions are charged against the limit again
			// and inexact ones return to the search pool. The over-limit count becomes whatever
			// still exceeds the limit once the restored inexact streets are left out. Example:
			// limit 3 and 5 pending, 1 of them inexact, gives -2 remaining and an over-limit count
			// of 1.
			if (!_streetSearchInitialized)
			{
				PrepareStreetSearch();
			}
			else
			{
				//Produce intermediate results
				resultLimitRemaining -= _pendingStreetResults.Count;

				//restore inexact street results to search pool so that they may be improved if possible
				RestoreInexactStreetResults();

				//ensure we signal to the index search a salient result limit
				_pendingStreetResultsOverLimit = Math.Max(-resultLimitRemaining - _pendingInexactStreetResults.Count, 0);
			}

			var result = SearchResult.SearchCompleted;
			var requestTerminated = false;

			if (resultLimitRemaining > 0)
			{
				// Cancellation here also skips finalization.
				if (_cancelToken.Cancelled)
				{
					return SearchResult.SearchCancelled;
				}

				result = FindStreetResultsInIndex(ref resultLimitRemaining, maxCost);

				// Cancellation or a full limit leaves the search unfinished. The progress is not
				// reset, pending results are not moved to the output, and the street search is not
				// marked completed.
				requestTerminated = result == SearchResult.SearchCancelled || result == SearchResult.TooManyResults;

				if(!requestTerminated)
				{
					// Restart search after other searches have been given some time,
					//	while the cache should give better performance than without restarts
					_streetSearchProgress.Reset();
				}
			}
			result = FinalizeStreetResults(result, ref resultLimitRemaining, isFinal: !requestTerminated);

			if(!requestTerminated)
			{			
				_streetSearchCompleted = true;	
			}

			return result;
		}

		/// <summary>
		/// Gets the number of pending street suggestions.
		/// </summary>
		/// <value>The count.</value>
		internal int PendingStreetResultCount
		{
			get{ return _pendingStreetResults.Count; }
		}

		void PrepareStreetSearch()
		{
			_streetSearchProgress = _geocoder.GetInitialSearchProgress(_searchDepth);
			// This accumulates across batches, and its NumberOfCrossStreets is compared with
			// MaxCrossStreetResults after each index pass.
			_allInOneStreetData = new ACGCStreetData(_country, new string[0])
			{
				FileNo = _geocoder.FileNo,
				AllowedMatches = _allowedMatches
			};
			_streetSearchInitialized = true;
		}

		SearchResult FindStreetResultsInIndex(ref int resultLimitRemaining, int maxCost)
		{
			// Queries under two characters never reach the street index, and the limit is left
			// unchanged.
			bool queryTooShort = _tokenizedQuery.PrimaryQueryLength < 2;
			if (queryTooShort)
			{
				return SearchResult.TooGeneric;
			}

			int newResultLimitRemaining = resultLimitRemaining;
			// The provider hands over each batch through this callback. The batch is cleared once
			// consumed so it is not added twice, and returning false asks the provider to stop
			// once the limit is used up.
			Func<List<ACGCStreetData>, bool> onTentativeResults = tentativeResults =>
			{
				if (tentativeResults.Count > 0)
				{
					int added = AddStreetResults(tentativeResults.ToArray(), newResultLimitRemaining);
					newResultLimitRemaining -= added;
					tentativeResults.Clear();
				}
				return newResultLimitRemaining > 0;
			};

			// newResultLimitRemaining is passed by value, so the provider sees the limit as it
			// stood before any batch arrived. Later batches are limited through the callback.
			var result = _streetsProvider.GetStreetResults(_tokenizedQuery, _locationHint, _searchDepth, _allowedMatches,
				_streetSearchProgress, _cancelToken, _excludedResultTypes, _allInOneStreetData, newResultLimitRemaining,
				MaxCrossStreetResults, maxCost, () => RegionProvider, onTentativeResults);

			NumCrossStreetResults = _allInOneStreetData.NumberOfCrossStreets;
			// Reaching the cross street cap also counts as too many results, even with slots left.
			if (newResultLimitRemaining <= 0 || NumCrossStreetResults >= MaxCrossStreetResults)
			{
				result = SearchResult.TooManyResults;
			}

			resultLimitRemaining = newResultLimitRemaining;
			return result;
		}

		#endregion

		#region Results processing

		internal SearchResult FinalizeStreetResults(ref int resultLimitRemaining)
		{
			SearchResult result = SearchResult.SearchCompleted;
			return FinalizeStreetResults(result, ref resultLimitRemaining, isFinal: true);
		}

		int AddStreetResults(ACGCStreetData[] streets, int limit)
		{
			return AddResults(streets, new RegionSuggestion[0], limit, isFinalResults: false,
			                  pendingResults: ref _pendingStreetResults,
			                  pendingResultsOverLimit: ref _pendingStreetResultsOverLimit);
		}

		int AddRegionResult(RegionSuggestion region)
		{
			return AddResults(new ACGCStreetData[0], new[] {region}, 1, isFinalResults: false,
			                  pendingResults: ref _pendingRegionResults,
			                  pendingResultsOverLimit: ref _pendingRegionResultsOverLimit);
		}

		/// <summary>
		/// Collate then take as many suggestions as possible from the specified sequence and unite them 
		/// with the other sorted lists.
		/// </summary>
		/// <param name="streets">Enumerable of results eligible to be displayed to the user immediately</param>
		/// <param name="regions">Region results</param>
		int AddResults(IEnumerable<ACGCStreetData> streets, IEnumerable<RegionSuggestion> regions, int limit, bool isFinalResults, 
			ref List<AutocompleteGeocoderSuggestion> pendingResults, ref int pendingResultsOverLimit)
		{
			int numInexactResultsPendingBeforeAdded = _pendingInexactStreetResults.Count;

			if (!isFinalResults)
			{
				streets = PostponeInexactStreetResults(streets);
			}
			else
			{
				//roll inexact results into results to process straight away
				var updatedStreets = new List<ACGCStreetData>(_pendingInexactStreetResults);
				// Clearing must come before AddRange. ProcessInexactStreetResults passes this same
				// list as streets, and clearing first keeps each of those streets from being added
				// twice.
				_pendingInexactStreetResults.Clear();

				updatedStreets.AddRange(streets);
				streets = updatedStreets;
			}

			var suggestions = ResultsToSuggestions(streets, regions);


			// Child streets stay out of _processedStreets. Finalization reprocesses the parent and
			// removes its children with it.
			foreach (var street in streets)
			{
				//Now we've determined that this street offset is usable we clear this flag to indicate that
				//the street was in fact processed and did not need to have alternate suggestion candidates modified
				//to satisfy it
				street.HasUnprocessedOffsets = false;
				
				//we don't want to re-process child streets when final details of the parent are sorted out
				if (street.ParentData == null)
					_processedStreets.Add(street);
			}

			// Postponed inexact streets count as used slots. The limit given to AddSuggestions is
			// widened by the inexact streets already pending, and the return adds the change in
			// that count. Example: 2 inexact pending, 3 more postponed and 1 exact kept returns 1
			// + (5 - 2) = 4. In the final path the pending list is emptied, so streets charged
			// earlier are subtracted: 2 pending and 3 kept returns 3 + (0 - 2) = 1.
			return AddSuggestions(suggestions, ref pendingResults, ref pendingResultsOverLimit, limit + numInexactResultsPendingBeforeAdded) +
				(_pendingInexactStreetResults.Count - numInexactResultsPendingBeforeAdded);
		}

		int AddSuggestions(List<AutocompleteGeocoderSuggestion> suggestions,
			ref List<AutocompleteGeocoderSuggestion> pendingResults, ref int pendingResultsOverLimit, int resultsLimitRemaining)
		{
			int numberOfKeptResults = 0;
			lock (_pendingResultsLock)
			{
				foreach (var suggestion in suggestions)
				{
					//determine whether this result is a duplicate of any previously accepted 
					// and "collate" creates a singular better suggestion
					if (!IsDuplicateResult(suggestion, pendingResults) && !CollateIfAppearsAsDuplicate(suggestion, ref pendingResults))
					{
						pendingResults.Add(suggestion);
						numberOfKeptResults++;
					}
				}

				//record how many results were culled due to duplication or collation for accurate reporting in final TooManyResults code
				if (numberOfKeptResults >= resultsLimitRemaining)
				{
					// Only suggestions kept beyond the remaining limit are recorded, and a
					// negative limit counts every kept suggestion. Example: limit 3 with 5 kept
					// adds 2; limit -1 with 5 kept adds 5; exactly 3 kept adds 0.
					pendingResultsOverLimit += numberOfKeptResults - Math.Max(resultsLimitRemaining, 0);
				}
			}
			return numberOfKeptResults;
		}

		IEnumerable<ACGCStreetData> PostponeInexactStreetResults(IEnumerable<ACGCStreetData> streets)
		{
			var outputStreets = new List<ACGCStreetData>();
			foreach (var street in streets)
			{
				//don't keep duplicates
				if (IsInexactStreetResult(street))
				{
					// A throwaway suggestion is built only for comparison with pending and output
					// results; inexact streets already postponed are not checked.
					if (!IsDuplicateResult(CreateStreetSuggestion(street), _pendingStreetResults))
					{
						_pendingInexactStreetResults.Add(street);
					}
				}
				else
				{
					outputStreets.Add(street);	
				}
			}

			// Only exact streets come back to become suggestions now.
			return outputStreets;
		}

		void RestoreInexactStreetResults()
		{
			lock (_pendingResultsLock)
			{
				var newPendingResults = new List<AutocompleteGeocoderSuggestion>();
				foreach (var suggestion in _pendingStreetResults)
				{
					if (suggestion.StreetData != null && IsInexactStreetResult(suggestion.StreetData))
					{
						// Caching the suggestion lets ResultsToSuggestions reuse it instead of
						// building it again.
						suggestion.StreetData.CachedSuggestion = suggestion;
						_pendingInexactStreetResults.Add(suggestion.StreetData);
					}
					else
					{
						newPendingResults.Add(suggestion);
					}
				}

				_pendingStreetResults = newPendingResults;
			}
		}

		/// <summary>
		/// A street is inexact when it has no street number, is a cross street, or has no valid
		/// location for its number.
		/// </summary>
		bool IsInexactStreetResult(ACGCStreetData street)
		{
			//NOTE: this logic depends on street number and cross street logic being evaluated prior to this point
			return street.SearchedSubStreetInfo.StreetNumber == null || street.CrossStreetDetails != null || !street.LocationForStreetNumber().IsValid;
		}

		bool IsDuplicateResult(AutocompleteGeocoderSuggestion suggestion, List<AutocompleteGeocoderSuggestion> pendingResults)
		{
			return ResultsOutputList.Exists(prevSuggestion => suggestion.Equals(prevSuggestion)) ||
				pendingResults.Exists(prevSuggestion => suggestion.Equals(prevSuggestion));
		}

		/// <summary>
		/// Determine whether two particular suggestions appear to be results for the same thing, and collates the inferior suggestion 
		/// with the superior one. 
		/// Examples: suburb "east melbourne" and street "st andrews place" appear the same number of times in the index, because the street is
		/// literally nested in the east melbourne street tree, and the suburb results therefore include all matches excluding the
		/// additional nested street
		/// </summary>
		bool CollateIfAppearsAsDuplicate(AutocompleteGeocoderSuggestion suggestion, ref List<AutocompleteGeocoderSuggestion> pendingResults)
		{
			// Regions are first checked against suggestions already in ResultsOutputList, so
			// collation can replace an entry finalized earlier.
			if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
			{
				for (int i = 0; i < ResultsOutputList.Count; i++)
				{
					if (RegionSuggestionsAppearAsDuplicates(suggestion, ResultsOutputList[i]))
					{
						Collate(suggestion, ResultsOutputList, i);
						return true;
					}
				}
			}

			for (int otherSuggestionIndex = 0; otherSuggestionIndex < pendingResults.Count; otherSuggestionIndex++)
			{
				if (RegionSuggestionsAppearAsDuplicates(suggestion, pendingResults[otherSuggestionIndex]) 
					|| StreetSuggestionsHaveIntersectingOffsets(suggestion, pendingResults[otherSuggestionIndex]))
				{
					Collate(suggestion, pendingResults, otherSuggestionIndex);
					return true;
				}
				// Of two cross streets at the same spot, only the one with higher confidence is
				// kept; on a tie the existing one stays. Confidence is computed here only for
				// suggestions that have none yet.
				if (CrossStreetResultsHaveSameLocation(suggestion, pendingResults[otherSuggestionIndex]))
				{
					if (suggestion.Confidence == 0)
					{
						AutocompleteGeocoderConfidenceEngine.CalculateConfidence(suggestion, _tokenizedQuery, _locationHint);
					}
					if (pendingResults[otherSuggestionIndex].Confidence == 0)
					{
						AutocompleteGeocoderConfidenceEngine.CalculateConfidence(pendingResults[otherSuggestionIndex], _tokenizedQuery, _locationHint);
					}
					if (suggestion.Confidence > pendingResults[otherSuggestionIndex].Confidence)
					{
						pendingResults[otherSuggestionIndex] = suggestion;
					}
					// Every branch that matches returns true, so the new suggestion is never added
					// as a separate entry.
					return true;
				}
				if (CrossStreetMakesNonCrossStreetRedundant(suggestion, pendingResults[otherSuggestionIndex]))
				{
					// Only a plain street already pending is replaced. If the pending one is the
					// cross street, the new plain street is dropped.
					if (pendingResults[otherSuggestionIndex].StreetData.CrossStreetDetails == null)
					{
						pendingResults[otherSuggestionIndex] = suggestion;
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Compares and replaces one suggestion with another via an index to the first
		/// </summary>
		void Collate(AutocompleteGeocoderSuggestion suggestion,
		             List<AutocompleteGeocoderSuggestion> otherSuggestions, int otherSuggestionsIndex)
		{
			var otherSuggestion = otherSuggestions[otherSuggestionsIndex];

			var needsOverride = false;
			// Search costs within 15 of each other are treated as equal and decided by content;
			// otherwise the cheaper suggestion wins. Example: 100 against 110 goes to the content
			// rules, while 100 against 120 keeps the 100.
			if (Math.Abs(suggestion.SearchCost - otherSuggestion.SearchCost) < 15)
			{
				if (suggestion.ResultType == AutocompleteGeocoder.ResultType.Region)
				{
					var hasPostcodeCentroid = ContainsPostCodeCentroid(suggestion);
					var otherHasPostcodeCentroid = ContainsPostCodeCentroid(otherSuggestion);

					// A region whose box holds the query's postcode centroid beats one whose box
					// does not. Otherwise the new region wins with a smaller non-negative
					// RegionLevel, or a non-negative level against a negative one. At equal levels
					// the larger RegionSize wins.
					if (hasPostcodeCentroid != otherHasPostcodeCentroid)
						needsOverride = hasPostcodeCentroid;
					else
						needsOverride = (suggestion.RegionLevel >= 0 && (suggestion.RegionLevel < otherSuggestion.RegionLevel || otherSuggestion.RegionLevel < 0)) || 
							(suggestion.RegionLevel == otherSuggestion.RegionLevel && suggestion.RegionSize > otherSuggestion.RegionSize);
				}
				else
				{
					// A street suggestion wins if it has no units where the other has some, or a
					// full street number where the other has none.
					needsOverride = (suggestion.Units.Length == 0 && otherSuggestion.Units.Length != 0) ||
						(suggestion.StreetNumberFull != null && otherSuggestion.StreetNumberFull == null);
				}
			}
			else
			{
				needsOverride = suggestion.SearchCost < otherSuggestion.SearchCost;
			}

			if (needsOverride)
				otherSuggestions[otherSuggestionsIndex] = suggestion;
		}

		bool ContainsPostCodeCentroid(AutocompleteGeocoderSuggestion suggestion)
		{
			return suggestion.BoundingBox != null && suggestion.QueryPostCodeData != null &&
				suggestion.BoundingBox.Contains(suggestion.QueryPostCodeData.PostCodeCentroid);
		}

		bool RegionSuggestionsAppearAsDuplicates(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
		{
			// Both must be regions with overlapping boxes and the same display text from ToString.
			return suggestion1.ResultType == AutocompleteGeocoder.ResultType.Region && suggestion2.ResultType == AutocompleteGeocoder.ResultType.Region &&
				suggestion1.BoundingBox != null && suggestion2.BoundingBox != null && suggestion1.BoundingBox.Intersects(suggestion2.BoundingBox) &&
				suggestion1.ToString() == suggestion2.ToString();
		}

		bool StreetSuggestionsHaveIntersectingOffsets(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
		{
			// Only plain streets qualify, and at least one side must have a single offset.
			if (suggestion1.StreetData != null && suggestion2.StreetData != null && 
				suggestion1.StreetData.CrossStreetDetails == null && suggestion2.StreetData.CrossStreetDetails == null &&
				//We don't want to treat two matched multiple segments as duplicates, because the other parts of the answer may still be valid
			    (suggestion1.StreetData.Offsets.Count == 1 || suggestion2.StreetData.Offsets.Count == 1)
				&& suggestion1.StreetData.Offsets.Intersects(suggestion2.StreetData.Offsets))
			{
				return true;
			}
			return false;
		}

		bool CrossStreetResultsHaveSameLocation(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
		{
			if (suggestion1.StreetData != null && suggestion2.StreetData != null &&
				suggestion1.StreetData.CrossStreetDetails != null && suggestion2.StreetData.CrossStreetDetails != null)
			{
				return suggestion1.Location.Equals(suggestion2.Location);
			}
			return false;
		}

		bool CrossStreetMakesNonCrossStreetRedundant(AutocompleteGeocoderSuggestion suggestion1, AutocompleteGeocoderSuggestion suggestion2)
		{
			// Exactly one of the two must be a cross street.
			if (suggestion1.StreetData == null || suggestion2.StreetData == null || (suggestion1.StreetData.CrossStreetDetails == null) == (suggestion2.StreetData.CrossStreetDetails == null))
			{
				return false;
			}

			//This is the feature where we make Euroa Rd & Fiveways Rd so that 
			// "euroa rd and fiveways rd" has the top suggestion of "euroa rd & fiveways rd"
			// "fiveways rd and euroa rd" has the top suggestion of "fiveways rd & euroa rd"

			// this call implies that a crossstreet is always higher priority than not crossstreet match
			if (suggestion1.StreetData.CrossStreetDetails == null)
				return CrossStreetMakesNonCrossStreetRedundant(suggestion2, suggestion1);
			
			// The pair is redundant when the cross street's second street has the plain street's
			// name and the two are under 200 m apart.
			if (suggestion1.StreetData.CrossStreet == suggestion2.Name && 
				suggestion1.Location.DistanceTo(suggestion2.Location, DistanceUnit.METERS) < 200)
			{
				return true;
			}

			return false;
		}

		SearchResult FinalizeStreetResults(SearchResult result, ref int resultLimitRemaining, bool isFinal)
		{
			//to support adding more results after deferring with offsets, we record the remaining limit before processing
			resultLimitRemaining = ProcessInexactStreetResults(resultLimitRemaining);

			//Take an enumerable because we will be amending the collection in this loop
			var pendingProcessedStreets = new List<ACGCStreetData>(_processedStreets);
			
			// We reprocess one street at a time to avoid recursion, because even though it occurs in a limited number of finalization
			// cases with deferred street numbers, the shifting of pending results' logic becomes convoluted if this operation is called 
			// again in finalization loops as if this method was called directly
			foreach (var processedStreet in pendingProcessedStreets)
			{
				if (processedStreet.HasUnprocessedOffsets)
				{
					// The street will no longer be final and we want to remove it and its children 
					//	from the non-processed pending results list
					_processedStreets.Remove(processedStreet);
					// Freed slots are returned to the limit before the street is added again as a
					// final result.
					int removedCount = _pendingStreetResults.RemoveAll(suggestion =>suggestion.StreetData == processedStreet || 
						suggestion.StreetData.ParentData == processedStreet);
					resultLimitRemaining += removedCount;

					//Manually consume the results from processed collection enumerating
					resultLimitRemaining -= AddResults(new[] {processedStreet}, new RegionSuggestion[0], resultLimitRemaining,
					                                   isFinalResults: true,
					                                   pendingResults: ref _pendingStreetResults,
					                                   pendingResultsOverLimit: ref _pendingStreetResultsOverLimit);
				}
			}

			//apply collation where we deferred street numbers again
			return FinalizeResults(result, ref _pendingStreetResults, ref _pendingStreetResultsOverLimit, 
				ref resultLimitRemaining, isFinal: isFinal);
		}

		/// <summary>
		/// Takes remaining pending regions into output lists if no further results are going to be added.
		/// </summary>
		SearchResult FinalizeRegionResults(SearchResult result, ref int resultLimitRemaining, bool isFinal)
		{
			return FinalizeResults(result, ref _pendingRegionResults, ref _pendingRegionResultsOverLimit, 
				ref resultLimitRemaining, isFinal: isFinal);
		}

		SearchResult FinalizeResults(SearchResult result,
		                             ref List<AutocompleteGeocoderSuggestion> pendingResults, ref int pendingResultsOverLimit,
			ref int resultLimitRemaining, bool isFinal)
		{
			if (isFinal)
			{
				ProcessPendingResults(ref pendingResults, ref pendingResultsOverLimit);
			}

			//Report TooManyResults over this operation, in line with previous behaviour
			if (resultLimitRemaining < 0)
				result = AutocompleteGeocoder.CombineResults(result, SearchResult.TooManyResults);

			// Suggestions still held after a non-final pass hand their slots back here, and
			// FindStreetResults charges them again at the start of its next call. After a final
			// pass the list is empty, so this adds nothing.
			resultLimitRemaining = resultLimitRemaining + pendingResults.Count;
			// Cancellation overrides any other result.
			return _cancelToken.Cancelled ? SearchResult.SearchCancelled : result;
		}

		/// <summary>
		/// Processes inexact street results and adds them to results to be sorted as pending results.
		/// </summary>
		int ProcessInexactStreetResults(int resultLimitRemaining)
		{
			//Repeat process that ProcessPendingResults used to do, in case we are overriding a fuzzy result with a better one due to a more complete limit being specified
			if (_pendingInexactStreetResults.Count > 0)
			{
				// Postponed inexact streets are flushed as final here, so they compete for the
				// remaining slots before finalization.
				resultLimitRemaining -= AddResults(_pendingInexactStreetResults, new RegionSuggestion[0],
				                                      resultLimitRemaining, isFinalResults: true,
				                                      pendingResults: ref _pendingStreetResults,
				                                      pendingResultsOverLimit: ref _pendingStreetResultsOverLimit);
			}
			return resultLimitRemaining;
		}
		
		void ProcessPendingResults(ref List<AutocompleteGeocoderSuggestion> pendingResults, ref int pendingResultsOverLimit)
		{
			lock (_pendingResultsLock)
			{
				// When cancelled, the pending suggestions and the over-limit count stay as they
				// are, and nothing reaches the output list.
				if (pendingResults.Count == 0 || _cancelToken.Cancelled)
				{
					return;
				}

				AutocompleteGeocoderConfidenceEngine.CalculateConfidences(pendingResults, _tokenizedQuery, _locationHint);

				pendingResults = AutocompleteGeocoderConfidenceEngine.SortResults(pendingResults);

				//remove results that were over the limit for this geocoder
				pendingResults = pendingResults.GetRange(0, pendingResults.Count - pendingResultsOverLimit);
				pendingResultsOverLimit = 0;

				//insert into final results list sorted as appropriate
				foreach (var result in pendingResults)
				{
					var insertIndex = AutocompleteGeocoderConfidenceEngine.InsertionIndexForSuggestion(result, ResultsOutputList);
					// Inserting each suggestion at its ranked position keeps ResultsOutputList
					// ordered across repeated finalizations of both the region and street lists.
					ResultsOutputList.Insert(insertIndex, result);
				}

				pendingResults.Clear();
			}
		}

		bool IsGoodLocationMatch(AutocompleteGeocoderSuggestion suggestion)
		{
			var location = suggestion.Location;
			if (location == LatLon.Empty && suggestion.BoundingBox != null)
			{
				location = suggestion.BoundingBox.Center;
			}
			return _locationHint == LatLon.Empty
						|| (location != LatLon.Empty && (MathUtil.GetEstimatedDistSqr(_locationHint, location) < (MaxMetresForGoodLocationMatch * MaxMetresForGoodLocationMatch)));
		}

		#endregion

		#region Conversion from street data to suggestion

		List<AutocompleteGeocoderSuggestion> ResultsToSuggestions(IEnumerable<ACGCStreetData> streets, IEnumerable<RegionSuggestion> regions)
		{
			var suggestions = new List<AutocompleteGeocoderSuggestion>();
			foreach (var region in regions)
			{
				suggestions.Add(CreateRegionSuggestion(region));
			}
			foreach (var street in streets)
			{
				// Invalid cross streets produce no suggestion, yet AddResults still clears their
				// flag and records them as processed.
				if (street.CrossStreetDetails == null || street.CrossStreetDetails.IsValid)
				{
					if (street.CachedSuggestion != null)
					{
						suggestions.Add(street.CachedSuggestion);
						// The cache is cleared after one use, so a later pass builds a fresh
						// suggestion.
						street.CachedSuggestion = null;
					}
					else
					{
						// One street can yield several suggestions, one per suburb, so the
						// suggestion count can exceed the street count.
						foreach (var streetInSuburb in street.DecomposeStreetsBySuburb())
						{
							suggestions.Add(CreateStreetSuggestion(streetInSuburb));
						}
					}
				}
			}
			return suggestions;
		}

		AutocompleteGeocoderSuggestion CreateStreetSuggestion(ACGCStreetData street)
		{
			var location = LatLon.Empty;
			var intersectionLocation = LatLon.Empty;

			var units = street.SearchedSubStreetInfo.ProcessedUnits;

			//we could have a value for "-1" if it was a failed attempt at an 'a' number.
			bool hasSearchedStreetNumber = street.SearchedNumberFull != null;

			// -1 stands for no number throughout.
			var streetNumberAsInt = hasSearchedStreetNumber ? street.SearchedNumber : -1;
			string streetNumber = street.SearchedNumberFull;

			GetStreetLocationAndNumber(street, ref location, ref intersectionLocation, ref streetNumberAsInt, ref streetNumber);

			// A number dropped during the location lookup (-1 with no string) removes the street
			// number and units from the suggestion.
			if (streetNumberAsInt == -1 && string.IsNullOrEmpty(streetNumber))
			{
				hasSearchedStreetNumber = false;
			}
			else if (!String.IsNullOrEmpty(streetNumber))
			{
				street.SearchedSubStreetInfo.DisplayStreetNumber = streetNumber;
			}

			PostCodeMatchType resultMatchType;
			var postCode = AutocompleteGeocoder.PostCodeForStreet(street, out resultMatchType);
			
			var resultStreetNumber = street.SearchedSubStreetInfo.GetStreetNumberString();
			var suggestion = new AutocompleteGeocoderSuggestion
			{
				ResultType = AutocompleteGeocoder.ResultType.Street,

				StreetNumberFull = hasSearchedStreetNumber ? resultStreetNumber : null,
				IsStreetNameOnly = false,
				Country = _country,
				AddressFormatFlags = _tokenizedQuery.AddressFormatFlags,
					
				Location = location,
				Intersection = intersectionLocation,
				BoundingBox = null,
				Regions = street.Regions,
				Subregions = street.Subregions,
				RegionLevel = -999,
				Suffix = AutocompleteGeocoder.GetStreetSuggestionSuffix(postCode, street),
				PostCode = postCode,
				PostCodeMatchType = resultMatchType,
				StreetData = street,
				RegionMatches = street.RegionMatches,
				PrimaryQueryMatchErrors = street.StreetMatchErrors,
				QueryPostCodeData = street.SearchedPostCodeData,
				Units = hasSearchedStreetNumber ? units.ToArray() : new AddressUnit[0],
				StreetNumber = streetNumberAsInt,
				SearchCost = street.SearchCost
			};
			suggestion.UpdateStreetName();
			return suggestion;
		}

		/// <summary>
		/// Location priority: the cross street point, then the searched number, then the postcode
		/// street number, then the whole street. An invalid searched number is approximated and
		/// cleared to -1.
		/// </summary>
		static void GetStreetLocationAndNumber(ACGCStreetData street, ref LatLon displayLocation, ref LatLon intersectionLocation, ref int streetNumberAsInt, ref string streetNumber)
		{
			// Note: this doesn't depend on whether we ended up getting exact matches or deferring unbounded results because we search for
			// invalid street numbers and then update the suggestion internals as we fix them up
			if (street.CrossStreetDetails != null)
			{
				displayLocation = street.CrossStreetDetails.GetBestLocation();
				intersectionLocation = displayLocation;
				return;
			}
			else if (streetNumberAsInt != -1 || streetNumber != null)
			{
				displayLocation = street.LocationForStreetNumber(streetNumberAsInt, ref streetNumber, out intersectionLocation);

				if (!displayLocation.IsValid)
				{
					var offsetsArray = street.Offsets.ToArray();

					GeoCoderInterop.ApproximateLocationForInvalidStreetNumber(street.FileNo, offsetsArray, offsetsArray.Length,
																																		streetNumberAsInt,
																																		out intersectionLocation,
																																		out displayLocation);
					streetNumberAsInt = -1;

					if (displayLocation.IsValid)
						return;
				}
			}
			else if (street.RegionMatches.StreetNumberToUseForPostCodeLocation != -1)
			{
				// This streetNumber must be set to null before this call for this to work, otherwise the location is wrong
				string streetNumberStr = null;
				street.LocationForStreetNumber(street.RegionMatches.StreetNumberToUseForPostCodeLocation, ref streetNumberStr, out intersectionLocation);

				displayLocation = intersectionLocation;
				if (displayLocation.IsValid)
					return;
			}

			// The whole-street fallback runs only when no number string remains either.
			if (streetNumberAsInt == -1 && string.IsNullOrEmpty(streetNumber))
			{
				displayLocation = street.GetLocation();
				intersectionLocation = displayLocation;
			}
		}	

		AutocompleteGeocoderSuggestion CreateRegionSuggestion(RegionSuggestion region)
		{
			var suffix = AutocompleteGeocoder.GetRegionSuggestionSuffix(region.Name, region.ParentNames);
			var location = region.Location;

			var postCodeMatch = region.RegionMatches.PostCodeMatch;
			// The region's location, or its box centre when that location is invalid, is reverse
			// geocoded. If the postal code found there does not start with the matched short
			// postcode, the location moves to the postcode centroid when the box holds it.
			// Otherwise a full postcode match is downgraded.
			if (region.PostCodeData != null && region.PostCodeData.PostCodeCentroid != LatLon.Empty && region.BoundingBox != null)
			{
				var postCodeAddr = GeoCoder.ReverseGeoCode(location.IsValid ? location : region.BoundingBox.Center);
				if (postCodeAddr != null && postCodeAddr.PostalCode != null && !postCodeAddr.PostalCode.StartsWith(region.PostCodeData.MatchedShortPostCode, StringComparison.Ordinal))
				{
					if (region.BoundingBox.Contains(region.PostCodeData.PostCodeCentroid))
					{
						location = region.PostCodeData.PostCodeCentroid;
					}
					else if (postCodeMatch == PostCodeMatchType.FullPostCodeMatch)
					{
						//Don't modify the match type if it's a fuzzy result
						postCodeMatch = PostCodeMatchType.ShortFormMatchWithLastCharError;
					}
				}
			}

			var suggestion = new AutocompleteGeocoderSuggestion
			{
				ResultType = AutocompleteGeocoder.ResultType.Region,
				IsCity = region.RegionLevel == 0,
				IsSuburb = region.RegionLevel < 0,
				Name = region.Name,
				StreetNumberFull = null,
				StreetNumber = -1,
				Units = new AddressUnit[0],
				IsStreetNameOnly = false,
				Suffix = suffix,
				Country = _country,
				AddressFormatFlags = _tokenizedQuery.AddressFormatFlags,
				Location = location,
				Intersection = location,
				BoundingBox = region.BoundingBox,
				RegionSize = region.Size,
				Regions = region.ParentNames,
				RegionLevel = region.RegionLevel,
				SearchedName = region.SearchName,
				RegionSuggestion = region,
				QueryPostCodeData = region.PostCodeData,
				RegionMatches = region.RegionMatches,
				PostCodeMatchType = postCodeMatch,
				PrimaryQueryMatchErrors = region.PrimaryQueryMatchErrors,
				SearchCost = region.SearchCost
			};
			return suggestion;
		}

		AutocompleteGeocoderSuggestion CreatePostCodeSuggestion(TokenizedQuery.PostCodeData postCodeData)
		{
			var postCode = _tokenizedQuery.PrimaryQueryPostcode.MatchedPostCode;
			var location = postCodeData.PostCodeCentroid;
			var address = GeoCoder.ReverseGeoCode(location);
			var regions = new string[0];
			var subRegions = new string[0];
			if (address != null)
			{
				// The reverse geocoder's casing is kept when it matches ignoring case; otherwise
				// the query's postcode is upper-cased. Without an address the postcode stays as
				// typed and the regions stay empty.
				postCode = address.PostalCode != null && address.PostalCode.ToLower() == postCode.ToLower()
					? address.PostalCode
					: postCode.ToUpper();
				regions = address.Regions;
				subRegions = address.SubRegions;
			}
			var suffix = AutocompleteGeocoder.GetPostcodeSuggestionSuffix(regions, postCode);

			var suggestion = new AutocompleteGeocoderSuggestion
			{
				ResultType = AutocompleteGeocoder.ResultType.PostCode,
				StreetNumberFull = null,
				StreetNumber = -1,
				Units = new AddressUnit[0],
				Name = postCode,
				PostCode = postCode,
				PostCodeMatchType = PostCodeMatchType.FullPostCodeMatch,
				Country = _country,
				AddressFormatFlags = _tokenizedQuery.AddressFormatFlags,
				Location = location,
				Intersection = location,
				SearchedName = _tokenizedQuery.PrimaryQuery.Query,
				Regions = regions,
				Subregions = subRegions,
				RegionLevel = -999,
				Suffix = suffix
			};
			return suggestion;
		}

		#endregion
		
		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public void Dispose(bool disposing)
		{
			// Providers are disposed only on the explicit path. _regionProvider is null if
			// RegionProvider was never read.
			if (disposing)
			{
				if (_regionProvider != null)
					_regionProvider.Dispose();
				if (_streetsProvider != null)
					_streetsProvider.Dispose();
			}
		}

		#endregion
	}
}
