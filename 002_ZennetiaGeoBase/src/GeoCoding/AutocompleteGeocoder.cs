/*
 * Answers partial-address autocomplete queries, either by forwarding them to a GeoStream server or
 * by searching the local repository. Every public Geocode overload builds or clones an args object
 * and reaches the internal Geocode, which checks it and picks the remote or the local route. The
 * local route first handles special cases per country: unknown country, a query that is too short,
 * mile markers and countries without location tries. Only if those produce nothing does it run
 * per-geocoder operations through a cost-ordered queue that writes into one shared suggestion
 * list. Cancellation uses shared static state: one RequestContext for local searches and a locked
 * list of in-flight JSON calls for remote ones. Helpers cover query normalization with per-level
 * caches, post code matching against a street's allowed codes, and the comma-separated region
 * suffix shown with each suggestion.
 */
namespace Zennetia.GeoBase.Geocoding
{
	using System;
	using System.Collections.Generic;
	using Geocoding;
	using GeoStream;
	using Internal;
	using Collections;
	using Repositories;
	using Util;
	using Addresses;

	//__________________________________________________________________________________
	/// <summary>Geocoder used to search for address results when given a partial address query.</summary>
	public partial class AutocompleteGeocoder
	{
		/// <summary>
		/// One request context shared by every local search made through the public overloads, so
		/// Cancel and a timeout both cancel through this same object.
		/// </summary>
		static RequestContext _session = new RequestContext();
		/// <summary>
		/// Upper bound on the timer in LocalSearchWithTimeout; any longer requested timeout is
		/// clamped to one hour.
		/// </summary>
		static readonly TimeSpan MaxTimeout = TimeSpan.FromHours(1);
		/// <summary>
		/// Guards __remoteCalls, which InvokeRemoteGeocode and RemoteBulkGeocode add to and remove
		/// from while Cancel may be iterating it from another thread.
		/// </summary>
		static object __remoteLock = new object();
		/// <summary>
		/// In-flight remote calls, tracked so that Cancel can abort them; each call is removed in a
		/// finally block once its request ends.
		/// </summary>
		static List<JSONCall> __remoteCalls = new List<JSONCall>();
		/// <summary>
		/// Prefixed to every suggestion suffix, and collapsed to a bare comma by
		/// NormalizeWhiteSpace when spacing is not standardised.
		/// </summary>
		internal const string OutputRegionSeparator = ", ";
		/// <summary>
		/// Applied twice: to the whole query length in ProcessDisallowedAndNonStandardCases
		/// (shorter gives TooGeneric), and to the per-country primary query length before an
		/// operation is created.
		/// </summary>
		internal const int MinimumQueryLength = 2;
		/// <summary>
		/// Base number of candidates the queue search tries to collect per search depth;
		/// GetMaximumCandidateCount raises this when ResultsLimit is large.
		/// </summary>
		const int CandidatesForLowSearchDepth = 20;
		const int CandidatesForMediumSearchDepth = 70;
		const int CandidatesForHighSearchDepth = 200;
		/// <summary>
		/// Keeps the candidate target at least this far above ResultsLimit, so ResultsLimit 100 at
		/// Low depth searches for 110, not 20.
		/// </summary>
		const int MinimumCandidatesBeyondResultsLimit = 10;
		/// <summary>
		/// Extra cross-street candidates allowed beyond ResultsLimit at non-High depths; the search
		/// loop also uses it to cap how many results an operation may take when it ties in cost
		/// with the next queued one.
		/// </summary>
		const int MinimumCrossStreetCandidatesBeyondResultsLimit = 5;
		const int MinimumCrossStreetCandidatesBeyondResultsLimitForHighDepth = 15;

		//__________________________________________________________________________________
		///<summary>Find autocomplete results for a location</summary>
		/// <param name="query">Search query to attempt to locate.</param>
		///<param name="country">Country to filter results to</param>
		///<param name="locationHint">Location hint. This can be used to filter/sort the results.</param>
		///<param name="timeout">Timeout for searching for the result. If the result exceeds this timeout it will return
		/// whatever is available and update the status to indicate timeout was reached.</param>
		public static AutocompleteGeocoderResult Geocode( string query, Country country, LatLon locationHint, TimeSpan timeout )
		{
			// Builds an args object from the loose parameters; the BoundingBox overload below does
			// the same with a zone in place of a country.
			return Geocode( new AutocompleteGeocoderArgs( query, country, locationHint, timeout ) );
		}

		//__________________________________________________________________________________
		///<summary>Find autocomplete results for a partial location</summary>
		/// <param name="query">Partial search query to attempt to locate.</param>
		///<param name="countriesZone">Zone that countries to search are contained in.</param>
		///<param name="locationHint">Location hint. This can be used to filter/sort the results.</param>
		///<param name="timeout">Timeout for searching for the result. If the result exceeds this timeout it will return
		/// whatever is available and update the status to indicate timeout was reached.</param>
		public static AutocompleteGeocoderResult Geocode( string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout )
		{
			return Geocode( new AutocompleteGeocoderArgs( query, countriesZone, locationHint, timeout ) );
		}

		//__________________________________________________________________________________
		///<summary>Find autocomplete results for a location</summary>
		/// <param name="query">Search query to attempt to locate.</param>
		///<param name="country">Country to filter results to</param>
		///<param name="locationHint">Location hint. This can be used to filter/sort the results.</param>
		///<param name="timeout">Timeout for searching for the result. If the result exceeds this timeout it will return
		/// whatever is available and update the status to indicate timeout was reached.</param>
		///<param name="incrementalResultsCallback">This callback is fired when a result has been found.</param>
		///<param name="resultsHint">Set this to indicate that this is one of several searches being carried out in parallel. This allows
		/// duplicates to be removed.</param>
		[Obsolete( "Incremental results callbacks and result hints are deprecated. Use another Geocode method instead." )]
		public static AutocompleteGeocoderResult Geocode( string query, Country country, LatLon locationHint, TimeSpan timeout,
			Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback,
			AutocompleteGeocoderResultsHint resultsHint )
		{
			// Kept for the deprecated callback and hint; RemoteSearch throws
			// NotImplementedException when either of them is set and the repository is GeoStream.
			return Geocode( new AutocompleteGeocoderArgs( query, country, locationHint, timeout, incrementalResultsCallback, resultsHint ) );
		}

		//__________________________________________________________________________________
		///<summary>Find autocomplete results for a partial location</summary>
		/// <param name="query">Partial search query to attempt to locate.</param>
		///<param name="countriesZone">Zone that countries to search are contained in.</param>
		///<param name="locationHint">Location hint. This can be used to filter/sort the results.</param>
		///<param name="timeout">Timeout for searching for the result. If the result exceeds this timeout it will return
		/// whatever is available and update the status to indicate timeout was reached.</param>
		///<param name="incrementalResultsCallback">This callback is fired when a result has been found.</param>
		///<param name="resultsHint">Set this to indicate that this is one of several searches being carried out in parallel. This allows
		/// duplicates to be removed.</param>
		[Obsolete( "Incremental results callbacks and result hints are deprecated. Use another Geocode method instead." )]
		public static AutocompleteGeocoderResult Geocode( string query, BoundingBox countriesZone, LatLon locationHint, TimeSpan timeout,
			Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback,
			AutocompleteGeocoderResultsHint resultsHint )
		{
			return Geocode( new AutocompleteGeocoderArgs( query, countriesZone, locationHint, timeout, incrementalResultsCallback, resultsHint ) );
		}

		//__________________________________________________________________________________
		///<summary>Find autocomplete results for a partial location</summary>
		public static AutocompleteGeocoderResult Geocode( AutocompleteGeocoderBaseArgs args )
		{
			// Works on a clone and the shared static session, so later changes to
			// ExcludedResultTypes or CountriesZone apply to that clone rather than to the caller's
			// object.
			return Geocode( args.Clone(), _session );
		}

