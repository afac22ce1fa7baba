/*
 * Answers drill-down geocoding queries for one country from a region file and two location-trie
 * files. It lists regions, searches them by name, and finds a region's parent. It also finds
 * streets by name, either within chosen regions or within a postcode. The region file stays open
 * for the object's lifetime behind one shared reader, while each trie search opens its own stream
 * for the file number and closes it when done. A street search normalizes the name, builds a query
 * graph with the street first and then region or postcode components, checks each candidate offset
 * in a callback, and finally keeps only exact-region matches where any exist.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Measurement;

namespace Zennetia.GeoBase
{
	internal class IndividualLocationTrieDrillDownGeoCoder : IndividualDrillDownGeoCoder
	{
		private const int RegionFileBufferSize = 256;
		private const int LocationTrieBufferSize = 256;
		private const int MinimumStreetQueryLength = 2;
		
		/// <summary>
		/// Owned by this instance and opened in the constructor; Dispose closes it, and
		/// _regionReader reads through it.
		/// </summary>
		private Stream _regionStream;
		private RegionFileReader _regionReader;
		
		/// <summary>
		/// Opens the region file first so the level counts reported by its reader can be copied
		/// into NumRegionLevels and NumSubregionLevels.
		/// </summary>
		public IndividualLocationTrieDrillDownGeoCoder(uint fileNo, Country country) : base(fileNo, country)
		{
			_regionStream = GetRegionFileStream(fileNo);
			_regionReader = new RegionFileReader(_regionStream);
			NumRegionLevels = _regionReader.RegionLevels;
			NumSubregionLevels = _regionReader.SubregionLevels;
		}
		
		protected Stream GetRegionFileStream(uint fileNo)
		{
			var repo = SimpleRepository.FindRepository(fileNo);
			return repo.GetFileStream(IndividualAutocompleteGeocoder.GetRegionsFilename(_country), RegionFileBufferSize);
		}
		
		/// <summary>
		/// Only the region stream is released here; trie streams are closed by the using blocks in
		/// the search methods.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_regionStream.Dispose();
			}
			base.Dispose(disposing);
		}
		
		/// <summary>
		/// Picks one of three lookups. With a constraint, the descendants of that region are read.
		/// With no constraint, a search of the upper levels or an empty string scans the levels
		/// directly. Otherwise the region trie is searched by name.
		/// </summary>
		internal override RegionData[] GetRegions(int level, RegionElement constraint, string searchString, RegionSearchMethod searchMethod, uint resultLimit, bool mixSuburbsAndCities, Func<bool> searchNeighbouringRegions, out SearchResult res, RequestContext.Token token)
		{
			res = SearchResult.SearchCompleted;
			CheckNotDisposed();
			
			searchString = StringUtil.Normalize(searchString);
			
			int levelIndicator = level;
			// When suburbs and cities are mixed at level 0, the lower bound becomes negative. For
			// example, with 2 subregion levels, levels -2 through 0 are read.
			if (mixSuburbsAndCities && level == 0)
			{
				levelIndicator = -_regionReader.SubregionLevels;
			}
			
			List<RegionFileReader.Region> regions;
			if (constraint != null)
			{
				regions = _regionReader.ReadDescendants((uint) constraint.Id, levelIndicator, level, resultLimit, searchString, searchMethod, token);
			}
			else if (level >= NumRegionLevels - 2 || string.IsNullOrEmpty(searchString))
			{
				regions = _regionReader.ReadRegionsAtLevels(levelIndicator, level, resultLimit, searchString, searchMethod, token);
			}
			else
			{
				regions = GetRegionsFromTrie(searchString, levelIndicator, level, resultLimit, token);
			}
			
			// A cancelled request returns an empty array instead of partial results, even when
			// some regions were already read.
			if (token.Cancelled)
			{
				res = SearchResult.SearchCancelled;
				return new RegionData[0];
			}
			
			// Reaching the limit exactly is reported as too many, because the readers stop at the
			// limit and cannot tell whether more would have matched.
			if (regions.Count == resultLimit)
			{
				res = SearchResult.TooManyResults;
			}
			
			return RegionDataFromRegions(regions, searchNeighbouringRegions);
		}
		
		/// <summary>
		/// The search runs with a one-component query graph made from the normalized prefix.
		/// minLevel may be negative when GetRegions mixes suburbs and cities.
		/// </summary>
		List<RegionFileReader.Region> GetRegionsFromTrie(string regionPrefix, int minLevel, int maxLevel, uint resultLimit, RequestContext.Token request)
		{
			List<RegionFileReader.Region> results = new List<RegionFileReader.Region>();
			
			regionPrefix = AutocompleteGeocoder.NormalizeQueryString(regionPrefix, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			List<string> regionComponents = new List<string>{regionPrefix};
			AddressQueryGraph queryGraph = new AddressQueryGraph(regionComponents);
			
			// Each trie candidate is an offset into the region file; the region is read in full
			// and kept only if its level lies within [minLevel, maxLevel].
			LocationTrieSearchOperation.CandidateFunction candidateFunc = delegate(AutocompleteCandidate candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, LocationTrieSearchOperation.VerificationFunction verificationFunc) {
				skippedLazyLoadingNodes = false;
				var region = _regionReader.ReadFullRegion(candidate.Offset);
				if (region.Level >= minLevel && region.Level <= maxLevel)
					results.Add(region);
				// Stops the trie walk once the request is cancelled or resultLimit regions have
				// been kept, so the list never exceeds the limit.
				shouldContinueSearching = !request.Cancelled && results.Count < resultLimit;
			};
			
			string filename = IndividualAutocompleteGeocoder.GetRegionsLocationTrieFilename(_country);
			var repo = SimpleRepository.FindRepository(file_no);
			using (var stream = repo.GetFileStream(filename, LocationTrieBufferSize))
			{
				// Set parameters for the search
				LocationTrieSearchOperation search = new LocationTrieSearchOperation(stream, queryGraph, new LocationTrieSearchOperation.SearchProgress(0), LatLon.Empty, request,
				                                                                     AddressQueryGraph.SubstituteType.Region, AddressQueryGraph.SubstituteType.Region, new List<string>(), queryGraph.StartIndex, candidateFunc);
				search.PrimaryQueryPrefixAllowed = LocationTrieSearchOperation.PrefixAllowance.AlwaysAllowed;
				search.ComponentBoundaries = LocationTrieSearchOperation.AllowedComponentChanges.ExplicitOnly;
				search.AllowLeavesWithSkipCosts = false;
				search.StopEarlyIfGoodMatchFound = false;
				
				search.Search();
			}
			
			return results;
		}
		
		/// <summary>
		/// The parent is read from the region file at the element's ParentID; when nothing is read
		/// there, null is returned instead of an element.
		/// </summary>
		internal override RegionElement ParentOf(RegionElement re)	
		{
			CheckNotDisposed();
			
			var region = _regionReader.ReadFullRegion((uint) re.ParentID);
			if (region == null)
			{
				return null;
			}
			return RegionElementFromRegion(region);
		}
		
		RegionData[] RegionDataFromRegions(IEnumerable<RegionFileReader.Region> regions, Func<bool> searchNeighbouringRegions)
		{
			return ArrayUtils.ConvertAll(regions, delegate(RegionFileReader.Region region) {
				return new RegionData(RegionElementFromRegion(region), searchNeighbouringRegions);
			});
		}
		
		RegionElement RegionElementFromRegion(RegionFileReader.Region region)
		{
			return new LocationTrieRegionElement(this, region);
		}
		
		/// <summary>
		/// Only trie region elements carry a box, so any other element yields an empty array rather
		/// than an error.
		/// </summary>
		internal override BoundingBox[] GetBoundingBoxesForRegion(RegionElement reg)
		{
			LocationTrieRegionElement locTrieRE = reg as LocationTrieRegionElement;
			if (locTrieRE != null)
			{
				return new BoundingBox[1]{locTrieRE.SourceBoundingBox};
			}
			
			return new BoundingBox[0];
		}
		
		internal override List<string> GetTopLevelRegionNames()
		{
			// Top-level regions sit at RegionLevels - 1. The read uses no limit and no search
			// string, and it runs under a fresh request token, so it cannot be cancelled by the
			// caller.
			var regions = _regionReader.ReadRegionsAtLevel(_regionReader.RegionLevels - 1, int.MaxValue, string.Empty, RegionSearchMethod.Unknown, new RequestContext().StartRequest());
			return regions.ConvertAll<string>(delegate(RegionFileReader.Region region) { return region.Name; });
		}

		internal override uint[] GetFakezipsForRegion(RegionElement re)
		{
			throw new NotSupportedException("Fakezips not supported with Location Trie indexes.");
		}

		internal override uint[] GetNeighbouringFakezipsForRegion(RegionElement re)
		{
			throw new NotSupportedException("Fakezips not supported with Location Trie indexes.");
		}
		
		internal override SearchResult ExtractStreetsFromRID(string streetName, int maxResults, RequestContext.Token requestToken, List<DDGCStreetData> sdlist, List<RegionElement> regions, string suffix, bool twoPartPostcode, string currentPostcode, bool searchNeighbours)
		{
			// Spaces are removed and the postcode lowercased before matching; the raw address is
			// set only after the search has filled sdlist.
			string currentPostcodeStripped = currentPostcode != null ? currentPostcode.Replace(" ", string.Empty).ToLower() : null;
			var result = GetStreetsWithRegionsFromTrie(streetName, sdlist, regions, twoPartPostcode, currentPostcodeStripped, searchNeighbours, requestToken);
			SetRawAddress(regions, sdlist, streetName, currentPostcode);
			return result;
		}
		
		/// <summary>
		/// Results go into a local list first, so that only the streets whose two-part postcode
		/// matches are passed on whenever any exist; otherwise every street found is added to
		/// fullsdlist.
		/// </summary>
		internal override SearchResult GetStreetsInPostcode(string streetQuery, List<DDGCStreetData> fullsdlist, RequestContext.Token cancelToken, string postcode)
		{
			List<DDGCStreetData> sdlist = new List<DDGCStreetData>();
			var result = GetStreetsWithPostcodeFromTrie(streetQuery, sdlist, postcode, cancelToken);
			
			DDGCStreetData[] sdmatches = ArrayUtils.FindAll(sdlist, delegate(DDGCStreetData x) { return x.HasTwoPartPostcodeThatMatches; });
			if (sdmatches.Length != 0)
				fullsdlist.AddRange(sdmatches);
			else
				fullsdlist.AddRange(sdlist);
			
			return result;
		}
		
		SearchResult GetStreetsWithPostcodeFromTrie(string originalName, ICollection<DDGCStreetData> sdlist, string postcode, RequestContext.Token request)
		{
			bool incomplete;
			// A street passes validation only if one of its fakezips is among those known for the
			// postcode; with no fakezips for the postcode, every candidate fails.
			uint[] fakezipArray = ArrayUtils.ConvertAll(GetFakezipsForPostcode(postcode, out incomplete), delegate(int x) { return (uint) x; });
			Set<uint> allowedFakezips = new Set<uint>(fakezipArray);
			
			TokenizedQuery.PostCodeData postcodeData;
			AddressQueryGraph queryGraph = MakeQueryGraph(originalName, postcode, out postcodeData);
			
			Func<StreetData, bool> validationFunc = delegate(StreetData streetData) {return allowedFakezips.Intersects(streetData.FakeZips); };
			
			BoundingBox boundingBox = new BoundingBox();
			// A known centroid limits the search to a box grown by 50 km around it; otherwise the
			// default box is left and GetStreetsFromTrie applies no box filter.
			if (postcodeData.PostCodeCentroid != LatLon.Empty)
			{
				boundingBox = new BoundingBox(postcodeData.PostCodeCentroid);
				boundingBox.Inflate(new Distance(50, DistanceUnit.KILOMETERS));
			}
			
			string currentPostcodeStripped = postcode != null ? postcode.Replace(" ", string.Empty).ToUpper() : null;
			// Postcode searches accept a one-character street query, while region searches require
			// two.
			return GetStreetsFromTrie(originalName, sdlist, queryGraph, 1, null, boundingBox, incomplete, currentPostcodeStripped, false, request, validationFunc);
		}
		
		SearchResult GetStreetsWithRegionsFromTrie(string originalName, ICollection<DDGCStreetData> sdlist, IList<RegionElement> regions, bool twoPartPostcode, string currentPostcodeStripped, bool searchNeighbours, RequestContext.Token request)
		{
			List<Set<string>> regionSetsByLevel = GetRegionsByLevel(regions, searchNeighbours);
			AddressQueryGraph queryGraph = MakeQueryGraph(originalName, regionSetsByLevel);
			// The street's subregions come first, followed by its regions, and the combined list
			// is checked against the requested levels in order.
			Func<StreetData, bool> validationFunc = delegate(StreetData streetData) { return ValidateStreet(ArrayUtils.Concat(streetData.Subregions, streetData.Regions), regionSetsByLevel); };
			BoundingBox searchArea = GetSearchArea(regions, searchNeighbours);
			// The last element of regions is reported as the region searched, so regions must not
			// be empty.
			RegionElement regionSearched = regions[regions.Count - 1];
			
			return GetStreetsFromTrie(originalName, sdlist, queryGraph, 2, regionSearched, searchArea, twoPartPostcode, currentPostcodeStripped, searchNeighbours, request, validationFunc);
		}
		
		/// <summary>
		/// Shared by the postcode and region street searches. The callers supply the query graph,
		/// the validation rule, the search box and the minimum query length.
		/// </summary>
		SearchResult GetStreetsFromTrie(string originalName, ICollection<DDGCStreetData> sdlist, AddressQueryGraph queryGraph, int minimumQueryLength, RegionElement regionSearched, BoundingBox searchArea,
			bool twoPartPostcode, string currentPostcodeStripped, bool searchNeighbours, RequestContext.Token request, Func<StreetData, bool> validationFunc)
		{
			// Queries shorter than the minimum return TooManyResults at once, without opening the
			// trie.
			if (originalName.Length < minimumQueryLength)
			{
				return SearchResult.TooManyResults;
			}
			
			var prelim = new List<StreetData>();
			var namemap = new Dictionary<string, DDGCStreetData>();
			
			LocationTrieSearchOperation.CandidateFunction candidateFunc = delegate(AutocompleteCandidate candidate, out bool shouldContinueSearching, out bool skippedLazyLoadingNodes, LocationTrieSearchOperation.VerificationFunction verificationFunc) {
				skippedLazyLoadingNodes = false;
				
				// Each entry keeps both the trie's matched spelling and the user's original name.
				DDGCStreetData data = new DDGCStreetData(_country, new string[] {candidate.PrimaryQueryMatched, originalName}, regionSearched);
				data.FileNo = file_no;
				
				StreetData.OffsetValidator validator = delegate(StreetData streetData) { return validationFunc(streetData); };
				data.AddOffset(candidate.Offset, validator);
				
				int numResults = sdlist.Count;
				// AddOffset keeps the offset only when the validator accepts the street, so
				// rejected candidates add nothing and leave the count unchanged.
				if (data.Offsets.Count > 0)
				{
					// The street record is read to get the left and right zips that AddStreet uses
					// when matching against the current postcode.
					Street street = GBMarshalHelper.QueryStreet(new FeatureInfo() { file = file_no, offset = candidate.Offset});
					
					prelim.Add(data);
					
					bool hasExactRegions = ArrayUtils.Any(data.IndividualStreets, delegate(StreetData s) { return ((DDGCStreetData) s).HasExactRegions; });
					AddStreet(twoPartPostcode, sdlist, hasExactRegions, namemap, ref numResults, currentPostcodeStripped, candidate.Offset, new uint[] { street.LeftZip, street.RightZip }, data);
				}
				
				// numResults is updated by AddStreet through ref, and the walk ends once 100
				// results exist or the request is cancelled.
				shouldContinueSearching = !request.Cancelled && numResults < 100 && numResults < 220;
			};
			
			string filename = IndividualAutocompleteGeocoder.GetStreetsLocationTrieFilename(_country);
			var repo = SimpleRepository.FindRepository(file_no);
			using (var stream = repo.GetFileStream(filename, LocationTrieBufferSize))
			{
				// Set parameters for the search
				LocationTrieSearchOperation search = new LocationTrieSearchOperation(stream, queryGraph, new LocationTrieSearchOperation.SearchProgress(0), LatLon.Empty, request,
				                                                                     AddressQueryGraph.SubstituteType.Street, AddressQueryGraph.SubstituteType.Region, new List<string>(), queryGraph.StartIndex, candidateFunc);
				search.PrimaryQueryPrefixAllowed = LocationTrieSearchOperation.PrefixAllowance.AlwaysAllowed;
				search.ComponentBoundaries = LocationTrieSearchOperation.AllowedComponentChanges.ExplicitOnly;
				// An empty default box is not valid, so no box filter is set in that case.
				if (searchArea.IsValid)
					search.BoundingBoxFilter = searchArea;
				search.StopEarlyIfGoodMatchFound = false;
				
				bool incomplete = search.Search();
				
				// Trimming runs after the search, whatever its outcome, so even partial results
				// are trimmed.
				SimplifyResults(sdlist);
				
				// An incomplete search reports TooManyResults only when the request was not
				// cancelled; a cancelled one reports SearchCancelled.
				if (incomplete && !request.Cancelled)
				{
					return SearchResult.TooManyResults;
				}
				
				return request.Cancelled ? SearchResult.SearchCancelled : SearchResult.SearchCompleted;
			}
		}
		
		/// <summary>
		/// Individual streets are replaced by their exact-region subset only when that subset is
		/// neither empty nor the whole set. When none or all are exact, the entry is left
		/// unchanged.
		/// </summary>
		void SimplifyResults(ICollection<DDGCStreetData> sdlist)
		{
			foreach (DDGCStreetData sd in sdlist)
			{
				StreetData[] exactMatches = ArrayUtils.FindAll(sd.IndividualStreets, delegate(StreetData street) { return ((DDGCStreetData) street).HasExactRegions; });
				if (exactMatches.Length != 0 && exactMatches.Length < sd.IndividualStreets.Length)
				{
					sd.SetIndividualStreets(exactMatches);
				}
			}
		}
		
		/// <summary>
		/// Expects at least one level in regionsByLevel. For example, with levels [{A},{B}], the
		/// street regions [A, X, B] pass, while [B, A] fail because B is seen before level 0 is
		/// matched.
		/// </summary>
		bool ValidateStreet(string[] allRegions, List<Set<string>> regionsByLevel)
		{
			// Ensure that the big regions match at least the first len(regionsByLevel) regions in the street -- because regions are ordered big to small in the trie, we can do this match in order and ignore later regions
			// e.g. this region is North Carolina, San Pedro, North Carolina -> Belize, we can check that it is in Belize, North Carolina but ignore San Pedro
			int currentLevel = 0;
			foreach (string region in allRegions)
			{
				if (regionsByLevel[currentLevel].Contains(region))
				{
					currentLevel++;
					if (currentLevel == regionsByLevel.Count)
						return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The helper normalizes streetName through ref, so the offset below uses the normalized
		/// length.
		/// </summary>
		AddressQueryGraph MakeQueryGraph(string streetName, string postcode, out TokenizedQuery.PostCodeData postCodeData)
		{
			AddressQueryGraph queryGraph = MakeQueryGraph(ref streetName, delegate(List<string> components) { components.Add(postcode); });
			
			// Handle postcode substitution (just to mark it as a non-skippable component)
			postCodeData = new TokenizedQuery.PostCodeData(postcode, postcode, Postcoder, _country);
			// The postcode component starts two characters past the street. For example, a
			// normalized street of 7 characters puts the postcode at offset 9.
			int offset = streetName.Length + 2;
			queryGraph.AddPostCodeSubstitute(offset, postCodeData);
			
			return queryGraph;
		}
		
		AddressQueryGraph MakeQueryGraph(string streetName, List<Set<string>> regionSetsByLevel)
		{
			// Because the query graph expects strings for regions, we have to convert the string sets to sorted lists of strings
			List<List<string>> regionStringsByLevel = regionSetsByLevel.ConvertAll<List<string>>(delegate(Set<string> regionSet) { return new List<string>(ArrayUtils.ConvertAll(regionSet, delegate(string region) { return AutocompleteGeocoder.NormalizeQueryString(region, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie); })); });
			// Only the first name at each level goes into the graph; the other names at that level
			// are added below as substitutes for it.
			List<string> firstRegionAtEachLevel = regionStringsByLevel.ConvertAll<string>(delegate(List<string> levelRegions) { return levelRegions[0]; });
			
			AddressQueryGraph queryGraph = MakeQueryGraph(ref streetName, delegate(List<string> components) { components.AddRange(firstRegionAtEachLevel); });
			
			// Add all regions at each level, as long as the region is not at the start
			int offset = streetName.Length + 2;
			for (int i = 0; i < regionStringsByLevel.Count; i++)
			{
				string firstRegionInLevel = regionStringsByLevel[i][0];
				for (int j = 1; j < regionStringsByLevel[i].Count; j++)
				{
					queryGraph.AddSubstitute(offset, firstRegionInLevel.Length, regionStringsByLevel[i][j], AddressQueryGraph.SubstituteType.Region | AddressQueryGraph.SubstituteType.RegionNonPrefix);
				}
				offset += firstRegionInLevel.Length + 2;
			}
			
			return queryGraph;
		}
		
		/// <summary>
		/// Writes the normalized name back through ref, because both callers compute component
		/// offsets from its length.
		/// </summary>
		AddressQueryGraph MakeQueryGraph(ref string streetName, Action<List<string>> addRegionComponents)
		{
			streetName = AutocompleteGeocoder.NormalizeQueryString(streetName, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			
			List<string> components = new List<string>();
			components.Add(streetName);
			addRegionComponents(components);
			
			AddressQueryGraph queryGraph = new AddressQueryGraph(components);
			
			// Add street name typos
			var streetComponent = new TokenizedQuery.SubQuery{Query = streetName, Offset = 0};
			List<TokenizedQuery.SubQuery> beforeList = new List<TokenizedQuery.SubQuery>{streetComponent};
			// Typo substitutions apply only to the street component at offset 0, using tbf.
			queryGraph.AddTypeBeforeSubstitutions(beforeList, tbf, 0);
			
			// Add street name type fixes (i.e. streeet -> street)
			List<StringSubstitution> subTypes = queryGraph.GetTypeAfterSubstitutions(streetName, 0, null, taf, true, 0);
			queryGraph.AddTypeAfterSubstitutions(subTypes, null);
			
			return queryGraph;
		}
		
		/// <summary>
		/// Builds one set per level index, merging the names of every given region. When
		/// searchNeighbours is set, it also adds the parent names of each neighbour. Neighbour
		/// lookups assume each element is a LocationTrieRegionElement.
		/// </summary>
		List<Set<string>> GetRegionsByLevel(IList<RegionElement> regions, bool searchNeighbours)
		{
			List<Set<string>> regionSets = new List<Set<string>>();
			
			foreach (RegionElement region in regions)
			{
				LocationTrieRegionElement trieRegion = region as LocationTrieRegionElement;
				
				// Add region names
				List<string> regionNames = region.GetRegionNames();
				AddRegionsToRegionSets(regionNames, regionSets);
				
				// Add neighbouring subregions
				if (searchNeighbours)
				{
					List<uint> neighbourOffsets = trieRegion.NeighbourOffsets;
					foreach (uint offset in neighbourOffsets)
					{
						string[] regionParentNames = _regionReader.GetParentRegionNames(offset);
						AddRegionsToRegionSets(regionParentNames, regionSets);
					}
				}
			}
			
			return regionSets;
		}
		
		/// <summary>
		/// The name at position i goes into set i, and the list grows as needed. For example, [X,
		/// Y] followed by [X, Z, W] gives [{X}, {Y, Z}, {W}].
		/// </summary>
		void AddRegionsToRegionSets(IList<string> regions, List<Set<string>> regionSets)
		{
			for (int i = 0; i < regions.Count; i++)
			{
				if (i >= regionSets.Count)
				{
					regionSets.Add(new Set<string>());
				}
				regionSets[i].Add(regions[i]);
			}
		}
		
		/// <summary>
		/// Returns the union of all region boxes, widened by neighbour boxes when searchNeighbours
		/// is set. An empty region list leaves the default box, which the caller does not use as a
		/// filter.
		/// </summary>
		BoundingBox GetSearchArea(IList<RegionElement> regions, bool searchNeighbours)
		{
			BoundingBox finalArea = new BoundingBox();
			
			foreach (RegionElement region in regions)
			{
				LocationTrieRegionElement trieRegion = region as LocationTrieRegionElement;
				
				BoundingBox regionArea = trieRegion.BoundingBox;
				
				// Neighbour boxes are merged into a copy of the region box only on the first call;
				// later calls reuse the cached box.
				if (searchNeighbours && trieRegion.NeighbourOffsets.Count > 0)
				{
					if (trieRegion.BoundingBoxWithNeighbours == null)
					{
						regionArea = new BoundingBox();
						regionArea.Add(trieRegion.BoundingBox);
						foreach (uint offset in trieRegion.NeighbourOffsets)
						{
							BoundingBox neighbourArea = _regionReader.ReadRegion(offset).BoundingBox;
							regionArea.Add(neighbourArea);
						}
						trieRegion.BoundingBoxWithNeighbours = regionArea;
					}
					else
					{
						regionArea = trieRegion.BoundingBoxWithNeighbours;
					}
				}
				
				finalArea.Add(regionArea);
			}
			
			return finalArea;
		}
	}
}
