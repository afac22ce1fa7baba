#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Normalization;
using Zennetia.GeoBase.Util;

#endregion

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Holds the matching options as public fields, which a nested operation copies from its outer
    /// one, plus the reader, query graph and SearchProgress it works on. The constructors only
    /// prepare the progress and queue start nodes; the actual traversal happens in Search.
    /// </summary>
    internal class LocationTrieSearchOperation
    {
        /// <summary>
        /// Read in CheckForLabelCompletion. AllowImplicit lets a label complete at the end of a
        /// token whose query node passes the substitute-type mask test and was not reached by a
        /// substitute match. AllowImplicitInSubtree permits that only in region subtries.
        /// ExplicitOnly leaves completion to an effective end of component or child sub-street
        /// info.
        /// </summary>
        public enum AllowedComponentChanges
        {
            AllowImplicit,
            AllowImplicitInSubtree,
            ExplicitOnly
        }

        /// <summary>
        /// Chooses how GetNumCost scores a trie or location-tree number range. PreferContains
        /// charges CostForOutOfRangeNumber when the searched number lies outside the range.
        /// PreferHighest charges up to MaxCostForSmallNumberRangeMaximum, more the further the
        /// range's high end sits below MaxNumberRangeValue.
        /// </summary>
        public enum NumberFilterType
        {
            PreferContains,
            PreferHighest
        }

        /// <summary>
        /// Applies only to the primary trie, in GetLabelCostForTrieTraversalBeyondQuery. Prohibited
        /// makes any label beyond the query cost Disallowed, and AlwaysAllowed charges only the
        /// label's length. SuffixOnly accepts only labels with no component other than Suffix.
        /// AllowedIfStandalone has no branch of its own, so it gets the general length-ratio cost.
        /// </summary>
        public enum PrefixAllowance
        {
            AllowedIfStandalone,
            AlwaysAllowed,
            SuffixOnly,
            Prohibited // Prefixes are never allowed.
        }

        /// <summary>
        /// Selects the handler in ProcessSearchNode. The two Trie stages run on the primary trie,
        /// and the three Region stages run the same methods with isSubtree set.
        /// LocationTreeTraversal descends toward candidates, and ReportCandidate re-reports one
        /// candidate whose offset is held in NodeOffset. RegionTrieLabelAndLeafTraversal also
        /// expands the trie node's leaves after its labels.
        /// </summary>
        internal enum SearchStage
        {
            TrieLabelTraversal,
            TriePostLabelTraversal,
            RegionTrieLabelTraversal,
            RegionTrieLabelAndLeafTraversal,
            RegionTriePostLabelTraversal,
            LocationTreeTraversal,
            ReportCandidate
        }

        /// <summary>
        /// Called once per candidate by ReportCandidate. The callee sets shouldContinueSearching;
        /// in TraverseLocationTree a false value stops the search. It also sets
        /// skippedLazyLoadingNodes, which, when no verification was made, leads to a requeue that
        /// permits lazy loading. It may call the verification function to obtain a
        /// VerificationStatus.
        /// </summary>
        internal delegate void CandidateFunction(AutocompleteCandidate candidate, out bool shouldContinueSearching, 
            out bool skippedLazyLoadingNodes, LocationTrieSearchOperation.VerificationFunction verificationFunc);
        internal delegate LatLon[] GeometryFunc(uint candidate, bool linkEndsOnly, out int streetFlags, out bool isRoundabout);
        /// <summary>
        /// Called by the candidate callback with what it verified;
        /// CheckCandidateVerificationDetails answers with validity and a cost that includes the
        /// handicap.
        /// </summary>
        internal delegate LocationTrieSearchOperation.VerificationStatus VerificationFunction(LocationTrieSearchOperation.ResultVerificationDetails verificationDetails);

        /// <summary>
        /// Holds label-complete nodes back from the queue while label-incomplete siblings from the
        /// same fuzzy-cost group are pending. RefCount counts the incomplete nodes that point here;
        /// DereferenceDependentNodesForNode enqueues the held Nodes when it reaches zero. Because a
        /// referencing node's Cost is capped at MinCost, those incomplete nodes are not ordered
        /// behind the cheapest held node.
        /// </summary>
        internal class DependentNodeDetails
        {
            public int RefCount;

            /// <summary>
            /// Folds each node into running minima that start at int.MaxValue; adding nodes costing
            /// 300 and 250 to empty details gives MinCost 250. FuzzyCost uses the same
            /// TotalFuzzyCost plus SubstituteCost sum that keys the groups in
            /// PartitionNodesByFuzzyCost, so it identifies which group these details belong to.
            /// </summary>
            public void AddNodes(IEnumerable<SearchNode> nodes)
            {
                foreach (var node in nodes)
                {
                    MinCost = Math.Min(node.Cost, MinCost);
                    FuzzyCost = Math.Min(node.TotalFuzzyCost + node.SubstituteCost, FuzzyCost);
                }

                Nodes.AddRange(nodes);
            }

            public List<SearchNode> Nodes = new List<SearchNode>();
            public int MinCost = int.MaxValue;
            public int FuzzyCost = int.MaxValue;
        }

        /// <summary>
        /// One state of the search: where it is in the trie, subtrie or location tree, where it is
        /// in the query graph, and the cost parts that order it in the queue. Children are built
        /// field by field from their parent. Clone is a shallow MemberwiseClone, so reference
        /// fields such as PrimaryQueryMatchErrors are shared, and builders copy those lists before
        /// adding to them.
        /// </summary>
        internal class SearchNode
        {
            /// <summary>
            /// Meaning depends on SearchStage: a trie node offset, a subtrie or location tree
            /// offset after a leaf, or the candidate offset itself in the ReportCandidate stage.
            /// </summary>
            public uint NodeOffset;
            public AddressQueryGraph.Index QueryIndex;
            public int LabelCost;
            public int FuzzyCost;
            public int SubstituteCost;
            public int LocationCost;
            public int NumberCost;
            /// <summary>
            /// Characters, or location tree levels, consumed since the current stage began. On a
            /// stage change at a label match it restarts from the advance result's
            /// UnconsumedLength, and the old depth moves to DepthWithinPreviousSearchStage.
            /// </summary>
            public int DepthWithinSearchStage;
            public int DepthWithinPreviousSearchStage;
            public int SkipCost;
            public SearchStage SearchStage;
            /// <summary>
            /// Query position where the primary-trie match ended. It keys the cull set and the
            /// reported-candidate dedup; nodes whose CharacterIndex here is 0 are exempt from
            /// culling in ProcessSearchNode.
            /// </summary>
            public AddressQueryGraph.Index EndOfPrimaryQueryIndex;
            /// <summary>
            /// Set to true in this class only by RequeueCandidatePermittingLazyLoading. It adds 200
            /// to Cost and sets the top bit of the high half of dedup keys, so a lazy-loading
            /// report is not suppressed by the earlier plain report of the same candidate.
            /// </summary>
            public bool AllowLazyLoadingSubstitutes;
            /// <summary>
            /// Bit field behind the five boolean properties below. Children copy it wholesale from
            /// their parent, so those properties are inherited unless a builder assigns them
            /// afterwards.
            /// </summary>
            public uint Flags;
            public SubStreetInfo SubStreetInfoMatched;
            public AddressQueryGraph.CrossStreetInfo CrossStreetInfoMatched;
            public StringSimilarityUtil.FuzzyMatchState FuzzyMatchState;

            public SearchNode Clone()
            {
                return (SearchNode)MemberwiseClone();
            }

            /// <summary>
            /// Errors not yet moved into PrimaryQueryMatchErrors. In the primary trie,
            /// CreateNewSearchNodeForTrieLabelMatch keeps only the fuzzy errors here, and a primary
            /// post-label leaf moves the rest into the list and empties it.
            /// </summary>
            public AddressQueryGraph.ErrorCounts ErrorCounts = AddressQueryGraph.ErrorCounts.Empty;
            /// <summary>
            /// Fuzzy errors accumulated while matching the primary trie; subtrie matches add
            /// nothing to it, though they still add fuzzy cost.
            /// </summary>
            public int PrimaryQueryEditDistance;
            public string PrimaryQueryMatched = string.Empty;
            public List<MatchError> PrimaryQueryMatchErrors;
            public bool LimitSubsequentTraversalInTokenToOriginalPath;
            public bool ProhibitPostLabelMatch;
            public AddressQueryGraph.CurrentComponentFlags ComponentFlags;
            public LocationTrieReader.NameComponent CurrentNameComponent;
            /// <summary>
            /// Starts with every bit set and is ANDed with the query node's mask at each label
            /// match, so it can only lose bits along a path.
            /// </summary>
            public ushort RegionLevelMask = ushort.MaxValue;
            /// <summary>
            /// Filter applied to child labels in TraverseTrieAfterLabelMatch. It is narrowed under
            /// PrefixAllowance.SuffixOnly and reset to All at trie leaves.
            /// </summary>
            public LocationTrieReader.NameComponent AllowedNameComponents = LocationTrieReader.NameComponent.All;

            private const uint AvoidLeavesWithSkipCostFlag = 0x01;
            private const uint AvoidTrieTraversalPastLabelFlag = 0x02;
            private const uint FreePostQueryLabelTraversalFlag = 0x04;
            private const uint InErrorTolerantPostCodePortionFlag = 0x08;
            private const uint InSubstituteTraversalFlag = 0x10;
            public DependentNodeDetails DependentNodeDetails;

            /// <summary>
            /// Example: LabelCost 10, FuzzyCost 250 and lazy loading (200) give 460; if the node
            /// points to DependentNodeDetails with MinCost 300, Cost is 300. The value excludes the
            /// handicap, and builders compare it directly with BaseMaxOperationCost before
            /// enqueueing.
            /// </summary>
            public int Cost
            {
                get
                {
                    var cost = LabelCost + TotalFuzzyCost + SubstituteCost +
                        LocationCost + NumberCost + SkipCost +
                        (AllowLazyLoadingSubstitutes ? 200 : 0);
                    return DependentNodeDetails != null ? Math.Min(cost, DependentNodeDetails.MinCost) : cost;
                }
            }

            /// <summary>
            /// Adds the cost of the pending fuzzy state's best distance to the settled FuzzyCost; a
            /// negative BestDistance is charged as one error. FuzzyCost 0 with BestDistance 2 gives
            /// 500.
            /// </summary>
            public int TotalFuzzyCost
            {
                get
                {
                    return FuzzyCost + (FuzzyMatchState != null
                        ? GetFuzzyCost(FuzzyMatchState.BestDistance >= 0 ? FuzzyMatchState.BestDistance : 1)
                        : 0);
                }
            }

            /// <summary>
            /// Rebuilds the cost from what verification found. ErrorCost and the post code cost
            /// take the place of FuzzyCost and SubstituteCost, and the number is rescored with the
            /// matched number as a one-value range; NumberCost and the lazy-loading 200 are left
            /// out. With a location hint, the verified location can only raise the location cost.
            /// Under PreferContains, a matched 12 against a searched 14 adds 320.
            /// </summary>
            public int GetActualCostForResult(ResultVerificationDetails verificationDetails,
                LocationTrieSearchOperation op)
            {
                var locationCost = LocationCost;
                if (op._locationHint != LocationHash.Empty)
                {
                    var verifiedLocation = new LocationHash(verificationDetails.VerifiedLocation);
                    locationCost = Math.Max(locationCost, op.GetLocationCost(new[] { verifiedLocation.Hash }));
                }

                return LabelCost + verificationDetails.ErrorCost + GetPostCodeCost(verificationDetails.PostCodeMatch) +
                    locationCost + op.GetNumCost(verificationDetails.MatchedNumber,
                        verificationDetails.MatchedNumber,
                        FinalSearchedNumber) +
                    SkipCost;
            }

            /// <summary>
            /// Returns the worst actual cost among the primary verification and its alternates;
            /// baseUpperBound carries the primary cost alone. CheckCandidateVerificationDetails
            /// uses both to tighten the bound.
            /// </summary>
            public int GetCostUpperBoundForSimilarResults(ResultVerificationDetails verificationDetails,
                LocationTrieSearchOperation op, out int baseUpperBound)
            {
                var cost = GetActualCostForResult(verificationDetails, op);
                baseUpperBound = cost;
                foreach (var alternate in verificationDetails.AlternateVerificationDetails)
                {
                    cost = Math.Max(cost, GetActualCostForResult(alternate, op));
                }

                return cost;
            }

            /// <summary>
            /// Each flag property clears its bit and sets it again only for true, so assigning
            /// false never disturbs the other bits in Flags.
            /// </summary>
            public bool AvoidLeavesWithSkipCost
            {
                get { return (Flags & AvoidLeavesWithSkipCostFlag) != 0; }
                set
                {
                    Flags &= ~AvoidLeavesWithSkipCostFlag;
                    if (value) Flags |= AvoidLeavesWithSkipCostFlag;
                }
            }

            /// <summary>
            /// Only applicable for a trie label progression node at the end of a trie.
            /// Prevents cross-label transitions within the node beyond the scored match depth,
            /// so e.g. a node label " st" can't be used to match "stre". It can still be used to match " st".
            /// </summary>
            public bool AvoidTrieTraversalPastLabel
            {
                get { return (Flags & AvoidTrieTraversalPastLabelFlag) != 0; }
                set
                {
                    Flags &= ~AvoidTrieTraversalPastLabelFlag;
                    if (value) Flags |= AvoidTrieTraversalPastLabelFlag;
                }
            }
            
            /// <summary>
            /// When set, GetLabelCostForTrieTraversalBeyondQuery skips the length-ratio and
            /// per-space charges and the seven-character limit. That method clears the flag as soon
            /// as a label fails its checks, and the cleared value is written onto the child node.
            /// </summary>
            public bool FreePostQueryLabelTraversal
            {
                get { return (Flags & FreePostQueryLabelTraversalFlag) != 0; }
                set
                {
                    Flags &= ~FreePostQueryLabelTraversalFlag;
                    if (value) Flags |= FreePostQueryLabelTraversalFlag;
                }
            }

            /// <summary>
            /// Passed into the query graph's advance flags. Completion nodes built by
            /// NewSearchNodesForTrieLabelCompletion start with it cleared.
            /// </summary>
            public bool InErrorTolerantPostCodePortion
            {
                get { return (Flags & InErrorTolerantPostCodePortionFlag) != 0; }
                set
                {
                    Flags &= ~InErrorTolerantPostCodePortionFlag;
                    if (value) Flags |= InErrorTolerantPostCodePortionFlag;
                }
            }

            /// <summary>
            /// Passed to the advance flags as ExploringPrefixSubstitute. Each label-match node
            /// takes it from WasSubstituteMatch of the advance result that produced it.
            /// </summary>
            public bool InSubstituteTraversal
            {
                get { return (Flags & InSubstituteTraversalFlag) != 0; }
                set
                {
                    Flags &= ~InSubstituteTraversalFlag;
                    if (value) Flags |= InSubstituteTraversalFlag;
                }
            }

            /// <summary>
            /// Raw street number of the matched sub-street info, used while still in the primary
            /// trie. It is -1 without sub-street info, which GetNumCost under PreferContains treats
            /// as no filter.
            /// </summary>
            public int PreliminarySearchedNumber
            {
                get { return SubStreetInfoMatched != null ? SubStreetInfoMatched.StreetNumberAsInt : -1; }
            }

            /// <summary>
            /// Processed street number, used in subtries, location trees and verification; it is
            /// also -1 when nothing was matched.
            /// </summary>
            public int FinalSearchedNumber
            {
                get
                {
                    return SubStreetInfoMatched != null ? SubStreetInfoMatched.ProcessedStreetNumberAsInt : -1;
                }
            }
        }

        /// <summary>
        /// Search state that outlives a single operation: the node queue, the cost bound, and the
        /// sets that stop the same trie, location tree or candidate being handled twice. A progress
        /// built from another keeps a link to it, caps MaxOperationCost by the outer value, and
        /// passes assignments to MaxOperationCost on to the outer progress.
        /// </summary>
        internal class SearchProgress : ISearchProgress
        {
            /// <summary>
            /// Starts with DefaultMaxNodeCost as the bound. The handicap is added when reading
            /// MaxOperationCost and FrontierCost, not to node costs.
            /// </summary>
            public SearchProgress(int costHandicap)
            {
                CostHandicap = costHandicap;
                BaseMaxOperationCost = DefaultMaxNodeCost;
            }

            public SearchProgress(int costHandicap, int maxCost)
            {
                CostHandicap = costHandicap;
                BaseMaxOperationCost = maxCost;
            }

            /// <summary>
            /// Derives a progress for a nested search. Ignored suffix roots are translated through
            /// nodeIndexMappings, and an index without a mapping is kept: root 7 mapped to 2
            /// becomes 2, while an unmapped 9 stays 9. The queue and sets are not copied; they are
            /// created when Prepare is called.
            /// </summary>
            public SearchProgress(SearchProgress baseProgress, Dictionary<int, int> nodeIndexMappings)
            {
                CostHandicap = baseProgress.CostHandicap;
                BaseMaxOperationCost = baseProgress.BaseMaxOperationCost;

                IgnoredSuffixRoots = new Set<int>();
                foreach (var index in baseProgress.IgnoredSuffixRoots)
                {
                    var remappedIndex = nodeIndexMappings.ContainsKey(index) ? nodeIndexMappings[index] : index;
                    IgnoredSuffixRoots.Add(remappedIndex);
                }

                _outerProgress = baseProgress;
            }

            public bool HasStarted => _nodeQueue != null;

            internal int CostForLastCandidate { private get; set; }

            /// <summary>
            /// The maximum cost searched, including the cost handicap and bounded by any outer search progress.
            /// </summary>
            public int MaxOperationCost
            {
                // Example: base 1200, handicap 100 and an outer progress reporting 1250 give
                // min(1300, 1250) = 1250; without an outer progress the result is 1300. Setting
                // 1250 stores a base of 1150 and passes 1250 on to the outer progress.
                get
                {
                    return Math.Min(BaseMaxOperationCost + CostHandicap,
                        _outerProgress != null ? _outerProgress.MaxOperationCost : int.MaxValue);
                }

                set
                {
                    BaseMaxOperationCost = value - CostHandicap;
                    if (_outerProgress != null)
                        _outerProgress.MaxOperationCost = value;
                }
            }

            /// <summary>
            /// Bound without the handicap. Node costs, which also exclude the handicap, are
            /// compared against it directly. CheckCandidateVerificationDetails lowers it after a
            /// good result without touching any outer progress.
            /// </summary>
            public int BaseMaxOperationCost { get; set; }

            /// <summary>
            /// Must run before any collection accessor is used; the queue orders nodes by comparing
            /// their Cost. Calling it again replaces the queue and every set, discarding earlier
            /// state.
            /// </summary>
            public void Prepare()
            {
                _nodeQueue = new PriorityQueue<SearchNode>((nodeInQueue, newNode) =>
                    nodeInQueue.Cost.CompareTo(newNode.Cost));
                _reportedCandidates = new Dictionary<ulong, Set<string>>();
                _traversedTries = new Set<ulong>();
                _traversedLocationTrees = new Set<ulong>();
                _culledEndsOfPrimaryQuery = new Set<uint>();
                _rejectedCandidateCountsByPrimaryQueryEndIndex = new Dictionary<uint, uint>();
            }

            /// <summary>
            /// Query node indices where ignored suffixes start. A leaf reached at one goes straight
            /// to its location tree, and forced region validation is not attempted for nodes there.
            /// </summary>
            internal Set<int> IgnoredSuffixRoots = new Set<int>();
            /// <summary>
            /// Cross-street infos met by accepted label-match nodes, each listed once.
            /// FindCandidates asks each of them to search for street 1 candidates after draining
            /// the queue.
            /// </summary>
            internal List<AddressQueryGraph.CrossStreetInfo> AllCrossStreetInfos = new List<AddressQueryGraph.CrossStreetInfo>();
            internal int CostHandicap { get; private set; }

            private PriorityQueue<SearchNode> _nodeQueue;

            /// <summary>
            /// Each collection accessor checks that Reset has not been called; before Prepare it
            /// returns null.
            /// </summary>
            internal PriorityQueue<SearchNode> NodeQueue
            {
                get
                {
                    AssertState();
                    return _nodeQueue;
                }
            }

            /// <summary>
            /// Maps a key built from the end of primary query, the candidate offset and the
            /// lazy-loading flag to the primary query strings already reported under it.
            /// </summary>
            private Dictionary<ulong, Set<string>> _reportedCandidates;

            internal Dictionary<ulong, Set<string>> ReportedCandidates
            {
                get
                {
                    AssertState();
                    return _reportedCandidates;
                }
            }

            private Set<ulong> _traversedTries;

            internal Set<ulong> TraversedTries
            {
                get
                {
                    AssertState();
                    return _traversedTries;
                }
            }

            private Set<ulong> _traversedLocationTrees;

            internal Set<ulong> TraversedLocationTrees
            {
                get
                {
                    AssertState();
                    return _traversedLocationTrees;
                }
            }

            /// <summary>
            /// Query location keys whose nodes ProcessSearchNode drops; filled by
            /// CullNodesWithSamePrimaryQueryEndIndex.
            /// </summary>
            private Set<uint> _culledEndsOfPrimaryQuery;

            internal Set<uint> CulledEndsOfPrimaryQuery
            {
                get
                {
                    AssertState();
                    return _culledEndsOfPrimaryQuery;
                }
            }

            /// <summary>
            /// For each end-of-primary-query key, the number of candidates reported without
            /// verification; uint.MaxValue marks keys that need no more counting.
            /// </summary>
            private Dictionary<uint, uint> _rejectedCandidateCountsByPrimaryQueryEndIndex;

            internal Dictionary<uint, uint> RejectedCandidateCountsByPrimaryQueryEndIndex
            {
                get
                {
                    AssertState();
                    return _rejectedCandidateCountsByPrimaryQueryEndIndex;
                }
            }

            /// <summary>
            /// False before Prepare and while nodes remain; true only once the queue exists and is
            /// empty.
            /// </summary>
            internal bool Completed
            {
                get
                {
                    AssertState();
                    return HasStarted && (_nodeQueue.Count == 0);
                }
            }

            private void AssertState()
            {
                if (_hasReset)
                    throw new InvalidOperationException(
                        "LocationTrieSearchOperation.SearchProgress cannot be used after being reset.");
            }

            /// <summary>
            /// Only marks the progress and clears nothing. Afterwards the collection accessors and
            /// Completed throw InvalidOperationException, while HasStarted and FrontierCost still
            /// work.
            /// </summary>
            public void Reset()
            {
                _hasReset = true;
            }

            /// <summary>
            /// Cost of the node at the head of the queue plus the handicap. It is int.MaxValue when
            /// the queue is empty, so the bound checks in FindCandidates fail.
            /// </summary>
            public int FrontierCost => _nodeQueue.Count > 0 ? _nodeQueue.Peek().Cost + CostHandicap : int.MaxValue;

            private bool _hasReset;
            private SearchProgress _outerProgress;
        }

        /// <summary>
        /// Fuzzy error budget per token given to the query graph. CheckForLabelCompletion also
        /// checks it when absorbing label characters up to a space.
        /// </summary>
        public int MaxFuzzyLabelErrorPerToken;
        /// <summary>
        /// When true, verification rejects results above BaseMaxOperationCost and tightens that
        /// bound after each accepted result.
        /// </summary>
        public bool StopEarlyIfGoodMatchFound = true;
        /// <summary>
        /// When false, trie nodes are read without looking for avoidable traversal; nodes flagged
        /// AvoidLeavesWithSkipCost are read without it either way.
        /// </summary>
        public bool AllowLeavesWithSkipCosts = true;

        public AddressFormatFlags AddressFormatFlags = AddressFormatFlags.StreetNumFirst;

        public AllowedComponentChanges ComponentBoundaries;
        /// <summary>
        /// Lets nodes request lazily loaded substitutes and take neighbouring-region branches.
        /// Cross-street searches get this regardless, through CanSearchNeighbours.
        /// </summary>
        public bool CanPerformNeighbourSearch;

        public PrefixAllowance PrimaryQueryPrefixAllowed;
        /// <summary>
        /// Lets the primary trie consume street number and unit tokens as substitutes, and advance
        /// through trailing empty nodes with sub-street info after a label completes.
        /// </summary>
        public bool AllowSubStreetInfoInPrimaryQuery;
        /// <summary>
        /// Adds the Skip substitute type to label advances in both the primary trie and subtries.
        /// </summary>
        public bool AllowSkipNodesDuringTrieTraversal;

        public NumberFilterType NumberRangeFilterType;
        /// <summary>
        /// Top of the scale for PreferHighest; a range whose high end reaches it costs nothing.
        /// </summary>
        public ushort MaxNumberRangeValue = ushort.MaxValue;

        /// <summary>
        /// When set, a trie or location tree edge whose location hashes all fall outside this box
        /// costs Disallowed.
        /// </summary>
        public BoundingBox BoundingBoxFilter;

        /// <summary>
        /// Scales CostPerLog2DistanceIncrement before truncation to int, so 1.5 gives 30 per step
        /// and 0.99 gives 19.
        /// </summary>
        public double DistanceCostMultiplier = 1.0;

        /// <summary>
        /// Enables the limit in ShouldSkipTrieLeafReference on skip-cost leaves in crowded trie
        /// nodes.
        /// </summary>
        public bool ApplyFuzzyTrieLeafCountLimit;
        /// <summary>
        /// All costs share one unit: at 250 per fuzzy error, four errors (1000) nearly fill the
        /// default bound of 1200. Disallowed is one more than HighMaxNodeCost, so a node carrying
        /// it fails the bound check whenever the bound is at or below 1800.
        /// </summary>
        internal const int DefaultMaxNodeCost = 1200;
        internal const int HighMaxNodeCost = 1800;
        private const int Disallowed = 1801;
        private const int CostForSkippingNonSuffixWord = 150;
        private const int CostForOutOfRangeNumber = 320;
        private const int MaxCostForSmallNumberRangeMaximum = 100;
        private const int CostPerLog2DistanceIncrement = 20;
        internal const int CostForIncorrectLabel = 250;
        internal const int CostForNeighbouringRegion = 200;
        internal const int CostForOptionalToken = 150;
        internal const int CostForApproximateSubstitute = 180;
        internal const int CostForDuplicateSubstitute = 300;
        internal const int CostForSkippingToken = 340;
        internal const int ErrorSizeSingleSkip = 2;
        internal const int ErrorSizeDoubleSkip = 3;

        internal const int CostForPrefix = 1;
        private const int CostForEachTrieCharacterAfterLabelMatchAtEndOfQuery = 1;
        private const int CostForTraversingTrieWithTokenChangeAfterLabelMatchBeforeEndOfQuery = 150;
        private const int CostForEachAdditionalSkippedSuffixWord = 150;
        /// <summary>
        /// Equals Disallowed, so a primary label continuing a word right where the query ended is
        /// effectively barred unless it is a lone suffix.
        /// </summary>
        private const int CostForTraversingTrieWithoutTokenChangeAfterLabelMatchBeforeEndOfQuery = 1801;
        private const int CostForEachLabelLengthMultipleAfterLabelMatch = 50;
        /// <summary>
        /// Caps depthBeyondQuery plus the label length for paid post-query traversal; a longer
        /// total costs Disallowed.
        /// </summary>
        private const int MaxLengthOfPostQueryLabelBeforeEndOfQuery = 7;
        private const int MinimumQueryDepthToTraverseTrieAfterLabelMatch = 1;

        private const int MinimumCrossStreetQueryDepthToTraverseTrieAfterLabelMatch = 3;
        private const int MinimumPrimaryQueryLengthForRestrictedLabelMatch = 4;

        private const int CostForTraversingSubtrieLeavesWithIncompleteQueryLabel = 150;
        private const int MinimumFuzzyPrimaryQueryLengthToTraverseLeavesWithSkipCost = 6;

        private const int CostForMinorPostCodeError = 250;
        private const int CostForLargePostCodeError = 300;
        private const int CostForInvalidPostCode = 350;
        private const int CostForPrimaryTrieLabelStartingWithNumber = 200;
        internal const int CostThresholdAboveGoodQualityMatch = 190;

        private const int MinCostThresholdAboveWorstCrossStreetInnerMatch = 50;
        private const int RegionTreeSkipCost = 20;
        /// <summary>
        /// After this many unverified candidates at one end of primary query,
        /// TryForcedRegionValidationIfApplicable forces region validation there.
        /// </summary>
        private const int RejectedCandidateCountToForceRegionCheck = 25;
        private const int MaxTrieLeavesToExploreLeavesWithSkipCost = 125;
        private readonly LocationTrieReader _reader;
        private readonly AddressQueryGraph _query;
        /// <summary>
        /// LocationHash.Empty when no hint was given, which turns distance costs off in
        /// GetLocationCost.
        /// </summary>
        private readonly LocationHash _locationHint;
        private readonly RequestContext.Token _cancelToken;
        private readonly AddressQueryGraph.SubstituteType _trieType;
        private readonly AddressQueryGraph.SubstituteType _subtrieType;
        private readonly CrossStreetState _outerCrossStreetState;
        /// <summary>
        /// Set when the candidate callback asks to stop. It ends the loop in FindCandidates and
        /// skips the cross-street pass; each Search call clears it.
        /// </summary>
        private bool _stopping;

        private SearchProgress _searchProgress;

        internal CandidateFunction CandidateFunc { get; set; }

        internal GeometryFunc CandidateGeometryFunc { get; set; }

        internal bool SupportsNameComponents => _reader.Flags.HasNameComponentInformation;

        internal int CostHandicap => _searchProgress.CostHandicap;

        /// <summary>
        /// Delegates to the list constructor with the query graph's StartIndex as the only start
        /// index.
        /// </summary>
        public LocationTrieSearchOperation(Stream stream, AddressQueryGraph query,
            SearchProgress searchProgress, LatLon locationHint, RequestContext.Token cancelToken,
            AddressQueryGraph.SubstituteType trieType, AddressQueryGraph.SubstituteType subtrieType,
            List<string> ignoredSuffixes, AddressQueryGraph.Index startIndex, CandidateFunction candidateFunc)
            : this(stream, query, searchProgress, locationHint, cancelToken, trieType, subtrieType, ignoredSuffixes,
                new List<AddressQueryGraph.Index> { query.StartIndex }, candidateFunc)
        {
        }

        /// <summary>
        /// The hint becomes LocationHash.Empty when it equals LatLon.Empty. Only a progress that
        /// has not started is prepared and seeded with root nodes. A started progress keeps its
        /// queue, so this operation resumes where an earlier operation over the same progress
        /// stopped.
        /// </summary>
        public LocationTrieSearchOperation(Stream stream, AddressQueryGraph query, SearchProgress searchProgress,
            LatLon locationHint, RequestContext.Token cancelToken,
            AddressQueryGraph.SubstituteType trieType, AddressQueryGraph.SubstituteType subtrieType,
            List<string> ignoredSuffixes, List<AddressQueryGraph.Index> startIndices, CandidateFunction candidateFunc)
        {
            _reader = new LocationTrieReader(stream);
            _query = query;
            _locationHint = locationHint == LatLon.Empty ? LocationHash.Empty : new LocationHash(locationHint);
            _cancelToken = cancelToken;
            _trieType = trieType;
            _subtrieType = subtrieType;
            CandidateFunc = candidateFunc;

            _searchProgress = searchProgress;
            if (!_searchProgress.HasStarted)
            {
                _searchProgress.Prepare();
                PrepareSearch(ignoredSuffixes);
                QueueRootNode(startIndices);
            }
        }

        /// <summary>
        /// Builds an operation over another query graph with its own CrossStreetState. It shares
        /// the outer reader, hint, token, trie types and callbacks and copies the outer options.
        /// Its progress derives from the outer one and is prepared at once; ignored suffixes come
        /// only from the remapped outer roots. AllowSkipNodesDuringTrieTraversal is not copied and
        /// stays false. Without queueRootNode the queue starts empty, and nodes arrive through
        /// QueueNode.
        /// </summary>
        public LocationTrieSearchOperation(LocationTrieSearchOperation outerOp, AddressQueryGraph query,
            Dictionary<int, int> nodeIndexMappings, CrossStreetState outerCrossStreetState,
            bool allowSubStreetInfo, bool queueRootNode)
        {
            _reader = outerOp._reader;
            _query = query;
            _locationHint = outerOp._locationHint;
            _cancelToken = outerOp._cancelToken;
            _trieType = outerOp._trieType;
            _subtrieType = outerOp._subtrieType;
            CandidateFunc = outerOp.CandidateFunc;
            CandidateGeometryFunc = outerOp.CandidateGeometryFunc;
            _searchProgress = new SearchProgress(outerOp._searchProgress, nodeIndexMappings);

            _outerCrossStreetState = outerCrossStreetState;
            AllowSubStreetInfoInPrimaryQuery = allowSubStreetInfo;
            MaxFuzzyLabelErrorPerToken = outerOp.MaxFuzzyLabelErrorPerToken;
            StopEarlyIfGoodMatchFound = outerOp.StopEarlyIfGoodMatchFound;
            AddressFormatFlags = outerOp.AddressFormatFlags;
            ComponentBoundaries = outerOp.ComponentBoundaries;
            CanPerformNeighbourSearch = outerOp.CanPerformNeighbourSearch;
            PrimaryQueryPrefixAllowed = outerOp.PrimaryQueryPrefixAllowed;
            AllowLeavesWithSkipCosts = outerOp.AllowLeavesWithSkipCosts;
            NumberRangeFilterType = outerOp.NumberRangeFilterType;
            MaxNumberRangeValue = outerOp.MaxNumberRangeValue;
            BoundingBoxFilter = outerOp.BoundingBoxFilter;
            DistanceCostMultiplier = outerOp.DistanceCostMultiplier;
            ApplyFuzzyTrieLeafCountLimit = outerOp.ApplyFuzzyTrieLeafCountLimit;

            _searchProgress.Prepare();
            PrepareSearch(new List<string>());
            if (queueRootNode)
            {
                QueueRootNode(new List<AddressQueryGraph.Index> { query.StartIndex });
            }
        }

        private PriorityQueue<SearchNode> NodeQueue => _searchProgress.NodeQueue;

        internal List<AddressQueryGraph.CrossStreetInfo> AllCrossStreetInfos => _searchProgress.AllCrossStreetInfos;

        internal AddressQueryGraph QueryGraph => _query;

        /// <summary>
        /// Validates the query graph first, then turns each ignored suffix string into the query
        /// node indices where it starts.
        /// </summary>
        private void PrepareSearch(List<string> ignoredSuffixes)
        {
            _query.ValidateGraph();

            foreach (var ignoredSuffix in ignoredSuffixes)
            {
                _searchProgress.IgnoredSuffixRoots.AddRange(_query.FindSuffixRoots(ignoredSuffix));
            }
        }

        /// <summary>
        /// Seeds one root node per start index whose query node has no restrictions or shares a
        /// type with the initial allowed types; other start indices are dropped. For a Street trie
        /// with sub-street info allowed, those types are Street, Unit, StreetNumber and
        /// CrossStreet.
        /// </summary>
        private void QueueRootNode(List<AddressQueryGraph.Index> startIndices)
        {
            var rootNodeOffset = _reader.RootNodeOffset;

            foreach (var startIndex in startIndices)
            {
                var queryNode = _query.Nodes[startIndex.NodeIndex];
                var allowedSubstitutes = GetInitialAllowedSubstituteTypes(_trieType);
                if (queryNode.SubstituteType == AddressQueryGraph.SubstituteType.NoRestrictions ||
                    (allowedSubstitutes & queryNode.SubstituteType) != 0)
                {
                    NodeQueue.Enqueue(new SearchNode
                    {
                        NodeOffset = rootNodeOffset,
                        QueryIndex = startIndex,
                        SearchStage = SearchStage.TrieLabelTraversal,
                        EndOfPrimaryQueryIndex = _query.StartIndex
                    });
                }
            }
        }

        /// <summary>
        /// Lets callers outside this class add nodes to this operation's queue.
        /// </summary>
        internal void QueueNode(SearchNode node)
        {
            NodeQueue.Enqueue(node);
        }

        /// <summary>
        /// Searches up to the full bound, handicap included.
        /// </summary>
        public bool Search()
        {
            return Search(_searchProgress.MaxOperationCost);
        }

        /// <summary>
        /// Returns true when work remains below the bound, so a caller can search in steps. For
        /// example, a first call with 600 leaves nodes above 600 queued, and a later call can use
        /// the full bound.
        /// </summary>
        public bool Search(int maxCost)
        {
            _stopping = false;
            return FindCandidates(maxCost);
        }

        /// <summary>
        /// Processes nodes until the queue empties, the callback stops, the token is cancelled, or
        /// the head exceeds either maxCost or the full bound. Cross-street infos then get their
        /// street 1 search with the smaller of the two bounds. A head exactly at the full bound is
        /// still processed, but only a head strictly below it makes the result true.
        /// </summary>
        private bool FindCandidates(int maxCost)
        {
            while (NodeQueue.Count > 0 && !_stopping && !_cancelToken.Cancelled &&
                _searchProgress.FrontierCost <= maxCost &&
                _searchProgress.FrontierCost <= _searchProgress.MaxOperationCost)
            {
                var node = NodeQueue.Dequeue();
                ProcessSearchNode(NodeQueue, node);
            }

            var didCheckCrossStreets = false;
            if (!_cancelToken.Cancelled && !_stopping)
            {
                foreach (var crossStreetInfo in _searchProgress.AllCrossStreetInfos)
                {
                    didCheckCrossStreets |= crossStreetInfo.SearchForStreet1Candidates(
                        Math.Min(maxCost, _searchProgress.MaxOperationCost));
                }
            }

            return ((NodeQueue.Count > 0 && _searchProgress.FrontierCost < _searchProgress.MaxOperationCost) ||
                didCheckCrossStreets) && !_cancelToken.Cancelled;
        }

        /// <summary>
        /// Drops nodes whose cross-street info can no longer produce candidates or has too many
        /// street 2 candidates, and nodes whose end of primary query has been culled.
        /// </summary>
        private void ProcessSearchNode(PriorityQueue<SearchNode> nodeQueue, SearchNode node)
        {
            if (node.CrossStreetInfoMatched != null &&
                (node.CrossStreetInfoMatched.CandidatesImpossible ||
                    node.CrossStreetInfoMatched.Street2CandidateLimitExceeded))
            {
                return;
            }

            // The cull key pairs the end node index with the position inside that node.
            if (node.EndOfPrimaryQueryIndex.CharacterIndex > 0 &&
                _searchProgress.CulledEndsOfPrimaryQuery.Contains(MakeQueryLocationKey(ref node.EndOfPrimaryQueryIndex)))
            {
                return;
            }

            // The Region stages reuse the primary methods with isSubtree true, which changes the
            // substitute types, cost rules and dedup.
            switch (node.SearchStage)
            {
                case SearchStage.TrieLabelTraversal:
                    SearchTrieByLabel(nodeQueue, node, false);
                    break;
                case SearchStage.TriePostLabelTraversal:
                    TraverseTrieAfterLabelMatch(nodeQueue, node, false);
                    break;
                case SearchStage.LocationTreeTraversal:
                    TraverseLocationTree(nodeQueue, node);
                    break;
                case SearchStage.RegionTrieLabelTraversal:
                case SearchStage.RegionTrieLabelAndLeafTraversal:
                    SearchTrieByLabel(nodeQueue, node, true);
                    break;
                case SearchStage.RegionTriePostLabelTraversal:
                    TraverseTrieAfterLabelMatch(nodeQueue, node, true);
                    break;
                case SearchStage.ReportCandidate:
                    bool dummy;
                    ReportCandidate(node.NodeOffset, nodeQueue, node, CanPerformNeighbourSearch, out dummy);
                    break;
            }
        }

        /// <summary>
        /// Extends a node by every child label of its trie node. The query graph is advanced
        /// through each label, possibly several ways through fuzzy, substitute or prefix matches.
        /// Each result may produce label-complete nodes for post-label traversal and a progress
        /// node that keeps matching. Subtries are deduplicated with HasBeenTraversed, and primary
        /// nodes are grouped by fuzzy cost in ProcessNewNodes. A childless trie node with the query
        /// mid-token first tries to finish the token through trailing skips.
        /// </summary>
        private void SearchTrieByLabel(PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool isSubtree)
        {
            if (isSubtree && HasBeenTraversed(node, _searchProgress.TraversedTries))
            {
                return;
            }

            var forceReadFullLabels = node.SearchStage == SearchStage.RegionTrieLabelAndLeafTraversal;
            var lookForAvoidableTraversal = !node.AvoidLeavesWithSkipCost && AllowLeavesWithSkipCosts;
            var trieNode = _reader.ReadTrieNode(node.NodeOffset, true, forceReadFullLabels, lookForAvoidableTraversal);
            
            var labelCompleteNodes = new List<SearchNode>();
            var labelIncompleteNodes = new List<SearchNode>();

            var primarySubstituteType = GetPrimarySubstituteType(isSubtree);
            var allowedSubstituteTypes = GetAllowedSubstituteTypes(node, isSubtree, primarySubstituteType);

            if (trieNode.ChildNodeCount == 0 && !node.QueryIndex.IsEndOfToken)
            {
                var trailingSkips = TryAdvanceToTokenCompletion(node, isSubtree, allowedSubstituteTypes,
                    primarySubstituteType);
                labelCompleteNodes.AddRange(trailingSkips);
            }

            foreach (var reference in trieNode.TrieNodeReferences)
            {
                var advancedIndices = GetAdvanceResults(node, reference.Label, primarySubstituteType,
                    allowedSubstituteTypes);
                foreach (var advancedIndex in advancedIndices)
                {
                    var newIndex = advancedIndex.Index;
                    // For a prefix match the label splits where the query ran out: label "main st"
                    // with UnconsumedLength 3 gives labelMatched "main" and unconsumedLabel " st",
                    // which is then priced as traversal beyond the query.
                    var labelMatched = advancedIndex.WasPrefixMatch
                        ? reference.Label.Substring(0, reference.Label.Length - advancedIndex.UnconsumedLength)
                        : reference.Label;
                    var unconsumedLabel = advancedIndex.WasPrefixMatch
                        ? reference.Label.Substring(reference.Label.Length - advancedIndex.UnconsumedLength)
                        : string.Empty;

                    var locationCost = GetLocationCost(reference.LocationHashes);
                    // Label matching uses the raw street number; the processed number is only used
                    // in subtries, location trees and verification.
                    var numFilter = advancedIndex.SubStreetInfoMatched != null
                        ? advancedIndex.SubStreetInfoMatched.StreetNumberAsInt
                        : -1;
                    var numberCost = GetNumCost(reference.LowNum, reference.HighNum, numFilter);

                    // Query characters consumed by this label; added to the node's depth for cost
                    // ratios and completion rules.
                    var depthIncrease = (newIndex.CharacterIndex - node.QueryIndex.CharacterIndex);
                    var freePostQueryTraversal = true;

                    var preliminaryLabelCost = node.LabelCost;
                    // Applies only at the first label of the primary trie, adding
                    // CostForPrimaryTrieLabelStartingWithNumber (200).
                    if (!isSubtree && node.DepthWithinSearchStage == 0)
                    {
                        // Apply substitution cost for tries of digits and 
                        // skipping over substitutions of digits as they are more easily accidental.
                        if (IsDigitOnOriginalPath(reference, ref newIndex) ||
                            IsSubstituteForDigit(ref node.QueryIndex, ref newIndex))
                        {
                            preliminaryLabelCost += CostForPrimaryTrieLabelStartingWithNumber;
                        }
                    }

                    // A cheap prefix cost is possible only when neither the advance nor the node
                    // forbids post-label matching and the query has effectively ended here.
                    var couldBeValidLabelCompletion = !advancedIndex.ProhibitPostLabelMatch &&
                        !node.ProhibitPostLabelMatch && _query.IsEffectiveEndOfQuery(ref newIndex);
                    var labelCost = preliminaryLabelCost +
                        GetLabelCostForTrieTraversalBeyondQuery(unconsumedLabel, reference.NameComponents,
                            node.CurrentNameComponent,
                            0, node.DepthWithinSearchStage + depthIncrease,
                            couldBeValidLabelCompletion, isSubtree, ref freePostQueryTraversal);
                    var fuzzyCost = node.FuzzyCost + GetFuzzyCost(advancedIndex);
                    // Only primary-trie matches add to the edit distance; subtrie errors still add
                    // fuzzy cost.
                    var queryEditDistance = node.PrimaryQueryEditDistance +
                        (isSubtree ? 0 : advancedIndex.ErrorCounts.FuzzyErrors);
                    var substituteCost = node.SubstituteCost + advancedIndex.ErrorCounts.NonFuzzyErrorCost;

                    var errorCount = node.ErrorCounts;
                    errorCount = errorCount.AddErrorCounts(advancedIndex.ErrorCounts);

                    bool labelCouldBeComplete;
                    labelCompleteNodes.AddRange(CheckForLabelCompletion(ref newIndex, node, advancedIndex,
                        reference.NodeOffset, isSubtree,
                        depthIncrease, labelMatched, unconsumedLabel, queryEditDistance, primarySubstituteType,
                        labelCost, preliminaryLabelCost, fuzzyCost, substituteCost,
                        errorCount, locationCost, numberCost, reference.NameComponents,
                        freePostQueryTraversal, out labelCouldBeComplete));

                    // Tokens can be matched partially by scoring a substitute match 
                    // but we don't want to complete the label and get more skips in the 
                    // same token or switch off it for trailing extension in that circumstance
                    var isAlsoPartialTokenLabelMatch =
                        !newIndex.IsEndOfComponent || advancedIndex.FuzzyMatchState.CouldAcceptAdditionalString1Characters &&
                            advancedIndex.FuzzyMatchState.BestDistanceForPrefixOfString1 > 0;

                    // In the expression above, && binds tighter than ||, so a match is partial
                    // when the index is mid-component, or when the fuzzy state could take more
                    // characters and its prefix distance is above zero. A progress node is then
                    // made only if the whole label was consumed and the advance allows further
                    // label traversal.
                    if (isAlsoPartialTokenLabelMatch &&
                        advancedIndex.WasPrefixMatch == false && !advancedIndex.DisallowSubsequentLabelTraversal)
                    {
                        var newSearchNode = NewSearchNodeForTrieLabelProgress(node, isSubtree, labelMatched,
                            advancedIndex, depthIncrease, reference.NodeOffset, labelCost, fuzzyCost, queryEditDistance,
                            errorCount, substituteCost, locationCost, numberCost, labelCouldBeComplete,
                            advancedIndex.FuzzyMatchState, reference.NameComponents);

                        if (newSearchNode != null)
                            labelIncompleteNodes.Add(newSearchNode);
                    }
                }
            }

            ProcessNewNodes(nodeQueue, node, isSubtree, labelCompleteNodes, labelIncompleteNodes);

            // Only the RegionTrieLabelAndLeafTraversal stage, given to subtree labels that could
            // not complete, also expands this node's leaves.
            if (forceReadFullLabels)
                ProcessLeaves(nodeQueue, node, trieNode, isSubtree);
        }

        /// <summary>
        /// True when the label starts with a digit and the query node reached is on the original
        /// path; Label[0] requires a non-empty label.
        /// </summary>
        private bool IsDigitOnOriginalPath(LocationTrieReader.TrieNodeReference reference, ref AddressQueryGraph.Index newIndex)
        {
            return char.IsDigit(reference.Label[0]) && _query.Nodes[newIndex.NodeIndex].IsOriginalPath;
        }

        /// <summary>
        /// Detects a substitute node that stands in for original query text starting with a digit.
        /// From the new node it climbs through each first parent until it reaches an original-path
        /// transition. It then follows original children with empty query text and checks the first
        /// character of the child it lands on. It applies only when the parent index sits at the
        /// end of an original-path node and the new node is off that path.
        /// </summary>
        private bool IsSubstituteForDigit(ref AddressQueryGraph.Index parentIndex, ref AddressQueryGraph.Index newIndex)
        {
            if (parentIndex.IsEndOfNode && _query.Nodes[parentIndex.NodeIndex].IsOriginalPath
                && !_query.Nodes[newIndex.NodeIndex].IsOriginalPath)
            {
                var nodeTransition = _query.Nodes[newIndex.NodeIndex].ParentNodeInfo;
                while (nodeTransition != null && !nodeTransition.IsOriginalPath)
                {
                    nodeTransition = nodeTransition.ParentNodes[0].ParentNodeInfo;
                }

                while (nodeTransition != null && nodeTransition.OriginalChild != null &&
                    nodeTransition.OriginalChild.Query.Length == 0)
                {
                    nodeTransition = nodeTransition.OriginalChild.ChildNodeInfo;
                }

                if (nodeTransition != null && nodeTransition.OriginalChild != null
                    && char.IsDigit(nodeTransition.OriginalChild.Query[0]))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Expands leaves of a subtree label node that could not complete, each charged 150 extra
        /// label cost. Inside a post code node, the charge drops once the index reaches the matched
        /// short post code's length: index 3 with a 3-character short code costs nothing extra.
        /// </summary>
        private void ProcessLeaves(PriorityQueue<SearchNode> nodeQueue, SearchNode node, LocationTrieReader.TrieNode trieNode, bool isSubtree)
        {
            foreach (var leafReference in trieNode.TrieLeafReferences)
            {
                if (!ShouldSkipTrieLeafReference(leafReference, trieNode))
                {
                    var extraLabelCost = CostForTraversingSubtrieLeavesWithIncompleteQueryLabel;

                    // Once the short post code has been fully matched, no extra label cost applies.
                    var queryNode = _query.Nodes[node.QueryIndex.NodeIndex];
                    var postCodeData = queryNode.ExtraData as TokenizedQuery.PostCodeData;
                    if (postCodeData != null && node.QueryIndex.IndexWithinNode >= postCodeData.MatchedShortPostCode.Length)
                    {
                        extraLabelCost = 0;
                    }

                    ProcessTrieLeaf(nodeQueue, node, node.QueryIndex, leafReference, isSubtree, extraLabelCost);
                }
            }
        }

        private AddressQueryGraph.SubstituteType GetPrimarySubstituteType(bool isSubtree)
        {
            return isSubtree ? _subtrieType : _trieType;
        }

        /// <summary>
        /// Used only for root nodes. Unlike GetAllowedSubstituteTypes, it adds CrossStreet to a
        /// Street trie unconditionally and StreetNumber whenever sub-street info is allowed.
        /// </summary>
        private AddressQueryGraph.SubstituteType GetInitialAllowedSubstituteTypes(
            AddressQueryGraph.SubstituteType primarySubstituteType)
        {
            var substituteTypes = primarySubstituteType;
            if (primarySubstituteType == AddressQueryGraph.SubstituteType.Street)
            {
                if (AllowSubStreetInfoInPrimaryQuery)
                {
                    substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.Unit |
                        AddressQueryGraph.SubstituteType.StreetNumber;
                }

                substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.CrossStreet;
            }

            return substituteTypes;
        }

        /// <summary>
        /// In the primary trie, StreetNumber stays allowed only until a street number has been
        /// matched, Unit whenever sub-street info is allowed, and CrossStreet only for a Street
        /// trie outside a nested cross-street search and before any number; neighbour substitutes
        /// are removed. In a subtrie, neighbour substitutes are added at its first label when the
        /// subtrie type includes them and the primary match is more than a bare number. Skip is
        /// added in both when enabled.
        /// </summary>
        private AddressQueryGraph.SubstituteType GetAllowedSubstituteTypes(SearchNode node, bool isSubtree,
            AddressQueryGraph.SubstituteType primarySubstituteType)
        {
            var substituteTypes = primarySubstituteType;

            if (!isSubtree)
            {
                if (AllowSubStreetInfoInPrimaryQuery)
                {
                    if (node.SubStreetInfoMatched == null || node.SubStreetInfoMatched.StreetNumber == null)
                    {
                        substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.StreetNumber;
                    }

                    substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.Unit;
                }

                if (primarySubstituteType == AddressQueryGraph.SubstituteType.Street && _outerCrossStreetState == null
                    && node.PreliminarySearchedNumber == -1)
                {
                    substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.CrossStreet;
                }

                // Don't apply neighbour substitutions to this trie.
                substituteTypes &= ~AddressQueryGraph.SubstituteType.NeighbouringRegionContainer;
            }

            if (isSubtree && node.DepthWithinSearchStage == 0 && (_subtrieType & AddressQueryGraph.SubstituteType.NeighbouringRegionContainer) > 0 &&
                ShouldCheckForNeighboursForPrimaryQueryMatch(node.PrimaryQueryMatched))
            {
                substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.NeighbouringRegionContainer;
            }

            if (AllowSkipNodesDuringTrieTraversal)
            {
                substituteTypes = substituteTypes | AddressQueryGraph.SubstituteType.Skip;
            }

            return substituteTypes;
        }

        /// <summary>
        /// Runs when a trie node has no children but the query is mid-token. The query graph
        /// advances to the end of the token, and each result is checked for completion as an empty
        /// label at the same trie offset, keeping the node's label, location and number costs.
        /// </summary>
        private List<SearchNode> TryAdvanceToTokenCompletion(SearchNode node, bool isSubtree,
            AddressQueryGraph.SubstituteType allowedSubstituteTypes,
            AddressQueryGraph.SubstituteType primarySubstituteType)
        {
            var results = _query.TryAdvanceToEndOfToken(node.QueryIndex, node.FuzzyMatchState,
                node.ErrorCounts,
                allowedSubstituteTypes, node.SubStreetInfoMatched,
                node.CrossStreetInfoMatched, node.LimitSubsequentTraversalInTokenToOriginalPath);

            var searchNodes = new List<SearchNode>();
            foreach (var advanceResult in results)
            {
                var depthIncrease = (advanceResult.Index.CharacterIndex - node.QueryIndex.CharacterIndex);
                var queryEditDistance = node.PrimaryQueryEditDistance +
                    (isSubtree ? 0 : advanceResult.ErrorCounts.FuzzyErrors);
                var fuzzyCost = node.FuzzyCost + GetFuzzyCost(advanceResult);
                var substituteCost = node.SubstituteCost + advanceResult.ErrorCounts.NonFuzzyErrorCost;

                var errorCount = node.ErrorCounts;
                errorCount = errorCount.AddErrorCounts(advanceResult.ErrorCounts);

                bool labelCouldBeComplete;
                searchNodes.AddRange(CheckForLabelCompletion(ref advanceResult.Index, node, advanceResult,
                    node.NodeOffset, isSubtree,
                    depthIncrease, string.Empty, string.Empty, queryEditDistance, primarySubstituteType,
                    node.LabelCost, node.LabelCost, fuzzyCost, substituteCost,
                    errorCount, node.LocationCost, node.NumberCost,
                    LocationTrieReader.NameComponent.All, false, out labelCouldBeComplete));
            }

            return searchNodes;
        }

        /// <summary>
        /// Decides whether the query position reached after a label lets the label end there; if
        /// so, it builds post-label nodes through NewSearchNodesForTrieLabelCompletion, and
        /// otherwise returns an empty list. labelCouldBeComplete is passed back so the caller can
        /// choose the stage of its progress node.
        /// </summary>
        private List<SearchNode> CheckForLabelCompletion(ref AddressQueryGraph.Index newIndex,
            SearchNode parentNode, AddressQueryGraph.AdvanceResult advancedIndex, uint newNodeOffset, bool isSubtree,
            int depthIncrease,
            string labelMatched, string unconsumedLabel, int editDistance,
            AddressQueryGraph.SubstituteType primarySubstituteType, int labelCost, int baseLabelCost,
            int fuzzyCost, int substituteCost,
            AddressQueryGraph.ErrorCounts errorCount,
            int locationCost, int numCost,
            LocationTrieReader.NameComponent nameComponents, bool freePostQueryLabelTraversal,
            out bool labelCouldBeComplete)
        {
            var fuzzyMatchState = advancedIndex.FuzzyMatchState;
            var unconsumedLength = advancedIndex.UnconsumedLength;

            if (labelCost >= Disallowed && unconsumedLabel.Length > 0 &&
                fuzzyMatchState.MinMatchedStringLength >= 3)
            {
                // Handle the case where fuzzy matching past a space turns out to be closer using less of the trie.
                // For example "123 N ad" gets fuzzy matched with the trie path "123 North Ada Dr"
                // when it would be better off with the complete path to 123 North Adams Rd.
                //
                // The problem is that linking two labels with a space works out worse than the error of
                // matching of the two substrings separately.
                // We allow the fuzzy matching to anchor at each label separately
                // to see if they give better results individually than going through the space.

                var firstSpaceIndex = unconsumedLabel.IndexOf(' ');
                // Without a space, the whole remainder is the word to absorb; a remainder starting
                // with a space gives 0, and nothing is changed.
                if (firstSpaceIndex < 0)
                    firstSpaceIndex = unconsumedLabel.Length;
                
                if (firstSpaceIndex > 0)
                {
                    // Example: unconsumed label "ms Rd", prefix distance 1 and
                    // MaxFuzzyLabelErrorPerToken 3 give 1 + 2 = 3. "ms" is then absorbed as two
                    // fuzzy errors (500 more fuzzy cost), the edit distance grows by 2 and
                    // UnconsumedLength falls by 2. Only " Rd" is priced as label beyond the query.
                    var totalDistance = fuzzyMatchState.BestDistanceForPrefixOfString1 + firstSpaceIndex;
                    if (totalDistance <= MaxFuzzyLabelErrorPerToken)
                    {
                        var trailingPartOfLabel = unconsumedLabel.Substring(firstSpaceIndex);
                        labelCost = baseLabelCost + GetLabelCostForTrieTraversalBeyondQuery(trailingPartOfLabel,
                            nameComponents, parentNode.CurrentNameComponent, 0,
                            parentNode.DepthWithinSearchStage + depthIncrease,
                            newIndex.IsEndOfQuery, isSubtree, ref freePostQueryLabelTraversal);
                        fuzzyCost = parentNode.FuzzyCost + GetFuzzyCost(advancedIndex)
                            + GetFuzzyCost(firstSpaceIndex);
                        labelMatched = labelMatched + unconsumedLabel.Substring(0, firstSpaceIndex);
                        editDistance = editDistance + firstSpaceIndex;
                        unconsumedLength -= firstSpaceIndex;
                    }
                }
            }

            // The mask is the primary type's value times 1024, ORed with bit 9; a primary value of
            // 1 gives 1024 | 512 = 1536. The query node counts as having a different substitute
            // type when it shares no bit with this mask.
            var substituteTypeMask = (AddressQueryGraph.SubstituteType)((int)primarySubstituteType * (1 << 10) | 1 << 9);
            var endOfQueryHasDifferentSubstituteType =
                (_query.Nodes[newIndex.NodeIndex].SubstituteType & substituteTypeMask) == 0;
            labelCouldBeComplete = _query.IsEffectiveEndOfComponent(ref newIndex, isSubtree) ||
                _query.HasChildSubstreetInfo(newIndex);

            var tokenCouldBeCompleteDespiteChangeOfSubstitution = false;
            if (!labelCouldBeComplete)
            {
                // Without an explicit end, a label may still complete at a token end that passes
                // the mask test and was not reached by a substitute match, when the component
                // boundary option allows it here.
                if (ComponentBoundaries == AllowedComponentChanges.AllowImplicit || (isSubtree &&
                    ComponentBoundaries == AllowedComponentChanges.AllowImplicitInSubtree))
                {
                    labelCouldBeComplete = newIndex.IsEndOfToken && !endOfQueryHasDifferentSubstituteType &&
                        !advancedIndex.WasSubstituteMatch;

                    // Failing that, a primary-trie match on the original path may still complete
                    // across a substitute-type change if the primary text so far is at least 4
                    // characters: "main" qualifies, "mai" does not. Such nodes are barred below
                    // from traversing past the label and from skip-cost leaves.
                    if (labelCouldBeComplete == false && endOfQueryHasDifferentSubstituteType && !isSubtree
                        && _query.Nodes[newIndex.NodeIndex].IsOriginalPath
                        && parentNode.PrimaryQueryMatched.Length + labelMatched.Length >=
                        MinimumPrimaryQueryLengthForRestrictedLabelMatch)
                    {
                        tokenCouldBeCompleteDespiteChangeOfSubstitution = true;
                    }
                }
            }

            if (labelCouldBeComplete || tokenCouldBeCompleteDespiteChangeOfSubstitution)
            {
                // A positive prefix distance with fewer than 3 characters matched rejects
                // completion.
                var noAdditionalCharsAvailableInPrimaryQuery = fuzzyMatchState.BestDistanceForPrefixOfString1 > 0 &&
                    fuzzyMatchState.MinMatchedStringLength < 3;

                if (noAdditionalCharsAvailableInPrimaryQuery == false)
                {
                    // A multi-character post code error was already charged a flat
                    // CostForLargePostCodeError by GetFuzzyCost(AdvanceResult), so the prefix
                    // distance is not charged on top.
                    var updatedFuzzyCost = fuzzyCost + (advancedIndex.IsMultiCharacterPostCodeError ? 0 : GetFuzzyCost(fuzzyMatchState.BestDistanceForPrefixOfString1));
                    var updatedEditDistance = editDistance +
                        (isSubtree ? 0 : fuzzyMatchState.BestDistanceForPrefixOfString1);

                    // A trailing space goes back to the unconsumed label when the fuzzy match did
                    // not end on a space and left some unmatched suffix: "main " becomes "main",
                    // and UnconsumedLength grows by one.
                    if (labelMatched.EndsWith(" ", StringComparison.Ordinal) &&
                        fuzzyMatchState.BestDistance > 0 &&
                        !fuzzyMatchState.PartiallyProcessedString2Increment.EndsWith(" ", StringComparison.Ordinal) &&
                        fuzzyMatchState.MaxUnmatchedString1SuffixLength > 0)
                    {
                        labelMatched = labelMatched.Substring(0, labelMatched.Length - 1);
                        ++unconsumedLength;
                    }

                    var newNodes = NewSearchNodesForTrieLabelCompletion(parentNode, isSubtree, labelMatched,
                        advancedIndex, depthIncrease, newNodeOffset, labelCost, updatedFuzzyCost, updatedEditDistance,
                        errorCount, substituteCost, locationCost, numCost, nameComponents,
                        unconsumedLength, freePostQueryLabelTraversal);

                    if (tokenCouldBeCompleteDespiteChangeOfSubstitution)
                    {
                        foreach (var node in newNodes)
                        {
                            node.AvoidTrieTraversalPastLabel = true;
                            node.AvoidLeavesWithSkipCost = true;
                        }
                    }

                    return newNodes;
                }
            }

            return new List<SearchNode>();
        }

        /// <summary>
        /// Examples: "12" gives false, "12 main" and "main" give true, and null or empty gives
        /// false.
        /// </summary>
        internal static bool ShouldCheckForNeighboursForPrimaryQueryMatch(string primaryQueryMatched)
        {
            // Neighbours are only checked once the primary query match is more than a plain number.
            return !string.IsNullOrEmpty(primaryQueryMatched) && (primaryQueryMatched.IndexOf(" ", StringComparison.Ordinal) >= 0 ||!char.IsDigit(primaryQueryMatched[0]));
        }

        /// <summary>
        /// Advances the query through a whole trie label from the node's position. When the graph
        /// reports that the query needs a node transition and an end of primary query is set, nodes
        /// sharing that end are culled through CullNodesWithSamePrimaryQueryEndIndex.
        /// </summary>
        private List<AddressQueryGraph.AdvanceResult> GetAdvanceResults(SearchNode node, string fullLabel,
            AddressQueryGraph.SubstituteType primarySubstituteType, AddressQueryGraph.SubstituteType allowedSubstitutionTypes)
        {
            bool ignore1, queryRequiresNodeTransition;
            // Lazily loaded substitutes are requested only when neighbour search is on or a
            // cross-street search is running; IsAtStartOfLabel is true only at depth 0 of the
            // stage.
            var advanceFlags = new AddressQueryGraph.AdvanceFlags
            {
                MaxFuzzyCostPerToken = MaxFuzzyLabelErrorPerToken,
                AllowFreeInitialTokenChange = false,
                AddressFormatFlags = AddressFormatFlags,
                IsAtStartOfLabel = node.DepthWithinSearchStage == 0,
                AllowSubstituteLazyLoading = CanSearchNeighbours(node),
                InErrorTolerantPostCodePortion = node.InErrorTolerantPostCodePortion,
                LimitSubsequentTraversalInTokenToOriginalPath = node.LimitSubsequentTraversalInTokenToOriginalPath,
                ExploringPrefixSubstitute = node.InSubstituteTraversal
            };

            var advancedIndices = _query.TryAdvanceSearchWithMultiWordLabel(fullLabel, node.FuzzyMatchState, node.QueryIndex,
                node.DepthWithinSearchStage, primarySubstituteType, allowedSubstitutionTypes, advanceFlags,
                node.ComponentFlags, false, false, out ignore1, out queryRequiresNodeTransition,
                node.SubStreetInfoMatched, node.CrossStreetInfoMatched);

            if (queryRequiresNodeTransition && node.EndOfPrimaryQueryIndex.CharacterIndex > 0)
            {
                CullNodesWithSamePrimaryQueryEndIndex(node);
            }

            return advancedIndices;
        }

        /// <summary>
        /// Keeps matching inside the trie. The stage stays a label stage, and the parent's end of
        /// primary query and allowed components carry over. A subtree label that cannot complete
        /// gets RegionTrieLabelAndLeafTraversal, so its leaves are tried too.
        /// </summary>
        private SearchNode NewSearchNodeForTrieLabelProgress(SearchNode node, bool isSubtree, string labelMatched,
            AddressQueryGraph.AdvanceResult advancedIndex, int depthIncrease, uint newNodeOffset,
            int labelCost, int fuzzyCost, int primaryQueryEditDistance,
            AddressQueryGraph.ErrorCounts errorCount, int substituteCost, int locationCost, int numberCost,
            bool isAlsoPossibleLabelCompletion,
            StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, LocationTrieReader.NameComponent nameComponents)
        {
            var searchStage = isSubtree ? SearchStage.RegionTrieLabelTraversal : SearchStage.TrieLabelTraversal;
            if (isSubtree && !isAlsoPossibleLabelCompletion)
            {
                searchStage = SearchStage.RegionTrieLabelAndLeafTraversal;
            }

            var newNode = CreateNewSearchNodeForTrieLabelMatch(node, searchStage, newNodeOffset,
                depthIncrease, isSubtree, advancedIndex, ref advancedIndex.Index, ref node.EndOfPrimaryQueryIndex,
                labelCost, fuzzyCost, primaryQueryEditDistance, errorCount, substituteCost, locationCost,
                numberCost, fuzzyMatchState, labelMatched, node.AllowedNameComponents, nameComponents);
            return newNode;
        }

        /// <summary>
        /// Turns a completed label into post-label nodes, one per query position reached, and moves
        /// the end of primary query to where this match stopped.
        /// </summary>
        private List<SearchNode> NewSearchNodesForTrieLabelCompletion(SearchNode node, bool isSubtree,
            string labelMatched,
            AddressQueryGraph.AdvanceResult advancedIndex, int depthIncrease, uint newNodeOffset,
            int labelCost, int fuzzyCost, int primaryQueryEditDistance,
            AddressQueryGraph.ErrorCounts errorCount, int substituteCost, int locationCost, int numberCost,
            LocationTrieReader.NameComponent nameComponents,
            int unconsumedLength, bool freePostQueryLabelTraversal)
        {
            var lastPrimaryQueryIndex = node.EndOfPrimaryQueryIndex;
            var searchStage = isSubtree ? SearchStage.RegionTriePostLabelTraversal : SearchStage.TriePostLabelTraversal;

            var allowedComponents = LocationTrieReader.NameComponent.All;
            // Under SuffixOnly, a primary label that is neither All nor a suffix limits what may
            // follow to Suffix, plus TypeAfter when the label itself is not TypeAfter.
            if (!isSubtree && PrimaryQueryPrefixAllowed == PrefixAllowance.SuffixOnly &&
                nameComponents != LocationTrieReader.NameComponent.All &&
                (nameComponents & LocationTrieReader.NameComponent.Suffix) == 0)
            {
                allowedComponents = LocationTrieReader.NameComponent.Suffix;
                if ((nameComponents & LocationTrieReader.NameComponent.TypeAfter) == 0)
                    allowedComponents |= LocationTrieReader.NameComponent.TypeAfter;
            }

            List<AddressQueryGraph.AdvanceResult> advanceResults;

            // With sub-street info allowed, the query is also advanced through trailing empty
            // nodes that change token, with sub-street info substitutes; otherwise the single
            // advance result is copied.
            if (!isSubtree && AllowSubStreetInfoInPrimaryQuery)
            {
                advanceResults = _query.TryAdvanceTrailingEmptyNodesWithTokenChange(advancedIndex.Index,
                    _trieType, AddressQueryGraph.SubstituteType.SubStreetInfo, AddressFormatFlags,
                    advancedIndex.SubStreetInfoMatched, advancedIndex.CrossStreetInfoMatched);
            }
            else
            {
                advanceResults = new List<AddressQueryGraph.AdvanceResult> { new AddressQueryGraph.AdvanceResult(advancedIndex) };
            }

            var searchNodes = new List<SearchNode>();
            foreach (var result in advanceResults)
            {
                // Written onto each result object, so the new node takes this label's unconsumed
                // length and post-label prohibition.
                result.UnconsumedLength = unconsumedLength;
                result.ProhibitPostLabelMatch = advancedIndex.ProhibitPostLabelMatch;

                var newIndex = result.Index;

                if (!isSubtree)
                {
                    // The end of primary query moves through empty nodes when they are unique. If
                    // that stops mid-token, the raw index is used instead, provided it is at a
                    // token end; otherwise the result is dropped.
                    lastPrimaryQueryIndex = newIndex;
                    _query.AdvanceEmptyNodesIfUnique(ref lastPrimaryQueryIndex);

                    if (!lastPrimaryQueryIndex.IsEndOfToken)
                    {
                        if (newIndex.IsEndOfToken == false) // Don't append " 123" to "st".
                            continue;

                        lastPrimaryQueryIndex = newIndex;
                    }

                }

                // Blocks traversal past the label when no query character has been matched in this
                // stage and the component has not ended. It also blocks cross-street matches under
                // 3 characters: a cross street "ma" at depth 2 is blocked.
                var preventTrieLabelTraversalPastLabel = (node.DepthWithinSearchStage +
                    depthIncrease < MinimumQueryDepthToTraverseTrieAfterLabelMatch && !newIndex.IsEndOfComponent)
                    || (result.CrossStreetInfoMatched != null &&
                        node.DepthWithinSearchStage + depthIncrease < MinimumCrossStreetQueryDepthToTraverseTrieAfterLabelMatch);

                var newNode = CreateNewSearchNodeForTrieLabelMatch(node,
                    searchStage, newNodeOffset, depthIncrease, isSubtree,
                    result, ref newIndex, ref lastPrimaryQueryIndex,
                    labelCost, fuzzyCost, primaryQueryEditDistance, errorCount, substituteCost, locationCost, numberCost,
                    null, labelMatched, allowedComponents, nameComponents);
                if (newNode != null)
                {
                    newNode.AvoidTrieTraversalPastLabel = preventTrieLabelTraversalPastLabel;
                    newNode.FreePostQueryLabelTraversal = freePostQueryLabelTraversal;
                    newNode.InErrorTolerantPostCodePortion = false;
                    // Short fuzzy matches, under 6 characters with any edit distance (for example
                    // "mian" at distance 1), avoid leaves that carry a skip cost.
                    if (newNode.PrimaryQueryMatched.Length < MinimumFuzzyPrimaryQueryLengthToTraverseLeavesWithSkipCost && newNode.PrimaryQueryEditDistance > 0)
                    {
                        newNode.AvoidLeavesWithSkipCost = true;
                    }

                    newNode.InSubstituteTraversal = result.WasSubstituteMatch;
                    searchNodes.Add(newNode);
                }
            }

            return searchNodes;
        }

        /// <summary>
        /// Common builder for label-match nodes. The primary text grows only in the primary trie,
        /// and depth restarts at UnconsumedLength on a stage change. Error lists are copied before
        /// appending, since clones and siblings share them. Returns null when Cost exceeds
        /// BaseMaxOperationCost, and records any cross-street info met for the first time.
        /// </summary>
        private SearchNode CreateNewSearchNodeForTrieLabelMatch(SearchNode parentNode, SearchStage searchStage,
            uint newNodeOffset, int depthIncrease, bool isSubtree, AddressQueryGraph.AdvanceResult advancedIndex,
            ref AddressQueryGraph.Index newIndex, ref AddressQueryGraph.Index endOfPrimaryQueryIndex,
            int labelCost, int fuzzyCost, int primaryQueryEditDistance,
            AddressQueryGraph.ErrorCounts errorCount, int substituteCost, int locationCost, int numberCost,
            StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, string labelMatched, LocationTrieReader.NameComponent allowedComponents, LocationTrieReader.NameComponent currentComponents)
        {
            var newPrimaryQueryMatch = isSubtree
                ? parentNode.PrimaryQueryMatched
                : parentNode.PrimaryQueryMatched + labelMatched;

            // Example: a parent in TrieLabelTraversal at depth 4 consumes 2 more characters and
            // moves into TriePostLabelTraversal with UnconsumedLength 3; the child gets depth 3
            // and a previous-stage depth of 6.
            var nextNodeDepth = searchStage == parentNode.SearchStage
                ? parentNode.DepthWithinSearchStage + depthIncrease
                : advancedIndex.UnconsumedLength;

            var newErrorDetails = parentNode.PrimaryQueryMatchErrors;
            // Entering post-label traversal with edits records the total edit distance as one
            // fuzzy error entry.
            if (searchStage == SearchStage.TriePostLabelTraversal && primaryQueryEditDistance > 0)
            {
                newErrorDetails = newErrorDetails == null ? new List<MatchError>() : new List<MatchError>(newErrorDetails);
                newErrorDetails.Add(new MatchError(MatchType.Fuzzy, primaryQueryEditDistance));
            }

            // In the primary trie, substitute errors from this advance go into the list, and
            // ErrorCounts is rebuilt from the fuzzy error total alone so they are not listed
            // twice.
            if (!isSubtree && !advancedIndex.ErrorCounts.IsEmpty)
            {
                newErrorDetails = newErrorDetails == null ? new List<MatchError>() : new List<MatchError>(newErrorDetails);
                newErrorDetails.AddRange(advancedIndex.ErrorCounts.GetSubstituteErrorList(8));
                var primaryFuzzyErrors = errorCount.FuzzyErrors;
                errorCount = AddressQueryGraph.ErrorCounts.Empty.AddFuzzyErrors(primaryFuzzyErrors);
            }

            var newSearchNode = new SearchNode
            {
                NodeOffset = newNodeOffset,
                QueryIndex = newIndex,
                LabelCost = labelCost,
                FuzzyCost = fuzzyCost,
                SubstituteCost = substituteCost,
                ErrorCounts = errorCount,
                LocationCost = locationCost,
                NumberCost = numberCost,
                DepthWithinSearchStage = nextNodeDepth,
                DepthWithinPreviousSearchStage = searchStage == parentNode.SearchStage
                    ? parentNode.DepthWithinPreviousSearchStage
                    : parentNode.DepthWithinSearchStage + depthIncrease,
                SkipCost = parentNode.SkipCost,
                SearchStage = searchStage,
                EndOfPrimaryQueryIndex = endOfPrimaryQueryIndex,
                Flags = parentNode.Flags,
                FuzzyMatchState = fuzzyMatchState,
                LimitSubsequentTraversalInTokenToOriginalPath =
                    advancedIndex.LimitSubsequentTraversalInTokenToOriginalPath,
                ProhibitPostLabelMatch = advancedIndex.ProhibitPostLabelMatch,
                RegionLevelMask = (ushort)(parentNode.RegionLevelMask & _query.Nodes[newIndex.NodeIndex].RegionLevelMask),
                ComponentFlags = advancedIndex.ComponentFlags,
                PrimaryQueryMatched = newPrimaryQueryMatch,
                PrimaryQueryEditDistance = primaryQueryEditDistance,
                PrimaryQueryMatchErrors = newErrorDetails,
                SubStreetInfoMatched = advancedIndex.SubStreetInfoMatched,
                CrossStreetInfoMatched = advancedIndex.CrossStreetInfoMatched,
                InSubstituteTraversal = advancedIndex.WasSubstituteMatch,
                AllowedNameComponents = allowedComponents,
                CurrentNameComponent = currentComponents,
            };

            // Compared without the handicap, matching how BaseMaxOperationCost is stored.
            if (newSearchNode.Cost <= _searchProgress.BaseMaxOperationCost)
            {
                if (newSearchNode.CrossStreetInfoMatched != null && newSearchNode.CrossStreetInfoMatched != parentNode.CrossStreetInfoMatched
                    && !_searchProgress.AllCrossStreetInfos.Contains(newSearchNode.CrossStreetInfoMatched))
                {
                    _searchProgress.AllCrossStreetInfos.Add(newSearchNode.CrossStreetInfoMatched);
                }

                // Assigned after the parent's Flags were copied, so this bit follows the advance
                // result rather than the parent.
                newSearchNode.InErrorTolerantPostCodePortion = advancedIndex.InErrorTolerantPostCodePortion;
                return newSearchNode;
            }

            return null;
        }

        /// <summary>
        /// Subtree nodes are enqueued as they are. Primary-trie nodes are grouped by TotalFuzzyCost
        /// plus SubstituteCost and handled per group. Only afterwards is the parent's reference to
        /// its dependent details released, so new children joining the same details are counted
        /// before the decrement.
        /// </summary>
        private void ProcessNewNodes(PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool isSubtree, List<SearchNode> labelCompleteNodes, List<SearchNode> labelIncompleteNodes)
        {
            if (isSubtree)
            {
                foreach (var completeNode in labelCompleteNodes)
                {
                    nodeQueue.Enqueue(completeNode);
                }

                foreach (var incompleteNode in labelIncompleteNodes)
                {
                    nodeQueue.Enqueue(incompleteNode);
                }
            }
            else
            {
                // Group the complete and incomplete nodes by their combined fuzzy and substitute cost,
                // and process each group separately.
                var nodesGroupedByFuzzyCost = new Dictionary<int, Pair<List<SearchNode>, List<SearchNode>>>();

                PartitionNodesByFuzzyCost(labelCompleteNodes, nodesGroupedByFuzzyCost, true);
                PartitionNodesByFuzzyCost(labelIncompleteNodes, nodesGroupedByFuzzyCost, false);

                foreach (var groupKey in nodesGroupedByFuzzyCost.Keys)
                {
                    var pair = nodesGroupedByFuzzyCost[groupKey];
                    ProcessNewNodesInPrimaryTrie(nodeQueue, node, isSubtree, pair.first, pair.second, groupKey);
                }

                DereferenceDependentNodesForNode(nodeQueue, node);
            }
        }

        private void PartitionNodesByFuzzyCost(List<SearchNode> nodes, Dictionary<int, Pair<List<SearchNode>, List<SearchNode>>> partitionedNodes, 
            bool first)
        {
            foreach (var node in nodes)
            {
                var key = node.TotalFuzzyCost + node.SubstituteCost;
                Pair<List<SearchNode>, List<SearchNode>> pair;
                if (!partitionedNodes.ContainsKey(key))
                {
                    pair = new Pair<List<SearchNode>, List<SearchNode>>(new List<SearchNode>(), new List<SearchNode>());
                    partitionedNodes[key] = pair;
                }
                else
                {
                    pair = partitionedNodes[key];
                }

                if (first)
                    pair.first.Add(node);
                else
                    pair.second.Add(node);
            }
        }

        /// <summary>
        /// The parent's dependent details are reused only by the group with a matching fuzzy cost.
        /// Complete nodes are held in dependent details while incomplete siblings exist, and are
        /// otherwise enqueued. Each non-redundant incomplete node takes a reference to those
        /// details.
        /// </summary>
        private void ProcessNewNodesInPrimaryTrie(PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool isSubtree, List<SearchNode> labelCompleteNodes, List<SearchNode> labelIncompleteNodes, int fuzzyCost)
        {
            var dependentNodeDetails = node.DependentNodeDetails;
            if (dependentNodeDetails != null && dependentNodeDetails.FuzzyCost != fuzzyCost)
                dependentNodeDetails = null;

            if (labelCompleteNodes.Count > 0)
            {
                // If we can complete the label, we should avoid continuing to search deeper without 
                // completing the query if there's no need as it will never produce better results.
                if (dependentNodeDetails != null)
                {
                    // Already-held nodes whose primary text is a whole-word prefix of a new
                    // complete node stop traversing past their label: a held "main" is restricted
                    // once "main st" completes.
                    foreach (var childNode in dependentNodeDetails.Nodes)
                    {
                        var capturedChild = childNode; 
                        if (ArrayUtils.Exists(labelCompleteNodes,
                            completeNode => completeNode.PrimaryQueryMatched.StartsWith(capturedChild.PrimaryQueryMatched + " ", StringComparison.Ordinal)))
                            childNode.AvoidTrieTraversalPastLabel = true;
                    }
                }

                // If we have some dependent incomplete nodes too, resolve them later, let the child nodes sit in the queue instead
                if (labelIncompleteNodes.Count > 0)
                {
                    // A fresh details object is created when the parent had none for this group;
                    // its RefCount grows as incomplete nodes join below.
                    dependentNodeDetails = dependentNodeDetails ?? new DependentNodeDetails();
                    dependentNodeDetails.AddNodes(labelCompleteNodes);
                }
                else
                {
                    foreach (var completeNode in labelCompleteNodes)
                    {
                        nodeQueue.Enqueue(completeNode);
                    }
                }
            }

            // Skip redundant nodes whose empty child is already queued
            foreach (var incompleteNode in labelIncompleteNodes)
            {
                // Redundant nodes are neither queued nor counted as references.
                if (IsSearchNodeRedundant(incompleteNode, labelIncompleteNodes))
                    continue;

                if (dependentNodeDetails != null)
                {
                    incompleteNode.DependentNodeDetails = dependentNodeDetails;
                    ++dependentNodeDetails.RefCount;
                }

                nodeQueue.Enqueue(incompleteNode);
            }
        }

        /// <summary>
        /// A node is redundant when it sits at the end of its query node, the children do not
        /// change token, every child is empty, exactly one child is a non-skip empty node, and
        /// another new node already starts at that child.
        /// </summary>
        private bool IsSearchNodeRedundant(SearchNode searchNode, List<SearchNode> newSearchNodes)
        {
            var childInfo = QueryGraph.Nodes[searchNode.QueryIndex.NodeIndex].ChildNodeInfo;
            if (childInfo == null)
                return false;

            var emptyChildNodes = childInfo.ChildNodes.FindAll(child => child.IsEmpty && !child.IsSkipToken);
            var allChildrenAreEmpty = childInfo.ChildNodes.TrueForAll(child => child.IsEmpty);
            var oneEmptyChildMarked = emptyChildNodes.Count == 1 && newSearchNodes.Exists(other =>
                other.QueryIndex.NodeIndex == emptyChildNodes[0].NodeIndex
                && other.QueryIndex.IndexWithinNode == 0);

            return (searchNode.QueryIndex.IsEndOfNode && !childInfo.IsTokenChange &&
                    allChildrenAreEmpty && oneEmptyChildMarked);
        }

        /// <summary>
        /// Releases one reference; when the count reaches zero, the held complete nodes are
        /// enqueued. The count is not reset, so a later decrement goes below zero and enqueues
        /// nothing more.
        /// </summary>
        private void DereferenceDependentNodesForNode(PriorityQueue<SearchNode> nodeQueue, SearchNode node)
        {
            var dependentDetails = node.DependentNodeDetails;
            if (dependentDetails != null)
            {
                --dependentDetails.RefCount;
                if (dependentDetails.RefCount == 0)
                {
                    foreach (var childNode in dependentDetails.Nodes)
                    {
                        nodeQueue.Enqueue(childNode);
                    }
                }
            }
        }

        /// <summary>
        /// Continues through the trie after the label matched, queuing one node per child edge
        /// whose name components pass the filter. Leaves are used only if the query can move into
        /// trailing number, unit or neighbour children, plus skips in the primary trie. In a nested
        /// cross-street operation, the outer state is told street 1 completed once a primary leaf
        /// has been enqueued.
        /// </summary>
        private void TraverseTrieAfterLabelMatch(PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool isSubtree)
        {
            var allowLeavesWithoutSkipCost = !node.AvoidTrieTraversalPastLabel;
            var lookForAvoidableTraversal = !node.AvoidLeavesWithSkipCost && AllowLeavesWithSkipCosts;
            var trieNode = _reader.ReadTrieNode(node.NodeOffset, allowLeavesWithoutSkipCost, true, lookForAvoidableTraversal);

            foreach (var reference in trieNode.TrieNodeReferences)
            {
                if ((reference.NameComponents & node.AllowedNameComponents) > 0)
                {
                    TraverseTrieChildReference(reference, nodeQueue, node, isSubtree);
                }
            }

            if (trieNode.TrieLeafReferences.Count > 0)
            {
                var substituteType = AddressQueryGraph.SubstituteType.StreetNumber |
                    AddressQueryGraph.SubstituteType.Unit | AddressQueryGraph.SubstituteType.NeighbouringRegionContainer;

                if (!isSubtree)
                    substituteType = substituteType | AddressQueryGraph.SubstituteType.Skip;

                // The query positions reached by moving into child nodes of these types; when
                // there are none, this node's leaves produce nothing.
                var trailingNodes = _query.AdvanceComponentIntoAllChildren(node.QueryIndex, substituteType);
                if (trailingNodes.Count > 0)
                {
                    var someLeavesTraversed = false;
                    foreach (var leafReference in trieNode.TrieLeafReferences)
                    {
                        if (!ShouldSkipTrieLeafReference(leafReference, trieNode))
                        {
                            someLeavesTraversed |= ProcessTrieLeaf(nodeQueue, node, trailingNodes, leafReference, isSubtree, 0);
                        }
                    }

                    if (someLeavesTraversed)
                    {
                        if (_outerCrossStreetState != null && node.SearchStage == SearchStage.TriePostLabelTraversal)
                        {
                            _outerCrossStreetState.RecordStreet1PrimaryQueryCompletion(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skip-cost leaves are passed over only when the limit is on and the trie node has more
        /// than 125 leaves: at 125 leaves they are kept, at 126 they are dropped.
        /// </summary>
        private bool ShouldSkipTrieLeafReference(LocationTrieReader.TrieLeafReference reference, LocationTrieReader.TrieNode trieNode)
        {
            return ApplyFuzzyTrieLeafCountLimit && reference.ApplySkipCost &&
                trieNode.TrieLeafReferences.Count > MaxTrieLeavesToExploreLeavesWithSkipCost;
        }

        /// <summary>
        /// Steps one trie edge past the label. The label is priced as traversal beyond the query,
        /// cheaply when the query ends exactly here, and the depth grows by the label's length.
        /// Location cost is taken from this edge's hashes. The number cost uses the processed
        /// number in subtries and the raw number in the primary trie.
        /// </summary>
        private void TraverseTrieChildReference(LocationTrieReader.TrieNodeReference reference, PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool isSubtree)
        {
            var freePostQueryTraversal = node.FreePostQueryLabelTraversal;

            // A metadata-type query node at the end of the query does not count as an exact end.
            var isExactSearchQueryMatch = node.QueryIndex.IsEndOfQuery &&
                (_query.Nodes[node.QueryIndex.NodeIndex].SubstituteType & AddressQueryGraph.SubstituteType.MetaDataTypes) == 0;
            var isPossibleSearchQueryMatch = isExactSearchQueryMatch && !node.ProhibitPostLabelMatch;

            var labelCost = node.LabelCost + GetLabelCostForTrieTraversalBeyondQuery(reference.Label,
                reference.NameComponents, node.CurrentNameComponent,
                node.DepthWithinSearchStage, node.DepthWithinPreviousSearchStage, isPossibleSearchQueryMatch, isSubtree, ref freePostQueryTraversal);

            var newNode = new SearchNode
            {
                NodeOffset = reference.NodeOffset,
                QueryIndex = node.QueryIndex,
                LabelCost = labelCost,
                FuzzyCost = node.FuzzyCost,
                SubstituteCost = node.SubstituteCost,
                ErrorCounts = node.ErrorCounts,
                LocationCost = GetLocationCost(reference.LocationHashes),
                NumberCost = GetNumCost(reference.LowNum, reference.HighNum, isSubtree ? node.FinalSearchedNumber : node.PreliminarySearchedNumber),
                DepthWithinSearchStage = node.DepthWithinSearchStage + reference.Label.Length,
                DepthWithinPreviousSearchStage = node.DepthWithinPreviousSearchStage,
                SkipCost = node.SkipCost,
                SearchStage = isSubtree ? SearchStage.RegionTriePostLabelTraversal : SearchStage.TriePostLabelTraversal,
                EndOfPrimaryQueryIndex = node.EndOfPrimaryQueryIndex,
                Flags = node.Flags,
                RegionLevelMask = node.RegionLevelMask,
                ProhibitPostLabelMatch = node.ProhibitPostLabelMatch,
                PrimaryQueryMatched = node.PrimaryQueryMatched,
                PrimaryQueryMatchErrors = node.PrimaryQueryMatchErrors,
                SubStreetInfoMatched = node.SubStreetInfoMatched,
                CrossStreetInfoMatched = node.CrossStreetInfoMatched,
                AllowedNameComponents = node.AllowedNameComponents,
                CurrentNameComponent = reference.NameComponents,
            };
            newNode.FreePostQueryLabelTraversal = freePostQueryTraversal;

            if (newNode.Cost <= _searchProgress.BaseMaxOperationCost)
            {
                nodeQueue.Enqueue(newNode);
            }
        }

        /// <summary>
        /// Wraps a single query index with no errors for the list overload.
        /// </summary>
        private void ProcessTrieLeaf(PriorityQueue<SearchNode> nodeQueue, SearchNode node,
            AddressQueryGraph.Index queryIndex, LocationTrieReader.TrieLeafReference leafReference, bool isSubtree, int extraLabelCost)
        {
            var dummyQueryResult = new AddressQueryGraph.SimpleAdvanceResult(ref queryIndex, AddressQueryGraph.ErrorCounts.Empty);
            ProcessTrieLeaf(nodeQueue, node, new List<AddressQueryGraph.SimpleAdvanceResult> { dummyQueryResult }, leafReference, isSubtree, extraLabelCost);
        }

        /// <summary>
        /// Turns a trie leaf into next-stage nodes, one per query position. The leaf goes straight
        /// to its location tree when it has no subtrie, the query has ended, or the position is an
        /// ignored suffix root; otherwise it enters the region subtrie. Returns whether any node
        /// was within the bound and enqueued.
        /// </summary>
        private bool ProcessTrieLeaf(PriorityQueue<SearchNode> nodeQueue, SearchNode node,
            List<AddressQueryGraph.SimpleAdvanceResult> queryIndices, LocationTrieReader.TrieLeafReference leafReference, bool isSubtree, int extraLabelCost)
        {
            bool trieEnabled = _reader.TrieCouldHaveSubtrie(isSubtree);
            var trieLeaf = _reader.ReadTrieLeaf(leafReference.LeafOffset, isSubtree);
            bool oneOrMoreLeavesProcessed = false;
            foreach (var queryResult in queryIndices)
            {
                var queryIndex = queryResult.Index;
                var locationTreeOffset = 0u;
                SearchStage nextNodeSearchStage;
                var skipCost = node.SkipCost;
                AddressQueryGraph.Node neighbourNode = null;

                if (trieLeaf.SubtrieOffset == 0 || queryIndex.IsEndOfQuery || _searchProgress.IgnoredSuffixRoots.Contains(queryIndex.NodeIndex))
                {
                    // Don't need to search the region trie for another location hash and lat/lon combo if there's no query 
                    // filter, or if we know we already have a match on another portion of the primary query.
                    locationTreeOffset = trieLeaf.LocationTreeOffset;
                    nextNodeSearchStage = SearchStage.LocationTreeTraversal;
                    
                    // If we aren't at the end of the query, penalise the location by the equivalent of skipping a single token
                    if (trieEnabled && !_query.IsEffectiveEndOfQuery(ref node.QueryIndex))
                    {
                        skipCost += RegionTreeSkipCost;
                    }
                }
                else
                {
                    locationTreeOffset = trieLeaf.SubtrieOffset;
                    nextNodeSearchStage = SearchStage.RegionTrieLabelTraversal;

                    // When subtries accept neighbouring regions, a sibling neighbour-container
                    // node at the start of the query node is kept for a second copy of the leaf
                    // node.
                    if ((_subtrieType & AddressQueryGraph.SubstituteType.NeighbouringRegionContainer) > 0)
                    {
                        var baseChild = _query.Nodes[queryIndex.NodeIndex];
                        if (baseChild.ParentNodeInfo != null && queryIndex.IndexWithinNode == 0)
                        {
                            neighbourNode = baseChild.ParentNodeInfo.ChildNodes.Find(child => child != baseChild &&
                                (child.SubstituteType & AddressQueryGraph.SubstituteType.NeighbouringRegionContainer) > 0);
                        }
                    }
                }

                var matchErrors = node.PrimaryQueryMatchErrors;
                var errorCounts = node.ErrorCounts;
                var substituteCost = node.SubstituteCost;
                if (!queryResult.Errors.IsEmpty)
                {
                    // Errors from advancing into trailing nodes are added to the node's own.
                    errorCounts = queryResult.Errors.AddErrorCounts(node.ErrorCounts);
                    substituteCost += queryResult.Errors.NonFuzzyErrorCost;
                }

                // Leaving the primary post-label stage, characters traversed past the query become
                // a Prefix error, and pending error counts move into the list.
                if (node.SearchStage == SearchStage.TriePostLabelTraversal)
                {
                    matchErrors = matchErrors == null ? new List<MatchError>() : new List<MatchError>(matchErrors);
                    if (node.DepthWithinSearchStage > 0)
                    {
                        matchErrors.Add(new MatchError(MatchType.Prefix, node.DepthWithinSearchStage));
                    }

                    if (!errorCounts.IsEmpty)
                    {
                        matchErrors.AddRange(errorCounts.GetSubstituteErrorList(8));
                        errorCounts = AddressQueryGraph.ErrorCounts.Empty;
                    }
                }

                // Leaves flagged for skip cost add CostForOptionalToken (150).
                skipCost += GetSkipCost(leafReference.ApplySkipCost);

                var newNode = new SearchNode
                {
                    NodeOffset = locationTreeOffset,
                    QueryIndex = queryIndex,
                    LabelCost = node.LabelCost + extraLabelCost,
                    FuzzyCost = node.FuzzyCost,
                    SubstituteCost = substituteCost,
                    ErrorCounts = errorCounts,
                    LocationCost = node.LocationCost,
                    NumberCost = node.NumberCost,
                    DepthWithinSearchStage = 0,
                    DepthWithinPreviousSearchStage = node.DepthWithinSearchStage,
                    SkipCost = skipCost,
                    SearchStage = nextNodeSearchStage,
                    EndOfPrimaryQueryIndex = node.EndOfPrimaryQueryIndex,
                    Flags = node.Flags,
                    RegionLevelMask = node.RegionLevelMask,
                    PrimaryQueryMatched = node.PrimaryQueryMatched,
                    PrimaryQueryMatchErrors = matchErrors,
                    SubStreetInfoMatched = node.SubStreetInfoMatched,
                    CrossStreetInfoMatched = node.CrossStreetInfoMatched,
                    AllowedNameComponents = LocationTrieReader.NameComponent.All,
                    CurrentNameComponent = LocationTrieReader.NameComponent.All,
                };

                if (newNode.Cost <= _searchProgress.BaseMaxOperationCost)
                {
                    nodeQueue.Enqueue(newNode);
                    oneOrMoreLeavesProcessed = true;

                    // The copy moves to the neighbour node, adds that node's cost to the
                    // substitute cost and counts one neighbour error; it is enqueued without a
                    // second bound check.
                    if (neighbourNode != null && CanSearchNeighbours(node))
                    {
                        // Also queue the search through the neighbouring region.
                        var clonedNode = newNode.Clone();
                        clonedNode.QueryIndex = _query.IndexByChangingToNode(clonedNode.QueryIndex, neighbourNode.NodeIndex, false);
                        clonedNode.SubstituteCost += neighbourNode.Cost;
                        clonedNode.ErrorCounts = clonedNode.ErrorCounts.AddNeighbourErrors(1);
                        nodeQueue.Enqueue(clonedNode);
                    }
                }
            }

            return oneOrMoreLeavesProcessed;
        }

        private bool CanSearchNeighbours(SearchNode node)
        {
            return CanPerformNeighbourSearch || IsSearchingCrossStreet(node);
        }

        private bool IsSearchingCrossStreet(SearchNode node)
        {
            return node.CrossStreetInfoMatched != null || _outerCrossStreetState != null;
        }

        /// <summary>
        /// Descends a location tree. Candidates at this node are reported through the reader's
        /// callback. When a report says stop, the search stops, and unless it was the last
        /// candidate this node is requeued at the reader's current stream position, so the next
        /// Search resumes after it. Child references become nodes whose number cost follows the
        /// child's range when it has one.
        /// </summary>
        private void TraverseLocationTree(PriorityQueue<SearchNode> nodeQueue, SearchNode node)
        {
            if (HasBeenTraversed(node, _searchProgress.TraversedLocationTrees))
            {
                return;
            }

            // The callback returns the skipped-lazy-loading flag from the report, and true when
            // the report stops the search.
            var references = _reader.ReadLocationTreeNode(node.NodeOffset, (candidate, isLastCandidate) =>
            {
                // Record the cost of the most recent candidate that we have seen.
                _searchProgress.CostForLastCandidate = node.Cost;

                bool skippedLazyLoadingNodes;
                if (!ReportCandidate(candidate, nodeQueue, node, false, out skippedLazyLoadingNodes))
                {
                    _stopping = true;
                    if (!isLastCandidate)
                    {
                        node.NodeOffset = (uint)_reader.StreamPosition;
                        nodeQueue.Enqueue(node);
                    }

                    skippedLazyLoadingNodes = true;
                }

                return skippedLazyLoadingNodes;
            });

            foreach (var reference in references)
            {
                // Takes the larger of the parent's cost and this reference's cost, so location
                // cost never falls while descending.
                var locationCost = Math.Max(node.LocationCost, GetLocationCost(new[] { reference.LocationHash }));

                var newNode = new SearchNode
                {
                    NodeOffset = reference.ChildOffset,
                    QueryIndex = node.QueryIndex,
                    LabelCost = node.LabelCost,
                    FuzzyCost = node.FuzzyCost,
                    SubstituteCost = node.SubstituteCost,
                    ErrorCounts = node.ErrorCounts,
                    LocationCost = locationCost,
                    NumberCost = reference.HasNumRange
                        ? GetNumCost(reference.LowNum, reference.HighNum, node.FinalSearchedNumber)
                        : node.NumberCost,
                    DepthWithinSearchStage = node.DepthWithinSearchStage + 1,
                    DepthWithinPreviousSearchStage = node.DepthWithinPreviousSearchStage,
                    SkipCost = node.SkipCost,
                    SearchStage = SearchStage.LocationTreeTraversal,
                    EndOfPrimaryQueryIndex = node.EndOfPrimaryQueryIndex,
                    Flags = node.Flags,

                    RegionLevelMask = node.RegionLevelMask,
                    PrimaryQueryMatched = node.PrimaryQueryMatched,
                    PrimaryQueryMatchErrors = node.PrimaryQueryMatchErrors,
                    SubStreetInfoMatched = node.SubStreetInfoMatched,
                    CrossStreetInfoMatched = node.CrossStreetInfoMatched,
                    AllowedNameComponents = node.AllowedNameComponents,
                    CurrentNameComponent = LocationTrieReader.NameComponent.All
                };

                if (newNode.Cost <= _searchProgress.BaseMaxOperationCost)
                {
                    nodeQueue.Enqueue(newNode);
                }
            }
        }

        /// <summary>
        /// Checked only at depth 0 or in post-label stages. Keys combine every equivalent query
        /// location with the offset and lazy flag. Any overlap means the node was already
        /// traversed; otherwise all keys are recorded, so equivalent query positions reaching the
        /// same offset are searched once.
        /// </summary>
        private bool HasBeenTraversed(SearchNode node, Set<ulong> traversedKeys)
        {
            if (node.DepthWithinSearchStage == 0 || node.SearchStage == SearchStage.TriePostLabelTraversal || node.SearchStage == SearchStage.RegionTriePostLabelTraversal)
            {
                var keys = MakeKeysWithIndexAndBaseKey(ref node.QueryIndex, node.NodeOffset, node.AllowLazyLoadingSubstitutes);
                if (traversedKeys.Intersects(keys))
                {
                    return true;
                }

                traversedKeys.AddRange(keys);
            }

            return false;
        }

        /// <summary>
        /// Sends the street 2 candidate of an intersection to the full report path with lazy
        /// loading permitted, carrying street 1's text, errors and the intersection points; it does
        /// not consult the dedup set.
        /// </summary>
        internal bool ReportCrossStreetCandidate(uint candidate1, uint candidate2, SearchNode node1, SearchNode node2,
            StreetType streetType1, StreetType streetType2, List<IntersectionPoint> intersectionPoints)
        {
            var crossStreetDetails = new CrossStreetDetails
            {
                Offset = candidate1,
                CrossStreetNameMatched = node1.PrimaryQueryMatched,
                CrossStreetMatchErrors = node1.PrimaryQueryMatchErrors,
                Locations = intersectionPoints,
                OtherNode = node1,
                BaseStreetType1 = streetType1,
                BaseStreetType2 = streetType2,
            };

            bool shouldCullOtherNodesAtSameQueryIndex;
            var queryLocationKey = MakeQueryLocationKey(ref node2.EndOfPrimaryQueryIndex);
            return ReportCandidate(candidate2, queryLocationKey, NodeQueue, node2, crossStreetDetails, true,
                out shouldCullOtherNodesAtSameQueryIndex);
        }
        
        /// <summary>
        /// Ignores a candidate already reported with the same end of primary query, lazy flag and
        /// primary text, and returns true to continue. In a cross-street search the candidate is
        /// recorded with the cross-street info or the outer state instead of being reported, unless
        /// forced region validation culls this end first.
        /// </summary>
        private bool ReportCandidate(uint candidate, PriorityQueue<SearchNode> nodeQueue, SearchNode node, bool allowLazyLoadingSubstitutesForValidation,
            out bool shouldCullOtherNodesAtSameQueryIndex)
        {
            shouldCullOtherNodesAtSameQueryIndex = false;

            var queryLocationKey = MakeQueryLocationKey(ref node.EndOfPrimaryQueryIndex);
            var candidateKey = MakeLongKey(queryLocationKey, candidate, node.AllowLazyLoadingSubstitutes);

            Set<string> streetPrimaryQueriesMatched;
            if (_searchProgress.ReportedCandidates.TryGetValue(candidateKey, out streetPrimaryQueriesMatched) && streetPrimaryQueriesMatched.Contains(node.PrimaryQueryMatched))
            {
                return true;
            }
            if (streetPrimaryQueriesMatched == null)
            {
                streetPrimaryQueriesMatched = new Set<string>();
                _searchProgress.ReportedCandidates[candidateKey] = streetPrimaryQueriesMatched;
            }

            streetPrimaryQueriesMatched.Add(node.PrimaryQueryMatched);

            if (IsSearchingCrossStreet(node))
            {
                shouldCullOtherNodesAtSameQueryIndex = ForceRegionValidationAtEndOfPrimaryQuery(node);
                var candidateRecorded = true;
                if (!shouldCullOtherNodesAtSameQueryIndex)
                {
                    if (node.CrossStreetInfoMatched != null)
                        candidateRecorded = node.CrossStreetInfoMatched.RecordStreet2Candidate(candidate, node, this,
                            queryLocationKey, GetEquivalentQueryLocationKeys(ref node.EndOfPrimaryQueryIndex));
                    else
                        candidateRecorded = _outerCrossStreetState.RecordStreet1Candidate(candidate, node);
                }
                return candidateRecorded;

            }
            
            return ReportCandidate(candidate, queryLocationKey, nodeQueue, node, null, allowLazyLoadingSubstitutesForValidation,
                out shouldCullOtherNodesAtSameQueryIndex);
        }

        /// <summary>
        /// Sends the candidate to CandidateFunc with a verification callback that stores its
        /// status. Afterwards, neighbour-capable searches may force region validation. A candidate
        /// that skipped lazy-loading nodes without being verified is requeued with lazy loading
        /// permitted.
        /// </summary>
        private bool ReportCandidate(uint candidate, uint queryLocationKey, PriorityQueue<SearchNode> nodeQueue, SearchNode node, CrossStreetDetails crossStreetDetails,
            bool allowLazyLoadingSubstitutesForValidation, out bool shouldCullOtherNodesAtSameQueryIndex)
        {
            shouldCullOtherNodesAtSameQueryIndex = false;
            VerificationStatus verificationStatus = null;

            bool shouldContinueSearching, skippedLazyLoadingNodes;
            var candidateDetails = new AutocompleteCandidate
            {
                Offset = candidate,
                IndexToEndOfPrimaryQuery = node.EndOfPrimaryQueryIndex,
                QueryLocationKey = queryLocationKey,
                PrimaryQueryMatched = node.PrimaryQueryMatched,
                SubStreetInfoMatched = node.SubStreetInfoMatched,
                PrimaryQueryMatchErrors = node.PrimaryQueryMatchErrors,
                CrossStreetDetails = crossStreetDetails,
                AllowLazyLoadingSubstitutesForValidation = allowLazyLoadingSubstitutesForValidation,
                RegionLevelMask = node.RegionLevelMask
            };

            CandidateFunc.Invoke(candidateDetails, out shouldContinueSearching, out skippedLazyLoadingNodes, 
                verificationDetails =>
            {
                verificationStatus = CheckCandidateVerificationDetails(verificationDetails, candidate, crossStreetDetails, node);
                return verificationStatus;
            });

            if (CanSearchNeighbours(node))
            {
                shouldCullOtherNodesAtSameQueryIndex = TryForcedRegionValidationIfApplicable(node, verificationStatus, queryLocationKey);
            }

            if (!allowLazyLoadingSubstitutesForValidation && skippedLazyLoadingNodes && CanSearchNeighbours(node)
                && verificationStatus == null && !shouldCullOtherNodesAtSameQueryIndex)
            {
                RequeueCandidatePermittingLazyLoading(nodeQueue, node, candidate);
            }

            return shouldContinueSearching;
        }

        /// <summary>
        /// Counts unverified candidates per end key. The 25th forces region validation; the next
        /// report, or any verified one, sets uint.MaxValue, so the attempt happens at most once per
        /// key. Cross-street searches attempt it every time.
        /// </summary>
        private bool TryForcedRegionValidationIfApplicable(SearchNode node, VerificationStatus verificationStatus, uint queryLocationKey)
        {
            // Once we've rejected too many non-regional candidates, force the other candidates to attempt validation
            var needsRegionValidation = IsSearchingCrossStreet(node);
            if (!needsRegionValidation)
            {
                var rejectedCandidateCount = _searchProgress.RejectedCandidateCountsByPrimaryQueryEndIndex.ContainsKey(queryLocationKey) ? _searchProgress.RejectedCandidateCountsByPrimaryQueryEndIndex[queryLocationKey] : 0;
                if (rejectedCandidateCount != uint.MaxValue)
                {
                    rejectedCandidateCount = verificationStatus == null && rejectedCandidateCount != RejectedCandidateCountToForceRegionCheck
                        ? rejectedCandidateCount + 1 : uint.MaxValue;
                    _searchProgress.RejectedCandidateCountsByPrimaryQueryEndIndex[queryLocationKey] = rejectedCandidateCount;
                }
                needsRegionValidation = rejectedCandidateCount == RejectedCandidateCountToForceRegionCheck && !(rejectedCandidateCount == uint.MaxValue);
            }

            return needsRegionValidation && ForceRegionValidationAtEndOfPrimaryQuery(node);
        }

        /// <summary>
        /// Not done when the node's query index is an ignored suffix root, or when the end node has
        /// no children or already has a neighbour-container child. Lazy loading is forced at the
        /// end index without moving the reader, and nodes at that end are culled if it succeeded.
        /// </summary>
        private bool ForceRegionValidationAtEndOfPrimaryQuery(SearchNode node)
        {
            if (_searchProgress.IgnoredSuffixRoots.Contains(node.QueryIndex.NodeIndex))
                return false;

            bool shouldCull = false;

            var queryNode = _query.Nodes[node.EndOfPrimaryQueryIndex.NodeIndex];
            if (queryNode.ChildNodeInfo != null)
            {
                // If there's a node without lazy loading here then there's no point trying lazy loading
                if (!queryNode.ChildNodeInfo.ChildNodes.Exists(child => (child.SubstituteType & AddressQueryGraph.SubstituteType.NeighbouringRegionContainer) > 0))
                {
                    _reader.PerformWithoutMovingReader(() =>
                    {
                        if (_query.ForceLazyLoadingAtIndex(node.EndOfPrimaryQueryIndex))
                            shouldCull = CullNodesWithSamePrimaryQueryEndIndex(node);
                    });
                }
            }

            return shouldCull;
        }

        /// <summary>
        /// Adds the end key and every equivalent key to the cull set and returns true, unless the
        /// end node has a neighbour-container child.
        /// </summary>
        private bool CullNodesWithSamePrimaryQueryEndIndex(SearchNode searchNode)
        {
            // If there's a lazy sub with the initial component here then forcing lazy reloading would cause infinite looping
            var endNode = _query.Nodes[searchNode.EndOfPrimaryQueryIndex.NodeIndex];
            if (endNode.ChildNodeInfo != null)
            {
                if (endNode.ChildNodeInfo.ChildNodes.Exists(child => (child.SubstituteType & AddressQueryGraph.SubstituteType.NeighbouringRegionContainer) > 0))
                {
                    return false;
                }
            }

            foreach (var alternateKey in GetEquivalentQueryLocationKeys(ref searchNode.EndOfPrimaryQueryIndex, true))
            {
                _searchProgress.CulledEndsOfPrimaryQuery.Add(alternateKey);
            }

            return true;
        }

        /// <summary>
        /// The copy re-reports the same candidate through the ReportCandidate stage; lazy loading
        /// adds 200 to its Cost and gives it a different dedup key.
        /// </summary>
        private void RequeueCandidatePermittingLazyLoading(PriorityQueue<SearchNode> nodeQueue, SearchNode node, uint candidate)
        {
            SearchNode newNode = node.Clone();
            newNode.NodeOffset = candidate;
            newNode.SearchStage = SearchStage.ReportCandidate;
            newNode.AllowLazyLoadingSubstitutes = true;

            if (newNode.Cost <= _searchProgress.BaseMaxOperationCost)
            {
                nodeQueue.Enqueue(newNode);
            }
        }

        /// <summary>
        /// Filled by the candidate callback. Clone gives the copy its own alternates list but
        /// shares the entries in it.
        /// </summary>
        internal class ResultVerificationDetails
        {
            public ushort MatchedNumber;
            public int ErrorCost;
            public PostCodeMatchType PostCodeMatch;
            public BoundingBox VerifiedLocation;
            public bool ShouldCullOtherNodesAtSameQueryIndex;
            public bool IsInvalidCandidate;

            public List<ResultVerificationDetails> AlternateVerificationDetails = new List<ResultVerificationDetails>();

            public ResultVerificationDetails Clone()
            {
                var clone = MemberwiseClone() as ResultVerificationDetails;
                clone.AlternateVerificationDetails =
                    new List<ResultVerificationDetails>(AlternateVerificationDetails);
                return clone;
            }
        }

        internal class VerificationStatus
        {
            public bool IsValidResult;
            public int ActualCost;
        }

        /// <summary>
        /// Culls on request and returns invalid if the candidate was marked invalid; otherwise the
        /// status carries the actual cost plus the handicap. Example with early stopping and a base
        /// bound of 1200: actual cost 400 and an alternate at 450 give max(400 + 190, 450 + 50) =
        /// 590, which becomes the new bound, so a later result costing 700 is rejected.
        /// </summary>
        private VerificationStatus CheckCandidateVerificationDetails(ResultVerificationDetails verificationDetails, uint candidate, CrossStreetDetails crossStreetDetails, SearchNode node)
        {
            if (verificationDetails.ShouldCullOtherNodesAtSameQueryIndex)
            {
                CullNodesWithSamePrimaryQueryEndIndex(node);
                if (verificationDetails.IsInvalidCandidate)
                    return new VerificationStatus { IsValidResult = false };
            }

            var actualCost = node.GetActualCostForResult(verificationDetails, this);
            var verificationStatus = new VerificationStatus
            {
                IsValidResult = true,
                ActualCost = actualCost + _searchProgress.CostHandicap
            };

            if (StopEarlyIfGoodMatchFound && actualCost > _searchProgress.BaseMaxOperationCost)
            {
                verificationStatus.IsValidResult = false;
            }
            else if (StopEarlyIfGoodMatchFound)
            {
                // A good match has been found, so lower the maximum cost to stop permitting much worse results.
                int baseCrossStreetCost = 0;
                int baseCrossStreetCost2 = 0;
                var costBound = Math.Max(node.GetCostUpperBoundForSimilarResults(verificationDetails, this,
                        out baseCrossStreetCost),
                    crossStreetDetails != null
                        ? crossStreetDetails.OtherNode.GetCostUpperBoundForSimilarResults(verificationDetails, this,
                            out baseCrossStreetCost2)
                        : 0);

                var baseCost = Math.Max(baseCrossStreetCost, baseCrossStreetCost2);
                costBound = Math.Max(baseCost + CostThresholdAboveGoodQualityMatch,
                    costBound + MinCostThresholdAboveWorstCrossStreetInnerMatch);

                if (costBound < _searchProgress.BaseMaxOperationCost)
                    _searchProgress.BaseMaxOperationCost = costBound;
            }

            return verificationStatus;
        }

        /// <summary>
        /// One dedup key per equivalent query location, each pairing that location with baseKey and
        /// the lazy flag.
        /// </summary>
        private ulong[] MakeKeysWithIndexAndBaseKey(ref AddressQueryGraph.Index index, uint baseKey,
            bool allowLazyLoadingSubstitutes)
        {
            var queryLocationKeys = GetEquivalentQueryLocationKeys(ref index, true);
            return ArrayUtils.ConvertAll(queryLocationKeys,
                queryLocationKey => MakeLongKey(queryLocationKey, baseKey, allowLazyLoadingSubstitutes));
        }

        /// <summary>
        /// A mid-node index has only its own key. At the end of a leaf node, every non-metadata
        /// leaf node is equivalent, and there are none when the base node is metadata. Otherwise
        /// every parent of the same child transition is equivalent. Each key uses that node's full
        /// query length: nodes 3 and 5 feeding one child give keys for (3, length of node 3) and
        /// (5, length of node 5).
        /// </summary>
        internal uint[] GetEquivalentQueryLocationKeys(ref AddressQueryGraph.Index index, bool includeOriginal = false)
        {
            if (!index.IsEndOfNode)
            {
                return includeOriginal ? new[] { MakeQueryLocationKey(ref index) } : new uint[0];
            }

            var baseNodeIndex = index.NodeIndex;
            List<AddressQueryGraph.Node> alternateIndexes;
            if (_query.Nodes[index.NodeIndex].ChildNodeInfo == null)
            {
                alternateIndexes =
                    _query.LeafNodes.FindAll(
                        node =>
                            (node.NodeIndex != baseNodeIndex || includeOriginal) &&
                            (node.SubstituteType & AddressQueryGraph.SubstituteType.MetaDataTypes) == 0 &&
                            (_query.Nodes[baseNodeIndex].SubstituteType &
                                AddressQueryGraph.SubstituteType.MetaDataTypes) == 0);
            }
            else
            {
                var childInfo = _query.Nodes[index.NodeIndex].ChildNodeInfo;
                alternateIndexes = childInfo.ParentNodes.FindAll(
                    node => node.NodeIndex != baseNodeIndex || includeOriginal);
            }


            return
                alternateIndexes.ConvertAll(
                    node => MakeUintKey((ushort)node.NodeIndex, (ushort)_query.Nodes[node.NodeIndex].Query.Length))
                    .ToArray();
        }

        /// <summary>
        /// Node index goes in the high 16 bits and the position in the low 16, both cast to ushort
        /// first: node 3, position 4 gives 0x00030004.
        /// </summary>
        internal static uint MakeQueryLocationKey(ref AddressQueryGraph.Index index)
        {
            return MakeUintKey((ushort)index.NodeIndex, (ushort)index.IndexWithinNode);
        }

        private static uint MakeUintKey(ushort value1, ushort value2)
        {
            uint key = (uint)value1 << 16;
            key |= value2;
            return key;
        }

        /// <summary>
        /// The flag sets bit 31 of the first value, which becomes the top bit of the result:
        /// 0x00030004 flagged gives 0x80030004 in the high half and the second value in the low
        /// half.
        /// </summary>
        private static ulong MakeLongKey(uint value1, uint value2, bool value1Flag)
        {
            if (value1Flag) value1 |= 0x80000000;
            return MakeLongKey(value1, value2);
        }

        private static ulong MakeLongKey(uint value1, uint value2)
        {
            ulong key = (ulong)value1 << 32;
            key |= value2;
            return key;
        }

        /// <summary>
        /// A multi-character post code error costs a flat 300 instead of 250 per fuzzy error.
        /// </summary>
        private static int GetFuzzyCost(AddressQueryGraph.AdvanceResult result)
        {
            return result.IsMultiCharacterPostCodeError ? CostForLargePostCodeError : GetFuzzyCost(result.ErrorCounts.FuzzyErrors);
        }

        private static int GetFuzzyCost(int numErrors)
        {
            return CostForIncorrectLabel * numErrors;
        }

        /// <summary>
        /// Minor short-form errors cost 250, multi-character errors and nearby codes 300, invalid
        /// codes 350, and every other match type nothing.
        /// </summary>
        public static int GetPostCodeCost(PostCodeMatchType matchType)
        {
            switch (matchType)
            {
                case PostCodeMatchType.ShortFormMatchWithLastCharError:
                case PostCodeMatchType.ShortFormMatchWithMinorError:
                case PostCodeMatchType.ShortFormPrefixMatchWithError:
                    return CostForMinorPostCodeError;
                case PostCodeMatchType.ShortFormMatchWithMultiCharError:
                case PostCodeMatchType.Nearby:
                    return CostForLargePostCodeError;
                case PostCodeMatchType.UnverifiedInvalidPostcode:
                case PostCodeMatchType.Invalid:
                    return CostForInvalidPostCode;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Prices trie label characters beyond the end of the matched query. Restrictive prefix
        /// options return Disallowed, and a label that may finish the query costs only its length.
        /// Otherwise, unless free traversal survives, the cost is 50 per multiple of the matched
        /// length plus 150 for each further space. A label starting at depth 0 adds 150 for a new
        /// word, or 1801 for a continued word (150 for a lone suffix).
        /// </summary>
        private int GetLabelCostForTrieTraversalBeyondQuery(string trieLabel, LocationTrieReader.NameComponent labelComponent, 
            LocationTrieReader.NameComponent prevLabelComponent,
            int depthBeyondQuery, int matchedLabelLength, bool allowPrefix, bool isSubtree, ref bool freePostQueryLabelTraversal)
        {
            if (trieLabel.Length == 0)
            {
                return 0;
            }

            // SuffixOnly and Prohibited apply only to the primary trie; subtries are priced by the
            // general rules.
            var onlySuffixesAllowed = !isSubtree && PrimaryQueryPrefixAllowed == PrefixAllowance.SuffixOnly;
            var singleComponent = onlySuffixesAllowed && (labelComponent & ~LocationTrieReader.NameComponent.Suffix) == 0;

            if (onlySuffixesAllowed)
            {
                // Under SuffixOnly, a non-suffix label is disallowed, and so is a suffix label at
                // depth 0 when the previous label had the same component.
                if (!singleComponent || (depthBeyondQuery == 0 && prevLabelComponent == labelComponent))
                    return Disallowed;
            }

            if (!isSubtree && PrimaryQueryPrefixAllowed == PrefixAllowance.Prohibited)
                return Disallowed;

            // Example: the query ends at "main" and the label " st" may complete it, so the cost
            // is 3.
            if ((allowPrefix && singleComponent == false) || !isSubtree && PrimaryQueryPrefixAllowed == PrefixAllowance.AlwaysAllowed)
            {
                return trieLabel.Length; 
            }

            var labelCostForCharacterTraversal = trieLabel.Length;
            if (!singleComponent)
            {
                // At depth 0, free traversal survives only for a label starting with a space whose
                // next character, if any, is '/'; at depth 1, only for a label starting with '/';
                // deeper, it is left as given.
                if (freePostQueryLabelTraversal && depthBeyondQuery == 0 && trieLabel[0] != ' ')
                {
                    freePostQueryLabelTraversal = false;
                    labelCostForCharacterTraversal += depthBeyondQuery;
                }

                if (freePostQueryLabelTraversal && depthBeyondQuery <= 1 && (depthBeyondQuery + trieLabel.Length) > 1 && trieLabel[1 - depthBeyondQuery] != '/')
                {
                    freePostQueryLabelTraversal = false;
                    labelCostForCharacterTraversal += depthBeyondQuery;
                }
            }

            // Example: with free traversal off, a 6-character label at depth 2 gives 8, above
            // MaxLengthOfPostQueryLabelBeforeEndOfQuery (7), so it is Disallowed.
            var isBeyondAllowedQueryDepth = !singleComponent && !freePostQueryLabelTraversal &&
                (depthBeyondQuery +
                    trieLabel.Length) > MaxLengthOfPostQueryLabelBeforeEndOfQuery;
            
            if (isBeyondAllowedQueryDepth)
            {
                return Disallowed;
            }

            var boundedLabelCost = 0;
            if (!freePostQueryLabelTraversal)
            {
                // Example when the query has not ended: label " st" at depth 0 after matched depth
                // 4 gives 3 / 5 = 0.6, and ceil(0.6 * 50) = 30; there are no spaces after the
                // first character, and 150 is added for a new word, making 180. A label "stre"
                // instead costs 40 + 1801.
                var depthRatio = labelCostForCharacterTraversal /
                    (double)(matchedLabelLength + 1);
                boundedLabelCost =
                    (int)Math.Ceiling(depthRatio * CostForEachLabelLengthMultipleAfterLabelMatch);

                var counter = 0;
                // At depth 0 the first character is skipped, because a leading space is charged by
                // the new-word cost below.
                for (var i = depthBeyondQuery == 0 ? 1 : 0; i < trieLabel.Length; ++i)
                {
                    if (trieLabel[i] == ' ')
                        ++counter;
                }

                boundedLabelCost += counter * CostForEachAdditionalSkippedSuffixWord;
            }

            // Depth 0 means the label starts exactly where the query ended.
            if (depthBeyondQuery == 0)
            {
                if (trieLabel.StartsWith(" ", StringComparison.Ordinal))
                {
                    boundedLabelCost += CostForTraversingTrieWithTokenChangeAfterLabelMatchBeforeEndOfQuery;
                }
                else
                {
                    boundedLabelCost += singleComponent ? CostForSkippingNonSuffixWord
                                                        : CostForTraversingTrieWithoutTokenChangeAfterLabelMatchBeforeEndOfQuery;
                }
            }

            return boundedLabelCost;
        }

        /// <summary>
        /// Returns Disallowed when a bounding box filter is set and every hash falls outside it,
        /// and 0 without a hint. Otherwise it returns the smallest log2 distance step to the hint
        /// times the per-step cost: 3 steps at multiplier 1.0 cost 60.
        /// </summary>
        private int GetLocationCost(uint[] locationHashes)
        {
            if (BoundingBoxFilter != null &&
                ArrayUtils.All(locationHashes,
                    (hash) => !new LocationHash(hash).BoundingBox.Intersects(BoundingBoxFilter)))
            {
                return Disallowed;
            }

            if (_locationHint == LocationHash.Empty)
            {
                return 0;
            }

            uint minCost = uint.MaxValue;
            foreach (var hash in locationHashes)
            {
                minCost = Math.Min(minCost, LocationHash.LogDistanceBetweenLocations(_locationHint, new LocationHash(hash), 2u));
            }

            return (int)minCost * (int)(CostPerLog2DistanceIncrement * DistanceCostMultiplier);
        }

        /// <summary>
        /// PreferContains examples: range 10–50 costs 320 for 60 and 0 for 30 or -1, and a number
        /// above 65535 is clamped to 65535 first. PreferHighest example: with MaxNumberRangeValue
        /// 65535 and a high end of 32767, (32768 / 65535) * 100 truncates to 50. Any other filter
        /// type costs 0.
        /// </summary>
        private int GetNumCost(ushort lowNum, ushort highNum, int numberFilter)
        {
            if (NumberRangeFilterType == NumberFilterType.PreferContains)
            {
                if (numberFilter >= 0 && (lowNum > numberFilter ||
                    Math.Min(0xFFFF, numberFilter) > highNum))
                {
                    return CostForOutOfRangeNumber;
                }

                return 0;
            }
            else if (NumberRangeFilterType == NumberFilterType.PreferHighest)
            {
                return (int)(Math.Max(MaxNumberRangeValue - highNum, 0) / (double)MaxNumberRangeValue * MaxCostForSmallNumberRangeMaximum);
            }

            return 0;
        }

        private static int GetSkipCost(bool applySkipCost)
        {
            return applySkipCost ? CostForOptionalToken : 0;
        }
    }
}