		//__________________________________________________________________________________
		public static AutocompleteGeocoderResult[] BulkGeocode(AutocompleteGeocoderArgs[] bulkArgs)
		{
			// With a GeoStream repository the whole batch goes out as a single multi-call instead
			// of one request per item.
			if (Repository.IsCurrentRepositoryGeoStream)
				return RemoteBulkGeocode(Repository.CurrentThreadRepository as GeoStreamRepository, bulkArgs);

			// Local batches run in order on the calling thread; each item goes through the public
			// Geocode, so each is cloned and shares the static session.
			var results = new AutocompleteGeocoderResult[bulkArgs.Length];
			bool cancelled = false;
			for(int i=0; i<bulkArgs.Length; i++)
			{
				// After one search comes back cancelled, the remaining items are not searched;
				// each one gets an empty result with SearchCancelled status so the array stays
				// aligned with bulkArgs.
				if (cancelled)
					results[i] = new AutocompleteGeocoderResult { Suggestions = new AutocompleteGeocoderSuggestion[0], Status = SearchResult.SearchCancelled };
				else
					cancelled = (results[i] = Geocode(bulkArgs[i])).Status == SearchResult.SearchCancelled;
			}

			return results;
		}

		//__________________________________________________________________________________
		///<summary>Cancel any outstanding autocomplete requests. Usually called from another thread</summary>
		public static void Cancel()
		{
			// Picks the cancellation route from the current thread's repository, so it is most
			// useful when called on a thread whose repository type matches that of the search it
			// is meant to stop.
			if(Repository.IsCurrentRepositoryGeoStream)
			{
				// Exceptions from aborting are swallowed, so Cancel never throws here; each
				// aborted call makes its Invoke raise GeoStreamRequestAbortedException, which its
				// owner turns into SearchCancelled.
				try
				{
					lock (__remoteLock)
						foreach (var call in __remoteCalls)
							call.Abort();
				}
				catch (Exception)
				{}
			}
			else
			{
				// Cancels through the shared RequestContext, which every local search started
				// through the public overloads uses.
				_session.Cancel();
			}
		}

		//__________________________________________________________________________________
		internal static AutocompleteGeocoderResult Geocode(AutocompleteGeocoderBaseArgs args, RequestContext session)
		{
			// ResultsLimit zero or negative is rejected before any search; later code divides and
			// slices by it.
			if( args.ResultsLimit <= 0 )
				throw new ArgumentOutOfRangeException( "Results limit must be greater than zero" );
			//null countries list equivalent to all countries for structured queries
			if((args.Countries == null || args.Countries.Length ==0)  && args.CountriesZone == null)
				args.CountriesZone = new BoundingBox(){ P1=LatLon.Empty, P2=LatLon.Empty };
			// The remote route returns before the empty-countries and cancel-token steps below,
			// which apply only to local searches.
			if( Repository.IsCurrentRepositoryGeoStream )
				return RemoteSearch( Repository.CurrentThreadRepository as GeoStreamRepository, args );
			// A local repository with no countries returns an empty completed result rather than
			// searching.
			LocalRepository repo = Repository.CurrentThreadRepository as LocalRepository;
			if( repo.Countries.Length == 0 )
				return new AutocompleteGeocoderResult { Status = SearchResult.SearchCompleted, Suggestions = new AutocompleteGeocoderSuggestion[0] };
			// The token is taken before searching so that a Cancel or timeout during the search
			// can reach it through the session.
			RequestContext.Token cancelToken = session.StartRequest();
			// A zero Timeout means no timer at all; any other value starts a one-shot timer around
			// the same LocalSearch.
			return args.Timeout == TimeSpan.Zero ? LocalSearch( repo, args, cancelToken ) : LocalSearchWithTimeout( repo, args, session, cancelToken );
		}
		//__________________________________________________________________________________
		static AutocompleteGeocoderResult RemoteSearch(GeoStreamRepository repo, AutocompleteGeocoderBaseArgs args)
		{
			
			// Both deprecated options are refused on the remote route before any request is built.
			if (args.IncrementalResultsCallback != null)
				throw new NotImplementedException("Incremental results callback is no longer supported and cannot be used when using a GeoStreamRepository");

			if (args.ResultsHint != null)
				throw new NotImplementedException("Results hint is no longer supported and cannot be used when using a GeoStreamRepository");

			// Picks the parameter shape from the server version: whole args objects go to newer
			// servers, while older ones get positional query, zone or country, hint and timeout.
			var nParams=new object[]{};
			// ServerVersion is parsed with the Version constructor, so it must hold a dotted
			// numeric version string.
			var serverVersion = new Version(repo.ServerVersion);
			if(args is StructuredAutocompleteGeocoderArgs && serverVersion >= AutocompleteGeocoderBaseArgs.MinStructuredAcgcVersion)
				nParams = new object[] { args };
			else if (args is AutocompleteGeocoderArgs)
			{
				AutocompleteGeocoderArgs argsv = args as AutocompleteGeocoderArgs;
				// Below MinSerializableVersion a zone, when present, wins over the single country;
				// Geocode has already set a zone when no countries were given.
				if (serverVersion >= AutocompleteGeocoderBaseArgs.MinSerializableVersion)
					nParams = new object[] { args };
				else if (argsv.CountriesZone != null)
					nParams = new object[] { argsv.Query, argsv.CountriesZone, argsv.LocationHint, argsv.Timeout };
				else
					nParams = new object[] { argsv.Query, argsv.Country, argsv.LocationHint, argsv.Timeout };
			}
			else
				throw new NotSupportedException("Must use AutocompleteGeocoderArgs with GeoStreamRepository server version less than "+AutocompleteGeocoderBaseArgs.MinStructuredAcgcVersion);
			

			// Any args type not handled above has thrown NotSupportedException before this point.
			return InvokeRemoteGeocode(repo, nParams);
		}

		/// <summary>
		/// Sends one Geocode call and keeps it registered in __remoteCalls for as long as it runs,
		/// so Cancel can abort it.
		/// </summary>
		static AutocompleteGeocoderResult InvokeRemoteGeocode(GeoStreamRepository repo, object[] geocodeParams)
		{
			// Preset to an empty completed result, so an abort leaves empty suggestions and only
			// the status is changed to SearchCancelled.
			var result = new AutocompleteGeocoderResult { Suggestions = new AutocompleteGeocoderSuggestion[0], Status = SearchResult.SearchCompleted };
			var remoteCall = new JSONCall("autocompletegeocoder.ashx");

			lock(__remoteLock)
				__remoteCalls.Add(remoteCall);

			try
			{
				// Only GeoStreamRequestAbortedException is caught; any other failure propagates
				// after the finally block unregisters the call.
				result = (AutocompleteGeocoderResult)repo.Invoke(remoteCall, "Geocode", geocodeParams);
			}
			catch(GeoStreamRequestAbortedException)
			{
				result.Status = SearchResult.SearchCancelled;
			}
			finally
			{
				lock(__remoteLock)
					__remoteCalls.Remove(remoteCall);
			}

			return result;
		}

