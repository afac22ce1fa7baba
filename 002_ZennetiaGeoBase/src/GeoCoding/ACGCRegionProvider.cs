/*
 * Searches a region trie for region records that match an autocomplete query, and finds
 * neighbouring regions to add to the query graph as substitutes. GetRegionResults builds one
 * LocationTrieSearchOperation on its first call and reuses it afterwards, while the shared
 * SearchProgress carries the cost frontier between calls. For each trie candidate, the record is
 * read from the region file and its level is checked against the candidate's mask. The remaining
 * query tokens are then matched against the region's parents and postcode through the geocoder's
 * DisambiguateRegions, and only after that does the candidate go to verification and the caller's
 * callback. The neighbour path runs a separate one-shot search, keeps up to 20 verified
 * candidates, and writes the neighbours that share a parent into the query graph and its linked
 * graphs. Postcode checks compare the region's name chain with the region lists of the postcode's
 * fake zips.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Geocoding
{
	class ACGCRegionProvider : IDisposable {
		/// <summary>
		/// Starting handicap given to every SearchProgress this class creates, both the shared one
		/// and the one-shot neighbour search.
		/// </summary>
		const int RegionCostHandicap = 0;
		/// <summary>
		/// Applied only to the main search operation; the neighbour search in
		/// FindNeighbouringRegions keeps the operation's default multiplier.
		/// </summary>
		const double RegionDistanceCostMultiplier = 0.6; // lower means less distance penalty
		/// <summary>
		/// Upper bound for the number-range filter of the main search, which is compared against
		/// the MatchedNumber that the candidate callback builds as region Size + 1.
		/// </summary>
		const int MaxRegionSizeFlag = 8;
		/// <summary>
		/// The distance check compares against the square of this value, 40000 * 40000 =
		/// 1,600,000,000, which still fits in an int.
		/// </summary>
		const int MaxProximityInMetresForZeroSizePostCode = 40000;

		IndividualAutocompleteGeocoder _geocoder;
		/// <summary>
		/// Shared across every GetRegionResults call, so a later call resumes from the cost
		/// frontier the previous call reached; Completed, FrontierCost and MaxOperationCost read
		/// straight through to it.
		/// </summary>
		LocationTrieSearchOperation.SearchProgress _searchProgress;

		Stream _regionStream;
		/// <summary>
		/// Reads region records at trie candidate offsets and resolves parent names, descendancy
		/// and neighbour offsets for the rest of the class.
		/// </summary>
		RegionFileReader _regionReader;

		Stream _regionTrieStream;

		/// <summary>
		/// Created lazily by the first GetRegionResults call; its closure captures that call's
		/// query, allowed matches and callback, so later calls only change maxNodeCost.
		/// </summary>
		LocationTrieSearchOperation _searchOperation;

		/// <summary>
		/// High search depth passes an extra second argument of 1800 to SearchProgress; every other
		/// depth uses the one-argument form.
		/// </summary>
		public ACGCRegionProvider (IndividualAutocompleteGeocoder geocoder, AutocompleteGeocoder.SearchDepth searchDepth) {
			_geocoder = geocoder;
			if(searchDepth == AutocompleteGeocoder.SearchDepth.High)
				_searchProgress = new LocationTrieSearchOperation.SearchProgress(RegionCostHandicap, 1800);
			else
				_searchProgress = new LocationTrieSearchOperation.SearchProgress(RegionCostHandicap);
			
			// Either stream may come back null, in which case GetRegionResults returns with no
			// results instead of searching.
			_regionStream = _geocoder.GetRegionFileStream();
			_regionReader = new RegionFileReader(_regionStream);
			_regionTrieStream = _geocoder.GetRegionTrieStream();
		}

		public bool Completed {
			get {
				return _searchProgress.Completed;
			}
		}

		public int FrontierCost {
			get {
				return _searchProgress.FrontierCost;
			}
		}

		public int MaxOperationCost {
			get {
				return _searchProgress.MaxOperationCost;
			}
			set {
				_searchProgress.MaxOperationCost = value;
			}
		}

		/// <summary>
		/// Runs the region search up to maxNodeCost and reports each verified suggestion through
		/// resultsCallback, whose return value decides whether the search continues.
		/// </summary>
		public SearchResult GetRegionResults (TokenizedQuery tokenizedQuery, LatLon locationHint,
		                                       AutocompleteGeocoder.SearchDepth searchDepth,
		                                       AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                       RequestContext.Token cancelToken, int maxNodeCost,
		                                       Func<RegionSuggestion, bool> resultsCallback) {
			// Without both the trie and the region file there is nothing to search, so the call
			// reports completion with no results.
			if (_regionTrieStream == null || _regionStream == null)
				return SearchResult.SearchCompleted;

			if (_searchOperation == null) {
				// Called by the trie search for each leaf it reaches; it turns the offset into a
				// validated suggestion and lets the search operation price it.
				LocationTrieSearchOperation.CandidateFunction candidateFunc = delegate(AutocompleteCandidate candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, LocationTrieSearchOperation.VerificationFunction verificationFunc) {
					skippedLazyLoadingNodes = false;

					// The candidate offset points into the region file, and ReadRegion decodes the
					// record stored there.
					RegionFileReader.Region regionData = _regionReader.ReadRegion(candidate.Offset);
					RegionSuggestion validatedResult = CreateValidatedSuggestionFromPreliminaryResult(regionData,
					                                                                                  tokenizedQuery,
					                                                                                  allowedMatches,
					                                                                                  ref candidate.IndexToEndOfPrimaryQuery,
					                                                                                  candidate.PrimaryQueryMatched,
					                                                                                  candidate.PrimaryQueryMatchErrors,
					                                                                                  candidate.RegionLevelMask);

					// A rejected or unverified candidate never stops the search; only the callback
					// can end it early.
					shouldContinueSearching = true;
					if (validatedResult != null) {
						AddressQueryGraph.ErrorCounts errorCounts = IndividualAutocompleteGeocoder.GetErrorCounts(validatedResult.PrimaryQueryMatchErrors, validatedResult.RegionMatches);
						// MatchedNumber is the region size shifted by one, so a Size of 0 becomes
						// 1 and a Size of 7 becomes 8.
						LocationTrieSearchOperation.ResultVerificationDetails verificationDetails = new LocationTrieSearchOperation.ResultVerificationDetails
						{
							MatchedNumber = (ushort)(validatedResult.Size + 1),
							ErrorCost = errorCounts.ErrorCost,
							PostCodeMatch = validatedResult.RegionMatches.PostCodeMatch,
							VerifiedLocation = validatedResult.BoundingBox
						};
						// The search operation decides here whether the result falls within its
						// cost bounds and what it actually costs.
						LocationTrieSearchOperation.VerificationStatus verificationStatus = verificationFunc(verificationDetails);

						if (verificationStatus.IsValidResult) {
							// The verified cost replaces whatever cost the suggestion had, so
							// callers see the cost the search operation computed.
							validatedResult.SearchCost = verificationStatus.ActualCost;
							shouldContinueSearching = resultsCallback(validatedResult);
						}
					}
				};
				// The search starts at the query graph's start index and treats only Region
				// substitutes as matchable.
				_searchOperation = new LocationTrieSearchOperation(_regionTrieStream, tokenizedQuery.QueryGraph, _searchProgress, locationHint, cancelToken,
				                                                   AddressQueryGraph.SubstituteType.Region, AddressQueryGraph.SubstituteType.Region,
				                                                   _geocoder.GetIgnoredSuffixes(), tokenizedQuery.QueryGraph.StartIndex,
				                                                   candidateFunc);
				// PreferHighest together with MaxRegionSizeFlag makes the number-range filter
				// favour larger MatchedNumber values up to that cap.
				_searchOperation.NumberRangeFilterType = LocationTrieSearchOperation.NumberFilterType.PreferHighest;
				_searchOperation.MaxNumberRangeValue = MaxRegionSizeFlag;
				_searchOperation.DistanceCostMultiplier = RegionDistanceCostMultiplier;
				// Anything below High depth may stop at the first good match and caps fuzzy trie
				// leaf counts, trading completeness for speed.
				_searchOperation.StopEarlyIfGoodMatchFound = searchDepth != AutocompleteGeocoder.SearchDepth.High;
				_searchOperation.ApplyFuzzyTrieLeafCountLimit = searchDepth != AutocompleteGeocoder.SearchDepth.High;
				// The per-token fuzzy error limit comes from the allowed matches of this first
				// call and stays fixed for the lifetime of the operation.
				_searchOperation.MaxFuzzyLabelErrorPerToken = IndividualAutocompleteGeocoder.GetMaxFuzzyErrorPerToken(allowedMatches);
				_searchOperation.ComponentBoundaries = tokenizedQuery.AllowedComponentChanges;
			}

			// A true result from Search maps to TooManyResults, but cancellation is checked first
			// and takes priority over both other outcomes.
			bool expandedOutOfMemory = _searchOperation.Search(maxNodeCost);
			if (!cancelToken.Cancelled)
				return expandedOutOfMemory ? SearchResult.TooManyResults : SearchResult.SearchCompleted;
			else
				return SearchResult.SearchCancelled;
		}

		/*
		 * "Primary Query" means everything we matched before we tried matching neighbouring regions.
		 * In the event there are no parent regions, all the necessary variables are modified by
		 * reference, to reflect the new primary query.
		 * If there are regions, the new 'primary query' goes from index searchIndex to placeholderIndex.
		 * placeholderIndex is modified by reference.
		 */
		public bool AddNeighbourSubstitutes (TokenizedQuery tokenizedQuery, AddressQueryGraph.Index searchIndex, AddressQueryGraph sourceGraph, AddressQueryGraph.Index placeholderIndex,
		                                     LatLon locationHint, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                     RequestContext.Token cancelToken)
		{
			// The neighbour search runs before the placeholder is resolved, so foundRegions is
			// reported even when the placeholder node cannot be located.
			bool foundRegions;
			var neighbours = FindNeighbouringRegions (tokenizedQuery, searchIndex, locationHint, allowedMatches, cancelToken, out foundRegions);

			// Find the node we should be substituting for.
			if (sourceGraph != tokenizedQuery.QueryGraph) {
				bool nodeFound = false;
				foreach (var linkedGraph in tokenizedQuery.QueryGraph.LinkedGraphs) {
					if (linkedGraph.Graph == sourceGraph) {
						foreach (int localIndex in linkedGraph.NodeIndexMappings.Keys) {
							// Mapping keys are main-graph node indices and values are linked-graph
							// node indices, which is why a match on the value yields the
							// main-graph key.
							if (linkedGraph.NodeIndexMappings [localIndex] == placeholderIndex.NodeIndex) {
								placeholderIndex.NodeIndex = localIndex;
								nodeFound = true;
								break;
							}
						}
						break;
					}
				}
				// A placeholder with no main-graph counterpart gets no substitutes, but the caller
				// still learns whether any regions matched.
				if (!nodeFound)
					return foundRegions;
			}

			// The main graph maps indices to themselves; the private overload then derives a
			// mapper for each linked graph.
			AddNeighbourSubstitutes(tokenizedQuery.QueryGraph, neighbours, placeholderIndex, delegate(int nodeIndex) { return nodeIndex; });

			return foundRegions;
		}

		/// <summary>
		/// Adds every neighbour at the mapped placeholder and recurses into linked graphs, where a
		/// mapper result of -1 means that graph has no such node and the node is skipped.
		/// </summary>
		private void AddNeighbourSubstitutes(AddressQueryGraph queryGraph, List<ACGCRegionProvider.NeighbouringRegion> neighbours, AddressQueryGraph.Index placeholderIndex, Func<int, int> nodeIndexMapper) {
			placeholderIndex.NodeIndex = nodeIndexMapper(placeholderIndex.NodeIndex);
			if (placeholderIndex.NodeIndex < 0)
				return;
				
			foreach (NeighbouringRegion neighbour in neighbours) {
				// The neighbour's end index is copied and only its node index is remapped, so the
				// copy keeps its position within the node.
				AddressQueryGraph.Index neighbourIndex = neighbour.EndIndex;
				neighbourIndex.NodeIndex = nodeIndexMapper(neighbour.EndIndex.NodeIndex);
				if (neighbourIndex.NodeIndex >= 0)
					queryGraph.AddNeighbourSubstitute (placeholderIndex, neighbourIndex, neighbour.Name, neighbour.MatchErrors, neighbour.ParentNames);
			}

			// The graph is validated once after all neighbours are added, before the substitute
			// type is changed.
			queryGraph.ValidateGraph();

			// If no neighbours found, change SubstituteType to 'None' from 'Region' so we don't need to
			//   re-run and its recorded as no substitutes, not failed substitution.
			if (neighbours.Count == 0)
				queryGraph.Nodes [placeholderIndex.NodeIndex].SubstituteType = AddressQueryGraph.SubstituteType.None;

			// Each linked graph gets a mapper built from its own NodeIndexMappings, translating
			// this graph's node indices into its own or to -1.
			foreach (AddressQueryGraph.LinkedGraph linkedGraph in queryGraph.LinkedGraphs)
				AddNeighbourSubstitutes (linkedGraph.Graph, neighbours, placeholderIndex, delegate(int nodeIndex) {
					return linkedGraph.NodeIndexMappings.ContainsKey (nodeIndex) ? linkedGraph.NodeIndexMappings [nodeIndex] : -1;
				});
		}

		/// <summary>
		/// One substitute name for the query graph, carrying the query position, match errors and
		/// parent names of the candidate whose neighbour list produced it.
		/// </summary>
		internal class NeighbouringRegion {
			public string Name;
			public AddressQueryGraph.Index EndIndex;
			public List<MatchError> MatchErrors;
			public string[] ParentNames;
		}

		/// <summary>
		/// A verified region match collected during the neighbour search, kept together with its
		/// record and cost until filtering and expansion.
		/// </summary>
		private class NeighbouringRegionCandidate {
			public RegionSuggestion Suggestion;
			public RegionFileReader.Region Region;
			public AddressQueryGraph.Index IndexToEndOfPrimaryQuery;
			public List<MatchError> MatchErrors;
			public int SearchCost;
		}

		/// <summary>
		/// Searches from searchIndex and its sibling nodes for regions the query matches, then
		/// expands those matches into their same-parent neighbours.
		/// </summary>
		internal virtual List<NeighbouringRegion> FindNeighbouringRegions(TokenizedQuery tokenizedQuery, AddressQueryGraph.Index searchIndex,
		                                                                  LatLon locationHint, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                                                  RequestContext.Token cancelToken, out bool foundRegions) {
			// Filled by the candidate delegate below; the delegate closes over this list, so
			// Search populates it as a side effect.
			List<NeighbouringRegionCandidate> regionCandidates = new List<NeighbouringRegionCandidate>();

			LocationTrieSearchOperation.CandidateFunction candidateFunc = delegate(AutocompleteCandidate candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, LocationTrieSearchOperation.VerificationFunction verificationFunc) {
				skippedLazyLoadingNodes = false;

				// This variant also loads the record's neighbour offsets, which
				// ProcessNeighbourCandidates iterates later.
				RegionFileReader.Region regionData = _regionReader.ReadRegionWithNeighbours(candidate.Offset);
				RegionSuggestion validatedResult = CreateValidatedSuggestionFromPreliminaryResult(regionData,
				                                                                                  tokenizedQuery,
				                                                                                  allowedMatches,
				                                                                                  ref candidate.IndexToEndOfPrimaryQuery,
				                                                                                  candidate.PrimaryQueryMatched,
				                                                                                  candidate.PrimaryQueryMatchErrors,
				                                                                                  candidate.RegionLevelMask);
				shouldContinueSearching = true;
				if (validatedResult != null) {
					// Every primary match error is stamped with the level of the region it led to,
					// before errors are counted and before they are stored on the candidate.
					foreach (MatchError error in candidate.PrimaryQueryMatchErrors)
						error.RegionLevel = validatedResult.RegionLevel;

					AddressQueryGraph.ErrorCounts errorCounts = IndividualAutocompleteGeocoder.GetErrorCounts(validatedResult.PrimaryQueryMatchErrors, validatedResult.RegionMatches);
					LocationTrieSearchOperation.ResultVerificationDetails verificationDetails = new LocationTrieSearchOperation.ResultVerificationDetails() {
						MatchedNumber = (ushort)(validatedResult.Size + 1),
						ErrorCost = errorCounts.ErrorCost,
						PostCodeMatch = validatedResult.RegionMatches.PostCodeMatch,
						VerifiedLocation = validatedResult.BoundingBox
					};
					LocationTrieSearchOperation.VerificationStatus verificationStatus = verificationFunc(verificationDetails);

					if (verificationStatus.IsValidResult) {
						// IndexToEndOfPrimaryQuery is read after validation, which may have
						// advanced it by reference past matched parent or postcode tokens.
						regionCandidates.Add (new NeighbouringRegionCandidate() { Suggestion = validatedResult, Region = regionData, IndexToEndOfPrimaryQuery = candidate.IndexToEndOfPrimaryQuery, MatchErrors = candidate.PrimaryQueryMatchErrors, SearchCost = verificationStatus.ActualCost });
						// Because of the results sorting, these results should be converging around the best results.
						//  Limiting to 20 neighbour results provides some performance management in situations
						//  like the query "Pa*" where there would otherwise be too many neighbour substitutions.
						shouldContinueSearching = regionCandidates.Count < 20;
					}
				}
			};

			List<AddressQueryGraph.Index> indexes = new List<AddressQueryGraph.Index>{ searchIndex };

			// Sibling nodes are searched only when the search index sits at the very start of its
			// node, offset 0.
			if (searchIndex.IndexWithinNode == 0) {
				List<AddressQueryGraph.Node> nodes = tokenizedQuery.QueryGraph.Nodes [searchIndex.NodeIndex].ParentNodeInfo.ChildNodes.FindAll((AddressQueryGraph.Node node) => {
					// Siblings that are themselves neighbour substitutions or that carry
					// SubStreetInfo are excluded, as is the search node itself.
					return node.NodeIndex != searchIndex.NodeIndex && !node.IsNeighbourSubstitution && (node.SubstituteType & AddressQueryGraph.SubstituteType.SubStreetInfo) == 0;
				});
				foreach (AddressQueryGraph.Node node in nodes) {
					AddressQueryGraph.Index neighbourIndex = searchIndex;
					neighbourIndex.NodeIndex = node.NodeIndex;
					indexes.Add (neighbourIndex);
				}
			}

			// A fresh progress object keeps this one-shot search separate from the frontier shared
			// by GetRegionResults.
			LocationTrieSearchOperation.SearchProgress searchProgress = new LocationTrieSearchOperation.SearchProgress(RegionCostHandicap);
			LocationTrieSearchOperation searchOperation = new LocationTrieSearchOperation(_regionTrieStream, tokenizedQuery.QueryGraph, searchProgress, locationHint, cancelToken,
			                                                                              AddressQueryGraph.SubstituteType.Region, AddressQueryGraph.SubstituteType.Region,
			                                                                              _geocoder.GetIgnoredSuffixes(), indexes,
			                                                                              candidateFunc);

			// The base budget of 500 becomes 700 with fuzzy matching, which also permits one fuzzy
			// label error per token.
			int maxRegionCost = 500;
			if((allowedMatches & AutocompleteGeocoder.AllowedMatches.FuzzyMatching) > 0) {
				maxRegionCost += 200;
				searchOperation.MaxFuzzyLabelErrorPerToken = 1;
			}
			// Estimating incomplete matches lets the trie traversal skip query nodes.
			if((allowedMatches & AutocompleteGeocoder.AllowedMatches.EstimateIncompleteMatch) > 0)
				searchOperation.AllowSkipNodesDuringTrieTraversal = true;
			searchOperation.ApplyFuzzyTrieLeafCountLimit = true;

			// The search runs once to the fixed budget and its return value is not used; results
			// arrive only through regionCandidates.
			searchOperation.Search(maxRegionCost);

			// This counts verified candidates before the cost filter, so it can be true while the
			// returned neighbour list is empty.
			foundRegions = regionCandidates.Count > 0;
			return ProcessNeighbourCandidates (regionCandidates, searchProgress.MaxOperationCost);
		}

		/// <summary>
		/// Filters, orders and expands the candidates into a neighbour list, without repeating a
		/// neighbour offset under the same parent chain.
		/// </summary>
		private List<NeighbouringRegion> ProcessNeighbourCandidates (List<NeighbouringRegionCandidate> regionCandidates, int maxCost) {
			// A candidate survives only within maxCost and when IsDescendant does not place it
			// under another candidate's region; Exists sees the unfiltered list because FindAll
			// runs before the variable is reassigned.
			regionCandidates = regionCandidates.FindAll(delegate(NeighbouringRegionCandidate candidate) { return candidate.SearchCost <= maxCost && !regionCandidates.Exists(delegate(NeighbouringRegionCandidate parentCandidate) { return _regionReader.IsDescendant(candidate.Region, parentCandidate.Region); }); });
			// Ascending order by match-error cost means that when two candidates list the same
			// neighbour, the one with fewer errors supplies its end index and errors.
			regionCandidates.Sort(delegate(NeighbouringRegionCandidate candidate1, NeighbouringRegionCandidate candidate2) { return RegionMatchInformation.CostOfMatchErrors(candidate1.MatchErrors, false).CompareTo(RegionMatchInformation.CostOfMatchErrors(candidate2.MatchErrors, false)); });

			Set<string> neighbourCache = new Set<string>();
			List<NeighbouringRegion> allNeighbours = new List<NeighbouringRegion>();
			foreach (NeighbouringRegionCandidate candidate in regionCandidates) {
				string parentString = string.Join(",", candidate.Suggestion.ParentNames);
				foreach (uint neighbourOffset in candidate.Region.NeighbourOffsets) {
					// The key joins the parent names with commas and appends the offset, so
					// parents "A","B" and offset 1234 give "A,B1234".
					string neighbourKey = parentString + neighbourOffset;
					if (neighbourCache.Contains(neighbourKey))
						continue;

					neighbourCache.Add(neighbourKey);
					RegionFileReader.Region neighbour = _regionReader.ReadRegion(neighbourOffset);

					// If our neighbour is in a different higher-order region (such as a different state),
					//   we don't want it - it's outside what we're currently considering to be a neighbour.
					if (neighbour.ParentOffset != candidate.Region.ParentOffset)
						continue;

					// The neighbour takes only its name from its own record; the query position,
					// errors and parent names all come from the candidate that listed it.
					allNeighbours.Add (new NeighbouringRegion() { Name = neighbour.Name, EndIndex = candidate.IndexToEndOfPrimaryQuery, MatchErrors = candidate.MatchErrors, ParentNames = candidate.Suggestion.ParentNames });
				}
			}

			return allNeighbours;
		}

		/// <summary>
		/// Returns null when the region level is outside the candidate's mask or the rest of the
		/// query cannot be matched against the region; otherwise returns the populated suggestion.
		/// </summary>
		private RegionSuggestion CreateValidatedSuggestionFromPreliminaryResult(RegionFileReader.Region region, TokenizedQuery query, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                                                        ref AddressQueryGraph.Index indexToEndOfPrimaryQuery, string primaryQueryMatched, List<MatchError> primaryQueryMatchErrors,
		                                                                        ushort regionLevelMask) {
			// The level check runs first, so records at unwanted levels never pay for parent
			// lookups or disambiguation.
			if ((regionLevelMask & NormalizationProfile.GetRegionLevelMask(region.Level)) == 0) {
				return null;
			}

			// RegionId is the file offset cast to int, which ties the suggestion back to the
			// record it was read from.
			RegionSuggestion processedResult = new RegionSuggestion {
				Name = region.Name,
				BoundingBox = region.BoundingBox,
				Location = region.Location,
				Size = region.Size,
				RegionLevel = region.Level,
				Country = query.Country,
				RegionId = (int)region.Offset,
				FileNo = _geocoder.FileNo,
				SearchName = primaryQueryMatched,
				ParentNames = _regionReader.GetParentRegionNames (region.ParentOffset),
				PrimaryQueryMatchErrors = primaryQueryMatchErrors
			};

			// The ref index passes through, so a successful validation leaves the caller's index
			// at the end of everything matched.
			if (ValidateRegionCandidate (query, processedResult, allowedMatches, ref indexToEndOfPrimaryQuery, primaryQueryMatched))
				return processedResult;
			else
				return null;
		}

		/// <summary>
		/// Stores the region and postcode match information on the suggestion even when validation
		/// fails, then returns the outcome.
		/// </summary>
		private bool ValidateRegionCandidate(TokenizedQuery query, RegionSuggestion region, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                    ref AddressQueryGraph.Index indexToEndOfPrimaryQuery, string primaryQueryMatched) {

			RegionMatchInformation regionMatches = null;
			TokenizedQuery.PostCodeData postCodeData = null;

			bool foundValidRegions = DoRegionsAndPostCodeMatchQuery(query, indexToEndOfPrimaryQuery, region, allowedMatches, out regionMatches, out postCodeData);

			region.RegionMatches = regionMatches;
			region.PostCodeData = postCodeData;
			return foundValidRegions;
		}

		private bool DoRegionsAndPostCodeMatchQuery(TokenizedQuery query, AddressQueryGraph.Index indexToEndOfPrimaryQuery, RegionSuggestion suggestion, AutocompleteGeocoder.AllowedMatches allowedMatches,
		                                           out RegionMatchInformation regionMatches, out TokenizedQuery.PostCodeData postCodeData) {
			// When the primary match already reaches the end of the query, nothing remains to
			// verify and empty match data is accepted.
			if (indexToEndOfPrimaryQuery.IsEndOfQuery) {
				regionMatches = new RegionMatchInformation();
				postCodeData = new TokenizedQuery.PostCodeData();
				return true;
			}

			// Matching starts one level below the suggestion: level 2 starts at 3, and any
			// negative level starts at 0.
			int startRegionLevel = suggestion.RegionLevel >= 0 ? suggestion.RegionLevel + 1 : 0;
			// The first argument is 0 for levels of -1 and above and grows for lower ones, so
			// level -3 gives 2; the second is the number of levels from the start level to the
			// file's total.
			RegionGraph regionGraph = new RegionGraph (Math.Max(0, -1 - suggestion.RegionLevel), _regionReader.RegionLevels - startRegionLevel, query.Country, startRegionLevel);
			// Seeding the graph with only the suggestion's parent names means the leftover tokens
			// can verify just that region's own ancestry.
			regionGraph.AddRegionPath (new string[0], suggestion.ParentNames);
			regionGraph.FinalizeConstruction();

			// Postcodes found in the leftover tokens are judged by containment in this region; no
			// house number is taken from them.
			IndividualAutocompleteGeocoder.PostCodeValidationFunction postCodeValidationFunc = delegate(TokenizedQuery.PostCodeData pcData, bool allowPrefixMatch, out int numberToUseForLocation) {
				numberToUseForLocation = -1;
				return CheckRegionPostCodeMatch(pcData, suggestion, allowPrefixMatch);
			};
			IndividualAutocompleteGeocoder.PostCodePrefixValidationFunction postCodePrefixValidationFunc = delegate(TokenizedQuery tokenizedQuery, IndividualAutocompleteGeocoder.FrontierNode node, PriorityQueue<IndividualAutocompleteGeocoder.FrontierNode> frontierNodes) {
				return false; // Region queries should not have weight given to them.
			};
			// Fuzzy matching allows at most one error here, independent of the search operation's
			// own limit.
			int maxFuzzyErrors = (allowedMatches & AutocompleteGeocoder.AllowedMatches.FuzzyMatching) > 0 ? 1 : 0;
			bool hadMoreThanOneFuzzyErrorCombination, mightBePostCodeValue;
			IndividualAutocompleteGeocoder.RegionDisambiguationResult regionResult = _geocoder.DisambiguateRegions(regionGraph, query, ref indexToEndOfPrimaryQuery, null, postCodeValidationFunc, postCodePrefixValidationFunc, maxFuzzyErrors, /*matchFullPostCode*/ true, allowedMatches, out regionMatches, out postCodeData, out hadMoreThanOneFuzzyErrorCombination, out mightBePostCodeValue);

			// A non-null disambiguation result is the only acceptance signal; the extra out values
			// are discarded.
			return regionResult != null;
		}

		/// <summary>
		/// Decides how a postcode relates to the region: a prefix still being typed, a match
		/// checked through fake zips, or a centroid test when the postcode has none.
		/// </summary>
		public PostCodeMatchType CheckRegionPostCodeMatch(TokenizedQuery.PostCodeData pcData, RegionSuggestion region, bool allowPrefixMatch) {
			// If it could still become a valid prefix or fullzip, we don't want to do an expensive fakezip search, so we return a 'may be', in order of preference,
			//    then we can do the fakezip search if this turns out to be the best prefix.
			if (pcData.IsShortFormPrefix && allowPrefixMatch)
				return PostCodeMatchType.ShortFormPrefixMatch;

			string postCode = pcData.MatchedShortPostCode;
			int[] pcFakezips;
			// Fake zip lists are cached per short postcode on the geocoder; a miss is computed and
			// stored under a lock on this provider.
			if (!_geocoder.FakeZipsInPostcodeCache.TryGetValue(postCode, out pcFakezips)) {
				pcFakezips = _geocoder.Postcoder.GetFakeZipsInPostcode(postCode, _geocoder.Country);
				lock (this) {
					_geocoder.FakeZipsInPostcodeCache[postCode] = pcFakezips;
				}
			}

			// A postcode with no fake zips is judged by its centroid if it has a valid one, and
			// otherwise stays unverified.
			if (pcFakezips.Length == 0 && pcData.PostCodeCentroid.IsValid)
				return CheckZeroSizePostCodeMatch(pcData, region);
			else if (pcFakezips.Length == 0)
				return PostCodeMatchType.UnverifiedInvalidPostcode;

			return CheckPostCodeFakeZipsMatch(region, pcFakezips);
		}

		/*
		 * Some post codes are so small they have no Fake Zips. This existed for Ambiguous
		 *   searches because only the position was being used, so we would just check for
		 *   containment to ensure no mismatch of country or state, which can happen with PoBox.
		 */
		private PostCodeMatchType CheckZeroSizePostCodeMatch(TokenizedQuery.PostCodeData pcData, RegionSuggestion region) {
			// A centroid inside the bounding box counts as a full match.
			if (region.BoundingBox.Contains(pcData.PostCodeCentroid))
				return PostCodeMatchType.FullPostCodeMatch;

			// Is it reasonably close?
			if (AutocompleteGeocoder.GetEstimatedDistanceToRegion(region.BoundingBox, pcData.PostCodeCentroid) < MaxProximityInMetresForZeroSizePostCode * MaxProximityInMetresForZeroSizePostCode)
				return PostCodeMatchType.Nearby;

			return PostCodeMatchType.Invalid;
		}

		/*
		 * A fake zip is a zip code for everywhere *but* the actual post code boundaries. 
		 *   It could work in multiple regions; a post code that falls across a county 
		 *   boundary may have a fakezip in both counties, allowing it to match post codes
		 *   in both counties. We attempt to find the best match, then list the match we found.
		 */
		private PostCodeMatchType CheckPostCodeFakeZipsMatch(RegionSuggestion region, int[] pcFakezips) {
			int maxRegionMatch = 0;
			// The region itself plus its parents, so three parent names give a chain of four names
			// to match.
			int regionsLength = region.ParentNames.Length + 1;
			for (int i = 0; i < pcFakezips.Length; i++) {
				GBMarshalHelper.FakeZipInfo fzInfo = GBMarshalHelper.ReadFakeZipCached (_geocoder.Repository.Id, pcFakezips [i]);
				int regionMatches = CommonRegionCount (region, fzInfo.Regions, fzInfo.Subregions);

				// Only a strictly better count is kept, and reaching the full chain length ends
				// the loop because no fake zip can do better.
				if (regionMatches > maxRegionMatch) {
					maxRegionMatch = regionMatches;
					if (maxRegionMatch == regionsLength)
						break; // why continue searching? can't get better result
				}
			}

			/* If we match everything but the most specific region, so all but one region matches,
			 * it's very likely we didn't verify the country (the 0th element of regions and subregions)
			 * and as a practical matter, this shouldn't be an invalid result. It is, unfortunately,
			 * possible that this is wrong data in the database, so there may be more checks needed
			 * in the future.  Since I want this to be verified as perfectly right, I can't trust the
			 * edge case of a post code domain not checked against a country zip. It's probably fine, but
			 * given the area this data is displayed in, I'm going to err on the side of pessimism and
			 * instead mark it as Nearby. */
			if (regionsLength - maxRegionMatch == 1 && maxRegionMatch > 0)
				return PostCodeMatchType.Nearby;

			// With a chain of 4, a best match of 3 gives Nearby above, 4 gives a full match, and
			// 0, 1 or 2 give Invalid.
			if (maxRegionMatch != regionsLength)
				return PostCodeMatchType.Invalid;

			return PostCodeMatchType.FullPostCodeMatch;
		}

		/// <summary>
		/// Counts how many names match in sequence, starting with the region's last parent and
		/// ending with the region itself, against the fake zip lists read from their ends.
		/// </summary>
		public int CommonRegionCount(RegionSuggestion region, string[] regions, string[] subregions) {
			int regionsLength = region.ParentNames.Length + 1;
			int regionMatches = 0;
			for(;regionMatches < regionsLength; regionMatches++) {
				// Step 0 reads the last parent name and each later step moves one name earlier;
				// the final step uses the region's own name.
				string fzRegionMatch = (regionMatches == regionsLength - 1) ? region.Name : region.ParentNames[region.ParentNames.Length - regionMatches - 1];

				// Names come from the end of regions first, and once regions runs out they come
				// from the end of subregions.
				string fzRegionName = (regionMatches < regions.Length) ? regions[regions.Length - regionMatches - 1] : subregions[subregions.Length - (regionMatches - regions.Length) - 1];
				// Matching uses exact ordinal string equality and stops at the first difference,
				// so the count measures an unbroken run of equal names.
				if(fzRegionMatch != fzRegionName)
					break;
			}

			return regionMatches;
		}


		/// <summary>
		/// Releases the streams and suppresses finalization.
		/// </summary>
		public void Dispose () {
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		/// <summary>
		/// Only the two streams taken from the geocoder are disposed, and only when disposing is
		/// true.
		/// </summary>
		public void Dispose (bool disposing) {
			if (disposing) {
				if(_regionStream != null) _regionStream.Dispose();
				if(_regionTrieStream != null) _regionTrieStream.Dispose();
			}
		}
	}
}
