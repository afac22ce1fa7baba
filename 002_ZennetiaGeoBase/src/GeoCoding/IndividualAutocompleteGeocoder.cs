/*
 * Prepares address queries and resolves the regions in them for one country's geocoding data. The
 * constructor loads the normalization profile, the street-type detectors, a combined bounding box
 * and a postcoder, all through the repository. Prepare then adds substitutions to the query's
 * graph in a fixed order: duplicates, postcodes, street numbers and units, street types, exclusion
 * skips, normalization replacements and cross streets. DisambiguateRegions searches the region
 * graph using FrontierNode states kept in a priority queue ordered by their Priority values. Each
 * region or postcode match, and each region level that is skipped, creates a new node, until one
 * node reaches the end of the query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Each instance is bound to one repository and one country, and derived classes can replace
    /// its postcoder, region and street providers, data streams and setup steps.
    /// </summary>
    class IndividualAutocompleteGeocoder
    {
        /// <summary>
        /// CheckForPostCodes calls this with index.IsEndOfQuery as allowPrefixMatch. A result of
        /// Invalid drops the candidate. Any other result, together with numberToUseForLocation, is
        /// stored on the new postcode frontier node.
        /// </summary>
        internal delegate PostCodeMatchType PostCodeValidationFunction(TokenizedQuery.PostCodeData postCodeData,
                                                                       bool allowPrefixMatch,
                                                                       out int numberToUseForLocation);

        /// <summary>
        /// Called only when no postcode substitute starts at a node's index and the query does not
        /// support postcode prefix matching. Its result becomes CheckForPostCodes's return value,
        /// so returning true stops the caller from enqueuing the node itself. The function receives
        /// the queue, so it can add its own nodes.
        /// </summary>
        internal delegate bool PostCodePrefixValidationFunction(TokenizedQuery query, FrontierNode node,
                                                                PriorityQueue<FrontierNode> frontierNodes);

        /// <summary>
        /// Buffer sizes passed to Repository.GetFileStream: trie streams use 256 and the region
        /// file uses 64.
        /// </summary>
        private const int TrieStreamBufferSize = 256;
        private const int RegionFileBufferSize = 64;
        private const int FakeZipsInPostcodeCacheSize = 50;

        /// <summary>
        /// Set in the constructor from the country code, and read by the stream providers below.
        /// </summary>
        string _streetTrieFilename;
        string _regionTrieFilename;
        string _regionsFilename;

        /// <summary>
        /// Assigned in InitializeNormalizationData. It supplies CountryRegionLevel to every
        /// FrontierNode and the replacements used in AddNormalizationSubstitutions.
        /// </summary>
        internal NormalizationProfile NormalizationProfile;

        internal LRUCache<string, int[]> FakeZipsInPostcodeCache = new LRUCache<string, int[]>(FakeZipsInPostcodeCacheSize);

        /// <summary>
        /// The order of assignments matters. FileNo and Country must be set before
        /// InitializeNormalizationData and CalculateGeocoderBoundingBox, because both read them.
        /// Repository must be set before GetPostcoder reads its Id. Both of those methods are
        /// virtual, so overrides run before any derived constructor body does.
        /// </summary>
        public IndividualAutocompleteGeocoder(SimpleRepository repo, Country country)
        {
            // A null repo becomes -1, and the cast to uint turns that into uint.MaxValue.
            FileNo = (uint) (repo == null ? -1 : (int)repo.Id);
            Country = country;
            InitializeNormalizationData(FileNo, country);
            GeocoderBoundingBox = CalculateGeocoderBoundingBox();

            _streetTrieFilename = GetStreetsLocationTrieFilename(country);
            _regionTrieFilename = GetRegionsLocationTrieFilename(country);
            _regionsFilename = GetRegionsFilename(country);
            Repository = repo;
            // Uses the Repository property assigned on the line above, not the FileNo value.
            Postcoder = GetPostcoder((int)Repository.Id, country);
        }

        protected virtual Postcoder GetPostcoder(int fileNo, Country country)
        {
            return new Postcoder(fileNo, country);
        }

        public virtual ACGCStreetProvider NewStreetProvider()
        {
            return new ACGCStreetProvider(this);
        }

        public virtual ACGCRegionProvider NewRegionProvider(AutocompleteGeocoder.SearchDepth searchDepth)
        {
            return new ACGCRegionProvider(this, searchDepth);
        }

        internal SimpleRepository Repository { get; private set; }

        public static string GetStreetsLocationTrieFilename(Country country)
        {
            // The three file names differ only in their prefix and extension, so each country has
            // its own distinct street trie, region trie and region file.
            return "ddgc_locationtrie_" + CountryToString.QuickToString(country) + ".lidx";
        }

        public static string GetRegionsLocationTrieFilename(Country country)
        {
            return "ddgc_locationtrie_regions_" + CountryToString.QuickToString(country) + ".lidx";
        }

        public static string GetRegionsFilename(Country country)
        {
            return "ddgc_regions_" + CountryToString.QuickToString(country) + ".lreg";
        }

#region Data providers

        /// <summary>
        /// Each call opens a new stream on the street trie file.
        /// </summary>
        internal virtual Stream GetTrieStream()
        {
            return Repository.GetFileStream(_streetTrieFilename, TrieStreamBufferSize);
        }

        internal virtual Stream GetRegionTrieStream()
        {
            return Repository.GetFileStream(_regionTrieFilename, TrieStreamBufferSize);
        }

        internal virtual Stream GetRegionFileStream()
        {
            return Repository.GetFileStream(_regionsFilename, RegionFileBufferSize);
        }

#endregion

        public BoundingBox GeocoderBoundingBox { get; private set; }

        public uint FileNo { get; private set; }

        public Country Country { get; private set; }

        protected TypeBeforeDetector TypeBeforeDetector { get; set; }

        protected TypeAfterDetector TypeAfterDetector { get; set; }

        /// <summary>
        /// Looks up the profile through the fileNo parameter, but builds the two detectors from the
        /// FileNo and Country properties, so the constructor must assign those properties first.
        /// </summary>
        protected virtual void InitializeNormalizationData(uint fileNo, Country country)
        {
            NormalizationProfile = SimpleRepository.FindRepository(fileNo).GetNormalizationProfile(country);

            TypeBeforeDetector = new TypeBeforeDetector(FileNo, Country);
            TypeAfterDetector = new TypeAfterDetector(FileNo, Country);
        }

        /// <summary>
        /// Returns the union of every box in the repository. The first entry seeds the result, and
        /// later null entries are skipped. A repository with no boxes yields null.
        /// </summary>
        protected virtual BoundingBox CalculateGeocoderBoundingBox()
        {
            lock (this)
            {
                SimpleRepository repo = SimpleRepository.FindRepository(FileNo);

                BoundingBox bb = null;
                foreach (BoundingBox boundingBox in repo.BoundingBoxes)
                {
                    if (bb == null)
                        bb = new BoundingBox(boundingBox);
                    else if (boundingBox != null)
                        bb.Add(boundingBox);
                }

                return bb;
            }
        }

        internal Postcoder Postcoder { get; private set; }

        /// <summary>
        /// Returns a one-element list holding the country's normalized name.
        /// </summary>
        internal List<string> GetIgnoredSuffixes()
        {
            return new List<string> { CountryToString.ToNormalizedString(Country) };
        }

#region Tokenized Query Building

        /// <summary>
        /// The order of the steps decides what is already in the graph when each step runs.
        /// Cross-street substitution runs last, so the subgraph it takes over the first street's
        /// character range is built after every other substitution has been added.
        /// </summary>
        internal void Prepare(TokenizedQuery query,
                              AutocompleteGeocoder.SearchDepth searchDepth,
                              AutocompleteGeocoder.AllowedMatches allowedMatches)
        {
            int maxFuzzyErrorPerToken = GetMaxFuzzyErrorPerToken(allowedMatches);

            AddDuplicateTokenSubstitutions(query, allowedMatches);
            AddPostcodeSubstitutes(query);
            AddSubStreetSubstitutions(query);
            AddStreetSubstitutions(query, maxFuzzyErrorPerToken);
            AddExclusionRegexSubstitutions(query);
            AddNormalizationSubstitutions(query, maxFuzzyErrorPerToken);
            AddCrossStreetSubstitutions(query, searchDepth);
        }

        /// <summary>
        /// A set FuzzyMatching flag allows 1 fuzzy error per token. Otherwise the limit is 0, which
        /// means exact matching only.
        /// </summary>
        internal static int GetMaxFuzzyErrorPerToken(AutocompleteGeocoder.AllowedMatches allowedMatches)
        {
            const int maxFuzzyErrorsPerToken = 1;
            return (allowedMatches & AutocompleteGeocoder.AllowedMatches.FuzzyMatching) > 0
                       ? maxFuzzyErrorsPerToken
                       : 0;
        }

        /// <summary>
        /// Duplicate-token substitutions are added only when the DuplicateTokenErrors flag is set.
        /// </summary>
        static void AddDuplicateTokenSubstitutions(TokenizedQuery query,
                                                   AutocompleteGeocoder.AllowedMatches allowedMatches)
        {
            if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.DuplicateTokenErrors) > 0)
                query.QueryGraph.AddDuplicateTokenSubstitutions();
        }

        /// <summary>
        /// Only the last possible postcode is checked with the looser prefix format, through
        /// allowPrefix. Every earlier candidate must have a valid short-form format. For each
        /// candidate, the whole string is tried first, and the pieces inside it are searched only
        /// if the whole string does not match.
        /// </summary>
        static void AddPostcodeSubstitutes(TokenizedQuery query)
        {
            TokenizedQuery.SubQuery lastPostcode = query.PossiblePostcodes.ToArray().LastOrNull();

            foreach (TokenizedQuery.SubQuery postcode in query.PossiblePostcodes)
            {
                if (!ExtractFullPostcode(query, postcode, postcode == lastPostcode))
                    ExtractContainedPostcodes(query, postcode, postcode == lastPostcode);
            }
        }

        static bool ExtractFullPostcode(TokenizedQuery query, TokenizedQuery.SubQuery postcode, bool isLast)
        {
            return TryExtractPossiblePostcode(query, postcode.Query, postcode.Offset, isLast);
        }

        /// <summary>
        /// Tries each suffix that starts at a word. When a suffix fails, it tries every word prefix
        /// of that suffix, with strict format only. Trace for "ab cd ef": "ab cd ef" fails, then
        /// "ab cd" and "ab" are tried. Next comes "cd ef" at offset 3; it fails, so "cd" is tried.
        /// Then "ef" at offset 6. After that IndexOf returns -1 and the loop ends.
        /// </summary>
        static void ExtractContainedPostcodes(TokenizedQuery query, TokenizedQuery.SubQuery postcode, bool isLast)
        {
            string postcodeString = postcode.Query;
            int startIndex = 0;

            while (startIndex >= 0)
            {
                string searchString = postcodeString.Substring(startIndex).TrimStart();

                // Counts the spaces that TrimStart removed so that startIndex points at the
                // suffix's first non-space character. In the trace, the " cd ef" suffix of length
                // 8 has trimmedCharCount 8-5-2 = 1.
                int trimmedCharCount = postcodeString.Length - searchString.Length - startIndex;
                startIndex += trimmedCharCount;

                if (!TryExtractPossiblePostcode(query, searchString, postcode.Offset + startIndex, isLast))
                {
                    // Word prefixes inherit the suffix's offset, because they start at the same
                    // character.
                    int lastSpaceIndex = searchString.LastIndexOf(' ', searchString.Length - 1);

                    while (lastSpaceIndex >= 0)
                    {
                        string possiblePostcodeToCheck = searchString.Substring(0, lastSpaceIndex).Trim();
                        TryExtractPossiblePostcode(query, possiblePostcodeToCheck, postcode.Offset + startIndex, false);
                        // The search restarts before the end of the trimmed prefix, so the next
                        // candidate drops one more word.
                        lastSpaceIndex = searchString.LastIndexOf(' ', possiblePostcodeToCheck.Length - 1);
                    }
                }

                // Moves to the next space after the current suffix start. A result of -1 ends the
                // outer loop.
                startIndex = postcodeString.IndexOf(' ', startIndex);
            }
        }

        /// <summary>
        /// The raw text and a copy with a leading "0" can both add a substitute at the same offset.
        /// For example, "1234" can also add "01234". The zero-prefixed form keeps the typed text as
        /// its second PostCodeData argument, and it is added only if its MatchedShortPostCode is
        /// empty or exists in the postcoder. Returns true when either form was added.
        /// </summary>
        static bool TryExtractPossiblePostcode(TokenizedQuery query, string possiblePostcode, int postcodeOffset, bool allowPrefix)
        {
            // For prefix checks, partial input must only be able to begin a postcode. Otherwise
            // the text must already have a valid short form.
            Func<string, bool> checkFormat = allowPrefix
                        ? new Func<string, bool>(query.CurrentPostcoder.CouldBePostCodePrefix)
                        : query.CurrentPostcoder.PostcodeHasValidShortFormFormat;

            bool hasMatched = false;

            if (checkFormat(possiblePostcode))
            {
                var postCodeData = new TokenizedQuery.PostCodeData(possiblePostcode, possiblePostcode, query.CurrentPostcoder, query.Country);
                AddPostCodeToQueryGraph(query, postCodeData, postcodeOffset);
                hasMatched = true;
            }

            if (query.CurrentPostcoder.SupportsOptionalZeroPrefix)
            {
                string possiblePostcodeWithZeroPrefix = "0" + possiblePostcode;

                if (checkFormat(possiblePostcodeWithZeroPrefix))
                {
                    var postCodeData = new TokenizedQuery.PostCodeData(possiblePostcodeWithZeroPrefix, possiblePostcode, query.CurrentPostcoder, query.Country);

                    if (string.IsNullOrEmpty(postCodeData.MatchedShortPostCode) || query.CurrentPostcoder.PostcodeExists(postCodeData.MatchedShortPostCode))
                    {
                        AddPostCodeToQueryGraph(query, postCodeData, postcodeOffset);
                        hasMatched = true;
                    }
                }
            }

            return hasMatched;
        }

        static void AddPostCodeToQueryGraph(TokenizedQuery query, TokenizedQuery.PostCodeData postCodeData, int index)
        {

            query.QueryGraph.AddPostCodeSubstitute(index, postCodeData);
        }

        /// <summary>
        /// Adds each detected street number and unit as a substitute over its character span (index
        /// and length).
        /// </summary>
        void AddSubStreetSubstitutions(TokenizedQuery tokenizedQuery)
        {
            foreach (var streetNum in tokenizedQuery.PossibleStreetNumbers)
            {
                tokenizedQuery.QueryGraph.AddStreetNumberSubstitute(streetNum.Index, streetNum.Length, streetNum.StreetNumberInfo);
            }

            foreach (var unitMatch in tokenizedQuery.PossibleUnits)
            {
                tokenizedQuery.QueryGraph.AddUnitSubstitute(unitMatch.Index, unitMatch.Length, unitMatch.Unit);
            }
        }

        /// <summary>
        /// The type-before substitutions are found first and are passed on to the type-after step.
        /// </summary>
        void AddStreetSubstitutions(TokenizedQuery tokenizedQuery, int maxFuzzyLabelErrorPerToken)
        {
            List<StringSubstitution> typeBeforeSubstitutions = AddTypeBeforeSubstitutions(tokenizedQuery, maxFuzzyLabelErrorPerToken);

            AddTypeAfterSubstitutions(tokenizedQuery, typeBeforeSubstitutions, maxFuzzyLabelErrorPerToken);
        }

        List<StringSubstitution> AddTypeBeforeSubstitutions(TokenizedQuery tokenizedQuery, int maxFuzzyLabelErrorPerToken)
        {
            return tokenizedQuery.QueryGraph.AddTypeBeforeSubstitutions(tokenizedQuery.PossiblePrimaryQueries,
                                                                        TypeBeforeDetector,
                                                                        maxFuzzyLabelErrorPerToken);
        }

        /// <summary>
        /// Each primary query is split into word-prefix candidates. All the type-after
        /// substitutions are collected and added to the graph in one call.
        /// </summary>
        void AddTypeAfterSubstitutions(TokenizedQuery tokenizedQuery,
                                       List<StringSubstitution> typeBeforeSubstitutions,
                                       int maxFuzzyLabelErrorPerToken)
        {
            var typeAfterSubstitutions = new List<StringSubstitution>();

            foreach (TokenizedQuery.SubQuery primaryQuery in tokenizedQuery.PossiblePrimaryQueries)
            {
                List<string> possiblePrimaryStreets = GetPossiblePrimaryQueries(primaryQuery.Query);
                for (int i = 0; i < possiblePrimaryStreets.Count; ++i)
                {
                    // Only the last candidate, which is the full primary query, can be a prefix
                    // match, and only when the query as a whole is a prefix.
                    bool isLast = (i == possiblePrimaryStreets.Count - 1);

                    bool isPrefix = false;
                    if (isLast && tokenizedQuery.IsPrefix)
                        isPrefix = true;

                    typeAfterSubstitutions.AddRange(
                        tokenizedQuery.QueryGraph.GetTypeAfterSubstitutions(possiblePrimaryStreets[i],
                                                                            primaryQuery.Offset,
                                                                            typeBeforeSubstitutions,
                                                                            TypeAfterDetector,
                                                                            isPrefix,
                                                                            maxFuzzyLabelErrorPerToken));
                }
            }

            tokenizedQuery.QueryGraph.AddTypeAfterSubstitutions(typeAfterSubstitutions,
                                                                tokenizedQuery.PossiblePrimaryQueries);
        }

        /// <summary>
        /// Each exclusion regex match becomes a skip transition over its span. The regex decides
        /// whether the skip counts as a token change or a component change.
        /// </summary>
        static void AddExclusionRegexSubstitutions(TokenizedQuery query)
        {
            foreach (TokenizedQuery.ExclusionRegexMatch regexMatch in query.ExclusionRegexMatches)
                query.QueryGraph.AddSkipTransition(regexMatch.Index,
                                                   regexMatch.Length,
                                                   regexMatch.ExclusionRegex.IsTokenChange,
                                                   regexMatch.ExclusionRegex.IsComponentChange,
                                                   regexMatch);
        }

        /// <summary>
        /// Replacements are computed against OriginalQuery, using the profile's rules and the
        /// per-token fuzzy limit.
        /// </summary>
        void AddNormalizationSubstitutions(TokenizedQuery tokenizedQuery, int maxFuzzyLabelErrorPerToken)
        {
            List<StringSubstitution> substitutions = StringSubstitution.ReplacementsInString(tokenizedQuery.QueryGraph.OriginalQuery, NormalizationProfile, maxFuzzyLabelErrorPerToken);

            foreach (StringSubstitution substitution in substitutions)
                tokenizedQuery.QueryGraph.AddSubstitute(substitution);
        }

        /// <summary>
        /// Passed to every SearchProgress made in GetInitialSearchProgress.
        /// </summary>
        internal const int StreetsCostHandicap = 120;
        internal const int MaxFuzzyErrorPerToken = 1;
        internal const int MaxCrossStreetCandidatesForEachStreetLowDepth = 250;
        internal const int MaxCrossStreetCandidatesForEachStreetMediumDepth = 1500;
        internal const int MaxCrossStreetCandidatesForEachStreetHighDepth = 10000;

        /// <summary>
        /// Low and High map to 250 and 10000 candidates per street. Medium, and any other value,
        /// maps to 1500.
        /// </summary>
        static void AddCrossStreetSubstitutions(TokenizedQuery query, AutocompleteGeocoder.SearchDepth searchDepth)
        {
            int limit;
            switch (searchDepth)
            {
                case AutocompleteGeocoder.SearchDepth.Low:
                    limit = MaxCrossStreetCandidatesForEachStreetLowDepth;
                    break;
                case AutocompleteGeocoder.SearchDepth.High:
                    limit = MaxCrossStreetCandidatesForEachStreetHighDepth;
                    break;
                default:
                    limit = MaxCrossStreetCandidatesForEachStreetMediumDepth;
                    break;
            }

            // Each cross-street substitute is linked to the query subgraph covering its first
            // street's characters.
            foreach (var crossStreetMatch in query.CrossStreets)
                query.QueryGraph.AddCrossStreetSubstitute(
                    crossStreetMatch.Index,
                    crossStreetMatch.Length,
                    query.QueryGraph.SubGraphInCharacterRange(crossStreetMatch.FirstStreetIndex, crossStreetMatch.FirstStreetLength),
                    limit);
        }

        /// <summary>
        /// Returns the query cut at each space, followed by the whole query. For example, "a b c"
        /// gives "a", "a b", "a b c". The i &gt; 0 test means that a query starting with a space
        /// yields only the whole string.
        /// </summary>
        List<string> GetPossiblePrimaryQueries(string basePrimaryQuery)
        {
            var possiblePrimaryStreets = new List<string>();

            for (int i = basePrimaryQuery.IndexOf(' '); i > 0; i = basePrimaryQuery.IndexOf(' ', i + 1))
                possiblePrimaryStreets.Add(basePrimaryQuery.Substring(0, i));

            possiblePrimaryStreets.Add(basePrimaryQuery);
            return possiblePrimaryStreets;
        }

        /// <summary>
        /// High depth passes 1800 as an extra argument. Every other depth uses the single-argument
        /// constructor.
        /// </summary>
        public ISearchProgress GetInitialSearchProgress(AutocompleteGeocoder.SearchDepth searchDepth)
        {
            if(searchDepth == AutocompleteGeocoder.SearchDepth.High)
                return new LocationTrieSearchOperation.SearchProgress(StreetsCostHandicap, 1800);

            return new LocationTrieSearchOperation.SearchProgress(StreetsCostHandicap);
        }

#endregion

        /// <summary>
        /// Seeds the queue from the end of the primary query and from every index reachable from it
        /// through empty nodes. A node with no child regions that can reach the end of the query
        /// ends the search. Other nodes try each child region's name, and each child with children
        /// also gets a node that skips its level. Returns null if the queue empties first. The out
        /// parameters hold the defaults set below unless a node succeeds.
        /// </summary>
        internal RegionDisambiguationResult DisambiguateRegions(
            RegionGraph regionGraph,
            TokenizedQuery query,
            ref AddressQueryGraph.Index indexToEndOfPrimaryQuery,
            string primaryQueryMatched,
            PostCodeValidationFunction postCodeValidator,
            PostCodePrefixValidationFunction undetectedPostcodePrefixValidator,
            int maxFuzzyCostPerToken,
            bool allowLazyLoadingSubstituteValidation,
            AutocompleteGeocoder.AllowedMatches allowedMatches,
            out RegionMatchInformation bestRegionMatches,
            out TokenizedQuery.PostCodeData bestPostCodeData,
            out bool skippedLazyLoadingNodes,
            out bool shouldCullOtherNodesAtSameQueryIndex)
        {
            skippedLazyLoadingNodes = false;
            shouldCullOtherNodesAtSameQueryIndex = false;

            bestRegionMatches = new RegionMatchInformation();
            bestPostCodeData = new TokenizedQuery.PostCodeData();

            // Compares nodes by Priority alone.
            var frontierNodes = new PriorityQueue<FrontierNode>((node1, node2) => node1.Priority > node2.Priority ? 1 : 0);

            var listOfIndexesToAdvanceFrom = new List<AddressQueryGraph.Index> { indexToEndOfPrimaryQuery };
            // indexToEndOfPrimaryQuery is passed by ref here, so any advance made to it is visible
            // to the caller through the ref parameter.
            listOfIndexesToAdvanceFrom.AddRange(query.QueryGraph.AdvanceAllEmptyNodes(ref indexToEndOfPrimaryQuery));

            foreach (AddressQueryGraph.Index index in listOfIndexesToAdvanceFrom)
            {
                var node = new FrontierNode(index, regionGraph.TopLevelNodes, NormalizationProfile.CountryRegionLevel);
                // A seed whose postcodes were enqueued by CheckForPostCodes is not enqueued
                // itself.
                if (!CheckForPostCodes(query, node, frontierNodes, postCodeValidator, undetectedPostcodePrefixValidator))
                    frontierNodes.Enqueue(node);
            }

            while (frontierNodes.Count > 0)
            {
                FrontierNode node = frontierNodes.Dequeue();

                if (node.ChildRegions.Count == 0)
                {
                    int numTraversed;
                    var errors = new List<MatchError>();

                    // When errors come up while advancing to the end, they are recorded and the
                    // node is marked final and re-enqueued under its new priority. On its next
                    // dequeue IsFinal skips the advance, the error list stays empty and the node
                    // returns.
                    if (node.IsFinal || query.QueryGraph.TryAdvanceEmptyNodesToQueryEnd(ref node.Index, out numTraversed, out errors, false))
                    {
                        if (errors.Count > 0)
                        {
                            node.RegionMatches.MatchErrors.AddRange(errors);
                            node.AddErrors(errors);
                            node.IsFinal = true;
                            frontierNodes.Enqueue(node);
                            continue;
                        }

                        bestRegionMatches = node.RegionMatches;
                        bestPostCodeData = node.MatchedPostCodeData ?? new TokenizedQuery.PostCodeData();
                        Pair<string[], string[]> foundRegions = FinaliseRegions(node, regionGraph, node.ChildRegions.Count > 0 ? node.ChildRegions[0] : null);
                        return new RegionDisambiguationResult { Subregions = foundRegions.first, Regions = foundRegions.second };
                    }
                }

                foreach (RegionGraph.RegionNode regionNode in node.ChildRegions)
                {
                    // A region with an empty name is never matched, but its children are still
                    // reached through the skip node added below.
                    var regionText = regionNode.LowerName;
                    if (!string.IsNullOrEmpty(regionText))
                    {
                        // Region substitutes are always allowed. Skip is added when duplicate
                        // tokens are allowed. Neighbouring-region containers are added only for a
                        // node at the primary query's end node when the primary match qualifies.
                        AddressQueryGraph.SubstituteType matchingTypes = AddressQueryGraph.SubstituteType.Region;

                        if ((allowedMatches & AutocompleteGeocoder.AllowedMatches.DuplicateTokenErrors) > 0)
                            matchingTypes |= AddressQueryGraph.SubstituteType.Skip;

                        if (node.Index.NodeIndex == indexToEndOfPrimaryQuery.NodeIndex && LocationTrieSearchOperation.ShouldCheckForNeighboursForPrimaryQueryMatch(primaryQueryMatched))
                            matchingTypes |= AddressQueryGraph.SubstituteType.NeighbouringRegionContainer;

                        var flags = new AddressQueryGraph.AdvanceFlags
                            {
                                MaxFuzzyCostPerToken = maxFuzzyCostPerToken,
                                AllowFreeInitialTokenChange = true,
                                AllowSubstituteLazyLoading = allowLazyLoadingSubstituteValidation
                            };

                        bool skippedLazyLoading = false;
                        bool componentChangePerformed = false;

                        var indexesToAdvanceFrom = new List<AddressQueryGraph.Index> { node.Index };
                        indexesToAdvanceFrom.AddRange(query.QueryGraph.AdvanceAllEmptyNodes(ref node.Index));
                        // With ExplicitOnly, a region can start only at an index that ends a
                        // component.
                        if (query.AllowedComponentChanges == LocationTrieSearchOperation.AllowedComponentChanges.ExplicitOnly)
                            indexesToAdvanceFrom.RemoveAll(index => !index.IsEndOfComponent);
                        
                        var addressAdvanceResults = new List<AddressQueryGraph.AdvanceResult>();
                        
                        foreach (AddressQueryGraph.Index index in indexesToAdvanceFrom)
                        {
                            if (index.IsEndOfQuery)
                                continue;

                            flags.RegionLevel = regionNode.RegionLevel;
                            addressAdvanceResults.AddRange(
                                query.QueryGraph.TryAdvanceSearchWithMultiWordLabel(regionText,
                                                                                    null,
                                                                                    index,
                                                                                    0,
                                                                                    AddressQueryGraph.SubstituteType.Region,
                                                                                    matchingTypes,
                                                                                    flags,
                                                                                    AddressQueryGraph.CurrentComponentFlags.None,
                                                                                    true,
                                                                                    false,
                                                                                    out skippedLazyLoading,
                                                                                    out componentChangePerformed,
                                                                                    null,
                                                                                    null));

                            // Lazy-loading skips from all advance attempts are ORed into the out
                            // flag.
                            skippedLazyLoadingNodes = skippedLazyLoadingNodes || skippedLazyLoading;
                        }

                        shouldCullOtherNodesAtSameQueryIndex = shouldCullOtherNodesAtSameQueryIndex || componentChangePerformed;

                        foreach (AddressQueryGraph.AdvanceResult advanceResult in addressAdvanceResults)
                        {
                            // A full match that stopped inside a token is extended to the token's
                            // end. Fuzzy errors are zeroed in the counts passed along, while the
                            // other counts are kept. For example, node fuzzy 1 plus advance fuzzy
                            // 1 and skip 1 gives fuzzy 0 and skip 1. The advance's own counts and
                            // traversal path are then put back on each extended result.
                            if (!advanceResult.WasPrefixMatch && !advanceResult.Index.IsEndOfToken)
                            {
                                AddressQueryGraph.ErrorCounts tempErrorCounts = advanceResult.ErrorCounts.AddErrorCounts(node.ErrorCounts);
                                tempErrorCounts = tempErrorCounts.AddFuzzyErrors(-tempErrorCounts.FuzzyErrors);
                                List<AddressQueryGraph.AdvanceResult> tempResults = query.QueryGraph.TryAdvanceToEndOfToken(advanceResult.Index, advanceResult.FuzzyMatchState, tempErrorCounts, matchingTypes, advanceResult.SubStreetInfoMatched, advanceResult.CrossStreetInfoMatched, advanceResult.LimitSubsequentTraversalInTokenToOriginalPath);
                                foreach (AddressQueryGraph.AdvanceResult result in tempResults)
                                {
                                    result.ErrorCounts = result.ErrorCounts.AddErrorCounts(advanceResult.ErrorCounts);
                                    result.TraversalPath = advanceResult.TraversalPath;
                                    VerifyDisambiguationResult(frontierNodes, result, query, node, regionNode, postCodeValidator, undetectedPostcodePrefixValidator);
                                }
                            }
                            else
                                VerifyDisambiguationResult(frontierNodes, advanceResult, query, node, regionNode, postCodeValidator, undetectedPostcodePrefixValidator);
                        }
                    }

                    // Adds a node that skips this region level and goes straight to its children,
                    // adding PriorityForSkippedRegionLevel and recording the skipped name.
                    if (regionNode.Children != null)
                        frontierNodes.Enqueue(new FrontierNode(node, 
                            regionNode.Children, 
                            regionNode.Name, 
                            true, 
                            NormalizationProfile.CountryRegionLevel));
                }
            }

            return null;
        }

        /// <summary>
        /// Turns one advance result into a frontier node when it ends on a token boundary, is not a
        /// weak fuzzy prefix, and passes the neighbour check. A fuzzy prefix with distance above 0
        /// and fewer than 3 matched characters is rejected outright.
        /// </summary>
        private void VerifyDisambiguationResult(PriorityQueue<FrontierNode> frontierNodes, AddressQueryGraph.AdvanceResult result, TokenizedQuery query,
                                                FrontierNode node, RegionGraph.RegionNode regionNode,
                                                PostCodeValidationFunction postCodeValidator,
                                                PostCodePrefixValidationFunction undetectedPostcodePrefixValidator)
        {
            bool prefixMatched = result.FuzzyMatchState.BestDistanceForPrefixOfString1 > 0 &&
                                    result.FuzzyMatchState.MinMatchedStringLength < 3;

            if (prefixMatched)
                return;

            AddressQueryGraph.Index newIndex = result.Index;
            int regionLevelMatched = regionNode.RegionLevel;
            string regionText = regionNode.LowerName;

            //substitutes only exist up to the end of valid string
            //so if there are any chars after that point then we didn't get a match
            //unless that character is a space and we are currently on a token boundary, in that case we are fine
            int validStringEnd = regionText.Length - result.UnconsumedLength;
            bool isEndOfQuery = !result.ProhibitPostLabelMatch && query.QueryGraph.IsEffectiveEndOfQuery(ref newIndex);
            bool isMatch = isEndOfQuery || (result.WasPrefixMatch && regionText[validStringEnd] == ' ');

            // Measures the rest of the current region word. For "abc de" with 5 unconsumed,
            // validStringEnd is 1, the next space is at 3, and remainingRegionLength is 2. With no
            // later space, the whole unconsumed length is used.
            int indexOfNextSpace = regionText.IndexOf(' ', validStringEnd);
            int remainingRegionLength = indexOfNextSpace < 0 ? result.UnconsumedLength : indexOfNextSpace - validStringEnd;

            // An unfinished word is still accepted if its missing characters fit within the fuzzy
            // budget. Each missing character counts as one fuzzy error and is removed from
            // UnconsumedLength, so in the example fuzzy rises by 2 and 3 characters stay
            // unconsumed.
            if (result.WasPrefixMatch && !isMatch &&
                result.FuzzyMatchState.BestDistanceForPrefixOfString1 + remainingRegionLength <=
                result.FuzzyMatchState.MaxDistance)
            {
                int fuzzyAdditionCost = remainingRegionLength;
                result.ErrorCounts = result.ErrorCounts.AddFuzzyErrors(fuzzyAdditionCost);
                result.UnconsumedLength -= remainingRegionLength;
                isMatch = true;
            }


            if ((!result.WasPrefixMatch || isMatch) && newIndex.IsEndOfToken)
            {
                var neighbourData = GetNeighbourData(result, query.QueryGraph, node.Index.IsEndOfToken);
                if (ValidateNeighbouringRegion(neighbourData, regionNode, result))
                {
                    var newNode = new FrontierNode(node, newIndex, regionLevelMatched, GetMatchErrors(regionLevelMatched, result, neighbourData), regionNode.Children, regionNode, PostCodeMatchType.NoMatch, -1, NormalizationProfile.CountryRegionLevel);

                    // A match that reaches the effective end of the query is enqueued without a
                    // postcode check. Otherwise CheckForPostCodes can enqueue postcode nodes in
                    // its place.
                    if (isEndOfQuery || !CheckForPostCodes(query, newNode, frontierNodes, postCodeValidator, undetectedPostcodePrefixValidator))
                        frontierNodes.Enqueue(newNode);
                }
            }
        }

        /// <summary>
        /// With no neighbour data, the check passes. With neighbour data, any prefix match or fuzzy
        /// error fails it, and then each parent name must be found as a child, level by level. For
        /// example, parents ["x", "y"] need a child x that has a child y.
        /// </summary>
        private static bool ValidateNeighbouringRegion(AddressQueryGraph.NeighbouringRegionData neighbourData, RegionGraph.RegionNode regionNode, AddressQueryGraph.AdvanceResult result)
        {
            if (neighbourData != null)
            {
                if (result.WasPrefixMatch || result.ErrorCounts.FuzzyErrors > 0)
                {
                    return false;
                }
                var parentRegionNames = neighbourData.ParentRegionNames;
                foreach (var neighbourRegionParent in parentRegionNames)
                {
                    regionNode = regionNode.Children.Find(parent => parent.Name == neighbourRegionParent);
                    if (regionNode == null)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Walks the traversal path from the newest step back towards its start and returns the
        /// first NeighbouringRegionData found. When ignoreInitialNode is true, the step with no
        /// parent is not examined.
        /// </summary>
        private static AddressQueryGraph.NeighbouringRegionData GetNeighbourData(AddressQueryGraph.AdvanceResult result, AddressQueryGraph queryGraph, bool ignoreInitialNode)
        {
            for (AddressQueryGraph.NodeTraversalPath nodeTraversalPath = result.TraversalPath; nodeTraversalPath != null && (!ignoreInitialNode || nodeTraversalPath.Parent != null); nodeTraversalPath = nodeTraversalPath.Parent)
            {
                AddressQueryGraph.Node node = queryGraph.Nodes[nodeTraversalPath.NodeIndex];
                AddressQueryGraph.NeighbouringRegionData neighbourData = node.ExtraData as AddressQueryGraph.NeighbouringRegionData;
                if (neighbourData != null)
                {
                    return neighbourData;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one MatchError for each non-zero error category, all at the matched region level.
        /// For example, 1 fuzzy error plus a prefix distance of 1 gives a Fuzzy error of 2, and a
        /// prefix match with 3 unconsumed characters gives a Prefix error of 3. Errors carried by
        /// neighbour data are appended unchanged.
        /// </summary>
        private static IEnumerable<MatchError> GetMatchErrors(int regionLevel, AddressQueryGraph.AdvanceResult result, AddressQueryGraph.NeighbouringRegionData neighbourData)
        {
            var matchErrors = new List<MatchError>();

            int fuzzyAndPrefixErrors = result.ErrorCounts.FuzzyErrors + result.FuzzyMatchState.BestDistanceForPrefixOfString1;

            if (fuzzyAndPrefixErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.Fuzzy, fuzzyAndPrefixErrors));

            if (result.ErrorCounts.NeighbourErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.Neighbour, result.ErrorCounts.NeighbourErrors));

            if (result.ErrorCounts.OptionalTokenErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.OptionalToken, result.ErrorCounts.OptionalTokenErrors));

            if (result.ErrorCounts.ApproximateSubstituteErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.ApproximateSubstitution, result.ErrorCounts.ApproximateSubstituteErrors));

            if (result.ErrorCounts.DuplicateErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.DuplicateToken, result.ErrorCounts.DuplicateErrors));

            if (result.ErrorCounts.SkipErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.SkipToken, result.ErrorCounts.SkipErrors));

            if (result.WasPrefixMatch || result.ErrorCounts.PrefixErrors > 0)
                matchErrors.Add(new MatchError(regionLevel, MatchType.Prefix, result.UnconsumedLength + result.ErrorCounts.PrefixErrors));

            if (neighbourData != null)
                matchErrors.AddRange(neighbourData.NeighbourMatchErrors);

            return matchErrors;
        }

        /// <summary>
        /// Completes the matched names by following the first child from the first unmatched region
        /// downwards. The list is then split by index: the first SubregionLevels names are
        /// subregions and the next RegionLevels names are regions. For example, levels 2 and 3 with
        /// [a,b,c,d,e] give [a,b] and [c,d,e]. GetRange throws if the list is too short.
        /// </summary>
        private static Pair<string[], string[]> FinaliseRegions(FrontierNode node, RegionGraph regionGraph, RegionGraph.RegionNode firstUnmatchedRegion)
        {
            // This is the node's own list, so the names added below are added to that node's list.
            List<string> regions = node.SelectedRegions;

            var unmatchedRegion = firstUnmatchedRegion;
            while (unmatchedRegion != null)
            {
                regions.Add(unmatchedRegion.Name);
                unmatchedRegion = unmatchedRegion.Children.Count > 0 ? unmatchedRegion.Children[0] : null;
            }

            var matchPair = new Pair<string[],string[]>(
                    regions.GetRange(0, regionGraph.SubregionLevels).ToArray(),
                    regions.GetRange(regionGraph.SubregionLevels, regionGraph.RegionLevels).ToArray());
            
            return matchPair;
        }

        /// <summary>
        /// Returns true when at least one postcode node was enqueued, or when the fallback
        /// validator returns true, and the caller then skips enqueuing the original node. A node
        /// that already has a postcode is never checked again, so each search path records at most
        /// one postcode.
        /// </summary>
        bool CheckForPostCodes(TokenizedQuery query, FrontierNode node, PriorityQueue<FrontierNode> frontierNodes,
                               PostCodeValidationFunction postCodeValidator,
                               PostCodePrefixValidationFunction undetectedPostcodePrefixValidator)
        {
            bool returnValue = false;

            if (!node.HasRecordedPostCode)
            {
                List<Pair<TokenizedQuery.PostCodeData, AddressQueryGraph.Index>> postCodes = query.QueryGraph.TryAdvancePostCode(node.Index);

                foreach (var postCodePair in postCodes)
                {
                    TokenizedQuery.PostCodeData postCodeData = postCodePair.first;
                    AddressQueryGraph.Index index = postCodePair.second;
                    int numberToUseForLocation;

                    PostCodeMatchType postCodeMatchType = postCodeValidator.Invoke(postCodeData, index.IsEndOfQuery, out numberToUseForLocation);

                    if (postCodeMatchType != PostCodeMatchType.Invalid)
                    {
                        // The postcode node keeps the same child regions, so region matching can
                        // go on after the postcode.
                        frontierNodes.Enqueue(new FrontierNode(node, index, FrontierNode.PostCodeRegionLevel, null, node.ChildRegions, null, postCodeMatchType, numberToUseForLocation, NormalizationProfile.CountryRegionLevel) { MatchedPostCodeData = postCodeData });
                        returnValue = true;
                    }
                }

                if (postCodes.Count == 0 && !query.SupportsPostcodePrefixMatching)
                {
                    return undetectedPostcodePrefixValidator(query, node, frontierNodes);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Combines the primary-query errors with the region errors into one count. The caller's
        /// list is copied, not modified, and a null region error list is ignored.
        /// </summary>
        internal static AddressQueryGraph.ErrorCounts GetErrorCounts(List<MatchError> primaryQueryMatchErrors, RegionMatchInformation regionMatches)
        {
            var matchErrors = new List<MatchError>(primaryQueryMatchErrors);
            if (regionMatches.MatchErrors != null) matchErrors.AddRange(regionMatches.MatchErrors);

            return new AddressQueryGraph.ErrorCounts(matchErrors);
        }

        /// <summary>
        /// One search state: a position in the query graph, the regions chosen so far, the match
        /// and error details, and a Priority. Priority grows with each match error, with each
        /// skipped level and with region matches of lower weight, and postcode matches add to it.
        /// </summary>
        internal class FrontierNode
        {
            internal const double PriorityForSkippedRegionLevel = 0.2;
            /// <summary>
            /// A sentinel region level. When the second constructor receives it, the match is
            /// treated as a postcode match rather than a region match.
            /// </summary>
            internal const int PostCodeRegionLevel = 999;

            public AddressQueryGraph.Index Index;
            public AddressQueryGraph.ErrorCounts ErrorCounts;
            public double Priority;

            public TokenizedQuery.PostCodeData MatchedPostCodeData;
            public List<RegionGraph.RegionNode> ChildRegions;
            public List<string> SelectedRegions;
            public RegionMatchInformation RegionMatches;

            public bool IsFinal;
            private int _countryRegionLevel;

            public FrontierNode(AddressQueryGraph.Index index, List<RegionGraph.RegionNode> childRegions, int countryRegionLevel)
            {
                Index = index;
                ChildRegions = childRegions;
                RegionMatches = new RegionMatchInformation();
                SelectedRegions = new List<string>();
                ErrorCounts = AddressQueryGraph.ErrorCounts.Empty;
                _countryRegionLevel = countryRegionLevel;
            }

            /// <summary>
            /// Inherits its parent's Priority and copies its region matches and selected names, but
            /// ErrorCounts holds only this match's errors. For a postcode match, the old postcode's
            /// priority is taken away before the new one is added, so only the latest postcode
            /// counts.
            /// </summary>
            public FrontierNode(FrontierNode nodeBeforeMatch, AddressQueryGraph.Index index, int regionLevelMatched,
                                IEnumerable<MatchError> matchErrors, List<RegionGraph.RegionNode> childRegions, RegionGraph.RegionNode regionChecked,
                                PostCodeMatchType postCodeMatchType, int numberToUseForLocation, int countryRegionLevel)
            {
                _countryRegionLevel = countryRegionLevel;
                Index = index;

                Priority = nodeBeforeMatch.Priority;
                ErrorCounts = AddressQueryGraph.ErrorCounts.Empty;

                AddErrors(matchErrors);

                ChildRegions = childRegions;
                RegionMatches = new RegionMatchInformation(nodeBeforeMatch.RegionMatches);
                
                if(regionLevelMatched != PostCodeRegionLevel)
                {
                    RegionMatches.AddMatch(regionLevelMatched, matchErrors);
                    Priority += PriorityForRegionLevelMatch(regionLevelMatched);
                }
                else
                {
                    Priority -= PriorityForPostCodeMatch(RegionMatches.PostCodeMatch);
                    RegionMatches.PostCodeMatch = postCodeMatchType;
                    RegionMatches.StreetNumberToUseForPostCodeLocation = numberToUseForLocation;
                    Priority += PriorityForPostCodeMatch(postCodeMatchType);
                }

                SelectedRegions = new List<string>(nodeBeforeMatch.SelectedRegions);
                if (regionChecked != null)
                {
                    SelectedRegions.Add(regionChecked.Name);
                    // Narrows the region match information by the matched region's fake zips.
                    RegionMatches.FilterByFakezips(regionChecked.Fakezips);
                }

                MatchedPostCodeData = nodeBeforeMatch.MatchedPostCodeData;
            }

            /// <summary>
            /// Shares the parent's RegionMatchInformation instance instead of copying it. It adds
            /// PriorityForSkippedRegionLevel (0.2) when skippedRegionLevel is true.
            /// </summary>
            public FrontierNode(FrontierNode node, List<RegionGraph.RegionNode> childRegions, string regionChecked,
                                bool skippedRegionLevel, int countryRegionLevel)
                : this(node.Index, childRegions, countryRegionLevel)
            {
                RegionMatches = node.RegionMatches;
                Priority = node.Priority + (skippedRegionLevel ? PriorityForSkippedRegionLevel : 0);
                ErrorCounts = node.ErrorCounts;
                MatchedPostCodeData = node.MatchedPostCodeData;

                SelectedRegions = new List<string>(node.SelectedRegions);
                if (regionChecked != null)
                    SelectedRegions.Add(regionChecked);
            }

            /// <summary>
            /// A null list changes nothing. Otherwise each error's Priority is added and its counts
            /// are merged into ErrorCounts.
            /// </summary>
            public void AddErrors(IEnumerable<MatchError> matchErrors)
            {
                if (matchErrors != null)
                {
                    foreach (MatchError match in matchErrors)
                        Priority += match.Priority;

                    var errors = new AddressQueryGraph.ErrorCounts(matchErrors);
                    ErrorCounts = ErrorCounts.AddErrorCounts(errors);
                }
            }

            /// <summary>
            /// Gives (1 - weight / largest weight) × 0.2. A region level with the largest weight
            /// adds 0, and one with half that weight adds 0.1.
            /// </summary>
            private double PriorityForRegionLevelMatch(int regionLevel)
            {
                return (1.0 - AutocompleteGeocoderConfidenceEngine.RegionLevelsConfidenceComponent.GetLevelWeight(regionLevel, _countryRegionLevel) / (double)AutocompleteGeocoderConfidenceEngine.RegionLevelsConfidenceComponent.LargestLevelWeight) * PriorityForSkippedRegionLevel;
            }

            /// <summary>
            /// Gives 0.25 for each matched component, taken from the enum's numeric value, with one
            /// less component at or above ShortFormPostCodeMatch. For example, a value of 3 gives
            /// 0.75, or 0.5 when it is at or above ShortFormPostCodeMatch. NoMatch gives 0.
            /// </summary>
            private double PriorityForPostCodeMatch(PostCodeMatchType postCodeMatchType)
            {
                if (postCodeMatchType == PostCodeMatchType.NoMatch)
                    return 0;

                var numMatchedComponents = (int)postCodeMatchType;
                if (postCodeMatchType >= PostCodeMatchType.ShortFormPostCodeMatch)
                    numMatchedComponents -= 1;
                return 0.25 * numMatchedComponents;
            }

            public bool HasRecordedPostCode { get { return MatchedPostCodeData != null; } }
        }

        /// <summary>
        /// Subregion and region names for the winning node, split by FinaliseRegions.
        /// </summary>
        internal class RegionDisambiguationResult
        {
            internal string[] Subregions;
            internal string[] Regions;
        }
    }
}