		//__________________________________________________________________________________
		static AutocompleteGeocoderResult[] RemoteBulkGeocode(GeoStreamRepository repo, AutocompleteGeocoderArgs[] bulkArgs)
		{
			// One JSON call carries every args item; it is registered like a single call so Cancel
			// aborts the whole batch at once.
			var remoteCall = new JSONCall("autocompletegeocoder.ashx");
			var results = new AutocompleteGeocoderResult[bulkArgs.Length];

			lock (__remoteLock)
				__remoteCalls.Add(remoteCall);

			try
			{
				// Results are read back by position, so result i belongs to bulkArgs[i].
				var invocations = repo.InvokeMultiCall(remoteCall, "Geocode", new object[][] { bulkArgs });
				for(int i=0; i<invocations.Length; i++)
					results[i] = (AutocompleteGeocoderResult)invocations[i].result;
			}
			catch (GeoStreamRequestAbortedException)
			{
				// An abort replaces the whole batch with empty cancelled results, including any
				// item the server may already have finished.
				for (int i = 0; i < bulkArgs.Length; i++)
					results[i] = new AutocompleteGeocoderResult { Suggestions = new AutocompleteGeocoderSuggestion[0], Status = SearchResult.SearchCancelled };
			}
			finally
			{
				lock (__remoteLock)
					__remoteCalls.Remove(remoteCall);
			}

			return results;
		}

		//__________________________________________________________________________________
		static AutocompleteGeocoderResult LocalSearchWithTimeout(LocalRepository repo, AutocompleteGeocoderBaseArgs args, RequestContext session, RequestContext.Token cancelToken)
		{
			//Timeout for how long we are prepared to let the ACGC search
			bool hasTimedOut = false;
			// One-shot timer: the period of -1 ms disables repeats. When it fires it marks the
			// timeout and cancels the shared session, which ends this search early through the
			// same path as Cancel.
			var timer = new System.Threading.Timer(state =>
			{
				hasTimedOut = true;
				session.Cancel();
			},
							   null,
							   args.Timeout > MaxTimeout ? MaxTimeout : args.Timeout,
							   TimeSpan.FromMilliseconds(-1));

			// Runs synchronously on this thread; the timer callback runs on a thread-pool thread
			// while this call is in progress.
			var searchResult = LocalSearch(repo, args, cancelToken);

			// Stops the timer so that it cannot cancel the shared session after this search has
			// returned.
			timer.Change(-1, -1);

			// A timeout overrides whatever status the search reported, including SearchCancelled,
			// so the partial suggestions found before the timer fired are kept.
			if( hasTimedOut )
				searchResult.Status = SearchResult.Timeout;
			// Only a cancellation that did not come from this timer reaches here as
			// SearchCancelled; in that case its suggestions are dropped.
			if( searchResult.Status == SearchResult.SearchCancelled )
				searchResult.Suggestions = new AutocompleteGeocoderSuggestion[0];

			return searchResult;
		}

		
#region ---- Local Search ----------------------------------
		//__________________________________________________________________________________
		static AutocompleteGeocoderResult LocalSearch(LocalRepository repo, AutocompleteGeocoderBaseArgs args, RequestContext.Token cancelToken)
		{
			// Steps run in order: tokenize, choose countries, narrow result types from the query's
			// type, try the per-country special cases, and only if those produced nothing run the
			// queued operations.
			TokenizedQuery tokenizedQuery = TokenizedQueryFactory.Create(args);

			List<Country> countries = GetCountries(repo, tokenizedQuery, args);

			// A query typed as a street stops region and post code results, and one typed as a
			// region stops street and post code results; these flags are ORed into args, so flags
			// already set stay set.
			if (tokenizedQuery.TypeDescriptor == ResultType.Street)
				args.ExcludedResultTypes |= ExcludedResults.Regions | ExcludedResults.PostCodes;
			else if (tokenizedQuery.TypeDescriptor == ResultType.Region)
				args.ExcludedResultTypes |= ExcludedResults.Streets | ExcludedResults.PostCodes;

			List<AutocompleteGeocoderSuggestion> suggestions = new List<AutocompleteGeocoderSuggestion>();

			// May shrink countries to those that still need a normal search; any country answered
			// here is removed from the list.
			SearchResult status = FindNonStandardResults( repo, args, tokenizedQuery, ref countries, suggestions );

			// Any suggestion from a special case, in any country, skips the operation search for
			// every remaining country.
			if (suggestions.Count == 0)
			{
				List<AutocompleteGeocoderOperation> operations = GetGeocoderOperations(repo, args, cancelToken, tokenizedQuery, countries);
				try
				{
					// Operations are disposed even if the search throws, because each one was
					// created for this request alone.
					status = LocalSearchWithPriorityBasedOperationSwitching(operations, args, tokenizedQuery, status, out suggestions);
				}
				finally
				{
					DisposeOperations(operations);
				}
			}

			return new AutocompleteGeocoderResult { Suggestions = suggestions.ToArray(), Status = status };
		}

		//__________________________________________________________________________________
		static void DisposeOperations(List<AutocompleteGeocoderOperation> operations)
		{
			foreach(AutocompleteGeocoderOperation operation in operations)
				operation.Dispose();
		}

