/*
 * Searches a street trie for the streets named in a tokenized address query and gathers the
 * matches into one shared street data object. GetStreetResults wraps validation and verification
 * closures into a candidate delegate and passes it to GetRawStreetResultsForQuery. That method
 * creates one LocationTrieSearchOperation on its first call and reuses it on later calls,
 * replacing only its candidate function. Each trie candidate goes through ProcessOffsetCandidate,
 * which adds it to the shared data using the closures, collects tentative results and reports them
 * through resultsCallback. The trie stream is fetched in the constructor and disposed by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Geometry;

namespace Zennetia.GeoBase.Geocoding
{
	internal class ACGCStreetProvider : IDisposable
	{
		/// <summary>
		/// Matches a leading run of digits with an optional single lowercase letter, such as "12b"
		/// at the start of "12b mill lane"; it tests whether a lowercased primary street name
		/// begins with a number.
		/// </summary>
		internal static readonly Regex NumberFirstRegex = new Regex("^[0-9]+[a-z]?", RegexOptions.Compiled);
		/// <summary>
		/// Same as NumberFirstRegex but anchored at the end, so in "route 66" it matches "66".
		/// </summary>
		internal static readonly Regex NumberLastRegex = new Regex("[0-9]+[a-z]?$", RegexOptions.Compiled);

		/// <summary>
		/// ProcessOffsetCandidate calls resultsCallback only once the tentative list holds at least
		/// this many entries; after that, each newly added entry calls it again with the whole
		/// list.
		/// </summary>
		const int ResultsReportThreshold = 10;
		/// <summary>
		/// Fetched once in the constructor, handed to the search operation as its data source, and
		/// disposed only through Dispose.
		/// </summary>
		private Stream _trieStream;
		/// <summary>
		/// Null until the first GetRawStreetResultsForQuery call creates it, and reused afterwards,
		/// so the query graph, location hint and flags given on that first call stay in effect for
		/// later calls.
		/// </summary>
		private LocationTrieSearchOperation _operation;

		/// <summary>
		/// Asks the geocoder for the trie stream right away, so from this point the provider owns a
		/// stream that Dispose must release.
		/// </summary>
		public ACGCStreetProvider(IndividualAutocompleteGeocoder geocoder)
		{
			Geocoder = geocoder;

			_trieStream = Geocoder.GetTrieStream();
		}

		internal IndividualAutocompleteGeocoder Geocoder { get; private set; }

		public SearchResult GetStreetResults(
			TokenizedQuery tokenizedQuery,
			LatLon locationHint,
			AutocompleteGeocoder.SearchDepth searchDepth,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			ISearchProgress searchProgress,
			RequestContext.Token cancelToken,
			AutocompleteGeocoder.ExcludedResults excludedResultTypes,
			ACGCStreetData allInOneStreetData,
			int resultLimit,
			int crossStreetResultLimit,
			int maxNodeCost,
			Func<ACGCRegionProvider> regionProviderFunc,
			Func<List<ACGCStreetData>, bool> resultsCallback)
		{
			// Shared by every candidate closure of this call and passed once more to
			// resultsCallback after the search, so it collects every street ProcessOffsetCandidate
			// adds during this call.
			List<ACGCStreetData> tentativeResults = new List<ACGCStreetData>();
			CandidateDelegate candidateFunc =
				(AutocompleteCandidate candidate, LocationTrieSearchOperation.VerificationFunction verificationFunc) =>
				{
					// Captured per candidate: each run of offsetValidator overwrites it with
					// ValidateStreetCandidate's out value, skippedLazyLoadingNodesFunction ORs
					// further values into it, and the final value is copied into the
					// CandidateResult.
					bool didSkipLazyLoadingNodes = false;
					ACGCStreetData.OffsetValidationFunction offsetValidator =
						(ACGCStreetData street,
						string primaryQueryMatched,
						bool skipRegionValidation,
						bool allowLazyLoadedSubstituteValidation,
						out bool wasRegionValidationError,
						out bool validationDidSkipLazyLoadingNodes,
						out ACGCStreetData.MatchInformation matchInformation) =>
						{
							bool shouldCullOtherNodesAtSameQueryIndex;
							bool isValidCandidate = ValidateStreetCandidate(tokenizedQuery,
								street,
								ref candidate.IndexToEndOfPrimaryQuery,
								primaryQueryMatched,
								skipRegionValidation,
								allowLazyLoadedSubstituteValidation,
								allowedMatches,
								out wasRegionValidationError,
								out didSkipLazyLoadingNodes,
								out shouldCullOtherNodesAtSameQueryIndex);
							validationDidSkipLazyLoadingNodes = didSkipLazyLoadingNodes;
							// Built after validation, so it holds the RegionMatches and
							// SearchedPostCodeData that ValidateStreetCandidate may just have
							// replaced, not the values the street had before.
							matchInformation = new ACGCStreetData.MatchInformation {
								RegionMatches = street.RegionMatches,
								SearchedPostCodeData = street.SearchedPostCodeData
							};

							// Diagnostics requirement - invalid candidates need to be identified in trace report
							if (!isValidCandidate && shouldCullOtherNodesAtSameQueryIndex)
							{
								// Rejected candidates that ask for culling still reach
								// verificationFunc, marked invalid, so the trace report can show
								// them; the returned status is ignored here.
								verificationFunc(new LocationTrieSearchOperation.ResultVerificationDetails {
									ShouldCullOtherNodesAtSameQueryIndex = true,
									IsInvalidCandidate = true
								});
							}

							// Cross-street children are accepted on validation alone; all other
							// streets must also pass VerifyStreetCandidate at this candidate's
							// trie offset.
							return isValidCandidate && (street.IsCrossStreetChild
								|| VerifyStreetCandidate(street,
									candidate.Offset,
									shouldCullOtherNodesAtSameQueryIndex,
									verificationFunc));
						};
					ACGCStreetData.OffsetSkippedValidationFunction skippedLazyLoadingNodesFunction = (street, validationDidSkipLazyLoadingNodes) => {
						didSkipLazyLoadingNodes |= validationDidSkipLazyLoadingNodes;
					};

					CandidateResult result = ProcessOffsetCandidate(candidate,
						tokenizedQuery,
						cancelToken,
						excludedResultTypes,
						allInOneStreetData,
						tentativeResults,
						offsetValidator,
						skippedLazyLoadingNodesFunction,
						resultsCallback);
					result.DidSkipLazyLoadingNodes = didSkipLazyLoadingNodes;

					return result;
				};

			// Adds the number of individual streets already held in allInOneStreetData, so
			// resultLimit counts only new streets: with 5 already present and resultLimit 20, the
			// search stops at 25.
			int resultLimitWithCrossStreetsIncluded =
				allInOneStreetData.NumberOfIndividualStreets + resultLimit;
			SearchResult searchResult = GetRawStreetResultsForQuery(tokenizedQuery,
				locationHint,
				searchDepth,
				allowedMatches,
				searchProgress,
				cancelToken,
				resultLimitWithCrossStreetsIncluded,
				crossStreetResultLimit,
				maxNodeCost,
				regionProviderFunc,
				candidateFunc);

			// Final report after the search ends, made even when fewer than ResultsReportThreshold
			// results were found; its return value is ignored.
			resultsCallback(tentativeResults);

			return searchResult;
		}

		/// <summary>
		/// Sets the street's search text, matches regions and postcodes unless skipRegionValidation
		/// is set, then checks the street number against the name. Returns true only when region
		/// matching succeeded and no number conflict was found. When region validation is skipped,
		/// the street's existing RegionMatches must be non-null, because its postcode match is
		/// recomputed from them.
		/// </summary>
		internal bool ValidateStreetCandidate(TokenizedQuery query,
			ACGCStreetData street,
			ref AddressQueryGraph.Index indexToEndOfPrimaryQuery,
			string primaryQueryMatched,
			bool skipRegionValidation,
			bool allowLazyLoadedSubstituteValidation,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			out bool wasRegionValidationError,
			out bool skippedLazyLoadingNodes,
			out bool shouldCullOtherNodesAtSameQueryIndex)
		{
			RegionMatchInformation regions = null;
			TokenizedQuery.PostCodeData postCodeData = null;

			skippedLazyLoadingNodes = false;
			shouldCullOtherNodesAtSameQueryIndex = false;
			// Runs before any check, so even a rejected candidate leaves the street with this
			// candidate's matched text.
			street.UpdateSearchText(new[] { primaryQueryMatched }, false);

			// Always false when skipRegionValidation is set, because the region check is then not
			// run.
			wasRegionValidationError = (!skipRegionValidation &&
				(!DoRegionsAndPostCodeMatchQuery(query,
					indexToEndOfPrimaryQuery,
					street,
					allowLazyLoadedSubstituteValidation,
					allowedMatches,
					out regions,
					out postCodeData,
					out skippedLazyLoadingNodes,
					out shouldCullOtherNodesAtSameQueryIndex)));
			if (!wasRegionValidationError && StreetNameContainsNoInvalidNumber(query, street, primaryQueryMatched))
			{
				if (!skipRegionValidation)
				{
					// Stored only on a full region check; on the skip path regions and
					// postCodeData are still null and would wipe the existing values.
					street.RegionMatches = regions;
					street.SearchedPostCodeData = postCodeData;
				}
				else
				{
					PostCodeMatchType match;
					int numberToUseForLocation;
					AutocompleteGeocoder.PostCodeMatchFlags matchFlags =
						AutocompleteGeocoder.PostCodeMatchFlags.None;
					// Prefix matching is allowed again only when the earlier result was itself a
					// short-form prefix match, with or without error.
					if (street.RegionMatches.PostCodeMatch == PostCodeMatchType.ShortFormPrefixMatch
					    || street.RegionMatches.PostCodeMatch == PostCodeMatchType.ShortFormPrefixMatchWithError)
					{
						matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowPrefixMatch;
					}
					if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.AllowPartialMatch) > 0)
						matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowPartialMatch;
					// Cross streets and their children may match a postcode from the nearby side,
					// the same rule DoRegionsAndPostCodeMatchQuery applies.
					if (street.CrossStreetDetails != null || street.IsCrossStreetChild)
						matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowNearby;

					AutocompleteGeocoder.PostCodeMatchingQuery(street.SearchedPostCodeData,
						street,
						matchFlags,
						query.CurrentPostcoder,
						out match,
						out numberToUseForLocation);

					// The changed match is written to a new RegionMatchInformation built from the
					// old one, rather than changing the existing object.
					if (match != street.RegionMatches.PostCodeMatch)
					{
						street.RegionMatches = new RegionMatchInformation(street.RegionMatches);
						street.RegionMatches.PostCodeMatch = match;
						street.RegionMatches.StreetNumberToUseForPostCodeLocation = numberToUseForLocation;
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Rejects a street only when a house number was searched, that number has no valid
		/// location on the street, and the street name itself starts (number-first format) or ends
		/// (number-last format) with a different number. Example: searching "12" against "3rd
		/// avenue" in number-first form finds "3" at the start and "3rd avenue" does not start with
		/// "12", so the result is false. Against "12 mile road" it is true. Without either format
		/// flag, the result is true.
		/// </summary>
		private static bool StreetNameContainsNoInvalidNumber(TokenizedQuery query,
			ACGCStreetData street,
			string primaryQueryMatched)
		{
			bool streetNumberCheckResult = true;
			if (street.SearchedNumberFull != null)
			{
				if (!street.LocationForStreetNumber().IsValid)
				{
					string lowerCasePrimaryName = street.PrimaryBaseName.ToLower();
					// If the matched query text already contains the whole lowercased name, any
					// number in the name was typed as part of the name, so the street is accepted.
					if (primaryQueryMatched != null && primaryQueryMatched.IndexOf(lowerCasePrimaryName, StringComparison.Ordinal) >= 0)
					{
						return true;
					}
					if ((query.AddressFormatFlags & AddressFormatFlags.NumberPathFirst) > 0)
						streetNumberCheckResult = !NumberFirstRegex.Match(lowerCasePrimaryName).Success || lowerCasePrimaryName.StartsWith(street.SearchedNumberFull, StringComparison.Ordinal);
					else if ((query.AddressFormatFlags & AddressFormatFlags.NumberPathLast) > 0)
						streetNumberCheckResult = !NumberLastRegex.Match(lowerCasePrimaryName).Success || lowerCasePrimaryName.EndsWith(street.SearchedNumberFull, StringComparison.Ordinal);
				}
			}
			return streetNumberCheckResult;
		}

		/// <summary>
		/// At the end of the query no region text is left, so the street is initialized without a
		/// callback and default match data is returned as a success. Otherwise
		/// street.InitializeRegionsAndPostcodes runs a callback that calls
		/// Geocoder.DisambiguateRegions with a postcode validator and an undetected-prefix
		/// validator. The callback's out values go to captured locals, because C# lambdas cannot
		/// assign out parameters, and are copied out afterwards. If the callback never runs, the
		/// default match data is returned.
		/// </summary>
		private bool DoRegionsAndPostCodeMatchQuery(TokenizedQuery query,
			AddressQueryGraph.Index indexToEndOfPrimaryQuery,
			ACGCStreetData street,
			bool allowLazyLoadedSubstituteValidation,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			out RegionMatchInformation regionMatches,
			out TokenizedQuery.PostCodeData postCodeData,
			out bool skippedLazyLoadingNodes,
			out bool shouldCullOtherNodesAtSameQueryIndex)
		{
			shouldCullOtherNodesAtSameQueryIndex = false;
			skippedLazyLoadingNodes = false;
			RegionMatchInformation bestRegionMatches = new RegionMatchInformation();
			TokenizedQuery.PostCodeData bestPostCodeData = new TokenizedQuery.PostCodeData();

			if (indexToEndOfPrimaryQuery.IsEndOfQuery)
			{
				street.InitializeRegionsAndPostcodes(null);
				regionMatches = bestRegionMatches;
				postCodeData = bestPostCodeData;
				return true;
			}

			// Pass an IndividualAutocompleteGeocoder callback that allows it to validate postcodes by
			// calling the equivalent method in AutocompleteGeocoder
			bool allowCrossStreetPartialMatch = street.IsCrossStreetChild || street.CrossStreetDetails != null;

			AutocompleteGeocoder.PostCodeMatchFlags matchFlags = AutocompleteGeocoder.PostCodeMatchFlags.None;
			if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.AllowPartialMatch) > 0 || allowCrossStreetPartialMatch)
				matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowPartialMatch;
			if (allowCrossStreetPartialMatch)
				matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowNearby;

			// Changes the captured matchFlags on every call, setting or clearing AllowPrefixMatch
			// explicitly, so each call's prefix behaviour follows only its own allowPrefixMatch
			// argument.
			IndividualAutocompleteGeocoder.PostCodeValidationFunction postCodeValidator =
				(TokenizedQuery.PostCodeData pcData, bool allowPrefixMatch, out int numberToUseForLocation) =>
				{
					if (allowPrefixMatch)
					{
						matchFlags |= AutocompleteGeocoder.PostCodeMatchFlags.AllowPrefixMatch;
					}
					else
					{
						matchFlags &= ~AutocompleteGeocoder.PostCodeMatchFlags.AllowPrefixMatch;
					}
					PostCodeMatchType match;
					AutocompleteGeocoder.PostCodeMatchingQuery(pcData, street, matchFlags,
						query.CurrentPostcoder, out match, out numberToUseForLocation);
					return match;
				};

			IndividualAutocompleteGeocoder.PostCodePrefixValidationFunction undetectedPostcodePrefixValidator =
				(tokenizedQuery, node, frontierNodes) => (CheckForUndetectedPostCodePrefix(tokenizedQuery, node, street, frontierNodes));

			// Allows one fuzzy error per region token only when DetectFuzzyMatchesInRegions is
			// requested; otherwise region tokens must match exactly.
			int maxFuzzyCostPerToken = ((allowedMatches & AutocompleteGeocoder.AllowedMatches.DetectFuzzyMatchesInRegions) > 0) ? 1 : 0;

			bool didSkipLazyLoadingNodes = false;
			bool shouldCull = false;
			bool result = street.InitializeRegionsAndPostcodes(
				regionGraph =>
				{
					IndividualAutocompleteGeocoder.RegionDisambiguationResult regionDisambiguationResult =
						Geocoder.DisambiguateRegions(regionGraph,
							query,
							ref indexToEndOfPrimaryQuery,
							street.SearchedNames[0],
							postCodeValidator,
							undetectedPostcodePrefixValidator,
							maxFuzzyCostPerToken,
							allowLazyLoadedSubstituteValidation,
							allowedMatches,
							out bestRegionMatches,
							out bestPostCodeData,
							out didSkipLazyLoadingNodes,
							out shouldCull);
					return regionDisambiguationResult;
				});
			skippedLazyLoadingNodes = didSkipLazyLoadingNodes;
			shouldCullOtherNodesAtSameQueryIndex = shouldCull;
			regionMatches = bestRegionMatches;
			postCodeData = bestPostCodeData;
			return result;
		}

		/// <summary>
		/// Finds the candidate's location. For a cross street it also merges both sides' regions
		/// and postcode matches. It then sends cost, postcode match and location to
		/// verificationFunc, and on acceptance lowers the street's SearchCost to the cost returned.
		/// It returns false without calling verificationFunc when the combined postcode match is
		/// invalid.
		/// </summary>
		private bool VerifyStreetCandidate(ACGCStreetData street,
			uint offset,
			bool shouldCullOtherNodesAtSameQueryIndex,
			LocationTrieSearchOperation.VerificationFunction verificationFunc)
		{
			ushort matchedNumber;
			LatLon location = GetMatchedLocation(street, offset, out matchedNumber);

			// When we have a cross street, take both sides into account for the error cost calculation:
			// 1. First we calculate both sides ignoring postcodes (so postcode mismatches don't affect the error costs)
			// 2. Then we use the smallest of the two error costs
			// 3. For diagnostics we need to see the error costs for both sides. We create a list of these diffs
			//    to the minimum cost (one of these diffs will always be zero)
			List<VerificationStatusDiff> alternateErrorCosts = new List<VerificationStatusDiff>();
			if (street.CrossStreetDetails != null)
			{
				// Store the error cost values in variables - we also need the differences later to attach
				// as AlternateVerificationDetails, for the diagnostics trace report
				int mainStreetErrorCost = IndividualAutocompleteGeocoder.GetErrorCounts(
					new List<MatchError>(), street.RegionMatches).ErrorCost;
				int crossStreetErrorCost = IndividualAutocompleteGeocoder.GetErrorCounts(
					new List<MatchError>(), street.CrossStreetDetails.CrossStreet.RegionMatches).ErrorCost;
				alternateErrorCosts.Add(new VerificationStatusDiff
				{
					ErrorCostDelta = mainStreetErrorCost - Math.Min(mainStreetErrorCost, crossStreetErrorCost),
					PostCodeMatch = street.RegionMatches.PostCodeMatch
				});
				alternateErrorCosts.Add(new VerificationStatusDiff
				{
					ErrorCostDelta = crossStreetErrorCost - Math.Min(mainStreetErrorCost, crossStreetErrorCost),
					PostCodeMatch = street.CrossStreetDetails.CrossStreet.RegionMatches.PostCodeMatch
				});

				PostCodeMatchType postCodeMatch = GetCombinedPostCodeMatch(street.RegionMatches.PostCodeMatch,
					street.CrossStreetDetails.CrossStreet.RegionMatches.PostCodeMatch);
				if (postCodeMatch == PostCodeMatchType.Invalid)
				{
					return false;
				}

				// Example: a main cost of 3 and a cross cost of 5 keep the main regions and add
				// only the main street to the best-region list. With 5 and 3, the cross regions
				// are copied in and only the cross street is added. Equal costs add the cross
				// street and put both streets in the best-region list.
				if (crossStreetErrorCost < mainStreetErrorCost)
				{
					street.CopyRegionsFrom(street.CrossStreetDetails.CrossStreet);
				}
				else if (crossStreetErrorCost == mainStreetErrorCost)
				{
					street.AddStreet(street.CrossStreetDetails.CrossStreet.StreetList[0]);
				}

				if(crossStreetErrorCost >= mainStreetErrorCost)
					street.AddStreetWithBestRegions(street.StreetList[0]);

				if(crossStreetErrorCost <= mainStreetErrorCost)
					street.AddStreetWithBestRegions(street.CrossStreetDetails.CrossStreet.StreetList[0]);

				// Set after any CopyRegionsFrom, so the combined postcode match replaces whatever
				// match was copied from the cross street.
				street.RegionMatches.PostCodeMatch = postCodeMatch;
			}

			// Computed after the cross-street adjustments, so the cost reflects the chosen side's
			// regions plus the street's own match errors.
			AddressQueryGraph.ErrorCounts errorCounts = IndividualAutocompleteGeocoder.GetErrorCounts(
				street.StreetMatchErrors, street.RegionMatches);
			LocationTrieSearchOperation.ResultVerificationDetails verificationDetails =
				new LocationTrieSearchOperation.ResultVerificationDetails {
					MatchedNumber = matchedNumber,
					ErrorCost = errorCounts.ErrorCost,
					PostCodeMatch = street.RegionMatches.PostCodeMatch,
					VerifiedLocation = new BoundingBox(new[] { location }),
					ShouldCullOtherNodesAtSameQueryIndex = shouldCullOtherNodesAtSameQueryIndex
				};
			// Holds entries only for cross streets. With side costs 3 and 5 and a base cost E, the
			// clones carry costs E and E+2, each with its own side's postcode match.
			foreach (VerificationStatusDiff alternateErrorCostDiff in alternateErrorCosts)
			{
				LocationTrieSearchOperation.ResultVerificationDetails clone = verificationDetails.Clone();
				clone.ErrorCost += alternateErrorCostDiff.ErrorCostDelta;
				clone.PostCodeMatch = alternateErrorCostDiff.PostCodeMatch;

				verificationDetails.AlternateVerificationDetails.Add(clone);
			}

			LocationTrieSearchOperation.VerificationStatus result = verificationFunc(verificationDetails);

			if (!result.IsValidResult)
			{
				return false;
			}

			// Keeps the lowest cost accepted so far, because the same street can be verified more
			// than once during a search.
			street.SearchCost = Math.Min(street.SearchCost, result.ActualCost);

			return true;
		}

		/// <summary>
		/// Difference between one side's error cost and the cheaper side's cost, together with that
		/// side's postcode match, used to build the alternate verification details.
		/// </summary>
		private class VerificationStatusDiff
		{
			public int ErrorCostDelta;
			public PostCodeMatchType PostCodeMatch;
		}

		/// <summary>
		/// Tries each postcode allowed for the street as a region token starting at the frontier
		/// node's query index. The first advance whose matched text gives a postcode match other
		/// than Invalid is enqueued as a frontier node with fixed cost 999, and the method returns
		/// true. Fuzzy matches are ignored, and prefix matches count only when the advance reaches
		/// the end of the query. Returns false if no postcode fits.
		/// </summary>
		private bool CheckForUndetectedPostCodePrefix(TokenizedQuery query,
			IndividualAutocompleteGeocoder.FrontierNode node,
			ACGCStreetData street,
			PriorityQueue<IndividualAutocompleteGeocoder.FrontierNode> frontierNodes)
		{
			AddressQueryGraph.AdvanceFlags advanceFlags =
				new AddressQueryGraph.AdvanceFlags {
					AllowFreeInitialTokenChange = true
				};
			string[] postCodes = street.AllowedPostcodes;
			for (int j = 0; j < postCodes.Length; j++)
			{
				string postCode = postCodes[j];
				List<AddressQueryGraph.AdvanceResult> advanceResults =
					query.QueryGraph.TryAdvanceSearch(postCode,
						null,
						node.Index,
						AddressQueryGraph.SubstituteType.Region,
						AddressQueryGraph.SubstituteType.Region,
						advanceFlags,
						AddressQueryGraph.CurrentComponentFlags.None,
						false);
				foreach (AddressQueryGraph.AdvanceResult advanceResult in advanceResults)
				{
					string matchedQueryString = advanceResult.GetMatchedString(query.QueryGraph, node.Index);
					if (!string.IsNullOrEmpty(matchedQueryString))
					{
						TokenizedQuery.PostCodeData postCodeData = query.CreatePostCodeData(matchedQueryString, postCode);
						// Set only if CheckPostCodeMatch invokes the lazy long-postcode function;
						// otherwise the frontier node gets -1. The closure captures this variable,
						// so the value read at enqueue time is the updated one.
						int numberToUseForLocation = -1;
						Func<string> getLongPostCodeFunction =
							() => AutocompleteGeocoder.GetLongPostCode(postCode, postCodeData, street, out numberToUseForLocation);
						AutocompleteGeocoder.PostCodeMatchFlags matchFlags =
							AutocompleteGeocoder.PostCodeMatchFlags.IgnoreFuzzyMatches |
							(advanceResult.Index.IsEndOfQuery ? AutocompleteGeocoder.PostCodeMatchFlags.AllowPrefixMatch : AutocompleteGeocoder.PostCodeMatchFlags.None);
						PostCodeMatchType result = AutocompleteGeocoder.CheckPostCodeMatch(
							getLongPostCodeFunction,
							postCode,
							postCodeData,
							matchFlags,
							null);
						if (result != PostCodeMatchType.Invalid)
						{
							frontierNodes.Enqueue(new IndividualAutocompleteGeocoder.FrontierNode(
								node,
								advanceResult.Index,
								999,
								null,
								node.ChildRegions,
								null,
								result,
								numberToUseForLocation,
								Geocoder.NormalizationProfile.CountryRegionLevel)
							{ MatchedPostCodeData = postCodeData });
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds one trie candidate to the shared street data, or adds nothing if
		/// AddOffsetWithValidation returns null. Street numbers are overridden only when the
		/// candidate has sub-street info with a number and street results are excluded.
		/// Cancellation takes priority, then TooManyResults when resultsCallback refused the list;
		/// otherwise the status is Searching. The returned counts are totals across
		/// allInOneStreetData, not for this candidate alone.
		/// </summary>
		protected virtual CandidateResult ProcessOffsetCandidate(AutocompleteCandidate candidate,
			TokenizedQuery tokenizedQuery,
			RequestContext.Token cancelToken,
			AutocompleteGeocoder.ExcludedResults excludedResultTypes,
			ACGCStreetData allInOneStreetData,
			List<ACGCStreetData> tentativeResults,
			ACGCStreetData.OffsetValidationFunction validationFunction,
			ACGCStreetData.OffsetSkippedValidationFunction validationSkippedFunction,
			Func<List<ACGCStreetData>, bool> resultsCallback)
		{
			bool overriddenStreetNumbers = candidate.SubStreetInfoMatched != null &&
				candidate.SubStreetInfoMatched.StreetNumber != null &&
				(excludedResultTypes & AutocompleteGeocoder.ExcludedResults.Streets) > 0;
			ACGCStreetData offsetStreetData = allInOneStreetData.AddOffsetWithValidation(candidate,
				overriddenStreetNumbers,
				validationFunction,
				validationSkippedFunction);
			SearchResult searchResult = SearchResult.Searching;
			if (offsetStreetData != null)
			{
				tentativeResults.Add(offsetStreetData);
				// Tentative results will get any street matches with the lowest search cost so far.
				// This MAY change ordering of results that were previously listed. It shouldn't happen
				// often.
				if (tentativeResults.Count >= ResultsReportThreshold && !resultsCallback(tentativeResults))
				{
					searchResult = SearchResult.TooManyResults;
				}
			}
			if (cancelToken.Cancelled)
			{
				searchResult = SearchResult.SearchCancelled;
			}
			else if (searchResult != SearchResult.TooManyResults)
			{
				searchResult = SearchResult.Searching;
			}

			return new CandidateResult {
				ResultCount = allInOneStreetData.NumberOfIndividualStreets,
				CrossStreetResultCount = allInOneStreetData.NumberOfCrossStreets,
				SearchResult = searchResult
			};
		}

		/// <summary>
		/// Combines the postcode matches of both sides of a cross street. Nearby with Nearby is
		/// Invalid, and Nearby with any other match returns that other match. Otherwise the better
		/// match is returned.
		/// </summary>
		private PostCodeMatchType GetCombinedPostCodeMatch(PostCodeMatchType match1, PostCodeMatchType match2)
		{
			// Nearby matches with each other is only valid if they are exactly equal. In
			// this case we return Invalid so the search continues.
			if (match1 == PostCodeMatchType.Nearby && match2 == PostCodeMatchType.Nearby)
			{
				return PostCodeMatchType.Invalid;
			}

			// A Nearby match means it's only matched by being on the other
			// side of a street from where it was expected, so catching it here.
			if (match1 == PostCodeMatchType.Nearby)
			{
				return match2;
			}
			// Vice versa.
			if (match2 == PostCodeMatchType.Nearby)
			{
				return match1;
			}

			// Otherwise return whichever is the better match - the enum is sorted from best to worst
			return (PostCodeMatchType) Math.Min((int)match1, (int)match2);
		}

		/// <summary>
		/// A cross street returns its first intersection location with matchedNumber left at 0.
		/// Otherwise a searched number with a valid location sets matchedNumber to that number. If
		/// matchedNumber is still 0, including a searched number of 0, the approximate mid-street
		/// location is used.
		/// </summary>
		private LatLon GetMatchedLocation(ACGCStreetData street, uint offset, out ushort matchedNumber)
		{
			matchedNumber = 0;
			// Cross street locations are typically only at (some approximation of) the location of the
			// intersection, so using a fixed location is better than the approximate location for tentative results.
			if (street.CrossStreetDetails != null)
			{
				return street.CrossStreetDetails.Locations[0].Location;
			}

			LatLon result = LatLon.Empty;
			if (street.SearchedNumber >= 0)
			{
				result = street.LocationForStreetNumber();
				if (result.IsValid)
					matchedNumber = Math.Min((ushort)street.SearchedNumber, ushort.MaxValue);
			}
			if (matchedNumber == 0)
			{
				result = GetApproximateLocationForTentativeResult(offset);
			}
			return result;
		}

		/// <summary>
		/// Takes the point at index Length / 2 of the street's geometry: index 2 for 5 points, and
		/// also index 2 for 4 points.
		/// </summary>
		private LatLon GetApproximateLocationForTentativeResult(uint offset)
		{
			int streetFlags;
			bool isRoundabout;
			LatLon[] points = GetGeometryForCandidate(offset, false, out streetFlags, out isRoundabout);
			// Middle point of the street should be a decent approximation for the time being.
			return points[points.Length / 2];
		}

		/// <summary>
		/// Looks up the feature at this trie offset in the geocoder's file. With linkEndsOnly it
		/// returns only link ends, and streetFlags and isRoundabout stay 0 and false.
		/// </summary>
		public LatLon[] GetGeometryForCandidate(uint candidate,
			bool linkEndsOnly,
			out int streetFlags,
			out bool isRoundabout)
		{
			FeatureInfo info = new FeatureInfo {file = Geocoder.FileNo, offset = candidate};
			streetFlags = 0;
			isRoundabout = false;
			if (!linkEndsOnly)
			{
				return GBMarshalHelper.QueryStreetPoints(info, out streetFlags, out isRoundabout);
			}
			return GBMarshalHelper.QueryLinkEnds(info);
		}

		/// <summary>
		/// Wraps candidateFunction so the trie search keeps going only while both counts are under
		/// their limits and the status is still Searching. On the first call it may add
		/// neighbouring-region placeholders to the query graph and then builds the operation. A
		/// true return from Search means TooManyResults unless the request was cancelled, in which
		/// case SearchCancelled is returned.
		/// </summary>
		internal virtual SearchResult GetRawStreetResultsForQuery(TokenizedQuery tokenizedQuery,
			LatLon locationHint,
			AutocompleteGeocoder.SearchDepth searchDepth,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			ISearchProgress progress,
			RequestContext.Token cancelToken,
			int resultLimit,
			int crossStreetResultLimit,
			int maxNodeCost,
			Func<ACGCRegionProvider> regionProviderFunc,
			CandidateDelegate candidateFunction)
		{
			// Null when progress is not a trie SearchProgress; the operation then receives no
			// progress object.
			LocationTrieSearchOperation.SearchProgress trieProgress = progress as LocationTrieSearchOperation.SearchProgress;
			LocationTrieSearchOperation.CandidateFunction candidateFunc = (
				AutocompleteCandidate candidate,
				out bool shouldContinueSearching,
				out bool skippedLazyLoadingNodes,
				LocationTrieSearchOperation.VerificationFunction verificationFunc) =>
				{
					CandidateResult result = candidateFunction(candidate, verificationFunc);
					// Example: with resultLimit 25, a count of 25 ends the search, and so does
					// reaching crossStreetResultLimit or any status other than Searching.
					shouldContinueSearching = result.ResultCount < resultLimit &&
						result.CrossStreetResultCount < crossStreetResultLimit &&
						result.SearchResult == SearchResult.Searching;
					skippedLazyLoadingNodes = result.DidSkipLazyLoadingNodes;
				};
			if (_operation == null)
			{
				// Placeholders are added only before the operation is built, so a later call with
				// other allowedMatches or query adds none.
				if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.MatchNeighbouringRegions) > 0 || tokenizedQuery.CrossStreets != null)
				{
					AddNeighbouringRegionPlaceholders(tokenizedQuery,
						locationHint,
						allowedMatches,
						cancelToken,
						regionProviderFunc);
				}
				_operation = new LocationTrieSearchOperation(_trieStream,
					tokenizedQuery.QueryGraph,
					trieProgress,
					locationHint,
					cancelToken,
					AddressQueryGraph.SubstituteType.Street,
					AddressQueryGraph.SubstituteType.Region,
					Geocoder.GetIgnoredSuffixes(),
					tokenizedQuery.QueryGraph.StartIndex,
					candidateFunc)
				{
					CanPerformNeighbourSearch = (allowedMatches & AutocompleteGeocoder.AllowedMatches.MatchNeighbouringRegions) > 0,
					MaxFuzzyLabelErrorPerToken = IndividualAutocompleteGeocoder.GetMaxFuzzyErrorPerToken(allowedMatches),
					StopEarlyIfGoodMatchFound = (searchDepth != AutocompleteGeocoder.SearchDepth.High),
					ApplyFuzzyTrieLeafCountLimit = (searchDepth != AutocompleteGeocoder.SearchDepth.High),
					AllowSubStreetInfoInPrimaryQuery = true,
					AddressFormatFlags = tokenizedQuery.AddressFormatFlags,
					CandidateGeometryFunc = GetGeometryForCandidate,
					ComponentBoundaries = tokenizedQuery.AllowedComponentChanges,
				};
			}
			else
			{
				_operation.CandidateFunc = candidateFunc;
			}

			if (_operation.Search(maxNodeCost) && !cancelToken.Cancelled)
			{
				return SearchResult.TooManyResults;
			}
			if (!cancelToken.Cancelled)
			{
				return SearchResult.SearchCompleted;
			}

			return SearchResult.SearchCancelled;
		}

		/// <summary>
		/// Walks the query graph breadth-first from its start index, following only advances into
		/// metadata-type components that do not end the query. Each visited index whose parent
		/// transition includes a StreetNonPrefix substitute gets a neighbouring-region placeholder.
		/// Nothing happens when regionProviderFunc returns null.
		/// </summary>
		private void AddNeighbouringRegionPlaceholders(TokenizedQuery tokenizedQuery,
			LatLon locationHint,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			RequestContext.Token cancelToken,
			Func<ACGCRegionProvider> regionProviderFunc)
		{
			AddressQueryGraph queryGraph = tokenizedQuery.QueryGraph;
			ACGCRegionProvider regionProvider = regionProviderFunc();
			if (regionProvider != null)
			{
				Queue<AddressQueryGraph.Index> queue = new Queue<AddressQueryGraph.Index>();
				queue.Enqueue(queryGraph.StartIndex);
				Set<uint> visited = new Set<uint>();
				while (queue.Count > 0)
				{
					AddressQueryGraph.Index searchIndex = queue.Dequeue();
					uint searchIndexKey = LocationTrieSearchOperation.MakeQueryLocationKey(ref searchIndex);
					if (!visited.Contains(searchIndexKey))
					{
						AddressQueryGraph.NodeTransition parentNodeTransition = queryGraph.Nodes[searchIndex.NodeIndex].ParentNodeInfo;
						// At the start of a node, all sibling children of the same parent
						// transition are marked visited, so the same position reached through a
						// sibling node is processed only once.
						if (searchIndex.IndexWithinNode == 0 && parentNodeTransition != null)
						{
							foreach (AddressQueryGraph.Node childNode in parentNodeTransition.ChildNodes)
							{
								AddressQueryGraph.Index searchIndexCopy = searchIndex;
								searchIndexCopy.NodeIndex = childNode.NodeIndex;
								visited.Add(LocationTrieSearchOperation.MakeQueryLocationKey(ref searchIndexCopy));
							}
						}
						else
						{
							visited.Add(searchIndexKey);
						}
						bool isPlaceholderValid = parentNodeTransition != null
							&& parentNodeTransition.ParentNodes.Exists(node => (node.SubstituteType & AddressQueryGraph.SubstituteType.StreetNonPrefix) != 0);

						if (isPlaceholderValid)
						{
							AddNeighbouringRegionPlaceholder(tokenizedQuery,
								searchIndex,
								locationHint,
								allowedMatches,
								cancelToken,
								regionProvider);
						}
						List<AddressQueryGraph.SimpleAdvanceResult> metaDataNodes = queryGraph.AdvanceComponentIntoAllChildren(
							searchIndex,
							AddressQueryGraph.SubstituteType.MetaDataTypes);
						foreach (AddressQueryGraph.SimpleAdvanceResult metaDataNode in metaDataNodes)
						{
							if (!metaDataNode.Index.IsEndOfQuery)
							{
								queue.Enqueue(metaDataNode.Index);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Registers a placeholder at searchIndex. When the query graph later fills it, the
		/// callback asks the region provider for neighbouring substitutes using the captured query,
		/// hint, flags and cancel token.
		/// </summary>
		private void AddNeighbouringRegionPlaceholder(TokenizedQuery tokenizedQuery,
			AddressQueryGraph.Index searchIndex,
			LatLon locationHint,
			AutocompleteGeocoder.AllowedMatches allowedMatches,
			RequestContext.Token cancelToken,
			ACGCRegionProvider regionProvider)
		{
			tokenizedQuery.QueryGraph.AddNeighbouringRegionPlaceholder(searchIndex,
				(sourceGraph, placeholderIndex) => {
					return regionProvider.AddNeighbourSubstitutes(tokenizedQuery,
						searchIndex,
						sourceGraph,
						placeholderIndex,
						locationHint,
						allowedMatches,
						cancelToken);
				});
		}

		internal delegate CandidateResult CandidateDelegate(
			AutocompleteCandidate candidate,
			LocationTrieSearchOperation.VerificationFunction verificationFunc);

		/// <summary>
		/// Returned for each candidate: counts are running totals for the shared street data, and
		/// the status and skip flag drive the search's continue decision.
		/// </summary>
		internal class CandidateResult
		{
			public int ResultCount;
			public int CrossStreetResultCount;
			public SearchResult SearchResult;
			public bool DidSkipLazyLoadingNodes;
		}

		/// <summary>
		/// Null until the first GetRawStreetResultsForQuery call.
		/// </summary>
		internal LocationTrieSearchOperation Operation
		{
			get { return _operation; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Disposes only the trie stream, and only when disposing is true; the search operation is
		/// not disposed here.
		/// </summary>
		public void Dispose(bool disposing)
		{
			if (disposing)
			{
				_trieStream.Dispose ();
			}
		}
	}
}