		//__________________________________________________________________________________
		static SearchResult LocalSearchWithPriorityBasedOperationSwitching(
			List<AutocompleteGeocoderOperation> operations,
			AutocompleteGeocoderBaseArgs args,
			TokenizedQuery tokenizedQuery,
			SearchResult status,
			out List<AutocompleteGeocoderSuggestion> suggestions)
		{
			// Every operation writes into this one list through ResultsOutputList, so the count
			// checked in the loop is the total over all operations.
			suggestions = new List<AutocompleteGeocoderSuggestion>();

			// For example, ResultsLimit 5 at Medium depth gives resultsToFind max(70, 15) = 70 and
			// a cross-street cap of 5 + 5 = 10.
			var resultsToFind = GetMaximumCandidateCount(args);
			var maxCrossStreetCandidates = GetMaxCrossStreetCandidates(args, resultsToFind);

			foreach (AutocompleteGeocoderOperation operation in operations)
			{
				operation.MaxCrossStreetResults = maxCrossStreetCandidates;
				operation.ResultsOutputList = suggestions;
			}

			var queue = GetInitialOperationQueue(operations, args);

			// reservedResults counts results operations hold as pending and foundCrossStreets
			// counts cross-street results; both are kept as totals over every operation.
			int reservedResults = 0;
			int foundCrossStreets = 0;

			int maxCost = int.MaxValue;

			// Stops once the collected plus pending results reach the target, when the queue is
			// empty, or when the cross-street cap is reached.
			while (queue.Count > 0 && suggestions.Count + reservedResults < resultsToFind)
			{
				//find more results if we haven't found the minimum number
				if (foundCrossStreets >= maxCrossStreetCandidates)
					break;

				PartialSearchOperation nextOperation = queue.Dequeue();
				// The cost of the next queued entry becomes the ceiling for this round, so an
				// entry searches until it would cost more than its nearest rival.
				int queueCurrentCost = queue.Count > 0 ? queue.Peek().CostFunction() : int.MaxValue;

				// For example, resultsToFind 70 with 20 suggestions and 10 reserved gives
				// maxNeeded 40.
				int maxNeeded = (resultsToFind - suggestions.Count) - reservedResults;

				// This entry's own pending and cross-street counts are taken out of the totals
				// here and added back at the bottom of the loop once its search has updated them,
				// so no entry is counted twice.
				reservedResults -= nextOperation.PendingResultCount();
				foundCrossStreets -= nextOperation.Operation.NumCrossStreetResults;

				// When the next entry costs the same, this one may take at most 5 more results so
				// that tied entries take turns; otherwise the ceiling is lowered by one so this
				// entry searches strictly below the next entry's cost.
				if (queueCurrentCost == nextOperation.CostFunction())
					maxNeeded = Math.Min(maxNeeded, MinimumCrossStreetCandidatesBeyondResultsLimit);
				else
					queueCurrentCost -= 1;

				// cap the max cost we are searching with already found results to reduce search time significantly...
				nextOperation.Operation.MaximumNodeCost = Math.Min(nextOperation.Operation.MaximumNodeCost, maxCost);

				// Its own pending results are added to the allowance because they were removed
				// from reservedResults above; the search may also lower MaximumNodeCost.
				var searchResult = nextOperation.SearchAction(maxNeeded + nextOperation.PendingResultCount(), queueCurrentCost);

				// ...but cap it more to the highest seen cost from this round of searching afterwards to avoid each operation too often exceeding max allowed cost
				maxCost = Math.Min(maxCost, nextOperation.Operation.MaximumNodeCost);

				// TooManyResults means the entry stopped at its limit or cost ceiling and can
				// continue, so it goes back into the queue under its new cost.
				if (searchResult == SearchResult.TooManyResults)
				{
					queue.Enqueue(nextOperation);
				}
				else
				{
					//If we have exhausted the particular searchResult just finalize it for search
					nextOperation.Finalize(resultsToFind);

					//We use the minimal result to determine status
					status = CombineResults(status, searchResult);
					// Cancellation stops the loop at once; the entries still queued are finalized
					// below.
					if (status == SearchResult.SearchCancelled)
						break;
				}

				foundCrossStreets += nextOperation.Operation.NumCrossStreetResults;
				reservedResults += nextOperation.PendingResultCount();
			}

			// Entries left over when the loop ended through its limits are finalized too, so each
			// street operation gets FinalizeStreetResults even when it was never exhausted.
			while (queue.Count > 0)
			{
				PartialSearchOperation nextOperation = queue.Dequeue();
				nextOperation.Finalize(resultsToFind);
			}

			if (suggestions.Count > 0)
			{
				// The first suggestion's cost is the baseline: outside High depth anything more
				// than 190 above it is dropped, so a baseline of 100 removes every suggestion
				// costing over 290. Anything above the final maxCost is also removed at every
				// depth.
				int lowestCost = suggestions[0].SearchCost;
				suggestions.RemoveAll( suggestion => suggestion.SearchCost > maxCost || 
					(( args.SearchDepth != SearchDepth.High ) && suggestion.SearchCost > lowestCost + 190) );
			}

			if (queue.Count > 0 || suggestions.Count > args.ResultsLimit)
			{
				// Extra results are cut from the end of the list down to ResultsLimit, and the
				// status is raised to at least TooManyResults.
				if (suggestions.Count > args.ResultsLimit)
					suggestions.RemoveRange(args.ResultsLimit, suggestions.Count - args.ResultsLimit);
				//If true results were returned we know that we couldve found lot more
				status = CombineResults(status, SearchResult.TooManyResults);
			}

			// Street names are updated only on the suggestions that survive trimming.
			foreach (AutocompleteGeocoderSuggestion suggestion in suggestions)
				suggestion.UpdateStreetName();

			// The deprecated callback receives the final list once, not incrementally.
			if (args.IncrementalResultsCallback != null)
				CallIncrementalCallbackWithEntireResult(args.IncrementalResultsCallback, suggestions, tokenizedQuery);

			return status;
		}

		//__________________________________________________________________________________
		static void CallIncrementalCallbackWithEntireResult(Action<AutocompleteGeocoderPartialResult> incrementalResultsCallback, List<AutocompleteGeocoderSuggestion> suggestions, TokenizedQuery tokenizedQuery)
		{
			// Keys are the suggestions' positions in the final list, starting at 0.
			var results = new Dictionary<int, AutocompleteGeocoderSuggestion>();
			for (int i = 0; i < suggestions.Count; i++)
				results[i] = suggestions[i];

			var resultContainer = new AutocompleteGeocoderPartialResult { Suggestions = results, Query = tokenizedQuery.ToString() };
			incrementalResultsCallback(resultContainer);
		}

		//__________________________________________________________________________________
		private class PartialSearchOperation
		{
			/// <summary>
			/// Bundles one kind of search on an operation, region or street, so both kinds from the
			/// same operation can sit in the queue as separate entries with their own cost, pending
			/// count and finalizer.
			/// </summary>
			public AutocompleteGeocoderOperation Operation;
			public SearchFunc SearchAction;
			public Func<int> CostFunction;
			public Func<int> PendingResultCount;
			public Action<int> Finalize;

			public delegate SearchResult SearchFunc(int resultsLimit, int maxCost);
		}

		//__________________________________________________________________________________
		static PriorityQueue<PartialSearchOperation> GetInitialOperationQueue(List<AutocompleteGeocoderOperation> operations, AutocompleteGeocoderBaseArgs args)
		{
			// The comparison returns 1 only when op1's current cost is higher than op2's; cost
			// delegates are read each time they are compared, so an entry put back after searching
			// is ranked by its updated cost.
			var queue = new PriorityQueue<PartialSearchOperation>((op1, op2) => op2.CostFunction() >= op1.CostFunction() ? 0 : 1);
			foreach (var operation in operations)
			{
				// A region entry is queued only for queries that may name a region, and only while
				// regions or post codes are still allowed; its finalizer does nothing.
				if (operation.TokenizedQuery.IsPossibleRegionQuery)
				{
					if ((args.ExcludedResultTypes & ExcludedResults.Regions) == 0 ||
					    (args.ExcludedResultTypes & ExcludedResults.PostCodes) == 0)
					{
						queue.Enqueue(new PartialSearchOperation
						              	{
						              		Operation = operation,
						              		SearchAction = (maxHits, maxCost) => operation.FindRegionResults(ref maxHits, maxCost),
						              		CostFunction = () => operation.RegionsCost,
						              		PendingResultCount = () => operation.PendingRegionResultCount,
											Finalize = limit => {}
						              	});
					}
				}

				// Every operation gets a street entry unless streets are excluded, so one
				// operation can give zero, one or two queue entries.
				if ((args.ExcludedResultTypes & ExcludedResults.Streets) == 0)
				{
					queue.Enqueue(new PartialSearchOperation
					              	{
					              		Operation = operation,
					              		SearchAction = (maxHits, maxCost) => operation.FindStreetResults(ref maxHits, maxCost),
					              		CostFunction = () => operation.StreetsCost,
					              		PendingResultCount = () => operation.PendingStreetResultCount,
					              		Finalize = limit => operation.FinalizeStreetResults(ref limit)
					              	});
				}
			}
			return queue;
		}

		//__________________________________________________________________________________
		static int GetMaximumCandidateCount(AutocompleteGeocoderBaseArgs args)
		{
			// Unknown depth values fall through to the Medium count.
			var candidateCount = args.SearchDepth == SearchDepth.Low ? CandidatesForLowSearchDepth : args.SearchDepth == SearchDepth.High ? CandidatesForHighSearchDepth : CandidatesForMediumSearchDepth;
			return Math.Max(candidateCount, args.ResultsLimit + MinimumCandidatesBeyondResultsLimit);
		}

		//__________________________________________________________________________________
		static int GetMaxCrossStreetCandidates(AutocompleteGeocoderBaseArgs args, int resultsToFind)
		{
			// High depth allows ResultsLimit + 15 cross-street candidates; every other depth
			// allows ResultsLimit + 5.
			var candidateCount = args.SearchDepth == SearchDepth.High ? MinimumCrossStreetCandidatesBeyondResultsLimitForHighDepth : MinimumCrossStreetCandidatesBeyondResultsLimit;
			return args.ResultsLimit + candidateCount;
		}

		//__________________________________________________________________________________
		static SearchResult FindNonStandardResults(
			LocalRepository repo, AutocompleteGeocoderBaseArgs args, TokenizedQuery tokenizedQuery, ref List<Country> countries,
			List<AutocompleteGeocoderSuggestion> suggestions)
		{
			var filteredCountries = new List<Country>();
			SearchResult status = SearchResult.SearchCompleted;
			for (int i = 0; i < countries.Count; i++)
			{
				Country country = countries[i];
				// Splits the remaining result budget evenly over the countries not yet handled,
				// rounding up; with ResultsLimit 10 and three countries the first gets ceil(10/3)
				// = 4, and if it adds 4 the next gets ceil(6/2) = 3.
				int limit = (int)Math.Ceiling((args.ResultsLimit - suggestions.Count) / (double)(countries.Count - i));
				var countryStatus = ProcessDisallowedAndNonStandardCases(repo, tokenizedQuery, country, args.LocationHint, suggestions, limit);
				// Countries without location tries are searched through the street table here,
				// since they do not take part in the operation search.
				if (countryStatus == SearchResult.Searching && !repo.HasLocationTries(country))
					countryStatus = FindStreetTableResults(repo, args, tokenizedQuery, country, suggestions, limit);
				// Searching means neither path answered this country, so it is kept for the
				// operation stage; any other status is merged into the overall status and the
				// country is dropped.
				if (countryStatus == SearchResult.Searching)
					filteredCountries.Add(country);
				else
					status = CombineResults(status, countryStatus);
			}
			countries = filteredCountries;

			return status;
		}

		//__________________________________________________________________________________
		static List<AutocompleteGeocoderOperation> GetGeocoderOperations(
			LocalRepository repo,
			AutocompleteGeocoderBaseArgs args,
			RequestContext.Token cancelToken,
			TokenizedQuery tokenizedQuery,
			List<Country> countries)
		{
			var operations = new List<AutocompleteGeocoderOperation>();
			foreach (Country country in countries)
			{
				// Each country can have several geocoders, and each gets its own operation.
				IndividualAutocompleteGeocoder[] geocoders = repo.GetACGeoCoders(country);
				foreach (IndividualAutocompleteGeocoder geocoder in geocoders)
				{
					// Re-parses the one shared tokenized query for this country, file and
					// normalization profile before the operation is built, so parse results can
					// differ between geocoders.
					tokenizedQuery.ParseForCountry(repo, country, geocoder.FileNo, geocoder.NormalizationProfile);
					// A geocoder whose parsed primary query is shorter than 2 characters gets no
					// operation.
					if (tokenizedQuery.PrimaryQueryLength >= MinimumQueryLength)
					{
						AutocompleteGeocoderOperation operation = new AutocompleteGeocoderOperation(
							geocoder, tokenizedQuery, cancelToken, country, args.LocationHint, args.SearchDepth, args.AllowedMatches, args.ExcludedResultTypes );
						operations.Add(operation);
					}
				}
			}
			return operations;
		}

		//__________________________________________________________________________________
		static SearchResult ProcessDisallowedAndNonStandardCases(LocalRepository repo, TokenizedQuery tokenizedQuery, Country country,
			LatLon locationHint, List<AutocompleteGeocoderSuggestion> suggestions, int limit)
		{
			// Searching is the default, meaning this country still needs a normal search; the
			// checks run in order and the first that matches sets the status.
			SearchResult status = SearchResult.Searching;

			if (country == Country.Unknown)
				status = SearchResult.SearchCompleted;
			else if (tokenizedQuery.QueryLength < MinimumQueryLength)
				status = SearchResult.TooGeneric;
			else if (tokenizedQuery.IsMileMarker)
			{
				// Mile marker queries are answered here in full and never reach the operation
				// search.
				List<GeocodeUtility.MileMarkerInfo> mileMarkers = GeocodeUtility.SearchForMileMarkers( repo, country, 
				                                                                                       tokenizedQuery.PrimaryQuery.Query, 
				                                                                                       tokenizedQuery.MileMarkerDistance );
				List<AutocompleteGeocoderSuggestion> mileMarkerSuggestions =
					MileMarkerInfosToAutoCompleteGeocoderSuggestions(mileMarkers, tokenizedQuery.MileMarkerDistance, tokenizedQuery);

				// Only up to limit markers are scored and sorted; TooManyResults is reported when
				// more were found than were taken.
				IEnumerable<AutocompleteGeocoderSuggestion> untieredSuggestions = ArrayUtils.Take(mileMarkerSuggestions, limit);
				AutocompleteGeocoderConfidenceEngine.CalculateConfidences(untieredSuggestions, tokenizedQuery, locationHint);
				untieredSuggestions = AutocompleteGeocoderConfidenceEngine.SortResults(untieredSuggestions);

				suggestions.AddRange(untieredSuggestions);
				status = mileMarkerSuggestions.Count > limit ? SearchResult.TooManyResults : SearchResult.SearchCompleted;
			}
			return status;
		}

		//__________________________________________________________________________________
		static List<AutocompleteGeocoderSuggestion> MileMarkerInfosToAutoCompleteGeocoderSuggestions(List<GeocodeUtility.MileMarkerInfo> markers, double mileMarkerDistance, TokenizedQuery query)
		{
			var suggestions = new List<AutocompleteGeocoderSuggestion>();
			foreach (GeocodeUtility.MileMarkerInfo info in markers)
			{
				// Mile marker suggestions use the marker location as both Location and
				// Intersection, and their suffix is the region after the output separator.
				suggestions.Add(new AutocompleteGeocoderSuggestion
				                	{
										ResultType = ResultType.MileMarker,
				                		MileMarkerDistance = (float)mileMarkerDistance,
				                		Name = info.NameStringKey,
				                		Suffix = OutputRegionSeparator + info.Region,
				                		Regions = new[] {info.Region},
				                		Country = info.Country,
				                		Location = info.Location,
				                		Intersection = info.Location,
				                		SearchedName = query.PrimaryQuery.Query,
				                		Units = new AddressUnit[0],
				                	});
			}
			return suggestions;
		}

		//__________________________________________________________________________________
		static List<Country> GetCountries(LocalRepository repo, TokenizedQuery tokenizedQuery, AutocompleteGeocoderBaseArgs args)
		{
			var countries = new List<Country>();
			// A zone that is set and valid takes precedence over the country list; Geocode sets a
			// zone only when no countries were given.
			if( args.CountriesZone != null && args.CountriesZone.IsValid)
			{
				countries.AddRange( repo.GetCountriesIn( args.CountriesZone ) );
			}
			else if( args.Countries != null && args.Countries.Length != 0 )
			{
				// Keeps the repository's country order and drops requested countries the
				// repository lacks, so the list can end up empty.
				countries.AddRange( ArrayUtils.FindAll( repo.Countries, country => ArrayUtils.Contains(args.Countries, country) ) );
			}
			else
			{
				countries.AddRange(repo.Countries);
			}
			// Runs after the source is chosen, so a country named in the query can narrow only
			// within the allowed set.
			countries = FilterCountriesByQuery(countries, tokenizedQuery);
			return countries;
		}

		static List<Country> FilterCountriesByQuery(List<Country> countries, TokenizedQuery query)
		{
			if (countries.Count == 0)
				return countries;

			string lastRegion = query.LastRegion;
			// Mile marker queries never narrow by country; for other queries the last region is
			// normalized before being compared with each country's normalized name.
			lastRegion = !query.IsMileMarker && lastRegion != string.Empty? StringUtil.Normalize(lastRegion) : string.Empty;
			
			// A last region of at least 2 characters that equals a country's normalized name
			// limits the search to that one country; without such a match the list is left as it
			// is.
			if (lastRegion.Length >= 2)
			{
				int countryIndex = countries.FindIndex(country => lastRegion == CountryToString.ToNormalizedString(country));
				if (countryIndex >= 0)
					countries = countries.GetRange(countryIndex, 1);
			}
			
			return countries;
		}

#endregion

		//__________________________________________________________________________________
		internal static SearchResult CombineResults(SearchResult existingResult, SearchResult newResult)
		{
			// Later entries rank higher: the combined status is whichever of the two comes later,
			// so TooManyResults with Timeout gives Timeout and SearchCompleted with TooGeneric
			// gives TooGeneric.
			var statusOrder = new[]
			{
				SearchResult.SearchCompleted,
				SearchResult.TooGeneric,
				SearchResult.TooManyResults,
				SearchResult.Timeout,
				SearchResult.SearchCancelled
			};
			int index1 = ArrayUtils.FindIndex( statusOrder, status => status == existingResult );
			int index2 = ArrayUtils.FindIndex( statusOrder, status => status == newResult );

			return statusOrder[Math.Max( index1, index2 )];
		}

		//__________________________________________________________________________________
		[JSONSerializeAsInt]
		public enum AllowedMatches
		{
			Strict = 255,
			Permissive = 16777215,
			NearbyRegions = 256,
			SpellingErrors = 512,
			WordErrors = 1024,
			PostCodeErrors = 2048,
			// The names the search code tests; the relaxations are aliases of the ones above, and
			// the low bits are matching behaviours that Strict already includes.
			None = 0,
			AllowPartialMatch = 1,
			EstimateIncompleteMatch = 2,
			DuplicateTokenErrors = 4,
			/// <summary>
			/// These aliases share the values of the members they name, so each pair is the same
			/// value when tested or serialized.
			/// </summary>
			MatchNeighbouringRegions = NearbyRegions,
			FuzzyMatching = SpellingErrors,
			DetectFuzzyMatchesInRegions = SpellingErrors,
			FuzzyWord = WordErrors,
		}

		//__________________________________________________________________________________
		[Flags]
		public enum ExcludedResults
		{
			/// <summary>
			/// Bit flags combined with OR; LocalSearch adds to them from the query's type and
			/// GetInitialOperationQueue tests Streets, Regions and PostCodes.
			/// </summary>
			None = 0,
			StreetsWithoutNumberMatch = 1,
			Streets = 2,
			Regions = 4,
			PostCodes = 8,
			CrossStreets = 16,
		}

		//__________________________________________________________________________________
		public enum ResultType
		{
			None = 0,
			Street = 1,
			Region = 2,
			PostCode = 3,
			MileMarker = 4,
		}

		//__________________________________________________________________________________
		public enum SearchDepth
		{
			/// <summary>
			/// The search code in this file compares depths by equality only, choosing candidate
			/// counts and whether the 190-cost pruning applies.
			/// </summary>
			Low = 0,
			Medium = 10,
			High = 20,
		}

		//__________________________________________________________________________________
		[Unobfuscated]
		[Flags]
		internal enum NormalizationLevel
		{
			None = 0,
			
			Basic = 1,
			StripQuotes = 2,
			Separators = 4,
			Whitespace = 8,
			WhitespaceWithStandardisedSpacing = 16,
			Trim = 32,
			StripExtraCommas = 64,

			/// <summary>
			/// Composite levels combine the single flags; NormalizeQueryString applies the flags in
			/// a fixed order whatever the composite.
			/// </summary>
			ACGCLocationTrieWithQueryTreeSafeIndexing = Basic | StripQuotes | WhitespaceWithStandardisedSpacing | StripExtraCommas,
			ACGCLocationTrieQueryTreeFinalization = Trim | Separators,
			ACGCLocationTrie = Basic | StripQuotes | Separators | Whitespace,
			DDGC = Basic | StripQuotes | Separators | Whitespace,
			NormalizationProfileReading = StripQuotes | Separators,
			NormalizationProfileWriting = Basic | Whitespace
		}

		//__________________________________________________________________________________
		[Unobfuscated]
		internal static string NormalizeQueryString(string value, NormalizationLevel normalizationLevel)
		{
			// Only the exact Trim level skips the cache; a composite that includes Trim goes
			// through the full path below.
			if (normalizationLevel == NormalizationLevel.Trim)
				return value.Trim();

			LRUCache<string, string> workingLevelCache;
			// One least-recently-used cache of 50 entries per normalization level, created on
			// first use; the lock is released while the string is normalized, so two threads may
			// compute the same entry and both store the same result.
			lock (__normalizedCacheLock)
			{
				if (!__normalizedStringCache.ContainsKey((int)normalizationLevel))
					__normalizedStringCache[(int)normalizationLevel] = new LRUCache<string, string>(NormalizedStringCacheSize);
				workingLevelCache = __normalizedStringCache[(int)normalizationLevel];

				if(workingLevelCache.ContainsKey(value))
					return workingLevelCache[value];
			}

			string normalizedString = value;
			// Basic normalization runs first, on the raw value, and every later step works on its
			// output.
			if((normalizationLevel & NormalizationLevel.Basic) > 0)
				normalizedString = StringUtil.Normalize(value);

			if((normalizationLevel & NormalizationLevel.StripQuotes) > 0)
			{
				normalizedString = normalizedString.Replace("\"", "");
				normalizedString = normalizedString.Replace("'", "");
			}

			// Hyphens become spaces, so with ACGCLocationTrieQueryTreeFinalization the input "
			// North-East " becomes "North East" after the trim.
			if((normalizationLevel & NormalizationLevel.Separators) > 0)
				normalizedString = normalizedString.Replace("-", " ");

			if ((normalizationLevel & NormalizationLevel.StripExtraCommas) > 0)
				normalizedString = StripExtraCommas(normalizedString);

			// Only one whitespace step applies: Whitespace wins over
			// WhitespaceWithStandardisedSpacing, and both win over Trim.
			if((normalizationLevel & NormalizationLevel.Whitespace) > 0)
				normalizedString = NormalizeWhiteSpace(normalizedString, false);
			else if((normalizationLevel & NormalizationLevel.WhitespaceWithStandardisedSpacing) > 0)
				normalizedString = NormalizeWhiteSpace(normalizedString, true);
			else if ((normalizationLevel & NormalizationLevel.Trim) > 0)
				normalizedString = normalizedString.Trim();

			// The cache is keyed by the original input, not the normalized string.
			lock (__normalizedCacheLock)
				workingLevelCache[value] = normalizedString;

			return normalizedString;
		}

	#region String manipulating routines and caches
		//__________________________________________________________________________________
		// A hash to store string normalization results so that each string is only normalized once
		private static Dictionary<int, LRUCache<string, string>> __normalizedStringCache = new Dictionary<int, LRUCache<string, string>>();

		//__________________________________________________________________________________
		static object __normalizedCacheLock = new object();
		const int NormalizedStringCacheSize = 50;

		//__________________________________________________________________________________
		internal static string NormalizeWhiteSpace(string value, bool standardiseSpacing)
		{
			if (standardiseSpacing)
				return StringUtil.SimplifyWhiteSpace(value, true);

			// Without standardised spacing, any ", " left after simplification is collapsed to
			// ",".
			return StringUtil.SimplifyWhiteSpace(value, false).Replace(OutputRegionSeparator, ",");
		}

		//__________________________________________________________________________________
		internal static string StripExtraCommas(string value)
		{
			// lastNonSpace holds the index just after the most recent comma while only whitespace
			// has followed it, and -1 otherwise. A second comma in that state removes the gap and
			// itself: "a, ,b" becomes "a,b" and "a,,b" becomes "a,b", while "a, b" is unchanged.
			for (int i = 0, lastNonSpace = -1; i < value.Length; i++)
			{
				if( value[i] == ',' )
				{
					if( lastNonSpace != -1 )
					{
						value = value.Substring( 0, lastNonSpace ) + value.Substring( i + 1 );
						// Resets i so that the loop's increment lands on the first character after
						// the removed comma, which can itself be removed if it is another comma.
						i = lastNonSpace - 1;
					}
					else
						lastNonSpace = i + 1;
				}
				else if( !char.IsWhiteSpace( value[i] ) )
					lastNonSpace = -1;
			}
			return value;
		}

	#endregion

		//_________________________________________________________________________________
		internal static double GetEstimatedDistanceToRegion(BoundingBox regionBoundingBox, LatLon locationHint)
		{
			// With no hint or no box the distance is double.MaxValue; otherwise it is an estimated
			// squared distance to the box's nearest point, which is zero when the hint lies inside
			// the box.
			if (locationHint.Equals(LatLon.Empty) || regionBoundingBox == null)
				return double.MaxValue;

			var closestPointInRegion = regionBoundingBox.ClosestPointTo(locationHint);
			return MathUtil.GetEstimatedDistSqr(locationHint, closestPointInRegion);
		}

		//_________________________________________________________________________________
		internal static string PostCodeForStreet(ACGCStreetData street, out PostCodeMatchType matchType)
		{
			string bestPostCode;
			// A preferred post code takes precedence: it is returned at once, and the query is
			// used only to grade the match type.
			var preferredPostcode = street.GetFullPreferredPostcode(out bestPostCode);
			if (preferredPostcode != null)
			{
				matchType = CheckPostCodeMatch(() => preferredPostcode, bestPostCode, street.SearchedPostCodeData,
				                               PostCodeMatchFlags.AllowPartialMatch | PostCodeMatchFlags.AllowPrefixMatch, null);
				return preferredPostcode;
			}

			int numberToUseForLocation;
			// Otherwise the allowed post code that best matches the searched post code is used;
			// with no post code in the query this gives null and NoMatch.
			string bestFullPostCode = PostCodeMatchingQuery(street.SearchedPostCodeData, street,
				PostCodeMatchFlags.AllowPartialMatch | PostCodeMatchFlags.AllowPrefixMatch, null, out matchType, out numberToUseForLocation);

			// With no match but exactly one allowed post code, that code is expanded to a full
			// code and returned; matchType keeps the value set above.
			if (bestFullPostCode == null && street.AllowedPostcodes.Length == 1)
			{
				bestPostCode = street.AllowedPostcodes[0];
				bestFullPostCode = Postcoder.GetFullPostcodeFromShortPostcode(street.FileNo, street.Country, bestPostCode, street.SearchedNumber, street.Names);
			}

			return bestFullPostCode;
		}

		//_________________________________________________________________________________
		[Flags]
		internal enum PostCodeMatchFlags
		{
			None = 0,
			AllowPartialMatch = 1,
			AllowPrefixMatch = 2,
			AllowNearby = 4,
			IgnoreFuzzyMatches = 8,
		}

		//_________________________________________________________________________________
		internal static string PostCodeMatchingQuery(TokenizedQuery.PostCodeData postCodeData, ACGCStreetData street,
			PostCodeMatchFlags matchFlags, Postcoder postcoder, out PostCodeMatchType matchType, out int numberToUseForLocation)
		{
			numberToUseForLocation = -1;
			matchType = PostCodeMatchType.NoMatch;
			
			// Returns null with NoMatch when the query holds no post code, without looking at the
			// street.
			if (postCodeData != null && !string.IsNullOrEmpty(postCodeData.PostCodeQuery))
				return PostCodeMatchingQueryAndStreet(street, postCodeData, matchFlags, postcoder, out matchType, out numberToUseForLocation);

			return null;
		}

		//_________________________________________________________________________________
		private static string PostCodeMatchingQueryAndStreet(ACGCStreetData street,
			TokenizedQuery.PostCodeData postCodeData, PostCodeMatchFlags matchFlags, Postcoder postcoder,
			out PostCodeMatchType bestMatchType, out int bestNumberToUseForLocation)
		{
			string bestFullPostCode = null;
			bestNumberToUseForLocation = -1;
			// Starts at Invalid and keeps any candidate whose match type compares lower, so lower
			// values count as better matches here.
			bestMatchType = PostCodeMatchType.Invalid;

			foreach (string postCode in street.AllowedPostcodes)
			{
				int numberToUseForLocation = -1;
				string longPostCode = null;
				// The full post code is built lazily and at most once per allowed code, because
				// CheckPostCodeMatch needs it only in one branch.
				Func<string> getLongPostCode = () =>
				                               	{
				                               		if (longPostCode == null)
				                               			longPostCode = GetLongPostCode(postCode, postCodeData, street, out numberToUseForLocation);
				                               		return longPostCode;
				                               	};

				PostCodeMatchType matchType = CheckPostCodeMatch(getLongPostCode, postCode, postCodeData, matchFlags, postcoder);
				// A full match returns at once; CheckPostCodeMatch gives FullPostCodeMatch only
				// after calling the getter, so numberToUseForLocation has already been set.
				if (matchType == PostCodeMatchType.FullPostCodeMatch) // can't get any better than this
				{
					bestMatchType = matchType;
					bestNumberToUseForLocation = numberToUseForLocation;
					return getLongPostCode();
				}

				if (matchType < bestMatchType)
				{
					// The getter runs before numberToUseForLocation is copied, so the number comes
					// from this post code's expansion.
					bestFullPostCode = getLongPostCode();
					bestMatchType = matchType;
					bestNumberToUseForLocation = numberToUseForLocation;
				}
			}

			return bestFullPostCode;
		}

		//_________________________________________________________________________________
		internal static string GetLongPostCode(string postCode, TokenizedQuery.PostCodeData postCodeData, ACGCStreetData street, out int numberToUseForLocation)
		{
			numberToUseForLocation = -1;
			string matchedPostCode;
			// With a searched house number, the full code is found from that number; otherwise it
			// is found from whatever the query holds beyond the short code.
			if (street.SearchedNumber >= 0)
			{
				matchedPostCode = Postcoder.GetFullPostcodeFromShortPostcode(street.FileNo, street.Country, postCode, street.SearchedNumber,
				                                                           street.Names);
			}
			else
			{
				// With stripped query "ab12cd" and short code "ab12" the remainder is "cd"; a
				// query no longer than the short code gives an empty remainder.
				string remainderOfPostCodeQuery = postCodeData.StrippedPostCodeQuery.Length > postCode.Length ?
				                                  postCodeData.StrippedPostCodeQuery.Substring(postCode.Length) : string.Empty;
				bool parallel;
				int numberUsedForPostcodeLookup;
				matchedPostCode = Postcoder.GetFullPostcodeMatchingShortPostcodeAndPartialSuffix(street.FileNo, street.Country,
					postCode, remainderOfPostCodeQuery, street.Names, out parallel, out numberUsedForPostcodeLookup);

				// A location number is reported only when the lookup found a longer code, did not
				// mark the result as parallel, and used a non-negative number.
				if (matchedPostCode.Length > postCode.Length && !parallel && numberUsedForPostcodeLookup >= 0)
					numberToUseForLocation = numberUsedForPostcodeLookup;
			}

			return matchedPostCode;
		}

		//_________________________________________________________________________________
		internal static PostCodeMatchType CheckPostCodeMatch(Func<string> longPostCodeFunc, string shortPostCode,
			TokenizedQuery.PostCodeData postCodeData, PostCodeMatchFlags matchFlags, Postcoder postcoder)
		{
			if (postCodeData == null || string.IsNullOrEmpty(postCodeData.StrippedPostCodeQuery))
				return PostCodeMatchType.NoMatch;

			// Only the short code is lowercased here; the stripped query is compared as stored.
			string string1 = shortPostCode.ToLower();
			string string2 = postCodeData.StrippedPostCodeQuery;

			// The short code matched earlier for the query wins first: it is a full match if the
			// query equals the full code, and otherwise a short-form match.
			if (postCodeData.MatchedShortPostCode.Length > 0 &&
				postCodeData.MatchedShortPostCode.Length <= postCodeData.StrippedPostCodeQuery.Length &&
				string1 == postCodeData.MatchedShortPostCode.ToLower())
			{
				if (string2 == longPostCodeFunc().ToLower())
					return PostCodeMatchType.FullPostCodeMatch;

				return PostCodeMatchType.ShortFormPostCodeMatch;
			}

			// A short code that begins with the whole query is a prefix match, allowed only with
			// AllowPrefixMatch.
			if (string1.StartsWith(string2, StringComparison.Ordinal))
			{
				if ((matchFlags & PostCodeMatchFlags.AllowPrefixMatch) == 0)
					return PostCodeMatchType.Invalid;

				return PostCodeMatchType.ShortFormPrefixMatch;
			}

			if ((matchFlags & PostCodeMatchFlags.AllowPartialMatch) != 0)
			{
				if ((matchFlags & PostCodeMatchFlags.AllowPrefixMatch) == 0 && string1.Length > string2.Length)
					return PostCodeMatchType.Invalid;

				// Despite its name this is the number of short-code characters after the shared
				// prefix: short "ab12" against query "ab13" shares 3, giving 1, which counts as a
				// last-character error.
				int commonPrefixLength = string1.Length - CommonPrefixLength(string1, string2);

				if (commonPrefixLength <= 1)
					return PostCodeMatchType.ShortFormMatchWithLastCharError;

				bool isPrefix;
				if (CheckMinorPostCodeEditDistance(string2, string1, (matchFlags & PostCodeMatchFlags.AllowPrefixMatch) > 0, out isPrefix))
					return isPrefix ? PostCodeMatchType.ShortFormPrefixMatchWithError : PostCodeMatchType.ShortFormMatchWithMinorError;

				// Otherwise, a mismatch in at most the last half of the short code is a
				// multi-character error.
				if (commonPrefixLength <= shortPostCode.Length / 2)
					return PostCodeMatchType.ShortFormMatchWithMultiCharError;
			}

			// The nearby test needs both a postcoder and AllowNearby, and counts a match when both
			// centroids are valid and less than 20 km apart.
			if (postcoder != null && (matchFlags & PostCodeMatchFlags.AllowNearby) > 0)
			{
				LatLon postCodeCentroid = postcoder.GetCentroidOfPostcode( shortPostCode );
				if (postCodeCentroid.IsValid && postCodeData.PostCodeCentroid.IsValid &&
					postCodeCentroid.QuickDistanceTo(postCodeData.PostCodeCentroid, DistanceUnit.KILOMETERS) < 20)
				{
					return PostCodeMatchType.Nearby;
				}
			}

			return PostCodeMatchType.Invalid;
		}

		private static bool CheckMinorPostCodeEditDistance(string queryPostCode, string shortFormPostCode, bool allowPrefixMatch, out bool isPrefix)
		{
			isPrefix = false;
			// Uses the non-short-circuit &, which gives the same result as && for two bools here.
			bool prefixAllowedAndPossible = queryPostCode.Length < shortFormPostCode.Length & allowPrefixMatch;

			// A query longer than the short code is cut to the short code's length before
			// comparing.
			if (queryPostCode.Length > shortFormPostCode.Length)
				queryPostCode = queryPostCode.Substring(0, shortFormPostCode.Length);
			else if (prefixAllowedAndPossible && queryPostCode.Length <= shortFormPostCode.Length/2)
				return queryPostCode == shortFormPostCode;

			// Edit distance with a limit of 1, allowing transpositions and requiring the first
			// characters to match; a negative distance is read as no match within the limit.
			StringSimilarityUtil.FuzzyMatchState result = StringSimilarityUtil.IncrementalEditDistance(shortFormPostCode, queryPostCode,
				MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch, 1);

			// When the query is shorter and matching a prefix of the short code scores differently
			// from matching all of it, it is a prefix match only if the matched part covers more
			// than half of the short code.
			if (prefixAllowedAndPossible && result.DistanceIfFinal != result.BestDistanceForPrefixOfString1)
			{
				if (shortFormPostCode.Length - result.MinUnmatchedString1SuffixLength <= shortFormPostCode.Length / 2)
					return false;

				isPrefix = true;
				return result.BestDistanceForPrefixOfString1 >= 0;
			}

			return result.DistanceIfFinal >= 0;
		}

		//_________________________________________________________________________________
		private static int CommonPrefixLength(string string1, string string2)
		{
			// Returns the index of the first differing character, or the shorter length when one
			// string begins with the other: "ab12" and "ab13" give 3.
			int minLength = Math.Min(string1.Length, string2.Length);
			for (int i = 0; i < minLength; i++)
			{
				if (string1[i] != string2[i])
					return i;
			}
			return minLength;
		}

		//_________________________________________________________________________________
		/// <summary>
		/// Gets the region list to display when showing correct result of streets suggestion.
		/// </summary>
		/// <param name="postCode">Full post code of the attached street - pass null/empty if no post code for street.</param>
		/// <param name="street">The street whose regions should be gotten. </param>
		internal static string GetStreetSuggestionSuffix(string postCode, StreetData street)
		{
			// Subregions come before regions, and any post code is appended last.
			var regions = new List<string>();
			regions.AddRange(street.Subregions);
			regions.AddRange(street.Regions);
			return GetSuggestionSuffixFromRegions(regions, postCode);
		}

		/// <summary>
		/// Gets the region list to display when showing correct result suggestion.
		/// </summary>
		/// <param name="regions">The list of regions to use for the suffix.</param>
		/// <param name="postcode">Full post code - pass null/empty if there is no post code.</param>
		internal static string GetPostcodeSuggestionSuffix(string[] regions, string postcode)
		{
			// Copies the array into a new list, because GetSuggestionSuffixFromRegions appends the
			// post code to the list it is given.
			return GetSuggestionSuffixFromRegions(new List<string>(regions), postcode);
		}

		/// <summary>
		/// Gets the region list to display when showing correct result suggestion.
		/// </summary>
		/// <param name="postCode">Full post code of the attached street - pass null/empty if no post code for street.</param>
		/// <param name="allRegions">The list of regions to use for the suffix.</param>
		internal static string GetSuggestionSuffixFromRegions(List<string> allRegions, string postCode)
		{
			// Modifies the caller's list by appending the post code to it.
			if (!String.IsNullOrEmpty(postCode))
				allRegions.Add(postCode);

			return GetSuffixString(allRegions);
		}

		/// <summary>
		/// Gets the region list to display when showing correct result of a region suggestion.
		/// </summary>
		/// <param name="name">Name of the region being suggested.</param>
		/// <param name="parentRegions">The regions containing the suggested region.</param>
		internal static string GetRegionSuggestionSuffix(string name, string[] parentRegions)
		{
			var allRegions = new List<string>(parentRegions);
			// Drops the first parent only when it repeats the suggested name, so the region is not
			// listed twice.
			if (allRegions.Count > 0 && name == allRegions[0])
				allRegions.RemoveAt(0);

			return GetSuffixString(allRegions);
		}

		private static string GetSuffixString(List<string> allRegions)
		{
			// Coalesces the regions first; if coalescing keeps "A" and "B", the suffix is ", A,
			// B", and an empty list gives an empty string.
			allRegions = new List<string>(StringUtil.CoalesceRegions(allRegions));
			string suffix = allRegions.Count > 0 ? OutputRegionSeparator + String.Join(OutputRegionSeparator, allRegions.ToArray()) : String.Empty;
			return suffix;
		}
	}
}
