using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zennetia.GeoBase.Addresses;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Normalization;

namespace Zennetia.GeoBase.Geocoding
{
	/// <summary>
	/// Every node lives in Nodes, and each node's NodeIndex must equal its position there. Methods
	/// that add or insert nodes call UpdateNodeIndexes afterwards; ForkNodeAtStartOfNode can insert
	/// a new root at position 0, which shifts every index. Node 0 is treated as the start of the
	/// graph by StartIndex and OriginalQuery.
	/// </summary>
	internal class AddressQueryGraph
	{
		#region Constants

		/// <summary>
		/// Options for matching value text against ordinary nodes: TryAdvance uses them for value
		/// increments, and ConsumeRemainderOfNode and TryAdvanceToEndOfToken use them for node
		/// text.
		/// </summary>
		internal const MathUtil.EditDistanceOptions EditDistanceFlags = MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch | MathUtil.EditDistanceOptions.RequireDigitMatches;
		/// <summary>
		/// Chosen by ConsumeRemainderOfNode for post code nodes that allow fuzzy matching; it
		/// differs from EditDistanceFlags only by leaving out RequireDigitMatches.
		/// </summary>
		internal const MathUtil.EditDistanceOptions PostCodeEditDistanceFlags = MathUtil.EditDistanceOptions.AllowTranspositions | MathUtil.EditDistanceOptions.RequireFirstCharacterMatch;
		internal const int MinTokenLengthForNonZeroEditDistance = 3;
		/// <summary>
		/// Unit prices of each error kind; Node.Cost and ErrorCounts multiply an error's size or a
		/// tally by these, e.g. a SkipToken error of size 2 costs 2 × 340 = 680 while one fuzzy
		/// character costs 250.
		/// </summary>
		internal const int CostForNeighbouringRegion = 200;
		internal const int CostForOptionalToken = 150;
		internal const int CostForIncorrectLabel = 250;
		internal const int CostForApproximateSubstitute = 180;
		internal const int CostForDuplicateSubstitute = 300;
		internal const int CostForSkippingToken = 340;
		/// <summary>
		/// Error sizes given to skip substitutes by AddDuplicateTokenSubstitutions: skipping one
		/// token costs 2 × 340 = 680, skipping two costs 3 × 340 = 1020, which is less than two
		/// separate one-token skips (1360).
		/// </summary>
		internal const int ErrorSizeSingleSkip = 2;
		internal const int ErrorSizeDoubleSkip = 3;
		/// <summary>
		/// Node.Cost adds a Prefix error's size unscaled, the same as a unit price of 1;
		/// ErrorCounts.ErrorCost leaves prefix errors out altogether.
		/// </summary>
		internal const int CostForPrefix = 1;
		#endregion

		/// <summary>
		/// Set by Splice when a graph is attached at the end of the primary query. While true,
		/// IsEffectiveEndOfComponent accepts a component end only at a leaf or before a transition
		/// marked IsExplicitEndOfPrimaryQuery, unless the caller passes isSubtree.
		/// </summary>
		internal bool HasExplicitEndOfPrimaryQuery;
		/// <summary>
		/// Sentinel id meaning "the graph ends here" in the id sets built by
		/// AddNodeIdsForEmptyTraversal and compared in FindEndTransition; it never names a real
		/// node.
		/// </summary>
		const int NodeIndexForEndOfGraph = int.MaxValue;

		/// <summary>
		/// One route found by TryAdvanceEmptyNodesToQueryEnd: the index it reaches, the summed
		/// Node.Cost along it and the errors collected, so the cheapest route can be picked.
		/// </summary>
		private class CostedIndex
        {
			public Index Index;
			public int Cost;
			public List<MatchError> MatchErrors;
        }
        #region Graph Traversal
		/// <summary>
		/// Represents a position within the tree formed from the tokens in the search query. A <see cref="Node"/> index corresponds to a token in the query and whether the index is at the
		/// end of the token, at the end of the component, etc.
		/// </summary>
		internal struct Index
		{
			#region Fields

			/// <summary>
			/// Position of the node in AddressQueryGraph.Nodes. The Is… flags below are derived
			/// from this and IndexWithinNode by SetIndexFlags, and go stale whenever either changes
			/// without a call to it.
			/// </summary>
			public int NodeIndex;
			/// <summary>
			/// Offset in the flattened query text: node text plus 1 for each space transition and 2
			/// for each ", " transition crossed, e.g. the start of "b" in "a, b" is 1 + 2 = 3.
			/// </summary>
			public int CharacterIndex;
			/// <summary>
			/// Characters of this node's Query already passed; it equals Query.Length at the end of
			/// the node, which is how IsEndOfNode is computed.
			/// </summary>
			public int IndexWithinNode;
			public bool IsEndOfNode;
			public bool IsEndOfToken;
			public bool IsEndOfComponent;
			public bool IsEndOfQuery;

			#endregion

			#region Methods

			/// <summary>
			/// On the same node it compares offsets within the node. Otherwise it walks forward
			/// from this index's node along OriginalChild links: meeting otherIndex's node means
			/// this index comes first and is not deeper, while running off the chain (no child
			/// transition or no original child) counts as deeper. FindSubstituteStartPosition uses
			/// this to stop reusing original nodes once it has passed the substitute's end.
			/// </summary>
			internal bool IsDeeperThan(Index otherIndex, AddressQueryGraph graph)
			{
				Index ourIndex = this;
				// If we're on the same node, just compare what's inside the node
				if (ourIndex.NodeIndex == otherIndex.NodeIndex)
					return this.IndexWithinNode > otherIndex.IndexWithinNode;
				// Traverse down the path from ourselves looking for 'otherIndex'
				int nodeIndexToCheck = ourIndex.NodeIndex;
				while (nodeIndexToCheck != otherIndex.NodeIndex)
				{
					var node = graph.Nodes[nodeIndexToCheck].ChildNodeInfo;
					if (node == null || node.OriginalChild == null)
						return true;
					nodeIndexToCheck = node.OriginalChild.NodeIndex;
				}

				return false;
			}

			#endregion
		}
		/// <summary>
		/// Per-component state carried through one search. AdvanceToChildNodes sets the AllWords
		/// and final-word flags on entering a node with that ComponentPosition, TryAdvance sets
		/// NonEmptyNodeTraversed once any character is consumed, and ForbidFirstWordSubstitute once
		/// a token ends on the original path after such content. From then on
		/// ChildSatisfiesSubstitutionRestrictions refuses FirstWord substitutes.
		/// </summary>
		[Flags]
		internal enum CurrentComponentFlags
		{
			None = 0,
			TraversingFinalWordSubstitute = 1,
			TraversingAllWordsSubstitute = 1 << 1,
			NonEmptyNodeTraversed = 1 << 2,
			ForbidFirstWordSubstitute = 1 << 3,
		}

		/// <summary>
		/// Bit flags on nodes and substitutes; a child is entered only when its type shares a bit
		/// with the caller's allowed mask. Street and Region have non-prefix twins at exactly 1024
		/// times their value (1 → 1 &lt;&lt; 10, 2 → 1 &lt;&lt; 11), which InPrefixSubstitute
		/// depends on.
		/// </summary>
		[Flags]
		internal enum SubstituteType
		{
			None = 0,
			Street = 1,
			Region = 1 << 1,
			PostCode = 1 << 2,
			StreetNumber = 1 << 3,
			Unit = 1 << 4,
			NeighbouringRegion = 1 << 5,
			NeighbouringRegionContainer = 1 << 6,
			CrossStreet = 1 << 7,
			MultiwordFirstWordSubstitute = 1 << 8,
			Skip = 1 << 9,
			StreetNonPrefix = 1 << 10,
			RegionNonPrefix = 1 << 11,
			SuffixOnly = 1 << 14,
			/// <summary>
			/// Not a type of its own: its value equals StreetNonPrefix, and InPrefixSubstitute
			/// multiplies Street or Region by it to reach their non-prefix bits.
			/// </summary>
			NonPrefixMultiplier = 1024,
			SubStreetInfo = StreetNumber | Unit,
			/// <summary>
			/// Types whose nodes carry their data in ExtraData. An empty node of these types that
			/// still holds data is not IsEmpty, and SplitNode moves the data when it splits such a
			/// node.
			/// </summary>
			MetaDataTypes = PostCode | SubStreetInfo | NeighbouringRegionContainer | CrossStreet,
			SemiExclusivePath = SuffixOnly,
			/// <summary>
			/// These bits are absent from NoRestrictions, so a node of default type never admits
			/// them and GetAllowedSubstituteTypes never bans them. FullyExclusivePath substitutes
			/// skip node reuse in FindSubstituteStartIndex, and any ExclusivePath substitute
			/// becomes a single node in MakeSubstituteNodes.
			/// </summary>
			FullyExclusivePath = MetaDataTypes | MultiwordFirstWordSubstitute | Skip,
			ExclusivePath = FullyExclusivePath | SemiExclusivePath,
			ExcludeFromPrimaryQuery = Skip,
			/// <summary>
			/// Every bit except the exclusive ones, e.g. it includes Street, Region,
			/// StreetNonPrefix and RegionNonPrefix but not Skip or PostCode. It is the default type
			/// of new nodes and of SubstitutionInfo.
			/// </summary>
			NoRestrictions = int.MaxValue & ~ExclusivePath,
		}

		/// <summary>
		/// Lets IsEffectiveEnd pass its predicates an Index by reference, like the rest of the
		/// traversal code.
		/// </summary>
		private delegate bool RefPredicate<T>(ref T obj);

		/// <summary>
		/// Represents either a leaf-node or inner-node that links to the next set of Nodes.
		/// </summary>
		internal class NodeTransition
		{
			#region Fields

			/// <summary>
			/// A transition is shared by all its ParentNodes and fans out to its ChildNodes.
			/// IsTokenChange puts a space between parent and child text; IsExplicitComponentChange
			/// widens that to ", " only together with it, though SetIndexFlags reads it on its own
			/// for IsEndOfComponent.
			/// </summary>
			public bool IsTokenChange;
			public bool IsExplicitComponentChange;
			/// <summary>
			/// Marked by Splice on the transition into a graph attached at the end of the primary
			/// query; read by IsEffectiveEndOfComponent.
			/// </summary>
			public bool IsExplicitEndOfPrimaryQuery;
			/// <summary>
			/// Length of the ", " text that ToString returns for a component change.
			/// </summary>
			public const int ComponentChangeLength = 2; 
			
			/// <summary>
			/// Children in the order added, the first being OriginalChild. ParentNodes is kept in
			/// step by Node.ChildNodeInfo's setter, not by this class.
			/// </summary>
			public List<Node> ChildNodes = new List<Node>();
			public List<Node> ParentNodes = new List<Node>();
			public Node OriginalChild;
			/// <summary>
			/// Becomes true once any original-path child is added; AddChildNode never clears it.
			/// </summary>
			public bool IsOriginalPath;

			#endregion

			#region Methods

			/// <summary>
			/// Does not set the child's ParentNodeInfo. Because the first child added becomes
			/// OriginalChild, the original-path child has to be added before any substitute branch
			/// for OriginalChild to follow the original text.
			/// </summary>
			public void AddChildNode(Node node)
			{
				ChildNodes.Add(node);
				if (node.IsOriginalPath)
					IsOriginalPath = true;
				if (OriginalChild == null)
					OriginalChild = node;
			}

			#endregion

			#region Properties

			/// <summary>
			/// Separator width this transition adds to Index.CharacterIndex: 0 without a token
			/// change, 1 for a space, 2 for ", ". A component change without a token change adds 0.
			/// </summary>
			public int CharacterLength
			{
				get
				{
					int length = 0;
					if (IsTokenChange)
					{
						length++;
						if (IsExplicitComponentChange)
							length++;
					}
					return length;
				}
			}

			#endregion

			#region Overrides

			/// <summary>
			/// The separator text whose length CharacterLength gives; GetMatchedString,
			/// FindRootsForSuffixCandidates and OriginalQuery rebuild query text from it.
			/// </summary>
			public override string ToString()
			{
				if (IsTokenChange)
				{
					if (!IsExplicitComponentChange)
						return ' '.ToString();
					else
						return ", ";
				}
				return string.Empty;
			}

			#endregion

		}

		/// <summary>
		/// A single point in the string we're traversing.
		/// </summary>
		internal class Node
		{
			#region Fields

			/// <summary>
			/// Backing field for ChildNodeInfo, whose setter keeps the transition's ParentNodes
			/// list in step.
			/// </summary>
			private NodeTransition _childNodeInfo;
			private List<MatchError> _matchErrors = new List<MatchError>();
			/// <summary>
			/// Set on the first node of a substitute chain when the substitute did not reuse
			/// existing nodes. AddSubstitute(StringSubstitution) keeps only such nodes as
			/// equivalent end points, and ChildSatisfiesSubstitutionRestrictions refuses them
			/// inside an AllWords substitute.
			/// </summary>
			public bool IsStartOfSubstitute;
			public NormalizationProfile.ComponentPosition ComponentPosition;
			/// <summary>
			/// All bits set admits every region level; AdjustNodeSubstituteTypes ORs further bits
			/// into it.
			/// </summary>
			public ushort RegionLevelMask = ushort.MaxValue;

			#endregion

			#region Constructors

			/// <summary>
			/// A bare node: off the original path, type NoRestrictions, with no transitions.
			/// </summary>
			public Node(string value)
			{
				this.Query = value;
				this.IsOriginalPath = false;
				this.SubstituteType = SubstituteType.NoRestrictions;
				this.ExtraData = null;
			}
			
			/// <summary>
			/// Assigning ChildNodeInfo through the property adds this node to
			/// transition.ParentNodes. ParentNodeInfo is a plain property, so the node is not added
			/// to parentTransition.ChildNodes; callers still call AddChildNode.
			/// </summary>
			public Node(string value, NodeTransition transition, NodeTransition parentTransition, SubstituteType substituteType)
				: this(value)
			{
					this.ChildNodeInfo = transition;
					this.ParentNodeInfo = parentTransition;
					this.SubstituteType = substituteType;
			}

			/// <summary>
			/// True when the node's mask shares a bit with the mask NormalizationProfile gives for
			/// that level.
			/// </summary>
			internal bool IsAllowedRegionLevel(int regionLevel)
			{
				ushort mask = NormalizationProfile.GetRegionLevelMask(regionLevel);
				return (this.RegionLevelMask & mask) > 0;
			}

			/// <summary>
			/// Copies the data, copies the match-error entries into this node's own list, and keeps
			/// the old NodeIndex, which the copy mappings look nodes up by. Transitions are left
			/// null and rebuilt by RecreateTransitionsForCopiedNodes.
			/// </summary>
			public Node(Node baseNode)
			{
				this.Query = baseNode.Query;
				this.IsOriginalPath = baseNode.IsOriginalPath;
				this.SubstituteType = baseNode.SubstituteType;
				this.ExtraData = baseNode.ExtraData;
				this.NodeIndex = baseNode.NodeIndex;
				this.ComponentPosition = baseNode.ComponentPosition;
				this.RegionLevelMask = baseNode.RegionLevelMask;
				this.IsStartOfSubstitute = baseNode.IsStartOfSubstitute;
				this.AddMatchErrors(baseNode.MatchErrors);
			}
			#endregion

			#region Properties

			public string Query
			{
				get;
				set;
			}

			public int NodeIndex
			{
				get;
				set;
			}

			/// <summary>
			/// Assigning the same transition again is ignored. Otherwise the node leaves the old
			/// transition's ParentNodes and joins the new one's; ChildNodes and the children's
			/// ParentNodeInfo are not touched.
			/// </summary>
			public NodeTransition ChildNodeInfo
			{
				get
				{
					return _childNodeInfo;
				}
				set
				{
					if (ReferenceEquals(_childNodeInfo, value))
						return;
					if (_childNodeInfo != null)
						_childNodeInfo.ParentNodes.Remove(this);
					if (value != null)
						value.ParentNodes.Add(this);
					_childNodeInfo = value;
				}
			}

			public NodeTransition ParentNodeInfo
			{
				get;
				set;
			}

			public bool IsOriginalPath
			{
				get;
				set;
			}

			/// <summary>
			/// False once the node carries a DuplicateToken or SkipToken error. AdvanceToChildNodes
			/// and AllIndexesByTraversingEmptyNodes then set ProhibitPostLabelMatch for the rest of
			/// that path.
			/// </summary>
			public bool CanTraverseAfterPrefixMatch
			{
				get
				{
					return !MatchErrors.Exists((error) => error.ErrorType == MatchType.DuplicateToken || error.ErrorType == MatchType.SkipToken);
				}
			}

			public void AddMatchErrors(List<MatchError> errors)
			{
				_matchErrors.AddRange(errors);
			}

			/// <summary>
			/// Returns the node's own list rather than a copy; AllMatchErrors builds a copy
			/// instead.
			/// </summary>
			public List<MatchError> MatchErrors
			{
				get
				{
					return _matchErrors;
				}
			}

			/// <summary>
			/// Returns a fresh list: the stored errors plus one size-1 Neighbour error for a
			/// neighbouring-region container or, failing that, one size-1 OptionalToken error when
			/// ExtraData is an exclusion regex match. ErrorCounts.AddErrorCounts(Node) counts
			/// through this list.
			/// </summary>
			public List<MatchError> AllMatchErrors
			{
				get
				{
					var matchErrors = new List<MatchError>(MatchErrors);
					if (IsNeighbourSubstitution)
						matchErrors.Add(new MatchError(MatchType.Neighbour, 1));
					else if (IsOptionalTokenSubstitution)
						matchErrors.Add(new MatchError(MatchType.OptionalToken, 1));

					return matchErrors;
				}
			}

			/// <summary>
			/// Prices the node: a flat 200 for a neighbouring-region container or 150 for an
			/// optional token, plus each stored error's size times its unit cost, with Prefix
			/// errors at 1 per unit. For example, a neighbour container holding one
			/// ApproximateSubstitution error of size 1 costs 200 + 180 = 380. Neighbour and
			/// OptionalToken entries in the stored list add nothing here.
			/// </summary>
			public int Cost
			{
				get
				{
					int cost = 0;
					if (IsNeighbourSubstitution)
						cost += CostForNeighbouringRegion;
					else if (IsOptionalTokenSubstitution)
						cost += CostForOptionalToken;

					foreach (var matchError in this._matchErrors)
					{
						if (matchError.ErrorType == MatchType.ApproximateSubstitution)
							cost += CostForApproximateSubstitute * matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.DuplicateToken)
							cost += CostForDuplicateSubstitute * matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.SkipToken)
							cost += CostForSkippingToken * matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.Fuzzy)
							cost += CostForIncorrectLabel * matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.Prefix)
							cost += matchError.ErrorSize;
					}
					
					return cost;
				}
			}

			public SubstituteType SubstituteType
			{
				get;
				set;
			}

			public object ExtraData
			{
				get;
				set;
			}

			/// <summary>
			/// Empty means no text and a type other than None. A metadata node (such as a post
			/// code) that still holds its ExtraData counts as content. Empty nodes are the ones the
			/// empty-node walkers may cross without consuming characters.
			/// </summary>
			public bool IsEmpty
			{
				get
				{
					return Query.Length == 0 && SubstituteType != SubstituteType.None && (((this.SubstituteType & SubstituteType.MetaDataTypes) == 0) || this.ExtraData == null);
				}
			}

			/// <summary>
			/// Tests only the NeighbouringRegionContainer bit, not NeighbouringRegion.
			/// </summary>
			public bool IsNeighbourSubstitution
			{
				get
				{
					return (this.SubstituteType & SubstituteType.NeighbouringRegionContainer) > 0;
				}
			}

			public bool IsOptionalTokenSubstitution
			{
				get
				{
					if (ExtraData == null)
						return false;
					return this.ExtraData is TokenizedQuery.ExclusionRegexMatch;
				}
			}

			public bool IsSkipToken
			{
				get
				{
					return this.MatchErrors.Any((error) => error.ErrorType == MatchType.SkipToken);
				}
			}
			#endregion

			/// <summary>
			/// For example, with primarySubstituteType Street (1) the mask is 1024
			/// (StreetNonPrefix), so a substitute node lacking that bit counts as part of a prefix
			/// substitute. Original-path nodes never do.
			/// </summary>
			public bool InPrefixSubstitute(SubstituteType primarySubstituteType)
			{
				// The non-prefix flag of each type is the type multiplied by 1024.
				return !this.IsOriginalPath && ((int)this.SubstituteType & ((int)primarySubstituteType * (int)SubstituteType.NonPrefixMultiplier)) == 0;
			}
		}

		/// <summary>
		/// Result of the component-level advances: where the index ended and the errors of the
		/// nodes entered on the way.
		/// </summary>
		internal class SimpleAdvanceResult
		{
			public Index Index;
			public ErrorCounts Errors;
			public SimpleAdvanceResult(ref Index index, ErrorCounts errors)
			{
				this.Index = index;
				this.Errors = errors;
			}
		}


		/// <summary>
		/// Represents a possible point in the query that the input value can be at after an advance operation.
		/// </summary>
		internal class AdvanceResult
		{
			#region Fields

			public Index Index;
			public ErrorCounts ErrorCounts;
			/// <summary>
			/// Path back from the last node entered, newest first; null unless the search asked for
			/// a traversal path.
			/// </summary>
			public NodeTraversalPath TraversalPath;
			/// <summary>
			/// Trailing characters of the searched value left unmatched. TryAdvanceSearch caps it
			/// at the value's length, and any positive value makes the result a prefix match.
			/// </summary>
			public int UnconsumedLength;
			/// <summary>
			/// Street number and units merged by CreateMergedSubStreetInfo along this path.
			/// </summary>
			public SubStreetInfo SubStreetInfoMatched;
			public CrossStreetInfo CrossStreetInfoMatched;
			/// <summary>
			/// Set when a street number or unit node was entered away from the start of a label;
			/// the value is then not fed into later nodes.
			/// </summary>
			public bool DisallowSubsequentLabelTraversal;
			public bool InErrorTolerantPostCodePortion;
			public bool LimitSubsequentTraversalInTokenToOriginalPath;
			public CurrentComponentFlags ComponentFlags;
			public bool ProhibitPostLabelMatch;
			/// <summary>
			/// Expected substitution errors not yet matched by a node during insertion walks;
			/// VerifyMatchErrors removes each one as a node accounts for it.
			/// </summary>
			public List<MatchError> UnmatchedInsertionErrors;
			public bool WasSubstituteMatch;
			public StringSimilarityUtil.FuzzyMatchState FuzzyMatchState;

			#endregion

			#region Constructors

			/// <summary>
			/// A shallow copy: the traversal path, fuzzy state, sub-street and cross-street info
			/// and error list are shared with other.
			/// </summary>
			public AdvanceResult(AdvanceResult other)
				: this(other.Index, other.ErrorCounts, other.FuzzyMatchState, other.TraversalPath, other.UnconsumedLength, other.DisallowSubsequentLabelTraversal, other.InErrorTolerantPostCodePortion
					, other.SubStreetInfoMatched, other.CrossStreetInfoMatched, other.LimitSubsequentTraversalInTokenToOriginalPath
					, other.WasSubstituteMatch, other.ComponentFlags, other.ProhibitPostLabelMatch, other.UnmatchedInsertionErrors)
			{
			}

			#endregion

			#region Properties

			public bool WasPrefixMatch
			{
				get
				{
					return UnconsumedLength > 0;
				}
			}

			/// <summary>
			/// Inside the error-tolerant part of a post code, yet the prefix distance is already
			/// beyond the allowed maximum (negative).
			/// </summary>
			public bool IsMultiCharacterPostCodeError
			{
				get
				{
					return InErrorTolerantPostCodePortion && FuzzyMatchState.BestDistanceForPrefixOfString1 < 0;
				}
			}
			#endregion

			public AdvanceResult(Index index, ErrorCounts numberOfErrors, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, NodeTraversalPath traversalPath, int unconsumedValueLength, bool disallowSubsequentLabelTraversal,
				bool inErrorTolerantPostCodePortion, SubStreetInfo subStreetInfo, CrossStreetInfo crossStreetInfo, bool limitSubsequentTraversalInTokenToOriginalPath, bool wasSubstituteMatch, CurrentComponentFlags componentFlags,
				bool prohibitPostLabelMatch, List<MatchError> unmatchedErrors)
			{
				this.Index = index;
				this.ErrorCounts = numberOfErrors;
				this.FuzzyMatchState = fuzzyMatchState;
				this.TraversalPath = traversalPath;
				this.UnconsumedLength = unconsumedValueLength;
				this.DisallowSubsequentLabelTraversal = disallowSubsequentLabelTraversal;
				this.InErrorTolerantPostCodePortion = inErrorTolerantPostCodePortion;
				this.SubStreetInfoMatched = subStreetInfo;
				this.CrossStreetInfoMatched = crossStreetInfo;
				this.LimitSubsequentTraversalInTokenToOriginalPath = limitSubsequentTraversalInTokenToOriginalPath;
				this.WasSubstituteMatch = wasSubstituteMatch;
				this.ComponentFlags = componentFlags;
				this.ProhibitPostLabelMatch = prohibitPostLabelMatch;
				this.UnmatchedInsertionErrors = unmatchedErrors;
			}

			/// <summary>
			/// Rebuilds the text matched since prevIndex by walking TraversalPath backwards,
			/// prepending each node's Query and, while more is needed, its parent transition's
			/// separator, then keeping the last matchedLength characters. For example, from the
			/// start of "main" (character 0) to the end of "st" (character 7) on the path st → main
			/// it builds "st", then " st", then "main st". With no traversal path it returns an
			/// empty string.
			/// </summary>
			public string GetMatchedString(AddressQueryGraph queryGraph, Index prevIndex)
			{
				int matchedLength = this.Index.CharacterIndex - prevIndex.CharacterIndex;
				string matchedString = string.Empty;
				var traversalPath = TraversalPath;
				bool reachedPreviousIndex = false;
				while (matchedString.Length < matchedLength && traversalPath != null && !reachedPreviousIndex)
				{
					var node = queryGraph.Nodes[traversalPath.NodeIndex];
					traversalPath = traversalPath.Parent;
					matchedString = node.Query + matchedString;
					reachedPreviousIndex = traversalPath == null || (traversalPath.NodeIndex == prevIndex.NodeIndex && prevIndex.IsEndOfNode);
					if (matchedString.Length < matchedLength && !reachedPreviousIndex)
						matchedString = node.ParentNodeInfo.ToString() + matchedString;
					if (matchedString.Length > matchedLength)
						matchedString = matchedString.Substring(matchedString.Length - matchedLength);
				}
				return matchedString;
			}
		}

		/// <summary>
		/// Error tallies that are not changed after construction. Every Add method returns this
		/// when nothing is added and a new instance otherwise, so the shared Empty instance can be
		/// handed out to all callers.
		/// </summary>
		internal class ErrorCounts
		{
			#region Fields
			public int FuzzyErrors
			{
				get;
				private set;
			}
			public int NeighbourErrors
			{
				get;
				private set;
			}
			public int OptionalTokenErrors
			{
				get;
				private set;
			}
			public int ApproximateSubstituteErrors
			{
				get;
				private set;
			}
			public int DuplicateErrors
			{
				get;
				private set;
			}
			public int SkipErrors
			{
				get;
				private set;
			}
			public int PrefixErrors
			{
				get;
				private set;
			}
			#endregion

			#region Constructors

			public ErrorCounts(ErrorCounts counts)
				: this(counts.FuzzyErrors, counts.NeighbourErrors, counts.OptionalTokenErrors, counts.ApproximateSubstituteErrors, counts.DuplicateErrors, counts.SkipErrors, counts.PrefixErrors)
			{
			}

			public ErrorCounts(int fuzzyErrors, int neighbourErrors, int optionalTokenErrors, int approximateSubstituteErrors, int duplicateErrors, int skipErrors, int prefixErrors)
			{
				this.FuzzyErrors = fuzzyErrors;
				this.NeighbourErrors = neighbourErrors;
				this.OptionalTokenErrors = optionalTokenErrors;
				this.ApproximateSubstituteErrors = approximateSubstituteErrors;
				this.DuplicateErrors = duplicateErrors;
				this.SkipErrors = skipErrors;
				this.PrefixErrors = prefixErrors;
			}

			#endregion

			/// <summary>
			/// Sums ErrorSize per error type. A null sequence gives all zeros, and error types not
			/// listed here are ignored.
			/// </summary>
			public ErrorCounts(IEnumerable<MatchError> matchErrors)
			{
				FuzzyErrors = 0;
				NeighbourErrors = 0;
				OptionalTokenErrors = 0;
				ApproximateSubstituteErrors = 0;
				DuplicateErrors = 0;
				SkipErrors = 0;
				PrefixErrors = 0;

				if (matchErrors != null)
				{
					foreach (var matchError in matchErrors)
					{
						if (matchError.ErrorType == MatchType.Neighbour)
							NeighbourErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.Fuzzy)
							FuzzyErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.OptionalToken)
							OptionalTokenErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.ApproximateSubstitution)
							ApproximateSubstituteErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.DuplicateToken)
							DuplicateErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.SkipToken)
							SkipErrors += matchError.ErrorSize;
						else if (matchError.ErrorType == MatchType.Prefix)
							PrefixErrors += matchError.ErrorSize;
					}
				}
			}

			#region Properties
			/// <summary>
			/// The zero instance returned by Empty; its setters are private, so holders cannot
			/// alter it.
			/// </summary>
			private static ErrorCounts __emptyErrors = new ErrorCounts(0, 0, 0, 0, 0, 0, 0);
			public static ErrorCounts Empty
			{
				get
				{
					return __emptyErrors;
				}
			}

			/// <summary>
			/// Fuzzy errors at 250 each plus NonFuzzyErrorCost, e.g. one fuzzy error and a
			/// SkipToken tally of 2 give 250 + 2 × 340 = 930. Prefix errors are counted but priced
			/// at nothing here.
			/// </summary>
			public int ErrorCost
			{
				get
				{
					return FuzzyErrors * CostForIncorrectLabel + NonFuzzyErrorCost;
				}
			}

			public int NonFuzzyErrorCost
			{
				get
				{
					return NeighbourErrors * CostForNeighbouringRegion
						+ OptionalTokenErrors * CostForOptionalToken
						+ ApproximateSubstituteErrors * CostForApproximateSubstitute
						+ DuplicateErrors * CostForDuplicateSubstitute
						+ SkipErrors * CostForSkippingToken;
				}
			}

			public bool IsEmpty
			{
				get
				{
					return FuzzyErrors == 0 && NeighbourErrors == 0 && OptionalTokenErrors == 0 && ApproximateSubstituteErrors == 0 && DuplicateErrors == 0 && SkipErrors == 0 && PrefixErrors == 0;
				}
			}
			#endregion

			/// <summary>
			/// Adds field by field into a new instance; an empty argument returns this unchanged.
			/// </summary>
			public ErrorCounts AddErrorCounts(ErrorCounts newErrors)
			{
				if (newErrors.IsEmpty)
					return this;

				int newFuzzyErrors = FuzzyErrors + newErrors.FuzzyErrors;
				int newNeighbourErrors = NeighbourErrors + newErrors.NeighbourErrors;
				int newOptionalTokenErrors = OptionalTokenErrors + newErrors.OptionalTokenErrors;
				int newApproximateErrors = ApproximateSubstituteErrors + newErrors.ApproximateSubstituteErrors;
				int newDuplicateErrors = DuplicateErrors + newErrors.DuplicateErrors;
				int newSkippedErrors = SkipErrors + newErrors.SkipErrors;
				int newPrefixErrors = PrefixErrors + newErrors.PrefixErrors;

				return new ErrorCounts(newFuzzyErrors, newNeighbourErrors, newOptionalTokenErrors, newApproximateErrors, newDuplicateErrors, newSkippedErrors, newPrefixErrors);
			}

			/// <summary>
			/// Counts the node's AllMatchErrors, so a neighbour container or optional token node
			/// adds one Neighbour or OptionalToken error even when it stores no errors.
			/// </summary>
			public ErrorCounts AddErrorCounts(Node node)
			{
				var existingErrors = node.AllMatchErrors;
				if (existingErrors.Count == 0)
					return this;

				var newErrors = new ErrorCounts(node.AllMatchErrors);
				return AddErrorCounts(newErrors);
			}

			/// <summary>
			/// Zero returns this instance; otherwise a copy with the fuzzy tally raised.
			/// AddNeighbourErrors below works the same way.
			/// </summary>
			public ErrorCounts AddFuzzyErrors(int newFuzzyErrors)
			{
				if (newFuzzyErrors == 0)
					return this;
				return new ErrorCounts(this) { FuzzyErrors = FuzzyErrors + newFuzzyErrors };
			}

			public ErrorCounts AddNeighbourErrors(int newNeighbourErrors)
			{
				if (newNeighbourErrors == 0)
					return this;
				return new ErrorCounts(this) { NeighbourErrors = NeighbourErrors + newNeighbourErrors };
			}

			/// <summary>
			/// Turns the non-fuzzy tallies back into MatchError entries tagged with regionLevel (8
			/// when omitted), one entry per non-zero kind, each sized by its tally. Fuzzy errors
			/// are not included.
			/// </summary>
			public List<MatchError> GetSubstituteErrorList(int regionLevel = 8)
			{
				var errorList = new List<MatchError>();
				if (NeighbourErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.Neighbour, NeighbourErrors));
				if (OptionalTokenErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.OptionalToken, OptionalTokenErrors));
				if (ApproximateSubstituteErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.ApproximateSubstitution, ApproximateSubstituteErrors));
				if (DuplicateErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.DuplicateToken, DuplicateErrors));
				if (SkipErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.SkipToken, SkipErrors));
				if (PrefixErrors > 0)
					errorList.Add(new MatchError(regionLevel, MatchType.Prefix, PrefixErrors));

				return errorList;
			}
		}

		/// <summary>
		/// One place an advance can stop, with the state gathered on the way.
		/// AllIndexesByTraversingEmptyNodes collects these before GetTerminalIndexes turns each
		/// into an AdvanceResult.
		/// </summary>
		internal class TerminalIndexInfo
		{
			#region Fields
			
			public Index Index;
			public SubStreetInfo SubStreetInfo;
			public ErrorCounts ErrorCounts;
			public bool ProhibitPostLabelMatch;
			public bool ExploringSubstitute;

			#endregion
		}

		/// <summary>
		/// Singly linked list from the latest node back to the first, so branches of one search
		/// share their common tail. GetMatchedString and AdjustNodeSubstituteTypes walk it through
		/// Parent.
		/// </summary>
		internal class NodeTraversalPath
		{
			public NodeTraversalPath Parent;
			public int NodeIndex;

			public NodeTraversalPath(int nodeIndex, NodeTraversalPath parent)
			{
				this.NodeIndex = nodeIndex;
				this.Parent = parent;
			}

			/// <summary>
			/// A null parent means paths are not being tracked and stays null. A node equal to the
			/// current head is not repeated, so moving within one node adds no entry.
			/// </summary>
			public static NodeTraversalPath WrapParent(int nodeIndex, NodeTraversalPath parent)
			{
				if (parent == null || nodeIndex == parent.NodeIndex)
					return parent;
				return new NodeTraversalPath(nodeIndex, parent);
			}
		}
		/// <summary>
		/// Mutable options passed down a search. Branches call Clone before changing a field so
		/// siblings keep their own values; a memberwise copy suffices because every field is a
		/// value type.
		/// </summary>
		internal class AdvanceFlags
		{
			#region Fields

			/// <summary>
			/// Fuzzy budget used when TryAdvance starts a new match state. Zero also forbids
			/// ProcessTokenChangeDuringAdvance from counting a missing word break as a fuzzy error.
			/// </summary>
			public int MaxFuzzyCostPerToken;
			/// <summary>
			/// Set by TryAdvanceSearch. With it, AdvanceToChildNodes skips empty children inside a
			/// token until some content has matched.
			/// </summary>
			public bool IgnoreInitialEmptyNodes;
			/// <summary>
			/// Lets the search cross a token change without the value having a word break there.
			/// </summary>
			public bool AllowFreeInitialTokenChange;
			public bool ExploringSubStreetInfo;
			public bool ExploringPrefixSubstitute;
			public bool AllowSubstituteLazyLoading;
			public bool IsSearching;
			/// <summary>
			/// Makes GetTerminalIndexes keep crossing empty nodes beyond a token end, as
			/// TryAdvanceTrailingEmptyNodesWithTokenChange requires.
			/// </summary>
			public bool TraverseFinalEmptyNodesWithTokenChange;
			/// <summary>
			/// Checked by CreateMergedSubStreetInfo so that a street number sits where
			/// AddressFormatFlags expects it.
			/// </summary>
			public bool IsAtStartOfLabel;
			public bool InErrorTolerantPostCodePortion;
			public bool LimitSubsequentTraversalInTokenToOriginalPath;
			public bool ProhibitPostLabelMatch;
			public bool AllowSkipNodes;
			public AddressFormatFlags AddressFormatFlags = AddressFormatFlags.StreetNumFirst;
			/// <summary>
			/// When set, ChildSatisfiesSubstitutionRestrictions rejects children whose
			/// RegionLevelMask excludes this level.
			/// </summary>
			public int? RegionLevel;
			#endregion

			#region Methods

			public AdvanceFlags Clone()
			{
				return (AdvanceFlags)this.MemberwiseClone();
			}

			#endregion
		}

		/// <summary>
		/// Describes a substitute before it becomes nodes. The defaults match a bare Node:
		/// NoRestrictions, every region level and no errors.
		/// </summary>
		internal class SubstitutionInfo
		{
			#region Fields
			
			public NormalizationProfile.ComponentPosition ComponentPosition;
			public SubstituteType SubstituteType = SubstituteType.NoRestrictions;
			public object ExtraData;
			public ushort RegionLevelMask = ushort.MaxValue;
			public List<MatchError> MatchErrors = new List<MatchError>();

			#endregion
		}
		/// <summary>
		/// Equality looks only at ParentRegionNames. FindSubstituteStartPosition relies on this
		/// when it compares a substitute's ExtraData with a node's to decide whether the two may
		/// share nodes.
		/// </summary>
		internal class NeighbouringRegionData
		{
			#region fields

			public List<MatchError> NeighbourMatchErrors;
			public string[] ParentRegionNames;
			#endregion
			#region overrides
			public override bool Equals(object obj)
			{
				var other = obj as NeighbouringRegionData;
				if (other == null)
					return false;
				return ArrayUtils.Equals(ParentRegionNames, other.ParentRegionNames);
			}

			/// <summary>
			/// Sums the hash of each parent region name, so the order of the names does not change
			/// the result.
			/// </summary>
			public override int GetHashCode()
			{
				int hashCode = 0;
				foreach (var str in ParentRegionNames)
				{
					hashCode += str.GetHashCode();
				}
				return hashCode;
			}
			#endregion
		}

		/// <summary>
		/// Stored as the ExtraData of a NeighbouringRegionContainer node. LazyLoadNode runs
		/// SubstituteCreationAction once and then sets SubstitutesCreated; a false return asks the
		/// caller to cull other nodes at the same query index.
		/// </summary>
		public class NeighbouringRegionPlaceholder
		{
			#region fields
			public Func<AddressQueryGraph, Index, bool> SubstituteCreationAction;
			public bool SubstitutesCreated;
			#endregion
		}

		/// <summary>
		/// Info about a cross street query that allows us to efficiently search for candidates for each cross street.
		/// </summary>
		internal class CrossStreetInfo
		{
			#region fields

			/// <summary>
			/// Several primary-query end keys can map to one state: the first time a key is seen,
			/// RecordStreet2Candidate registers the equivalent keys alongside it.
			/// </summary>
			public Dictionary<uint, CrossStreetState> CrossStreetsByPrimaryQueryEndIndex = new Dictionary<uint, CrossStreetState>();
			/// <summary>
			/// Every state in creation order; the first one is passed to the constructor of each
			/// later state.
			/// </summary>
			List<CrossStreetState> _allCrossStreetStates = new List<CrossStreetState>();
			public AddressQueryGraph StreetNameQueryGraph;
			/// <summary>
			/// Becomes true once any state reports that candidates are impossible; nothing in this
			/// class resets it.
			/// </summary>
			public bool CandidatesImpossible;
			private int _maxCandidatesForEachStreet;

			#endregion
			public CrossStreetInfo(AddressQueryGraph firstStreetSubgraph, int maxCandidatesForEachStreet)
			{
				this.StreetNameQueryGraph = firstStreetSubgraph;
				this._maxCandidatesForEachStreet = maxCandidatesForEachStreet;
			}

			/// <summary>
			/// Creates and registers the state for an unseen end key, then lets that state record
			/// the candidate and returns its answer. A state reporting no possible candidates sets
			/// CandidatesImpossible.
			/// </summary>
			public bool RecordStreet2Candidate(uint candidate, LocationTrieSearchOperation.SearchNode searchNode, LocationTrieSearchOperation outerOp, uint primaryQueryEndIndexKey, uint[] equivalentEndIndexKeys)
			{
				if (!CrossStreetsByPrimaryQueryEndIndex.ContainsKey(primaryQueryEndIndexKey))
				{
					var crossration = _allCrossStreetStates.Count > 0 ? _allCrossStreetStates[0] : null;
					var crossStreetState = new CrossStreetState(outerOp, StreetNameQueryGraph, ref searchNode.EndOfPrimaryQueryIndex,
						crossration, _maxCandidatesForEachStreet);
					_allCrossStreetStates.Add(crossStreetState);
					CrossStreetsByPrimaryQueryEndIndex[primaryQueryEndIndexKey] = crossStreetState;
					foreach (var key in equivalentEndIndexKeys)
					{
						CrossStreetsByPrimaryQueryEndIndex[key] = crossStreetState;
					}
				}

				var info = CrossStreetsByPrimaryQueryEndIndex[primaryQueryEndIndexKey];
				bool candidatesPossible;
				var couldBeNewCandidate = info.RecordStreet2Candidate(candidate, searchNode, out candidatesPossible);
				if (!candidatesPossible)
					CandidatesImpossible = true;
				return couldBeNewCandidate;
			}

			/// <summary>
			/// Returns false at once when any state has exceeded its first-street candidate limit.
			/// Otherwise it runs every state's search, marks CandidatesImpossible when one fails,
			/// and returns true while at least one inner search is unfinished.
			/// </summary>
			public bool SearchForStreet1Candidates(int maxCost)
			{
				bool stillRunning = false;
				if (Street1CandidateLimitExceeded)
					return false;

				foreach (var streetState in _allCrossStreetStates)
				{
					if (!streetState.SearchForStreet1Candidates(maxCost))
						CandidatesImpossible = true;

					stillRunning = stillRunning || !streetState.FinishedInnerSearch;
				}
				return stillRunning;
			}

			public bool Street1CandidateLimitExceeded
			{
				get
				{
					return _allCrossStreetStates.Exists((state) => state.Street1CandidateLimitExceeded);
				}
			}

			public bool Street2CandidateLimitExceeded
			{
				get
				{
					return _allCrossStreetStates.Exists((state) => state.Street2CandidateLimitExceeded);
				}
			}

			internal List<CrossStreetState> AllCrossStreetStates
			{
				get
				{
					return _allCrossStreetStates;
				}
			}
		}

		/// <summary>
		/// A graph attached after the primary query, with the map from its node ids to the ids its
		/// nodes received in the spliced graph.
		/// </summary>
		internal class LinkedGraph
		{
			public AddressQueryGraph Graph;
			public Dictionary<int, int> NodeIndexMappings;
		}

		/// <summary>
		/// A new index at offset 0 of node 0 with its flags computed. Node 0 is the root because
		/// construction adds it first, and CopySubGraph and ForkNodeAtStartOfNode put the root
		/// there.
		/// </summary>
		public Index StartIndex
		{
			get
			{
				var startIndex = new Index() { NodeIndex = 0, IndexWithinNode = 0, CharacterIndex = 0 };
				SetIndexFlags(ref startIndex);
				return startIndex;
			}
		}

		/// <summary>
		/// Moves to the start of the next token following only OriginalChild links; at a leaf it
		/// just moves to the end of the current node.
		/// </summary>
		public Index AdvanceComponentAlongOriginalPath(Index index)
		{
			var node = Nodes[index.NodeIndex];
			var childTransition = node.ChildNodeInfo;
			if (childTransition != null)
			{
				return AdvanceComponent(index, ErrorCounts.Empty, (nodeTransition) => new List<Node>() { nodeTransition.OriginalChild })[0].Index;
			}
			return AdvanceToEndOfNode(index);
		}

		/// <summary>
		/// Moves to the start of every next token reachable through children whose type shares no
		/// bit with ignoredChildrenTypes. When none is found and the index is effectively at the
		/// end of the query, the end of the current node is returned with no errors.
		/// </summary>
		public List<SimpleAdvanceResult> AdvanceComponentIntoAllChildren(Index index, SubstituteType ignoredChildrenTypes)
		{
			var results = AdvanceComponent(index, ErrorCounts.Empty, (nodeTransition) => nodeTransition.ChildNodes.FindAll((childNode) => (ignoredChildrenTypes & childNode.SubstituteType) == 0));
			if (results.Count > 0)
				return results;

			if (IsEffectiveEndOfQuery(ref index))
			{
				var endIndex = AdvanceToEndOfNode(index);
				results.Add(new SimpleAdvanceResult(ref endIndex, ErrorCounts.Empty));
			}
			return results;
		}

		/// <summary>
		/// Moves to the end of the current node, leaving CharacterIndex as it is.
		/// </summary>
		internal Index AdvanceToEndOfNode(Index index)
		{
			var node = Nodes[index.NodeIndex];
			index.IndexWithinNode = node.Query.Length;
			SetIndexFlags(ref index);
			return index;
		}

		/// <summary>
		/// Moves to the start of the next token. It adds the rest of the node's text and the
		/// separator to CharacterIndex, and while transitions carry no token change it recurses
		/// into the chosen children, adding each child's errors. For example, at offset 1 of "main"
		/// with CharacterIndex 1, a space transition gives 1 + 3 + 1 = 5. A node with no children
		/// ends the graph and yields its own end.
		/// </summary>
		private List<SimpleAdvanceResult> AdvanceComponent(Index index, ErrorCounts errors, Func<NodeTransition, List<Node>> childSelectionFunction)
		{
			var node = Nodes[index.NodeIndex];
			index.CharacterIndex += node.Query.Length - index.IndexWithinNode;
			var childTransition = node.ChildNodeInfo;
			if (childTransition == null)
			{
				// We're at the end of the graph.
				index.IndexWithinNode = node.Query.Length;
				SetIndexFlags(ref index);
				return new List<SimpleAdvanceResult>() { new SimpleAdvanceResult(ref index, errors) };
			}

			index.IndexWithinNode = 0;
			index.CharacterIndex += childTransition.CharacterLength;
			var children = childSelectionFunction(childTransition);
			var results = new List<SimpleAdvanceResult>();
			// A child behind a token change is accepted when the transition is on the original
			// path, when the index is effectively at the query end, or when empty nodes from that
			// child lead back to an original-path transition.
			if (childTransition.IsTokenChange)
			{
				foreach (var child in children)
				{
					if (childTransition.IsOriginalPath || IsEffectiveEndOfQuery(ref index) || IsTokenChangeOnEffectiveOriginalPath(child, childSelectionFunction))
					{
						index.NodeIndex = child.NodeIndex;
						SetIndexFlags(ref index);
						results.Add(new SimpleAdvanceResult(ref index, errors.AddErrorCounts(child)));
					}
				}
				return results;
			}

			// No token change yet, keep going through the children.
			foreach (var child in children)
			{
				index.NodeIndex = child.NodeIndex;
				results.AddRange(AdvanceComponent(index, errors.AddErrorCounts(child), childSelectionFunction));
			}
			return results;
		}

		/// <summary>
		/// Breadth-first search through empty nodes starting at node; true as soon as an empty
		/// node's child transition is on the original path. A non-empty starting node gives false.
		/// </summary>
		private bool IsTokenChangeOnEffectiveOriginalPath(Node node, Func<NodeTransition, List<Node>> childSelectionFunction)
		{
			var nodesToCheck = new Queue<Node>();
			nodesToCheck.Enqueue(node);
			while (nodesToCheck.Count > 0)
			{
				var currNode = nodesToCheck.Dequeue();
				if (currNode.Query.Length == 0 && currNode.ChildNodeInfo != null)
				{
					if (currNode.ChildNodeInfo.IsOriginalPath)
						return true;

					foreach (var child in childSelectionFunction(currNode.ChildNodeInfo))
					{
						nodesToCheck.Enqueue(child);
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Feeds the rest of the current node's text into the fuzzy state as graph text, then
		/// descends through children until a token ends, returning one result per token end
		/// reached. Each child's errors are added. Children off the original path (when limited) or
		/// outside allowedSubstitutionTypes are skipped.
		/// </summary>
		public List<AdvanceResult> TryAdvanceToEndOfToken(Index index, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, ErrorCounts errorCounts, SubstituteType allowedSubstitutionTypes, SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo, bool limitSubsequentTraversalInTokenToOriginalPath)
		{
			var node = Nodes[index.NodeIndex];
			string remainingNodeString = node.Query.Substring(index.IndexWithinNode);
			if (remainingNodeString.Length > 0 && fuzzyMatchState.IsValid)
			{
				fuzzyMatchState = StringSimilarityUtil.IncrementalEditDistance(string.Empty, remainingNodeString, EditDistanceFlags, GetIncrementalEditDistanceOptions(node), fuzzyMatchState);
			}

			// Negative means even the best alignment exceeds the allowed distance, so this path is
			// dropped.
			if (fuzzyMatchState.BestDistanceForPrefixOfString1 < 0)
				return new List<AdvanceResult>();

			index.IndexWithinNode = node.Query.Length;
			index.CharacterIndex += remainingNodeString.Length;
			SetIndexFlags(ref index);
			if (index.IsEndOfToken)
			{
				// A token end has been reached, so the walk stops with a single result for this
				// path.
				return new List<AdvanceResult>() { new AdvanceResult(index, errorCounts, fuzzyMatchState, null, 0, false, false, baseSubStreetInfo, crossStreetInfo, limitSubsequentTraversalInTokenToOriginalPath, false, CurrentComponentFlags.None, false, null) };
			}

			var childTransition = node.ChildNodeInfo;
			var results = new List<AdvanceResult>();
			// ChildNodeInfo is non-null here because the end of a node that is not a token end
			// always has a child transition.
			foreach (var child in childTransition.ChildNodes)
			{
				if ((!child.IsOriginalPath && limitSubsequentTraversalInTokenToOriginalPath) || (child.SubstituteType & allowedSubstitutionTypes) == 0)
					continue;

				var childIndex = index;
				childIndex.NodeIndex = child.NodeIndex;
				childIndex.IndexWithinNode = 0;
				SetIndexFlags(ref childIndex);
				var childErrorCounts = errorCounts.AddErrorCounts(child);
				results.AddRange(TryAdvanceToEndOfToken(childIndex, fuzzyMatchState, childErrorCounts, allowedSubstitutionTypes, baseSubStreetInfo, crossStreetInfo, limitSubsequentTraversalInTokenToOriginalPath));
			}
			return results;
		}

		/// <summary>
		/// Takes the first index reached when at least one empty node along OriginalChild can be
		/// crossed; otherwise index is left unchanged.
		/// </summary>
		public void AdvanceEmptyNodesAlongOriginalPath(ref Index index)
		{
			var advancedIndexes = AdvanceEmptyNodes(index, (transition) => new List<Node>() { transition.OriginalChild });
			if (advancedIndexes.Count > 0)
				index = advancedIndexes[0];
		}

		/// <summary>
		/// Moves only while each transition has exactly one empty child; a fork or a lack of empty
		/// children stops the walk there.
		/// </summary>
		public void AdvanceEmptyNodesIfUnique(ref Index index)
		{
			var advancedIndexes = AdvanceEmptyNodes(index, (transition) =>
			{
				var emptyChildren = transition.ChildNodes.FindAll((child) => child.IsEmpty);
				if (emptyChildren.Count == 1)
					return new List<Node>() { emptyChildren[0] };
				return new List<Node>();
			});
			if (advancedIndexes.Count > 0)
				index = advancedIndexes[0];
		}

		/// <summary>
		/// Every deepest index reachable through empty nodes, or an empty list when none can be
		/// crossed. The starting index is not included.
		/// </summary>
		public List<Index> AdvanceAllEmptyNodes(ref Index index)
		{
			return AdvanceEmptyNodes(index, (transition) => transition.ChildNodes);
		}

		/// <summary>
		/// Starts only from the end of a node. It crosses each selected child that is empty and
		/// carries no match errors, adding the separator width to CharacterIndex, and recurses; a
		/// child with nothing further to cross becomes a result itself. Children that have text or
		/// errors end that branch without a result.
		/// </summary>
		private List<Index> AdvanceEmptyNodes(Index index, Func<NodeTransition, List<Node>> childSelectionFunction)
		{
			var advancedIndexes = new List<Index>();
			if (!index.IsEndOfNode)
				return advancedIndexes;

			var node = Nodes[index.NodeIndex];
			var childTransition = node.ChildNodeInfo;
			if (childTransition != null)
			{
				var children = childSelectionFunction(childTransition);
				foreach (var child in children)
				{
					if (child.IsEmpty && child.MatchErrors.Count == 0)
					{
						var childIndex = index;
						childIndex.NodeIndex = child.NodeIndex;
						childIndex.CharacterIndex += node.ChildNodeInfo.CharacterLength;
						childIndex.IndexWithinNode = 0;
						SetIndexFlags(ref childIndex);
						var childIndexes = AdvanceEmptyNodes(childIndex, childSelectionFunction);
						if (childIndexes.Count == 0)
							childIndexes.Add(childIndex);
						advancedIndexes.AddRange(childIndexes);
					}
				}
			}
			return advancedIndexes;
		}

		public bool HasChildSubstreetInfo(Index index)
		{
			var node = Nodes[index.NodeIndex];
			if (node.ChildNodeInfo == null)
				return false;
			return node.ChildNodeInfo.ChildNodes.Exists((childNode) => childNode.ExtraData is SubStreetInfo);
		}

		/// <summary>
		/// A component end, where HasExplicitEndOfPrimaryQuery narrows where the primary query may
		/// end unless isSubtree is set.
		/// </summary>
		public bool IsEffectiveEndOfComponent(ref Index index, bool isSubtree)
		{
			return IsEffectiveEnd(ref index, (ref Index graphIndex) => graphIndex.IsEndOfComponent &&
				(isSubtree || !HasExplicitEndOfPrimaryQuery || Nodes[graphIndex.NodeIndex].ChildNodeInfo == null || Nodes[graphIndex.NodeIndex].ChildNodeInfo.IsExplicitEndOfPrimaryQuery));
		}

		public bool IsEffectiveEndOfQuery(ref Index index)
		{
			return IsEffectiveEnd(ref index, (ref Index graphIndex) => graphIndex.IsEndOfQuery);
		}

		/// <summary>
		/// Tests the index as given and, at the end of a node, again after crossing empty
		/// original-path nodes, so an index followed only by empty original nodes still counts as
		/// an end.
		/// </summary>
		private bool IsEffectiveEnd(ref Index index, RefPredicate<Index> indexPredicate)
		{
			if (indexPredicate(ref index))
				return true;

			if (index.IsEndOfNode)
			{
				// Empty nodes along the original path don't count towards the query.
				var advancedIndex = index;
				AdvanceEmptyNodesAlongOriginalPath(ref advancedIndex);
				return indexPredicate(ref advancedIndex);
			}
			return false;
		}

		/// <summary>
		/// Searches depth first through empty children for a way to the end of the query, pricing
		/// each route as the sum of Node.Cost along it, and moves index to the cheapest. The first
		/// route found wins a tie. For example, if a neighbour container child (200) and an
		/// optional token child (150) both reach the end, the optional route is taken and
		/// substituteCost is 150. Returns false, leaving index unchanged, when no route exists.
		/// </summary>
		internal bool TryAdvanceEmptyNodesToQueryEnd(ref Index index, out int substituteCost, out List<MatchError> matchErrors, bool isStartOfComponent = false)
		{
			substituteCost = 0;
			matchErrors = new List<MatchError>();
			var node = Nodes[index.NodeIndex];
			if (index.IsEndOfQuery)
				return true;

			if (node.ChildNodeInfo == null)
				return false;

			var candidateIndexes = new List<CostedIndex>();
			// Once a component change has been crossed, a LastWord substitute directly after it is
			// not taken.
			isStartOfComponent |= node.ChildNodeInfo.IsExplicitComponentChange;
			foreach (var child in node.ChildNodeInfo.ChildNodes)
			{
				bool isLastWordAtStartOfComponent = child.ComponentPosition == NormalizationProfile.ComponentPosition.LastWord && isStartOfComponent;
				if (!child.IsEmpty || isLastWordAtStartOfComponent)
					continue;

				int childCost;
				List<MatchError> childMatchErrors;
				var childIndex = new Index()
				{
					NodeIndex = child.NodeIndex,
					CharacterIndex = index.CharacterIndex + node.ChildNodeInfo.CharacterLength,
					IndexWithinNode = 0
				};
				SetIndexFlags(ref childIndex);
				if (TryAdvanceEmptyNodesToQueryEnd(ref childIndex, out childCost, out childMatchErrors, isStartOfComponent))
				{
					childMatchErrors.AddRange(child.AllMatchErrors);
					candidateIndexes.Add(new CostedIndex() { Index = childIndex, Cost = childCost + child.Cost, MatchErrors = childMatchErrors });
				}
			}

			if (candidateIndexes.Count == 0)
				return false;

			// Take the cheapest path to the end of the query.
			int bestCost = int.MaxValue;
			foreach (var candidate in candidateIndexes)
			{
				if (candidate.Cost < bestCost)
				{
					index = candidate.Index;
					bestCost = candidate.Cost;
					matchErrors = candidate.MatchErrors;
				}
			}
			substituteCost = bestCost;
			return true;
		}

		/// <summary>
		/// Feeds one character of a replacement with a new fuzzy state (the default budget of 0)
		/// and non-search flags, so VerifyMatchErrors requires each node's errors to come from
		/// expectedSubstitutionErrors. FindSubstituteStartPosition uses this to follow existing
		/// nodes that already spell the replacement.
		/// </summary>
		private List<AdvanceResult> TryAdvanceInsertion(char value, Index index, NodeTraversalPath traversalPath, List<MatchError> expectedSubstitutionErrors, SubstituteType allowedSubstitutionTypes)
		{
			bool skippedLazyLoadingNodes = false;
			bool shouldCullOtherNodesAtSameQueryIndex;
			return TryAdvance(value.ToString(), null, index, SubstituteType.NoRestrictions, allowedSubstitutionTypes, NodeTraversalPath.WrapParent(index.NodeIndex, traversalPath), new AdvanceFlags(),
				CurrentComponentFlags.None, ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, null, null, expectedSubstitutionErrors);
		}

		/// <summary>
		/// Advances an empty value from index, allowing a free token change at a token end and
		/// crossing trailing empty nodes even past token ends.
		/// </summary>
		public List<AdvanceResult> TryAdvanceTrailingEmptyNodesWithTokenChange(Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, AddressFormatFlags addressFormatFlags, SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo)
		{
			bool skippedLazyLoadingNodes = false;
			var flags = new AdvanceFlags()
			{
				AllowFreeInitialTokenChange = true,
				IsSearching = true,
				TraverseFinalEmptyNodesWithTokenChange = true,
				AddressFormatFlags = addressFormatFlags,
				IsAtStartOfLabel = false
			};
			bool shouldCullOtherNodesAtSameQueryIndex;
			return TryAdvance(string.Empty, null, index, primarySubstituteType, allowedSubstitutionTypes, null, flags, CurrentComponentFlags.None, ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo, null);
		}

		/// <summary>
		/// Matches a multi-word label one word at a time, continuing each word from every result of
		/// the previous word and adding the earlier errors to the later results. A result that
		/// stopped inside a word is kept as a prefix match and not extended. Unless
		/// requireFullMatch is set, positions reached after some of the words are also returned as
		/// prefix matches, with UnconsumedLength covering the rest of the label. The out flags OR
		/// together what every word search reported.
		/// </summary>
		public List<AdvanceResult> TryAdvanceSearchWithMultiWordLabel(string fullLabel, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, Index index, int depthWithinSearchStage, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes,
			AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, bool includeTraversalPathInResult, bool requireFullMatch, out bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex,
			SubStreetInfo baseSubStreetInfo = null, CrossStreetInfo crossStreetInfo = null)
		{
			shouldCullOtherNodesAtSameQueryIndex = false;
			string consumedLabel = string.Empty;
			skippedLazyLoadingNodes = false;
			var advancedIndexes = new List<AdvanceResult>()
			{
				new AdvanceResult(index, ErrorCounts.Empty, fuzzyMatchState, null, 0, false, flags.InErrorTolerantPostCodePortion, baseSubStreetInfo, crossStreetInfo,
					flags.LimitSubsequentTraversalInTokenToOriginalPath, flags.ExploringPrefixSubstitute, currentComponentFlags, false, null)
			};
			var prefixMatches = new List<AdvanceResult>();
			var words = SplitLabelAtWordBoundaries(fullLabel);
			for (int wordIndex = 0; wordIndex < words.Length; wordIndex++)
			{
				string word = words[wordIndex];
				var nextIndexes = new List<AdvanceResult>();
				// Words after the first, or every word when an earlier search stage already ran,
				// may also enter SuffixOnly substitutes; e.g. for "main st" the word " st" may
				// take a type-after substitute marked SuffixOnly.
				var wordSubstitutionTypes = wordIndex > 0 || depthWithinSearchStage > 0 ? allowedSubstitutionTypes | SubstituteType.SuffixOnly : allowedSubstitutionTypes;
				// Only the first word may enter neighbouring-region containers.
				if (wordIndex > 0)
					wordSubstitutionTypes &= ~SubstituteType.NeighbouringRegionContainer;

				foreach (var advancedIndex in advancedIndexes)
				{
					// A prefix match already stopped short inside the label, so it is carried
					// along but not advanced.
					if (!advancedIndex.WasPrefixMatch)
					{
						// The shared flags object is reset from each previous result just before
						// its call, so each word search sees that result's post-code and
						// original-path state.
						flags.InErrorTolerantPostCodePortion = advancedIndex.InErrorTolerantPostCodePortion;
						flags.LimitSubsequentTraversalInTokenToOriginalPath = advancedIndex.LimitSubsequentTraversalInTokenToOriginalPath;
						if (wordIndex != 0)
							flags.ExploringSubStreetInfo = false;

						bool wordSkippedLazyLoadingNodes;
						bool wordShouldCull;
						List<AdvanceResult> wordResults;
						// For the first word, or when no path is wanted, a new path starts at the
						// word's start node; later words extend the path of the result they
						// continue.
						if (wordIndex == 0 || !includeTraversalPathInResult)
						{
							wordResults = TryAdvanceSearch(word, advancedIndex.FuzzyMatchState, advancedIndex.Index, primarySubstituteType, wordSubstitutionTypes, flags, advancedIndex.ComponentFlags, includeTraversalPathInResult,
								out wordSkippedLazyLoadingNodes, out wordShouldCull, advancedIndex.SubStreetInfoMatched, advancedIndex.CrossStreetInfoMatched);
						}
						else
						{
							wordResults = TryAdvanceSearch(word, advancedIndex.FuzzyMatchState, advancedIndex.Index, primarySubstituteType, wordSubstitutionTypes, flags, advancedIndex.ComponentFlags, advancedIndex.TraversalPath,
								out wordSkippedLazyLoadingNodes, out wordShouldCull, advancedIndex.SubStreetInfoMatched, advancedIndex.CrossStreetInfoMatched);
						}
						shouldCullOtherNodesAtSameQueryIndex |= wordShouldCull;
						skippedLazyLoadingNodes |= wordSkippedLazyLoadingNodes;

						// Word results start from zero errors, so the errors gathered up to the
						// previous result are added on.
						if (!advancedIndex.ErrorCounts.IsEmpty)
						{
							foreach (var result in wordResults)
							{
								result.ErrorCounts = result.ErrorCounts.AddErrorCounts(advancedIndex.ErrorCounts);
							}
						}
						nextIndexes.AddRange(wordResults);
					}

					// consumedLabel grows at the end of each pass, so this runs from the second
					// word on.
					if (consumedLabel.Length > 0 && !requireFullMatch)
					{
						// Keep the partially matched label as a prefix match unless an equivalent result already exists.
						advancedIndex.UnconsumedLength += fullLabel.Length - consumedLabel.Length;
						// For example, with fullLabel "main st" (7) and consumedLabel "main" (4),
						// a result that stopped after "main" gains 3 unconsumed characters. It is
						// kept only when no next result has the same unconsumed length and prefix
						// status, an equal or lower best distance, and as many skip errors.
						if (!nextIndexes.Exists((result) => result.UnconsumedLength == advancedIndex.UnconsumedLength && result.WasPrefixMatch == advancedIndex.WasPrefixMatch &&
							result.FuzzyMatchState.BestDistance <= advancedIndex.FuzzyMatchState.BestDistance && result.ErrorCounts.SkipErrors == advancedIndex.ErrorCounts.SkipErrors))
						{
							prefixMatches.Add(advancedIndex);
						}
					}
				}

				// When a word matches nothing, the results so far stand as prefix matches only if
				// some words matched and no prefix matches were saved. Otherwise the current
				// results are dropped and only the saved prefix matches can survive.
				if (nextIndexes.Count > 0)
				{
					advancedIndexes = nextIndexes;
				}
				else
				{
					if (consumedLabel.Length > 0 && prefixMatches.Count == 0)
					{
						foreach (var result in advancedIndexes)
						{
							result.UnconsumedLength = fullLabel.Length - consumedLabel.Length;
						}
						break;
					}
					advancedIndexes = new List<AdvanceResult>();
					break;
				}
				consumedLabel += word;
			}

			// With a full match required, results still short of the label survive only at the end
			// of the query.
			if (requireFullMatch)
				advancedIndexes = advancedIndexes.FindAll((result) => !result.WasPrefixMatch || result.Index.IsEndOfQuery);
			else
				advancedIndexes.AddRange(prefixMatches);

			return advancedIndexes;
		}

		/// <summary>
		/// Splits the label before each space, so every word after the first keeps its leading space.
		/// </summary>
		public static string[] SplitLabelAtWordBoundaries(string label)
		{
			var words = new List<string>();
			int wordStart = 0;
			for (int spaceIndex = label.IndexOf(' ', 1); spaceIndex > 0; spaceIndex = label.IndexOf(' ', spaceIndex + 1))
			{
				words.Add(label.Substring(wordStart, spaceIndex - wordStart));
				wordStart = spaceIndex;
			}
			words.Add(label.Substring(wordStart));
			return words.ToArray();
		}

		/// <summary>
		/// Turns on lazy loading of neighbouring-region placeholders in the caller's flags object
		/// before searching, and discards the lazy-loading and cull outputs.
		/// </summary>
		public List<AdvanceResult> TryAdvanceSearch(string value, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, AdvanceFlags flags,
			CurrentComponentFlags currentComponentFlags, bool includeTraversalPathInResult, SubStreetInfo baseSubStreetInfo = null, CrossStreetInfo crossStreetInfo = null)
		{
			flags.AllowSubstituteLazyLoading = true;
			bool skippedLazyLoadingNodes;
			bool shouldCullOtherNodesAtSameQueryIndex;
			return TryAdvanceSearch(value, fuzzyMatchState, index, primarySubstituteType, allowedSubstitutionTypes, flags, currentComponentFlags, includeTraversalPathInResult,
				out skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo);
		}

		/// <summary>
		/// When a path is wanted, it starts with the node the search begins in.
		/// </summary>
		public List<AdvanceResult> TryAdvanceSearch(string value, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, AdvanceFlags flags,
			CurrentComponentFlags currentComponentFlags, bool includeTraversalPathInResult, out bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex, SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo)
		{
			skippedLazyLoadingNodes = false;
			NodeTraversalPath traversalPath = null;
			if (includeTraversalPathInResult)
				traversalPath = new NodeTraversalPath(index.NodeIndex, null);

			return TryAdvanceSearch(value, fuzzyMatchState, index, primarySubstituteType, allowedSubstitutionTypes, flags, currentComponentFlags, traversalPath,
				out skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo);
		}

		private List<AdvanceResult> TryAdvanceSearch(string value, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, AdvanceFlags flags,
			CurrentComponentFlags currentComponentFlags, NodeTraversalPath traversalPath, out bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex, SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo)
		{
			skippedLazyLoadingNodes = false;
			// Lazy loading is allowed only when enabled and containers are among the allowed
			// types; a starting placeholder that cannot be loaded ends the search with no results.
			bool allowLazyLoading = flags.AllowSubstituteLazyLoading && (allowedSubstitutionTypes & SubstituteType.NeighbouringRegionContainer) > 0;
			if (!LazyLoadNode(ref index, allowLazyLoading, ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex))
				return new List<AdvanceResult>();

			// These are written into the caller's flags object, so later calls with the same
			// object keep them.
			flags.IgnoreInitialEmptyNodes = true;
			flags.IsSearching = true;
			var results = TryAdvance(value, fuzzyMatchState, index, primarySubstituteType, allowedSubstitutionTypes, traversalPath, flags, currentComponentFlags,
				ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo, null);
			foreach (var result in results)
			{
				// Caps each result's unconsumed count at the searched value's length.
				result.UnconsumedLength = Math.Min(result.UnconsumedLength, value.Length);
			}
			return results;
		}

		/// <summary>
		/// From the end of a node, returns each post code child holding PostCodeData with an index
		/// at that child's end, with CharacterIndex advanced by the separator and the child's text.
		/// Anywhere else the list is empty.
		/// </summary>
		public List<Pair<TokenizedQuery.PostCodeData, Index>> TryAdvancePostCode(Index index)
		{
			var postCodes = new List<Pair<TokenizedQuery.PostCodeData, Index>>();
			if (!index.IsEndOfNode)
				return postCodes;

			var childTransition = Nodes[index.NodeIndex].ChildNodeInfo;
			if (childTransition == null)
				return postCodes;

			foreach (var child in childTransition.ChildNodes)
			{
				if ((child.SubstituteType & SubstituteType.PostCode) == 0)
					continue;

				var postCodeData = child.ExtraData as TokenizedQuery.PostCodeData;
				if (postCodeData == null)
					continue;

				var postCodeIndex = index;
				postCodeIndex.CharacterIndex += childTransition.CharacterLength + child.Query.Length;
				postCodeIndex.NodeIndex = child.NodeIndex;
				postCodeIndex.IndexWithinNode = child.Query.Length;
				SetIndexFlags(ref postCodeIndex);
				postCodes.Add(new Pair<TokenizedQuery.PostCodeData, Index>(postCodeData, postCodeIndex));
			}
			return postCodes;
		}

		/// <summary>
		/// Folds the searched value into the fuzzy state as the value side of the edit distance. A
		/// null state starts a new one with the flags' per-token budget; an invalid state is passed
		/// on unchanged.
		/// </summary>
		private List<AdvanceResult> TryAdvance(string value, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, NodeTraversalPath traversalData,
			AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, ref bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex, SubStreetInfo baseSubStreetInfo = null, CrossStreetInfo crossStreetInfo = null,
			List<MatchError> expectedSubstitutionErrors = null)
		{
			if (fuzzyMatchState != null)
			{
				if (fuzzyMatchState.IsValid)
					fuzzyMatchState = StringSimilarityUtil.IncrementalEditDistance(value, string.Empty, EditDistanceFlags, MathUtil.IncrementalEditDistanceOptions.None, fuzzyMatchState);
			}
			else
			{
				fuzzyMatchState = StringSimilarityUtil.IncrementalEditDistance(value, string.Empty, EditDistanceFlags, flags.MaxFuzzyCostPerToken);
			}

			return TryAdvance(fuzzyMatchState, index, ErrorCounts.Empty, primarySubstituteType, allowedSubstitutionTypes, traversalData, flags, currentComponentFlags, false,
				ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo, expectedSubstitutionErrors);
		}

		/// <summary>
		/// One search step: consume the current node, then either continue into its children or
		/// report terminal positions. It returns nothing when the value can no longer match, except
		/// inside the error-tolerant part of a post code.
		/// </summary>
		private List<AdvanceResult> TryAdvance(StringSimilarityUtil.FuzzyMatchState matchState, Index index, ErrorCounts errorCount, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, NodeTraversalPath traversalData,
			AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, bool hasMatchedContent, ref bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex, SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo,
			List<MatchError> expectedSubstitutionErrors = null)
		{
			bool inErrorTolerantPostCodePortion = flags.InErrorTolerantPostCodePortion;
			shouldCullOtherNodesAtSameQueryIndex = false;
			var currNode = Nodes[index.NodeIndex];
			// Once inside a street number or unit node, this stays on for the rest of the branch.
			flags.ExploringSubStreetInfo |= (currNode.SubstituteType & SubstituteType.SubStreetInfo) > 0;
			// A token change is free when the step begins at a token end with
			// AllowFreeInitialTokenChange, or while street-number or unit data is being explored.
			bool allowFreeTokenChange = (flags.AllowFreeInitialTokenChange && index.IsEndOfToken) || flags.ExploringSubStreetInfo;
			int startCharacterIndex = index.CharacterIndex;

			index = ConsumeRemainderOfNode(currNode, index, ref matchState, ref inErrorTolerantPostCodePortion);
			if (matchState.BestDistanceForPrefixOfString1 < 0 && !inErrorTolerantPostCodePortion)
				return new List<AdvanceResult>();

			bool childTransitionIsOriginalPath = currNode.ChildNodeInfo != null && currNode.ChildNodeInfo.IsOriginalPath;
			// A token that ends on the original path after real content bars FirstWord substitutes
			// for the rest of the component.
			if (index.IsEndOfToken && childTransitionIsOriginalPath && (currentComponentFlags & CurrentComponentFlags.NonEmptyNodeTraversed) > 0)
				currentComponentFlags |= CurrentComponentFlags.ForbidFirstWordSubstitute;
			if (startCharacterIndex < index.CharacterIndex)
				currentComponentFlags |= CurrentComponentFlags.NonEmptyNodeTraversed;

			// Continue only while value characters remain and the graph can go on: with a free
			// token change short of the query end, or at any point short of a component end. A
			// final-word substitute that has reached a token end on the original path is finished
			// and goes no further.
			bool advanceToChildren = matchState.MinUnmatchedString1SuffixLength > 0
				&& ((allowFreeTokenChange && !index.IsEndOfQuery) || !index.IsEndOfComponent)
				&& !((currentComponentFlags & CurrentComponentFlags.TraversingFinalWordSubstitute) > 0 && index.IsEndOfToken && childTransitionIsOriginalPath);

			if (advanceToChildren)
			{
				var childFlags = flags.Clone();
				childFlags.AllowFreeInitialTokenChange = allowFreeTokenChange;
				// Once inside a node's text the search is no longer at the start of a label, which
				// CreateMergedSubStreetInfo checks for street numbers.
				if (index.IndexWithinNode > 0)
					childFlags.IsAtStartOfLabel = false;
				hasMatchedContent = hasMatchedContent || index.CharacterIndex > startCharacterIndex;
				return AdvanceToChildNodes(index, currNode, matchState, errorCount, primarySubstituteType, allowedSubstitutionTypes, childFlags, currentComponentFlags, hasMatchedContent, traversalData,
					ref skippedLazyLoadingNodes, out shouldCullOtherNodesAtSameQueryIndex, baseSubStreetInfo, crossStreetInfo, inErrorTolerantPostCodePortion, expectedSubstitutionErrors);
			}

			int unconsumedValueLength = matchState.MinUnmatchedString1SuffixLength;
			// Stops here when a search has compared some graph text, or when the whole value is
			// consumed; otherwise the path is dead.
			if ((flags.IsSearching && matchState.String2Length > 0) || unconsumedValueLength == 0)
			{
				return new List<AdvanceResult>(GetTerminalIndexes(index, errorCount, matchState, traversalData, primarySubstituteType, allowedSubstitutionTypes, flags, currentComponentFlags,
					unconsumedValueLength, false, inErrorTolerantPostCodePortion, baseSubStreetInfo, crossStreetInfo, expectedSubstitutionErrors));
			}
			return new List<AdvanceResult>();
		}

		/// <summary>
		/// Consumes node text against the value. Each pass takes no more node characters than value
		/// characters remain, e.g. node "street" with 2 value characters left gives "st". It loops
		/// until the value is consumed or the node ends; every pass moves at least one character,
		/// because AdvanceFuzzyMatchState never trims a slice to nothing.
		/// </summary>
		private Index ConsumeRemainderOfNode(Node currNode, Index index, ref StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, ref bool inErrorTolerantPostCodePortion)
		{
			while (fuzzyMatchState.MinUnmatchedString1SuffixLength > 0 && index.IndexWithinNode < currNode.Query.Length)
			{
				string remainingNodeString = currNode.Query.Substring(index.IndexWithinNode);
				if (remainingNodeString.Length > fuzzyMatchState.MinUnmatchedString1SuffixLength)
					remainingNodeString = remainingNodeString.Substring(0, fuzzyMatchState.MinUnmatchedString1SuffixLength);

				// Post codes that allow fuzzy matching drop the digit requirement and, when there
				// is a fuzzy budget, are matched in two parts below.
				bool supportsFuzzyPostcodes = IsNodeSupportingFuzzyPostcodes(currNode);
				var editDistanceFlags = supportsFuzzyPostcodes ? PostCodeEditDistanceFlags : EditDistanceFlags;
				int errorTolerantLength = 0;
				int exactPrefixLength = 0;
				if (supportsFuzzyPostcodes && fuzzyMatchState.MaxDistance > 0)
				{
					// The first part of a short post code must match exactly, the rest may contain errors.
					var postCodeData = currNode.ExtraData as TokenizedQuery.PostCodeData;
					if (!string.IsNullOrEmpty(postCodeData.MatchedShortPostCode))
					{
						// A short post code is split into an exact first part and an
						// error-tolerant second half, e.g. 5 characters give 3 exact and 2
						// tolerant.
						errorTolerantLength = postCodeData.MatchedShortPostCode.Length / 2;
						exactPrefixLength = postCodeData.MatchedShortPostCode.Length - errorTolerantLength;
					}

					// When this slice crosses from the exact part into the tolerant part, the
					// exact characters are matched on their own first.
					if (errorTolerantLength > 0 && index.IndexWithinNode < exactPrefixLength && index.IndexWithinNode + remainingNodeString.Length > exactPrefixLength)
					{
						int exactLength = exactPrefixLength - index.IndexWithinNode;
						fuzzyMatchState = StringSimilarityUtil.IncrementalEditDistance(string.Empty, remainingNodeString.Substring(0, exactLength), editDistanceFlags, GetIncrementalEditDistanceOptions(currNode), fuzzyMatchState);
						index.CharacterIndex += exactLength;
						index.IndexWithinNode += exactLength;
						remainingNodeString = remainingNodeString.Substring(exactLength);
					}

					// The tolerant part is entered only after the exact part matched with distance
					// 0.
					if (errorTolerantLength > 0 && index.IndexWithinNode == exactPrefixLength && fuzzyMatchState.BestDistanceForPrefixOfString1 == 0)
						inErrorTolerantPostCodePortion = true;
				}

				if (fuzzyMatchState.IsValid)
					fuzzyMatchState = AdvanceFuzzyMatchState(fuzzyMatchState, ref remainingNodeString, editDistanceFlags, GetIncrementalEditDistanceOptions(currNode), inErrorTolerantPostCodePortion);

				index.CharacterIndex += remainingNodeString.Length;
				index.IndexWithinNode += remainingNodeString.Length;
			}
			SetIndexFlags(ref index);
			return index;
		}

		/// <summary>
		/// Feeds the node slice into the state. When the full slice puts the prefix over budget but
		/// the overall distance is still valid, it retries with up to min(MaxDistance, length − 1)
		/// characters trimmed from the end, e.g. MaxDistance 1 and slice "stx" retries "st". If no
		/// shorter slice fits, the full result is kept. Inside a tolerant post code part no
		/// trimming happens. The slice is shortened by ref to what was used.
		/// </summary>
		private StringSimilarityUtil.FuzzyMatchState AdvanceFuzzyMatchState(StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, ref string remainingNodeString, MathUtil.EditDistanceOptions flags,
			MathUtil.IncrementalEditDistanceOptions incrementalFlags, bool inErrorTolerantPostCodePortion)
		{
			var fullMatchState = StringSimilarityUtil.IncrementalEditDistance(string.Empty, remainingNodeString, flags, incrementalFlags, fuzzyMatchState);
			var matchState = fullMatchState;
			int maxTrimmedLength = Math.Min(fullMatchState.MaxDistance, remainingNodeString.Length - 1);
			int trimmedLength = 0;
			// If the whole remainder doesn't match, try consuming less of the node.
			while (matchState.BestDistanceForPrefixOfString1 < 0 && matchState.BestDistance >= 0 && !inErrorTolerantPostCodePortion)
			{
				// Every permitted trim failed, so the full slice's result is kept.
				if (trimmedLength == maxTrimmedLength)
				{
					matchState = fullMatchState;
					trimmedLength = 0;
					break;
				}
				trimmedLength++;
				matchState = StringSimilarityUtil.IncrementalEditDistance(string.Empty, remainingNodeString.Substring(0, remainingNodeString.Length - trimmedLength), flags, incrementalFlags, fuzzyMatchState);
			}

			if (trimmedLength > 0)
				remainingNodeString = remainingNodeString.Substring(0, remainingNodeString.Length - trimmedLength);
			return matchState;
		}

		/// <summary>
		/// Substitute nodes must match the value exactly, except post code nodes that allow fuzzy
		/// matching; original-path nodes use ordinary fuzzy rules.
		/// </summary>
		private MathUtil.IncrementalEditDistanceOptions GetIncrementalEditDistanceOptions(Node node)
		{
			if (!node.IsOriginalPath && !IsNodeSupportingFuzzyPostcodes(node))
				return MathUtil.IncrementalEditDistanceOptions.RequireExactMatch;
			return MathUtil.IncrementalEditDistanceOptions.None;
		}

		/// <summary>
		/// A post code node supports fuzzy matching unless its data says a leading zero was
		/// inferred; PostCodeData is expected on every post code node.
		/// </summary>
		private bool IsNodeSupportingFuzzyPostcodes(Node node)
		{
			return (node.SubstituteType & SubstituteType.PostCode) > 0 && !(node.ExtraData as TokenizedQuery.PostCodeData).HasInferredLeadingZero;
		}

		/// <summary>
		/// Crosses the current node's child transition and tries each child. Children are filtered
		/// by component-position and region rules, the original-path limit, expected errors,
		/// empty-node and type masks, sub-street and cross-street data, and lazy loading. Each
		/// surviving child is matched further by TryAdvance while value remains, or reported as a
		/// terminal position.
		/// </summary>
		private List<AdvanceResult> AdvanceToChildNodes(Index index, Node node, StringSimilarityUtil.FuzzyMatchState matchState, ErrorCounts errorCounts, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes,
			AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, bool hasMatchedContent, NodeTraversalPath traversalData, ref bool skippedLazyLoadingNodes, out bool shouldCullOtherNodesAtSameQueryIndex,
			SubStreetInfo baseSubStreetInfo, CrossStreetInfo crossStreetInfo, bool inErrorTolerantPostCodePortion, List<MatchError> expectedSubstitutionErrors)
		{
			shouldCullOtherNodesAtSameQueryIndex = false;
			var results = new List<AdvanceResult>();
			bool limitToOriginalPath = flags.LimitSubsequentTraversalInTokenToOriginalPath;
			// Crossing a token change may reset the match state, add fuzzy errors or emit terminal
			// results; a false return stops with whatever results were already added.
			if (!ProcessTokenChangeDuringAdvance(ref index, node, results, ref matchState, ref errorCounts, primarySubstituteType, allowedSubstitutionTypes, flags, currentComponentFlags, ref hasMatchedContent,
				traversalData, baseSubStreetInfo, crossStreetInfo, inErrorTolerantPostCodePortion, expectedSubstitutionErrors, ref limitToOriginalPath))
			{
				return results;
			}

			// Every child is entered at offset 0.
			index.IndexWithinNode = 0;
			foreach (var child in node.ChildNodeInfo.ChildNodes)
			{
				if (!ChildSatisfiesSubstitutionRestrictions(currentComponentFlags, flags.RegionLevel, child) || (!child.IsOriginalPath && limitToOriginalPath))
					continue;

				// A node carrying a duplicate or skip error bars post-label matching for the rest
				// of the path.
				bool prohibitPostLabelMatch = flags.ProhibitPostLabelMatch || !child.CanTraverseAfterPrefixMatch;
				// With post-label matching barred, a child is entered only if the value could
				// still finish here.
				if (prohibitPostLabelMatch && matchState.DistanceIfFinal < 0)
					continue;

				List<MatchError> remainingErrors;
				// A child whose errors do not fit the expected errors ends the whole step with no
				// results, discarding results already gathered for earlier children.
				if (!VerifyMatchErrors(child, flags, expectedSubstitutionErrors, out remainingErrors))
					return new List<AdvanceResult>();

				// The value could end at this token change within its budget.
				bool canEndAtTokenChange = matchState.DistanceIfFinal <= matchState.MaxDistance && node.ChildNodeInfo.IsTokenChange;
				// At the start of a search, empty children in the middle of a token are passed
				// over until content has matched, unless the value could end here or the current
				// node is the root or follows a token change.
				bool ignoreEmptyChild = flags.IgnoreInitialEmptyNodes && child.IsEmpty && node.NodeIndex != 0 && !node.ParentNodeInfo.IsTokenChange && !hasMatchedContent && !canEndAtTokenChange;
				// The type must be allowed, and a SuffixOnly child needs SuffixOnly in the allowed
				// mask, e.g. a child bit of 16384 against an allowed bit of 0 is skipped.
				if (ignoreEmptyChild || (child.SubstituteType & allowedSubstitutionTypes) == 0 ||
					(child.SubstituteType & SubstituteType.SuffixOnly) > (allowedSubstitutionTypes & SubstituteType.SuffixOnly))
				{
					continue;
				}

				bool isLazyLoadedNode = (child.SubstituteType & SubstituteType.NeighbouringRegionContainer) > 0 && flags.IsSearching;
				bool isSubStreetInfoNode = (child.SubstituteType & SubstituteType.SubStreetInfo) > 0 && flags.IsSearching;
				bool isCrossStreetNode = (child.SubstituteType & SubstituteType.CrossStreet) > 0 && flags.IsSearching;
				bool disallowSubsequentLabelTraversal = false;
				var subStreetInfo = baseSubStreetInfo;
				// Street number and unit nodes are refused on a cross-street path or when merging
				// with earlier sub-street data fails.
				if (isSubStreetInfoNode)
				{
					if (crossStreetInfo != null)
						continue;
					subStreetInfo = CreateMergedSubStreetInfo(subStreetInfo, child, flags);
					if (subStreetInfo == null)
						continue;
					// Sub-street data met away from the start of a label stops label traversal:
					// the child is reported as terminal rather than matched further.
					if (!flags.IsAtStartOfLabel)
						disallowSubsequentLabelTraversal = true;
				}

				var childCrossStreetInfo = crossStreetInfo;
				// A cross-street node replaces the cross-street info for everything after it.
				if (isCrossStreetNode)
					childCrossStreetInfo = child.ExtraData as CrossStreetInfo;

				index.NodeIndex = child.NodeIndex;
				SetIndexFlags(ref index);
				// After a token change that lands at a component end, only metadata nodes are
				// entered unless the value matched with a final distance of exactly 0.
				if (node.ChildNodeInfo.IsTokenChange && index.IsEndOfComponent && (child.SubstituteType & SubstituteType.MetaDataTypes) == 0 && matchState.DistanceIfFinal != 0)
					continue;

				var childErrorCounts = errorCounts.AddErrorCounts(child);
				bool childShouldCull;
				if (isLazyLoadedNode)
				{
					// Placeholders load only before any content has matched and before any other
					// placeholder was skipped; a failed load may ask the caller to cull.
					if (skippedLazyLoadingNodes || hasMatchedContent)
						continue;
					if (!LazyLoadNode(ref index, flags.AllowSubstituteLazyLoading, ref skippedLazyLoadingNodes, out childShouldCull))
					{
						shouldCullOtherNodesAtSameQueryIndex |= childShouldCull;
						continue;
					}
				}

				var childTraversalPath = NodeTraversalPath.WrapParent(index.NodeIndex, traversalData);
				var childComponentFlags = currentComponentFlags;
				// Entering an AllWords or LastWord substitute sets the matching flag for the rest
				// of the component.
				if (child.ComponentPosition == NormalizationProfile.ComponentPosition.AllWords)
					childComponentFlags |= CurrentComponentFlags.TraversingAllWordsSubstitute;
				if (child.ComponentPosition == NormalizationProfile.ComponentPosition.LastWord)
					childComponentFlags |= CurrentComponentFlags.TraversingFinalWordSubstitute;

				var childFlags = flags.Clone();
				childFlags.ProhibitPostLabelMatch = prohibitPostLabelMatch;
				// Prefix-substitute status starts at a prefix substitute node and is carried
				// across empty nodes.
				childFlags.ExploringPrefixSubstitute = child.InPrefixSubstitute(primarySubstituteType) || (flags.ExploringPrefixSubstitute && child.Query.Length == 0);
				// With value left and label traversal allowed, the child is matched further with
				// fresh per-child flags. Otherwise it is a terminal position when the value is
				// used up or a search is running, and is dropped when neither holds.
				if (matchState.MinUnmatchedString1SuffixLength > 0 && !disallowSubsequentLabelTraversal)
				{
					childFlags.IgnoreInitialEmptyNodes = false;
					// After an optional-token node that nothing has matched yet, the next child
					// may take a free token change.
					childFlags.AllowFreeInitialTokenChange = node.IsOptionalTokenSubstitution && !hasMatchedContent;
					// Sub-street exploration carries on only from a street-number or unit node, or
					// through empty children within a token.
					childFlags.ExploringSubStreetInfo = (node.SubstituteType & SubstituteType.SubStreetInfo) > 0 || (flags.ExploringSubStreetInfo && child.Query.Length == 0 && !node.ChildNodeInfo.IsTokenChange);
					childFlags.InErrorTolerantPostCodePortion = false;
					childFlags.LimitSubsequentTraversalInTokenToOriginalPath = limitToOriginalPath;
					results.AddRange(TryAdvance(matchState, index, childErrorCounts, primarySubstituteType, allowedSubstitutionTypes, childTraversalPath, childFlags, childComponentFlags, hasMatchedContent,
						ref skippedLazyLoadingNodes, out childShouldCull, subStreetInfo, childCrossStreetInfo, remainingErrors));
					shouldCullOtherNodesAtSameQueryIndex |= childShouldCull;
				}
				else if (matchState.MinUnmatchedString1SuffixLength == 0 || flags.IsSearching)
				{
					childFlags.LimitSubsequentTraversalInTokenToOriginalPath = limitToOriginalPath;
					results.AddRange(GetTerminalIndexes(index, childErrorCounts, matchState, childTraversalPath, primarySubstituteType, allowedSubstitutionTypes, childFlags, childComponentFlags,
						matchState.MinUnmatchedString1SuffixLength, disallowSubsequentLabelTraversal, inErrorTolerantPostCodePortion, subStreetInfo, childCrossStreetInfo, remainingErrors));
				}
			}
			return results;
		}

		/// <summary>
		/// During a search every node passes. Otherwise each of the node's errors must remove one
		/// equal entry from a copy of the expected errors, and the remainder is passed on. For
		/// example, expected [DuplicateToken] against a node with [DuplicateToken] leaves an empty
		/// list. With no expected errors, only error-free nodes pass.
		/// </summary>
		private bool VerifyMatchErrors(Node node, AdvanceFlags flags, List<MatchError> expectedSubstitutionErrors, out List<MatchError> remainingErrors)
		{
			remainingErrors = expectedSubstitutionErrors;
			if (flags.IsSearching)
				return true;

			if (expectedSubstitutionErrors == null || expectedSubstitutionErrors.Count == 0)
				return node.MatchErrors.Count == 0;

			remainingErrors = new List<MatchError>(expectedSubstitutionErrors);
			foreach (var error in node.MatchErrors)
			{
				if (!remainingErrors.Remove(error))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Inside an AllWords substitute, only further AllWords nodes that do not start a new
		/// substitute may follow. Once first-word substitutes are forbidden, FirstWord nodes and
		/// AllWords nodes outside such a traversal are refused. A region level limits children by
		/// their RegionLevelMask.
		/// </summary>
		private bool ChildSatisfiesSubstitutionRestrictions(CurrentComponentFlags componentFlags, int? regionLevel, Node child)
		{
			if ((componentFlags & CurrentComponentFlags.ForbidFirstWordSubstitute) > 0)
			{
				if (child.ComponentPosition == NormalizationProfile.ComponentPosition.FirstWord ||
					(child.ComponentPosition == NormalizationProfile.ComponentPosition.AllWords && (componentFlags & CurrentComponentFlags.TraversingAllWordsSubstitute) == 0))
				{
					return false;
				}
			}

			if ((componentFlags & CurrentComponentFlags.TraversingAllWordsSubstitute) > 0)
			{
				if (child.ComponentPosition != NormalizationProfile.ComponentPosition.AllWords || child.IsStartOfSubstitute)
					return false;
			}

			if (regionLevel.HasValue && !child.IsAllowedRegionLevel(regionLevel.Value))
				return false;

			return true;
		}

		/// <summary>
		/// Handles a token change between the current node and its children. Without one, or while
		/// exploring sub-street data, nothing changes. Otherwise it adds the separator to
		/// CharacterIndex and checks that the matched token is acceptable. A value that lacks a
		/// word break here may cross at the price of a fuzzy error. The match state then restarts
		/// for the next token.
		/// </summary>
		private bool ProcessTokenChangeDuringAdvance(ref Index index, Node node, List<AdvanceResult> results, ref StringSimilarityUtil.FuzzyMatchState matchState, ref ErrorCounts errorCount, SubstituteType primarySubstituteType,
			SubstituteType allowedSubstitutionTypes, AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, ref bool hasMatchedContent, NodeTraversalPath traversalData, SubStreetInfo baseSubStreetInfo,
			CrossStreetInfo crossStreetInfo, bool inErrorTolerantPostCodePortion, List<MatchError> expectedMatchErrors, ref bool limitSubsequentTraversalInTokenToOriginalPath)
		{
			if (!node.ChildNodeInfo.IsTokenChange || flags.ExploringSubStreetInfo)
				return true;

			// Crossing a token change lifts any earlier limit to the original path, unless a fuzzy
			// crossing below sets it again.
			limitSubsequentTraversalInTokenToOriginalPath = false;
			index.CharacterIndex += node.ChildNodeInfo.CharacterLength;
			// A negative value means the state offers no word change at this point; otherwise it
			// is the length of value carried into the next token.
			int unmatchedSuffixLength = matchState.UnmatchedString1SuffixLengthForWordChange;
			if (!flags.AllowFreeInitialTokenChange)
			{
				if (unmatchedSuffixLength >= 0)
				{
					hasMatchedContent = true;
				}
				else
				{
					// The value doesn't have a word change here, treat the token change as a fuzzy error.
					if (flags.MaxFuzzyCostPerToken == 0 || flags.ExploringPrefixSubstitute)
						return false;

					// The value text not yet matched: the last MinUnmatchedString1SuffixLength
					// characters of the processed increment.
					string unmatchedSuffix = matchState.PartiallyProcessedString1Increment.Substring(matchState.PartiallyProcessedString1Increment.Length - matchState.MinUnmatchedString1SuffixLength);
					// Remaining value that begins with a digit may not run across a token change.
					if (unmatchedSuffix.Length > 0 && StringSimilarityUtil.IsCharDigit(unmatchedSuffix[0]))
						return false;

					// When the remaining value has no space, the value may also end at this token
					// change. That terminal result is charged DistanceIfFinal fuzzy errors,
					// provided at least 3 graph characters were compared.
					if (unmatchedSuffix.IndexOf(" ", StringComparison.Ordinal) < 0 && matchState.DistanceIfFinal >= 0 && matchState.String2Length >= 3)
					{
						var terminalErrorCount = errorCount.AddFuzzyErrors(matchState.DistanceIfFinal);
						results.AddRange(GetTerminalIndexes(index, terminalErrorCount, matchState.InitialStateForString1Suffix(0), traversalData, primarySubstituteType, allowedSubstitutionTypes, flags,
							currentComponentFlags, 0, false, false, baseSubStreetInfo, crossStreetInfo, expectedMatchErrors));
					}
					// Crossing without a word break costs one fuzzy error and keeps the rest of
					// the next token on the original path.
					errorCount = errorCount.AddFuzzyErrors(1);
					limitSubsequentTraversalInTokenToOriginalPath = true;
				}
			}

			if (unmatchedSuffixLength < 0)
				unmatchedSuffixLength = matchState.MinUnmatchedString1SuffixLength;

			if (!inErrorTolerantPostCodePortion)
			{
				// Outside a tolerant post code part, the finished token must be within budget, and
				// any error needs at least 3 matched characters; e.g. 2 matched characters with
				// distance 1 fail.
				if (matchState.BestDistanceForPrefixOfString1 < 0 || (matchState.MinMatchedStringLength < 3 && matchState.BestDistanceForPrefixOfString1 > 0))
					return false;
				errorCount = errorCount.AddFuzzyErrors(matchState.BestDistanceForPrefixOfString1);
			}

			// The remaining value restarts as a new token match.
			matchState = matchState.InitialStateForString1Suffix(unmatchedSuffixLength);
			return true;
		}

		/// <summary>
		/// Returns a new merge of the earlier sub-street data with this node's data, or null to
		/// refuse the node. A street number is refused when one is already present or when it is
		/// not where the address format puts it. A unit is refused when TryAddUnit rejects it.
		/// </summary>
		private SubStreetInfo CreateMergedSubStreetInfo(SubStreetInfo baseSubStreetInfo, Node node, AdvanceFlags flags)
		{
			var mergedInfo = baseSubStreetInfo == null ? new SubStreetInfo() : new SubStreetInfo(baseSubStreetInfo);
			if ((node.SubstituteType & SubstituteType.StreetNumber) > 0)
			{
				if (mergedInfo.StreetNumber != null)
					return null;

				// The street number has to be where the address format expects it.
				if (((flags.AddressFormatFlags & AddressFormatFlags.StreetNumFirst) > 0 && !flags.IsAtStartOfLabel) ||
					((flags.AddressFormatFlags & AddressFormatFlags.StreetNumLast) > 0 && flags.IsAtStartOfLabel))
				{
					// For example, StreetNumFirst with the number away from the start of a label,
					// or StreetNumLast with it at the start.
					return null;
				}

				var streetNumberInfo = node.ExtraData as SubStreetInfo;
				var existingUnits = mergedInfo.Units;
				mergedInfo = new SubStreetInfo(streetNumberInfo);
				// The number's info replaces the merged data, but the units gathered so far are
				// kept.
				mergedInfo.Units = new List<AddressUnit>(existingUnits);
			}
			else if ((node.SubstituteType & SubstituteType.Unit) > 0)
			{
				var unit = node.ExtraData as AddressUnit;
				if (!mergedInfo.TryAddUnit(unit))
					return null;
			}
			return mergedInfo;
		}

		/// <summary>
		/// Finds the first neighbouring-region placeholder among the children of the node at index
		/// and loads it whatever the flags say. It returns whether the creation action asked to
		/// cull other nodes at that query index. The node is expected to have a child transition.
		/// </summary>
		internal bool ForceLazyLoadingAtIndex(Index index)
		{
			bool shouldCullOtherNodesAtSameQueryIndex = false;
			var placeholderNode = Nodes[index.NodeIndex].ChildNodeInfo.ChildNodes.Find((child) => (child.SubstituteType & SubstituteType.NeighbouringRegionContainer) > 0);
			if (placeholderNode != null)
			{
				var placeholderIndex = IndexByChangingToNode(index, placeholderNode.NodeIndex, false);
				bool skippedLazyLoadedNode = false;
				LazyLoadNode(ref placeholderIndex, true, ref skippedLazyLoadedNode, out shouldCullOtherNodesAtSameQueryIndex);
			}
			return shouldCullOtherNodesAtSameQueryIndex;
		}

		/// <summary>
		/// Non-placeholder nodes pass. An unloaded placeholder is loaded only when allowed;
		/// otherwise skippedLazyLoadedNode is set and this path stops. The creation action runs at
		/// most once, since SubstitutesCreated is set after it, and a false return asks to cull.
		/// The placeholder is usable only if it ends up with children.
		/// </summary>
		private bool LazyLoadNode(ref Index index, bool allowLazyLoading, ref bool skippedLazyLoadedNode, out bool shouldCullOtherNodesAtSameQueryIndex)
		{
			shouldCullOtherNodesAtSameQueryIndex = false;
			var node = Nodes[index.NodeIndex];
			var placeholder = node.ExtraData as NeighbouringRegionPlaceholder;
			if (placeholder == null)
				return true;

			if (!placeholder.SubstitutesCreated)
			{
				if (!allowLazyLoading)
				{
					skippedLazyLoadedNode = true;
					return false;
				}
				shouldCullOtherNodesAtSameQueryIndex = !placeholder.SubstituteCreationAction(this, index);
				placeholder.SubstitutesCreated = true;
			}
			return node.ChildNodeInfo != null;
		}

		/// <summary>
		/// When searching from the end of a node inside a token (or when asked to cross trailing
		/// token ends), every position reachable through allowed empty nodes becomes a result with
		/// its own errors, sub-street data and prefix status. Otherwise the index itself is the
		/// only result.
		/// </summary>
		private IEnumerable<AdvanceResult> GetTerminalIndexes(Index index, ErrorCounts errorCount, StringSimilarityUtil.FuzzyMatchState fuzzyMatchState, NodeTraversalPath parentData, SubstituteType primarySubstituteType,
			SubstituteType allowedSubstitutionTypes, AdvanceFlags flags, CurrentComponentFlags currentComponentFlags, int unconsumedValueLength, bool disallowSubsequentLabelTraversal, bool inErrorTolerantPostCodePortion,
			SubStreetInfo subStreetInfo, CrossStreetInfo crossStreetInfo, List<MatchError> unmatchedErrors)
		{
			if (flags.IsSearching && index.IsEndOfNode && (!index.IsEndOfToken || flags.TraverseFinalEmptyNodesWithTokenChange))
			{
				return ArrayUtils.ConvertAll(AllIndexesByTraversingEmptyNodes(index, primarySubstituteType, allowedSubstitutionTypes, flags, subStreetInfo, errorCount), (terminalIndex) =>
					new AdvanceResult(terminalIndex.Index, terminalIndex.ErrorCounts, fuzzyMatchState, parentData, unconsumedValueLength, disallowSubsequentLabelTraversal, inErrorTolerantPostCodePortion,
						terminalIndex.SubStreetInfo, crossStreetInfo, flags.LimitSubsequentTraversalInTokenToOriginalPath, terminalIndex.ExploringSubstitute, currentComponentFlags, terminalIndex.ProhibitPostLabelMatch, unmatchedErrors));
			}

			return new List<AdvanceResult>()
			{
				new AdvanceResult(index, errorCount, fuzzyMatchState, parentData, unconsumedValueLength, disallowSubsequentLabelTraversal, inErrorTolerantPostCodePortion, subStreetInfo, crossStreetInfo,
					flags.LimitSubsequentTraversalInTokenToOriginalPath, flags.ExploringPrefixSubstitute, currentComponentFlags, flags.ProhibitPostLabelMatch, unmatchedErrors)
			};
		}

		/// <summary>
		/// Lists the start index and every position reachable by crossing empty children whose type
		/// is allowed, and on the original path when limited. Street number and unit nodes merge
		/// their data, and the branch is dropped when merging fails. Inside a token the walk
		/// recurses; at a token end it records that child and stops, unless
		/// TraverseFinalEmptyNodesWithTokenChange lets it go on.
		/// </summary>
		private IEnumerable<TerminalIndexInfo> AllIndexesByTraversingEmptyNodes(Index index, SubstituteType primarySubstituteType, SubstituteType allowedSubstitutionTypes, AdvanceFlags flags, SubStreetInfo baseSubStreetInfo, ErrorCounts errorCounts)
		{
			var terminalIndexes = new List<TerminalIndexInfo>()
			{
				new TerminalIndexInfo()
				{
					Index = index,
					SubStreetInfo = baseSubStreetInfo,
					ErrorCounts = errorCounts,
					ProhibitPostLabelMatch = flags.ProhibitPostLabelMatch,
					ExploringSubstitute = flags.ExploringPrefixSubstitute
				}
			};
			if (index.IsEndOfQuery)
				return terminalIndexes;

			var childTransition = Nodes[index.NodeIndex].ChildNodeInfo;
			foreach (var child in childTransition.ChildNodes)
			{
				var childSubstituteType = child.SubstituteType;
				// While exploring sub-street data, a plain empty node with no data counts as
				// SubStreetInfo for the type test, so it can be crossed.
				if (flags.ExploringSubStreetInfo && (childSubstituteType & SubstituteType.MetaDataTypes) == 0 && child.ExtraData == null && (childSubstituteType & SubstituteType.Skip) == 0)
					childSubstituteType = SubstituteType.SubStreetInfo;

				if (child.Query.Length != 0 || (childSubstituteType & allowedSubstitutionTypes) == 0)
					continue;
				if (flags.LimitSubsequentTraversalInTokenToOriginalPath && !child.IsOriginalPath)
					continue;

				index.NodeIndex = child.NodeIndex;
				index.IndexWithinNode = 0;
				var childErrorCounts = errorCounts.AddErrorCounts(child);
				SetIndexFlags(ref index);
				bool prohibitPostLabelMatch = flags.ProhibitPostLabelMatch || !child.CanTraverseAfterPrefixMatch;
				// Within a token, or when told to cross token ends, the walk continues from this
				// child; otherwise the child is recorded as a final position.
				if (!index.IsEndOfToken || flags.TraverseFinalEmptyNodesWithTokenChange)
				{
					var subStreetInfo = baseSubStreetInfo;
					if ((child.SubstituteType & SubstituteType.SubStreetInfo) > 0)
					{
						subStreetInfo = CreateMergedSubStreetInfo(subStreetInfo, child, flags);
						if (subStreetInfo == null)
							continue;
					}

					var childFlags = flags.Clone();
					childFlags.ProhibitPostLabelMatch = prohibitPostLabelMatch;
					// A street number or unit node entered inside a token lets plain empty nodes
					// after it be crossed too.
					childFlags.ExploringSubStreetInfo |= (child.SubstituteType & SubstituteType.SubStreetInfo) > 0 && !index.IsEndOfToken;
					childFlags.ExploringPrefixSubstitute |= child.InPrefixSubstitute(primarySubstituteType);
					terminalIndexes.AddRange(AllIndexesByTraversingEmptyNodes(index, primarySubstituteType, allowedSubstitutionTypes, childFlags, subStreetInfo, childErrorCounts));
				}
				else
				{
					terminalIndexes.Add(new TerminalIndexInfo()
					{
						Index = index,
						SubStreetInfo = baseSubStreetInfo,
						ErrorCounts = childErrorCounts,
						ProhibitPostLabelMatch = prohibitPostLabelMatch,
						ExploringSubstitute = flags.ExploringPrefixSubstitute
					});
				}
			}
			return terminalIndexes;
		}

		/// <summary>
		/// Moves to the start or end of another node, leaving CharacterIndex unchanged.
		/// </summary>
		internal Index IndexByChangingToNode(Index index, int newNodeIndex, bool endOfNode)
		{
			index.NodeIndex = newNodeIndex;
			index.IndexWithinNode = endOfNode ? Nodes[newNodeIndex].Query.Length : 0;
			SetIndexFlags(ref index);
			return index;
		}

		/// <summary>
		/// Derives the flags from the node and offset. At the end of a leaf, the index is also the
		/// end of the token, component and query; otherwise the child transition's flags decide.
		/// For example, the end of "main" followed by a plain space is a token end but not a
		/// component end.
		/// </summary>
		private void SetIndexFlags(ref Index index)
		{
			var node = Nodes[index.NodeIndex];
			index.IsEndOfNode = node.Query.Length == index.IndexWithinNode;
			index.IsEndOfQuery = index.IsEndOfNode && node.ChildNodeInfo == null;
			index.IsEndOfToken = index.IsEndOfNode && (index.IsEndOfQuery || node.ChildNodeInfo.IsTokenChange);
			index.IsEndOfComponent = index.IsEndOfNode && (index.IsEndOfQuery || node.ChildNodeInfo.IsExplicitComponentChange);
		}

		/// <summary>
		/// Finds the ids of the nodes from which <paramref name="suffix"/> can be read to the end of the graph.
		/// </summary>
		public Set<int> FindSuffixRoots(string suffix)
		{
			var suffixNodes = GetSuffixNodes();
			var suffixRoots = new Set<int>();
			var candidates = FindInitialCandidatesMatchingPartOfSuffix(suffixNodes, suffix, suffixRoots);
			FindRootsForSuffixCandidates(candidates, suffixRoots);
			return suffixRoots;
		}

		/// <summary>
		/// Leaf nodes, with each empty leaf replaced by the parents of its parent transition.
		/// Moving nodeIndex past the inserted parents makes the backward loop examine them next, so
		/// empty parents are replaced in turn.
		/// </summary>
		private List<Node> GetSuffixNodes()
		{
			var suffixNodes = Nodes.FindAll((node) => node.ChildNodeInfo == null);
			for (int nodeIndex = suffixNodes.Count - 1; nodeIndex >= 0; nodeIndex--)
			{
				var node = suffixNodes[nodeIndex];
				if (node.Query.Length == 0)
				{
					// Replace empty end nodes with their parents.
					suffixNodes.RemoveAt(nodeIndex);
					if (node.ParentNodeInfo != null)
					{
						suffixNodes.InsertRange(nodeIndex, node.ParentNodeInfo.ParentNodes);
						nodeIndex += node.ParentNodeInfo.ParentNodes.Count;
					}
				}
			}
			return suffixNodes;
		}

		/// <summary>
		/// Finds every occurrence of a node's text that ends exactly at the end of the suffix. An
		/// occurrence at position 0 makes the node a root; any other leaves the text before it to
		/// match, e.g. suffix "main st" with node "st" at 5 gives the candidate ("st", "main ").
		/// </summary>
		private List<Pair<Node, string>> FindInitialCandidatesMatchingPartOfSuffix(List<Node> suffixNodes, string suffixToMatch, Set<int> suffixRoots)
		{
			var candidates = new List<Pair<Node, string>>();
			foreach (var node in suffixNodes)
			{
				int matchIndex = suffixToMatch.IndexOf(node.Query, StringComparison.Ordinal);
				while (matchIndex >= 0)
				{
					if (matchIndex + node.Query.Length == suffixToMatch.Length)
					{
						if (matchIndex > 0)
							candidates.Add(new Pair<Node, string>(node, suffixToMatch.Substring(0, matchIndex)));
						else
							suffixRoots.Add(node.NodeIndex);
					}

					matchIndex = suffixToMatch.IndexOf(node.Query, matchIndex + 1, StringComparison.Ordinal);
				}
			}
			return candidates;
		}

		/// <summary>
		/// Processes candidates as a stack. A parent qualifies when the remaining text ends with
		/// its Query plus the separator, e.g. remaining "main " with parent "main" and a space
		/// transition; an exact fit makes it a root, and a longer remainder becomes a new
		/// candidate.
		/// </summary>
		private void FindRootsForSuffixCandidates(List<Pair<Node, string>> nodeSuffixes, Set<int> suffixRoots)
		{
			while (nodeSuffixes.Count > 0)
			{
				int lastIndex = nodeSuffixes.Count - 1;
				var nodeSuffix = nodeSuffixes[lastIndex];
				nodeSuffixes.RemoveAt(lastIndex);
				var parentTransition = nodeSuffix.first.ParentNodeInfo;
				if (parentTransition == null)
					continue;

				string remainingSuffix = nodeSuffix.second;
				foreach (var parentNode in parentTransition.ParentNodes)
				{
					string parentString = parentNode.Query + parentTransition.ToString();
					if (!remainingSuffix.EndsWith(parentString, StringComparison.Ordinal))
						continue;

					if (remainingSuffix.Length == parentString.Length)
						suffixRoots.Add(parentNode.NodeIndex);
					else
						nodeSuffixes.Add(new Pair<Node, string>(parentNode, remainingSuffix.Substring(0, remainingSuffix.Length - parentString.Length)));
				}
			}
		}
		#endregion

		/// <summary>
		/// All nodes. Positions here must match each node's NodeIndex, because Index,
		/// NodeTraversalPath and the id sets store positions.
		/// </summary>
		internal List<Node> Nodes = new List<Node>();
		/// <summary>
		/// Nodes with no child transition, rebuilt only by UpdateNodeIndexes.
		/// </summary>
		internal List<Node> LeafNodes = new List<Node>();

		/// <summary>
		/// Graphs attached after the primary query, recorded by AddLinkedQueryGraph with their id
		/// maps.
		/// </summary>
		internal readonly List<LinkedGraph> LinkedGraphs = new List<LinkedGraph>();

		/// <summary>
		/// The primary query becomes the first component and each region query a further one; every
		/// component is normalized before being split on spaces.
		/// </summary>
		public AddressQueryGraph(OneLineTokenizedQuery query)
		{
			var components = new List<string>();
			components.Add(query.PrimaryQuery.Query);
			components.AddRange(ArrayUtils.ConvertAll(query.RegionQueries, (subquery) => subquery.Query));
			components = components.ConvertAll((component) => AutocompleteGeocoder.NormalizeQueryString(
				component, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization));
			
			CreateInitialGraph(components, SubstituteType.NoRestrictions);
		}

		/// <summary>
		/// Components are split on single spaces as given, without normalization.
		/// </summary>
		public AddressQueryGraph(List<string> components)
		{
			CreateInitialGraph(components, SubstituteType.NoRestrictions);
		}

		/// <summary>
		/// Copies every node in order, so the copies keep the same positions, then rebuilds
		/// transitions by mapping each old node to the copy at its index.
		/// HasExplicitEndOfPrimaryQuery and LinkedGraphs keep their defaults, and LeafNodes stays
		/// empty until UpdateNodeIndexes runs.
		/// </summary>
		public AddressQueryGraph(AddressQueryGraph baseGraph)
		{
			// Copy the nodes
			Nodes = baseGraph.Nodes.ConvertAll((node) => new Node(node));

			// Recreate all the transitions
			RecreateTransitionsForCopiedNodes(baseGraph.Nodes, (oldNode) => Nodes[oldNode.NodeIndex]);
		}


		/// <summary>
		/// Builds the original path from structured components. Each component is normalized and
		/// split on spaces, and each token becomes an original-path node that carries the
		/// component's substitute type and extra data, linked as in CreateInitialGraph.
		/// </summary>
		public AddressQueryGraph(QueryComponentCollection components)
		{
			NodeTransition previousTransition = null;
			for (int componentIndex = 0; componentIndex < components.Count; componentIndex++)
			{
				var isLastComponent = componentIndex == components.Count - 1;
				string componentValue = AutocompleteGeocoder.NormalizeQueryString(components[componentIndex].Value, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieQueryTreeFinalization);
				var tokens = componentValue.Split(' ');
				for (int tokenIndex = 0; tokenIndex < tokens.Length; tokenIndex++)
				{
					var isLastToken = tokenIndex == tokens.Length - 1;
					// Add a node.

					AddStructuredQueryComponent(tokens[tokenIndex], components[componentIndex], isLastComponent, isLastToken, ref previousTransition);
				}
			}
			UpdateNodeIndexes();
		}

		internal AddressQueryGraph()
		{
			Nodes = new List<Node>();
		}

		/// <summary>
		/// Appends one token node. The last token of the last component gets no child transition,
		/// the last token of any other component a component change, and every other token a plain
		/// space. The node is attached to the previous transition, and its own transition is
		/// returned through previousTransition for the next call.
		/// </summary>
		private Node AddStructuredQueryComponent(string label, QueryComponent component, bool isLastComponent, bool isLastToken, ref NodeTransition previousTransition)
		{
			var transition = (isLastComponent && isLastToken) ? null : new NodeTransition()
			{
				IsTokenChange = true,
				IsExplicitComponentChange = isLastToken
			};
			Node currNode = new Node(label, transition, previousTransition, component.SubstituteType);
			currNode.ExtraData = component.ExtraData;
			currNode.IsOriginalPath = true;

			if (previousTransition != null)
			{
				previousTransition.AddChildNode(currNode);
			}
			Nodes.Add(currNode);
			previousTransition = currNode.ChildNodeInfo;
			return currNode;
		}

		/// <summary>
		/// Copies all the transitions from <paramref name="originalNodes"/> onto the nodes in <paramref name="oldNodeIndexMappings"/>.
		/// </summary>
		/// <returns>A function that you can use to get the new nodes in a subgraph from the old nodes.</returns>
		private Func<Node, Node> RecreateTransitionsForCopiedNodes(List<Node> originalNodes, Dictionary<int, Node> oldNodeIndexMappings)
		{
			Func<Node, Node> nodeMapper = (originalNode) =>
			{
				Node newNode;
				if (!oldNodeIndexMappings.TryGetValue(originalNode.NodeIndex, out newNode))
					return null;
				return newNode;
			};
			RecreateTransitionsForCopiedNodes(originalNodes, nodeMapper);
			return nodeMapper;
		}

		/// <summary>
		/// For each original node with a child transition whose copy has none yet, rebuilds that
		/// transition once. Since the rebuild links every copied parent, parents that shared a
		/// transition still share its copy.
		/// </summary>
		private void RecreateTransitionsForCopiedNodes(List<Node> originalNodes, Func<Node, Node> nodeMapper)
		{
			foreach (var node in originalNodes)
			{
				Node newNode = nodeMapper(node);
				if (node.ChildNodeInfo != null && newNode.ChildNodeInfo == null)
				{
					var origTransition = node.ChildNodeInfo;
					RecreateTransitionForCopiedNodes(origTransition, true, false, nodeMapper);
				}
			}
		}

		/// <summary>
		/// Builds the copy of a transition: children mapped with uncopied ones dropped, original
		/// child mapped, and separator flags kept, or both set when forceComponentChange is true.
		/// With linkParentNodes, each copied parent takes it as ChildNodeInfo, which also fills
		/// ParentNodes. Children always get it as ParentNodeInfo.
		/// </summary>
		private NodeTransition RecreateTransitionForCopiedNodes(NodeTransition baseTransition, bool linkParentNodes, bool forceComponentChange, Func<Node, Node> nodeMapper)
		{
			var newTransition = new NodeTransition()
			{
				IsExplicitComponentChange = baseTransition.IsExplicitComponentChange | forceComponentChange,
				IsTokenChange = baseTransition.IsTokenChange | forceComponentChange,
				ChildNodes = baseTransition.ChildNodes.ConvertAll((node) => nodeMapper(node)).FindAll((node) => node != null),
				OriginalChild = baseTransition.OriginalChild != null ? nodeMapper(baseTransition.OriginalChild) : null,
				IsOriginalPath = baseTransition.IsOriginalPath,
			};

			if (linkParentNodes)
			{
				foreach (var node in baseTransition.ParentNodes)
				{
					var newNode = nodeMapper(node);
					if (newNode != null)
						newNode.ChildNodeInfo = newTransition;
				}
			}

			foreach (var node in newTransition.ChildNodes)
			{
				node.ParentNodeInfo = newTransition;
			}

			return newTransition;
		}
		/// <summary>
		/// Follows OriginalChild links from node 0 and joins node texts with each transition's
		/// separator; e.g. a graph built from "a b" and "c" gives "a b, c".
		/// </summary>
		public string OriginalQuery
		{
			get
			{
				var strBuilder = new StringBuilder();
				var currNode = Nodes[0];
				while (currNode != null)
				{
					strBuilder.Append(currNode.Query);
					var childTransition = currNode.ChildNodeInfo;
					if (childTransition != null)
					{
						strBuilder.Append(childTransition.ToString());
						currNode = childTransition.OriginalChild;
					}
					else
					{
						currNode = null;
					}
				}
				return strBuilder.ToString();
			}
		}
		/// <summary>
		/// Builds the original path: one original-path node per space-separated token, every node
		/// typed trieTypeRestriction, linked by a space within a component and by ", " between
		/// components. For example, ["12 main", "town"] gives "12" → "main" → (", ") "town".
		/// Splitting on single spaces means a double space yields an empty node.
		/// </summary>
		private void CreateInitialGraph(List<string> components, SubstituteType trieTypeRestriction)
		{
			NodeTransition previousTransition = null;
			for (int componentIndex = 0; componentIndex < components.Count; componentIndex++)
			{
				var tokens = components[componentIndex].Split(' ');
				for (int tokenIndex = 0; tokenIndex < tokens.Length; tokenIndex++)
				{
					// Add a node.
					NodeTransition currentTransition = null;
					var isLastToken = tokenIndex == tokens.Length - 1;
					// Every token except the very last gets a child transition; only the last
					// token of a component gets a component change.
					if (!isLastToken || componentIndex < components.Count - 1)
					{
						currentTransition = new NodeTransition()
						{
							IsTokenChange = true,
							IsExplicitComponentChange = isLastToken
						};
					}
					var currNode = new Node(tokens[tokenIndex], currentTransition, previousTransition, trieTypeRestriction);
					currNode.IsOriginalPath = true;
					Nodes.Add(currNode);

					if (previousTransition != null)
					{
						previousTransition.AddChildNode(currNode);
					}

					previousTransition = currentTransition;
				}
			}
			UpdateNodeIndexes();
		}

		/// <summary>
		/// Copies the part of the graph covering characters start to start + length of the original
		/// query into a new graph whose node 0 is the start node. An end at the end of a node that
		/// has children is moved to the start of its first child, which GetNodeIdsForSubgraph then
		/// treats as a cut at that child's parent transition.
		/// </summary>
		public AddressQueryGraph SubGraphInCharacterRange(int start, int length)
		{
			Index[] ignore;
			var startIndex = AdvanceAlongOriginalQuery(StartIndex, start, out ignore);
			var endIndex = AdvanceAlongOriginalQuery(startIndex, length, out ignore);
			Node endNode;
			if (endIndex.IsEndOfNode)
			{
				var endNodeTransition = this.Nodes[endIndex.NodeIndex].ChildNodeInfo;
				if (endNodeTransition != null)
				{
					endIndex = new Index()
					{
						NodeIndex = endNodeTransition.ChildNodes[0].NodeIndex,
						CharacterIndex = endIndex.CharacterIndex + endNodeTransition.CharacterLength,
						IndexWithinNode = 0,
					};
					SetIndexFlags(ref endIndex);
				}
			}

			// The ids are the nodes below the start node that lead into the chosen end transition.
			var nodeIds = GetNodeIdsForSubgraph(ref startIndex, ref endIndex, out endNode);
			var subgraphNodes = this.CopySubGraph(nodeIds, endNode, endIndex.IndexWithinNode, startIndex.NodeIndex);
			var graph = new AddressQueryGraph();
			graph.Nodes = subgraphNodes;

			graph.UpdateNodeIndexes();

			return graph;
		}

		/// <summary>
		/// Copies the chosen nodes in id order and trims the copy of the end node to endIndexInNode
		/// characters (0 keeps it whole). It rebuilds transitions among the copies, dropping
		/// children outside the set, then detaches every parent from the end node's copied child
		/// transition so the new graph ends there. The start node is moved to position 0 because
		/// StartIndex begins at node 0.
		/// </summary>
		private List<Node> CopySubGraph(Set<int> nodeIdsToCopy, Node endNode, int endIndexInNode, int startNodeId)
		{
			List<Node> originalGraph = new List<Node>();
			var nodeIndexMappings = new Dictionary<int, Node>();
			List<Node> newNodes =CopyNodes(nodeIdsToCopy, out originalGraph, out nodeIndexMappings);
			if (endIndexInNode > 0)
			{
				var duplicateEndNode = nodeIndexMappings[endNode.NodeIndex];
				duplicateEndNode.Query = duplicateEndNode.Query.Substring(0, endIndexInNode);
			}
			RecreateTransitionsForCopiedNodes(originalGraph, nodeIndexMappings);
			var parentEndNodes = nodeIndexMappings[endNode.NodeIndex].ChildNodeInfo;
			if (parentEndNodes != null)
			{
				foreach (var node in new List<Node>(parentEndNodes.ParentNodes))
				{
					node.ChildNodeInfo = null;
				}
			}

			var startNode = nodeIndexMappings[startNodeId];
			newNodes.Remove(startNode);
			newNodes.Insert(0, startNode);
			
			return newNodes;
		}

		/// <summary>
		/// Picks the transition the subgraph ends at. At offset 0 of the end node it takes the
		/// parent transition, with that transition's first parent as end node. Otherwise it takes
		/// the end node's child transition or, for a leaf, its parent transition with the end node
		/// itself forced into the set. If the chosen end node is not among the nodes below the
		/// start, another parent of the transition that is takes its place. Returns null when no
		/// transition exists.
		/// </summary>
		private Set<int> GetNodeIdsForSubgraph(ref Index startIndex, ref Index endIndex, out Node endNode)
		{
			endNode = Nodes[endIndex.NodeIndex];
			NodeTransition endTransition;
			bool forceInsertionOfNewNode = false;
			if (endIndex.IndexWithinNode == 0)
			{
				endTransition = endNode.ParentNodeInfo;
				if (endTransition == null)
					return null;
				endNode = endTransition.ParentNodes[0];
			}
			else
			{
				endTransition = endNode.ChildNodeInfo;
				if (endTransition == null)
				{
					forceInsertionOfNewNode = true;
					endTransition = endNode.ParentNodeInfo;
					if (endTransition == null)
						return null;
				}
			}

			var nodeIdsWithDescendant = GetAllNodeIdsWithDescendant(endTransition);
			if (forceInsertionOfNewNode)
				nodeIdsWithDescendant.Add(endNode.NodeIndex);

			var nodeIdsWithAncestors = GetAllNodeIdsWithAncestors(new Node[] { this.Nodes[startIndex.NodeIndex] }, nodeIdsWithDescendant);
			if (endIndex.IndexWithinNode == 0 && !nodeIdsWithAncestors.Contains(endNode.NodeIndex))
			{
				endNode = endTransition.ParentNodes.Find((node) => nodeIdsWithAncestors.Contains(node.NodeIndex));
				if (endNode == null)
					return null;
			}

			return nodeIdsWithAncestors;
		}

		/// <summary>
		/// Breadth-first walk upward from the transition's parent nodes, collecting every ancestor
		/// id, the parents included.
		/// </summary>
		private Set<int> GetAllNodeIdsWithDescendant(NodeTransition endTransition)
		{
			Queue<Node> nodesToCheck = new Queue<Node>(endTransition.ParentNodes);
			Set<int> nodeIds = new Set<int>(endTransition.ParentNodes.ConvertAll((node) => node.NodeIndex));

			while (nodesToCheck.Count > 0)
			{
				var node = nodesToCheck.Dequeue();
				var parentTransition = node.ParentNodeInfo;
				if (parentTransition == null)
					continue;

				foreach (var parentNode in parentTransition.ParentNodes)
				{
					if (!nodeIds.Contains(parentNode.NodeIndex))
					{
						nodeIds.Add(parentNode.NodeIndex);
						nodesToCheck.Enqueue(parentNode);
					}
				}
			}
			return nodeIds;
		}

		/// <summary>
		/// Breadth-first walk downward from the given nodes, which are always included; a child is
		/// added only when candidateIds is null or contains it. Limited to
		/// GetAllNodeIdsWithDescendant's result, this keeps the nodes lying between a start and an
		/// end.
		/// </summary>
		private Set<int> GetAllNodeIdsWithAncestors(IEnumerable<Node> ancestorNodes, Set<int> candidateIds)
		{
			Queue<Node> nodesToCheck = new Queue<Node>();
			Set<int> nodeIds = new Set<int>();

			foreach (var node in ancestorNodes)
			{
				nodesToCheck.Enqueue(node);
				nodeIds.Add(node.NodeIndex);
			}
			while (nodesToCheck.Count > 0)
			{
				var node = nodesToCheck.Dequeue();
				var childTransition = node.ChildNodeInfo;
				if (childTransition == null)
					continue;

				foreach (var childNode in childTransition.ChildNodes)
				{
					if (!nodeIds.Contains(childNode.NodeIndex))
					{
						if (candidateIds == null || candidateIds.Contains(childNode.NodeIndex))
						{
							nodeIds.Add(childNode.NodeIndex);
							nodesToCheck.Enqueue(childNode);
						}
					}
				}
			}
			return nodeIds;
		}

		/// <summary>
		/// Returns a copy of this graph with childQueryGraph's continuation attached after every
		/// leaf. The transition leaving the child graph's node at childSpliceIndex, and all nodes
		/// reachable from its children, are copied in after this graph's nodes, and every old leaf
		/// is joined to them through a transition forced to a component change. This graph itself
		/// is not changed. nodeIndexMappings maps child-graph ids to their ids in the new graph and
		/// is empty when the splice node has no children.
		/// </summary>
		public AddressQueryGraph Splice(AddressQueryGraph childQueryGraph, ref Index childSpliceIndex, bool splicingAtEndOfPrimaryQuery, out Dictionary<int, int> nodeIndexMappings)
		{
			var newGraph = new AddressQueryGraph(this);
			// The leaves are gathered before any child-graph nodes are copied in, so only this
			// graph's ends are joined.
			var endNodes = newGraph.Nodes.FindAll((node) => node.ChildNodeInfo == null);
			NodeTransition spliceTransition = null;
			// It's not possible to splice at the end of a transition, so our start node should only have one child - it's the node path we follow in the splice.
			spliceTransition = childQueryGraph.Nodes[childSpliceIndex.NodeIndex].ChildNodeInfo;

			nodeIndexMappings = new Dictionary<int, int>();
			Dictionary<int, Node> newIdMappings = null;
			if (spliceTransition != null)
			{			
				// We need to copy all the nodes leading up to the splice position because the child query graph could conceivably
				// be as far along the path as we are going to splice it in.
				List<Node> originalNodes;
				newGraph.CopyNodesFromSubGraph(childQueryGraph, spliceTransition, out originalNodes, out newIdMappings);
				var transitionMapper = newGraph.RecreateTransitionsForCopiedNodes(originalNodes, newIdMappings);

				// Rebuilt with forceComponentChange, so each old leaf reaches the child graph
				// across a ", " separator; the loop below makes the leaves its parents.
				spliceTransition = newGraph.RecreateTransitionForCopiedNodes(spliceTransition, false, true, transitionMapper);
				// Splice the existing end nodes into the transition we skip to.
				foreach (var endNode in endNodes)
				{
					endNode.ChildNodeInfo = spliceTransition;
				}
			}
			// When attaching at the end of the primary query, the joining transition is marked, so
			// IsEffectiveEndOfComponent on the new graph accepts that point as the end of the
			// primary query.
			if (splicingAtEndOfPrimaryQuery)
			{
				if (spliceTransition != null)
				{
					spliceTransition.IsExplicitEndOfPrimaryQuery = true;
				}
				newGraph.HasExplicitEndOfPrimaryQuery = true;
			}
			
			newGraph.UpdateNodeIndexes();


			// The mapping is read after UpdateNodeIndexes, so it reports the copies' final
			// positions.
			if (newIdMappings != null)
			{
				foreach (var key in newIdMappings.Keys)
					nodeIndexMappings[key] = newIdMappings[key].NodeIndex;
			}

			return newGraph;
		}

		/// <summary>
		/// Adds the query graph that's going to be attached to the *end* of the primary query.
		/// </summary>
		internal void AddLinkedQueryGraph(AddressQueryGraph linkedGraph, Dictionary<int, int> nodeIndexMappings)
		{
			LinkedGraphs.Add(new LinkedGraph()
			{
				Graph = linkedGraph,
				NodeIndexMappings = nodeIndexMappings
			});
		}

		private void CopyNodesFromSubGraph(AddressQueryGraph childGraph, NodeTransition spliceTransition, out List<Node> originalNodes, out Dictionary<int, Node> oldNodeIndexMappings)
		{
			// We need to copy all the nodes leading up to the given transition, because the child query graph
			// could conceivably be traversed through that transition.
			Set<int> nodeIdsToCopy = spliceTransition != null ? GetAllNodeIdsWithAncestors(spliceTransition.ChildNodes, null) : new Set<int>();
			// Copies the child graph's nodes reachable from the splice transition's children and
			// appends the copies here; originalNodes and oldNodeIndexMappings describe the copies
			// so transitions can be rebuilt.
			var newNodes = childGraph.CopyNodes(nodeIdsToCopy, out originalNodes, out oldNodeIndexMappings);

			// Add the copied nodes.
			this.Nodes.AddRange(newNodes);
		}

		private List<Node> CopyNodes(Set<int> nodeIdsToCopy, out List<Node> originalNodes, out Dictionary<int, Node> oldNodeIndexMappings)
		{
			// Copies in ascending id order so copies keep their relative order. Each copy still
			// carries its original NodeIndex until UpdateNodeIndexes runs, which is what the
			// mapping lookups rely on.
			var uniqueNodeIds = new List<int>(nodeIdsToCopy);
			uniqueNodeIds.Sort();
			originalNodes = new List<Node>();
			oldNodeIndexMappings = new Dictionary<int, Node>();
			var newNodes = new List<Node>();
			foreach (var index in uniqueNodeIds)
			{
				var origNode = Nodes[index];
				originalNodes.Add(origNode);
				var newNode = new Node(origNode);
				newNodes.Add(newNode);
				oldNodeIndexMappings[index] = newNode;
			}
			return newNodes;
		}

		/// <summary>
		/// Finds type-before replacements in each primary query, filters the unlikely ones and adds
		/// the rest as substitutes. Substitutes starting at the earliest position then remove
		/// StreetNonPrefix from the original nodes they cover. Replacements that equal the text
		/// they cover are not added but still take part in that last step; only the added
		/// substitutes are returned.
		/// </summary>
		public List<StringSubstitution> AddTypeBeforeSubstitutions(List<TokenizedQuery.SubQuery> primaryQueries, TypeBeforeDetector typeBeforeDetector, int maxFuzzyLabelErrorPerToken)
		{
			var allSubstitutes = new List<StringSubstitution>();
			var filteredSubstitutes = new List<StringSubstitution>();

			// First find all the possible substitutions.
			foreach (var query in primaryQueries)
			{
				var queryPortionSubstitutions = typeBeforeDetector.FindAllReplacementsForQuery(query.Query, true, maxFuzzyLabelErrorPerToken, query.Offset);
				queryPortionSubstitutions = FilterOutUnlikelyReplacements(queryPortionSubstitutions, query);
				foreach (var substitute in queryPortionSubstitutions)
				{
					// Substitute indexes count from the start of the whole query, so the query's
					// Offset is subtracted; e.g. Offset 10, Index 12 and Length 4 compare
					// characters 2 to 5 of this query.
					if (substitute.Replacement == query.Query.Substring(substitute.Index - query.Offset, substitute.Length))
						filteredSubstitutes.Add(substitute);
					else
						allSubstitutes.Add(substitute);
				}
			}

			// Apply the substitutes to the query graph.
			foreach (var substitute in allSubstitutes)
			{
				this.AddSubstitute(substitute);
			}
			
			// The identity replacements list is reused as the combined list, so both kinds are
			// considered below.
			var existingSubstitutes = filteredSubstitutes;
			existingSubstitutes.AddRange(allSubstitutes);

			// The earliest start among all substitutes, taken only when something was actually
			// added; otherwise 0.
			var minIndex = allSubstitutes.Count > 0 ? ArrayUtils.Min(existingSubstitutes, (sub) => sub.Index) : 0;
			// Remove street non-prefix match type from the original query at the substitution points - allow street prefixes.
			foreach (var substitute in existingSubstitutes)
			{
				// Only substitutes at that earliest start relax the original nodes they cover.
				if (substitute.Index == minIndex)
					this.RemoveAllowedSubstituteTypeFromOriginalQuery(substitute.Index, substitute.Length, SubstituteType.StreetNonPrefix);
			}

			return allSubstitutes;
		}

		/// <summary>
		/// Keeps a replacement when it carries no match errors, when the covered text contains it,
		/// or when no strictly longer error-free replacement covers its whole span.
		/// </summary>
		public List<StringSubstitution> FilterOutUnlikelyReplacements(List<StringSubstitution> replacements, TokenizedQuery.SubQuery primaryQuery)
		{
			return replacements.FindAll((sub) => sub.SubstitutionInfo.MatchErrors.Count == 0 || primaryQuery.Query.Substring(sub.Index - primaryQuery.Offset, sub.Length).Contains(sub.Replacement) ||
				!replacements.Exists((sub2) => sub2.Index <= sub.Index && sub2.Index + sub2.Length >= sub.Index + sub.Length && sub2.Length > sub.Length && sub2.SubstitutionInfo.MatchErrors.Count == 0));
		}

		/// <summary>
		/// Finds type-after replacements in one primary query and drops any equal to a type-before
		/// substitution. It then shifts their indexes, which are found relative to primaryQuery, by
		/// primaryQueryOffset so they count from the start of the whole query.
		/// </summary>
		public List<StringSubstitution> GetTypeAfterSubstitutions(string primaryQuery, int primaryQueryOffset, List<StringSubstitution> typeBeforeSubstitutions, TypeAfterDetector typeAfterDetector, bool canBePrefix, int maxFuzzyLabelErrorPerToken)
		{
			var typeAfterSubs = typeAfterDetector.FindAllReplacementsForQuery(primaryQuery, canBePrefix, maxFuzzyLabelErrorPerToken, false);

			if (canBePrefix)
			{
				// When labels may be prefixes, a replacement that begins with the exact text it
				// covers is dropped.
				typeAfterSubs = typeAfterSubs.FindAll((substitute) => !substitute.Replacement.StartsWith(primaryQuery.Substring(substitute.Index, substitute.Length), StringComparison.Ordinal));
			}

			// Remove anything that's exactly like one of the type-before substitutions.
			if (typeBeforeSubstitutions != null)
			{
				typeAfterSubs.RemoveAll((sub) => typeBeforeSubstitutions.Any((otherSub) => otherSub.Equals(sub)));
			}

			if (primaryQueryOffset != 0)
			{
				// Positions returned are relative to the start of the primary query.
				foreach (var sub in typeAfterSubs)
				{
					// Indexes are shifted in place on the returned substitution objects.
					sub.Index += primaryQueryOffset;
				}
			}
			return typeAfterSubs;
		}

		/// <summary>
		/// Removes duplicate substitutes and marks each remaining one as a street label that may
		/// also match as a non-prefix, overwriting any earlier type, before adding it.
		/// </summary>
		public void AddTypeAfterSubstitutions(List<StringSubstitution> typeAfterSubstitutions, List<TokenizedQuery.SubQuery> primaryQueries)
		{
			DedupeSubstitutes(typeAfterSubstitutions);
			foreach (var substitution in typeAfterSubstitutions)
			{
				substitution.SubstitutionInfo.SubstituteType = SubstituteType.Street | SubstituteType.StreetNonPrefix;

				// A type-after label at the very start of a primary query may only be used as a
				// suffix.
				if (primaryQueries != null && primaryQueries.Exists((query) => query.Offset == substitution.Index))
					substitution.SubstitutionInfo.SubstituteType |= SubstituteType.SuffixOnly;

				AddSubstitute(substitution);
			}
		}

		/// <summary>
		/// Keeps the first of any equal substitutes. The outer loop runs backwards, so removing an
		/// entry does not shift the entries still to be checked.
		/// </summary>
		private void DedupeSubstitutes(List<StringSubstitution> substitutes)
		{
			// Dedupe any type-after substitutes that share the same location, if that happens.
			for (int firstSubIndex = substitutes.Count - 1; firstSubIndex >= 0; firstSubIndex--)
			{
				for (int secondSubIndex = 0; secondSubIndex < firstSubIndex; secondSubIndex++)
				{
					if (substitutes[firstSubIndex].Equals(substitutes[secondSubIndex]))
					{
						substitutes.RemoveAt(firstSubIndex);
						break;
					}
				}
			}
		}

		public void AddPostCodeSubstitute(int index, TokenizedQuery.PostCodeData postCodeData)
		{
			// The substitute covers the normalized length of the full post code text and is
			// replaced by the normalized stripped text, with the post code data on the new node.
			var replacementWithoutAreaCode = AutocompleteGeocoder.NormalizeQueryString(postCodeData.StrippedPostCodeQuery, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			var replacementWithAreaCode = AutocompleteGeocoder.NormalizeQueryString(postCodeData.PostCodeQuery, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			this.AddSubstitute(index, replacementWithAreaCode.Length, replacementWithoutAreaCode, SubstituteType.PostCode, postCodeData);
		}

		/// <summary>
		/// Street number and unit substitutes have no text; the data on the new node is what
		/// matters.
		/// </summary>
		public void AddStreetNumberSubstitute(int index, int length, SubStreetInfo streetNumberData)
		{
			this.AddSubstitute(index, length, string.Empty, SubstituteType.StreetNumber, streetNumberData);
		}

		public void AddUnitSubstitute(int index, int length, AddressUnit unitData)
		{
			this.AddSubstitute(index, length, string.Empty, SubstituteType.Unit, unitData);
		}

		/// <summary>
		/// No substitute is added without a first-street subgraph.
		/// </summary>
		public void AddCrossStreetSubstitute(int index, int length, AddressQueryGraph firstStreetSubgraph, int maxCandidatesForEachStreet)
		{
			if (firstStreetSubgraph == null)
				return;
			this.AddSubstitute(index, length, string.Empty, SubstituteType.CrossStreet, new CrossStreetInfo(firstStreetSubgraph, maxCandidatesForEachStreet));
		}

		#region Match Error Substitutions

		/// <summary>
		/// Looks at pairs of original-path token-start nodes. Where the later token starts a run of
		/// tokens repeating the run at the earlier one, it adds an empty substitute skipping the
		/// later run at a DuplicateToken cost. Otherwise, for tokens one or two apart, it adds a
		/// Skip substitute over one or two tokens.
		/// </summary>
		public void AddDuplicateTokenSubstitutions()
		{
			// Ignore nodes that start token changes or are empty. We just want to remove adjacent duplicate tokens.
			var checkNodes = Nodes.FindAll((node) => node.IsOriginalPath && (node.ParentNodeInfo == null || node.ParentNodeInfo.IsTokenChange));

			// Keep track of all the nodes we replace to prevent infinite recursion resulting from substituting one duplicate out for one tri-duplicated substring ('rabbit', 'rabbit bbq', 'rabbit').
			Set<Pair<int, int>> dupedNodeRanges = new Set<Pair<int, int>>();
			// Pairs are compared in order, each earlier token start against every later one.
			for (int outerTokenIndex = 0; outerTokenIndex < checkNodes.Count - 1; outerTokenIndex++)
			{
				var firstNode = checkNodes[outerTokenIndex];
				for (int innerTokenIndex = outerTokenIndex + 1; innerTokenIndex < checkNodes.Count; innerTokenIndex++)
				{
					// See if the tokens are duplicates.
					var secondNode = checkNodes[innerTokenIndex];
					int numDuplicates;
					Node endNode;
					// An empty earlier token never counts as a duplicate.
					if (firstNode.Query.Length > 0 && AreDuplicates(firstNode, secondNode, out numDuplicates, out endNode))
					{
						// Okay, 'secondNode' has a duplicate to it. Skip the nodes.
						var newPair = new Pair<int, int>(secondNode.NodeIndex, numDuplicates);
						// The same run start and length has already been made skippable.
						if (dupedNodeRanges.Contains(newPair))
						{
							continue;
						}
						dupedNodeRanges.Add(newPair);
						// ForceEndNodeSplit makes CreateEndTransition split the end node even at
						// its end, so the skip rejoins exactly after the repeated run.
						var substitution = new StringSubstitution()
						{
							Replacement = string.Empty,
							ForceEndNodeSplit = true,
							SubstitutionInfo = new SubstitutionInfo()
							{
								MatchErrors = new List<MatchError>() { new MatchError(MatchType.DuplicateToken, 1) }
							}
						};

						
						SkipNodes(secondNode, endNode, substitution);
					}
					else
					{
						// Without a duplicate, for tokens one or two apart, the skip covers that
						// many tokens ending at secondNode: distance 1 skips secondNode alone, and
						// distance 2 skips the token between plus secondNode.
						foreach (var numberToSkip in new int[] { 1, 2 })
						{
							// A skip is not added under a key already used for a duplicate
							// substitute.
							if (innerTokenIndex - outerTokenIndex == numberToSkip && !dupedNodeRanges.Contains(new Pair<int, int>(secondNode.NodeIndex - numberToSkip + 1, numberToSkip)))
							{
								var skippedNode = checkNodes[innerTokenIndex - numberToSkip + 1];
								var substitution = new StringSubstitution()
								{
									Replacement = string.Empty,
									SubstitutionInfo = new SubstitutionInfo()
									{
										SubstituteType = SubstituteType.Skip,
										MatchErrors = new List<MatchError> { new MatchError(MatchType.SkipToken, numberToSkip == 1 ? ErrorSizeSingleSkip : ErrorSizeDoubleSkip) }
									}
								};
								SkipNodes(skippedNode, secondNode, substitution);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds an empty substitute from the end of the original-path node before startNode to the
		/// end of endNode's token, with no equivalent start or end positions. startNode is expected
		/// to have a parent transition with an original-path parent.
		/// </summary>
		private void SkipNodes(Node startNode, Node endNode, StringSubstitution substitute)
		{
			// Find the original path node that precedes the node we're skipping from.
			var originalPrecedingNode = startNode.ParentNodeInfo.ParentNodes.Find((node) => node.IsOriginalPath);
			var origIndex = new Index()
			{
				NodeIndex = originalPrecedingNode.NodeIndex,
				IndexWithinNode = originalPrecedingNode.Query.Length,
			};
			// Make sure we always use the largest end node
			while (endNode.ChildNodeInfo != null && !endNode.ChildNodeInfo.IsTokenChange)
				endNode = endNode.ChildNodeInfo.OriginalChild;
				
			// The end was first extended to the last node of its token by following original
			// children across transitions without a space, so the skip always covers whole tokens.
			var endIndex = new Index()
			{
				NodeIndex = endNode.NodeIndex,
				IndexWithinNode = endNode.Query.Length,
			};
			SetIndexFlags(ref origIndex);
			SetIndexFlags(ref endIndex);
			AddSubstitute(origIndex, endIndex, new Index[0], new Index[0], substitute);
		}

		/// <summary>
		/// Counts how many consecutive tokens from the two starts are identical, where a token is
		/// the text of nodes joined without a token change. Each side stops before reaching the
		/// other's start, so the runs never overlap. For example, in "rabbit bbq rabbit bbq",
		/// starts at tokens 0 and 2 give 2 duplicates, and duplicateEndNode is the last "bbq".
		/// </summary>
		private bool AreDuplicates(Node initialFirstToken, Node initialSecondToken, out int numDuplicateTokens, out Node duplicateEndNode)
		{
			var firstToken = initialFirstToken;
			var secondToken = initialSecondToken;
			numDuplicateTokens = 0;
			duplicateEndNode = null;
			while (!ReferenceEquals(firstToken, initialSecondToken) && !ReferenceEquals(secondToken, initialFirstToken)  && firstToken != null && secondToken != null)
			{
				var firstTokenString = firstToken.Query;
				var secondTokenString = secondToken.Query;

				// Quick reject before assembling whole tokens: one start text must be a prefix of
				// the other.
				if (!firstTokenString.StartsWith(secondTokenString) && !secondTokenString.StartsWith(firstTokenString))
					break;

				while (firstToken.ChildNodeInfo != null && !firstToken.ChildNodeInfo.IsTokenChange)
				{
					firstToken = firstToken.ChildNodeInfo.OriginalChild;
					firstTokenString += firstToken.Query;
				}
				while (secondToken.ChildNodeInfo != null && !secondToken.ChildNodeInfo.IsTokenChange)
				{
					secondToken = secondToken.ChildNodeInfo.OriginalChild;
					secondTokenString += secondToken.Query;
				}

				if (!firstTokenString.Equals(secondTokenString))
				{
					break;
				}

				numDuplicateTokens++;
				duplicateEndNode = secondToken;

				// Moves both sides to the next token on the original path.
				firstToken = firstToken.ChildNodeInfo == null ? null : firstToken.ChildNodeInfo.OriginalChild;
				secondToken = secondToken.ChildNodeInfo == null ? null : secondToken.ChildNodeInfo.OriginalChild;

			}
			return numDuplicateTokens > 0 && duplicateEndNode != null;
		}

		/// <summary>
		/// Adds a skip transition over the range <paramref name="index"/> to <paramref name="index"/> + <paramref name="length"/>.
		/// </summary>
		public void AddSkipTransition(int index, int length, bool forceTokenChange, bool forceComponentChange)
		{
			AddSkipTransition(index, length, forceTokenChange, forceComponentChange, null);
		}

		/// <summary>
		/// Adds an empty node that branches off at character index and rejoins at index + length,
		/// letting a search jump over that text. forceTokenChange and forceComponentChange,
		/// together with any separators passed over at the start, decide which separator the skip
		/// reproduces at its end.
		/// </summary>
		public void AddSkipTransition(int index, int length, bool forceTokenChange, bool forceComponentChange, object extraData)
		{
			// Determine where along the graph the skip section starts and ends.
			var startHasTokenChange = forceTokenChange;
			var startHasCompChange = forceComponentChange;
			Index[] ignoreIndexes;
			var startIndex = AdvanceAlongOriginalQuery(StartIndex, index, out ignoreIndexes);

			Node substituteStartNode = new Node(string.Empty);
			substituteStartNode.ExtraData = extraData;
			LinkSkipStartTransition(ref startIndex, substituteStartNode, ref startHasTokenChange, ref startHasCompChange);

			// Set up the end node transition.
			Index[] ignoreIndexes2;
			var endIndex = AdvanceAlongOriginalQuery(startIndex, length, out ignoreIndexes2);
			// A skip from the very start of the query reproduces no separator at its end.
			LinkSkipEndTransition(ref endIndex, substituteStartNode, startHasTokenChange, startHasCompChange, startIndex.CharacterIndex == 0);
		}

		/// <summary>
		/// At a node start whose parent transition has a separator, an empty node is first inserted
		/// after that separator, so the skip node can branch off before it without a separator of
		/// its own. The separators passed over are recorded for the end. The skip node then becomes
		/// a sibling of the start node or, for a mid-node start, hangs off a split of that node.
		/// </summary>
		private void LinkSkipStartTransition(ref Index startIndex, Node substituteStartNode, ref bool hasTokenChange, ref bool hasComponentChange)
		{
			var startNode = Nodes[startIndex.NodeIndex];
			var startTransition = startNode.ParentNodeInfo;

			if (startIndex.IndexWithinNode == 0)
			{
				// Make sure there's an parent transition and it's an empty transition allowing us to skip onto the previous transitions.
				if (startTransition != null)
				{
					// There's an existing parent transition, but it has a token change or component change we are supposed to ignore.
					if (startTransition.IsTokenChange || startTransition.IsExplicitComponentChange)
					{
						// Add a node between the parent node and ourself with a transition with an empty string. The match distance counts the start having a token change.
						hasTokenChange = hasTokenChange || startTransition.IsTokenChange;
						hasComponentChange = hasComponentChange || startTransition.IsExplicitComponentChange;
						startNode = this.InsertEmptyNodeInExistingTransition(startNode.ParentNodeInfo, false);
					}
				}
				// Indent at the start of the node.
				ForkNodeAtStartOfNode(startNode, substituteStartNode);
			}
			else
			{
				// Splice the end node into the middle of the string.
				SplitStartNode(startNode, startIndex, substituteStartNode, false);
			}

			this.Nodes.Add(substituteStartNode);
			UpdateNodeIndexes();
		}

		/// <summary>
		/// Finds the transition the skip rejoins. A mid-token end splits the node there; a token
		/// end uses the node's child transition; a node start uses its parent transition, adding
		/// its separators to those recorded. At the query end there is none, and the skip node
		/// stays a leaf.
		/// </summary>
		private void LinkSkipEndTransition(ref Index endIndex, Node substituteStartNode, bool hasTokenChange, bool hasComponentChange, bool isAtStartOfQuery)
		{
			var endNode = Nodes[endIndex.NodeIndex];
			NodeTransition endNodeTransition = null;
			// First we need to split the end node.
			if (!endIndex.IsEndOfToken && endIndex.IndexWithinNode > 0)
			{
				// Okay, we need to split the end node.
				endNodeTransition = SplitNode(endNode, endIndex);
			}
			else if (!endIndex.IsEndOfQuery)
			{
				if (endIndex.IsEndOfToken)
					endNodeTransition = endNode.ChildNodeInfo;
				else if (endIndex.IndexWithinNode == 0)
					endNodeTransition = endNode.ParentNodeInfo;

				hasTokenChange = hasTokenChange || endNodeTransition.IsTokenChange;
				hasComponentChange = hasComponentChange || endNodeTransition.IsExplicitComponentChange;
			}

			// Nothing precedes a skip from the start of the query, so no separator is reproduced.
			if (isAtStartOfQuery)
			{
				hasTokenChange = false;
				hasComponentChange = false;
			}

			if (endNodeTransition != null)
			{
				var newParentNode = substituteStartNode;
				// Do we have a token change or component change? We need an extra node for these?
				if (hasTokenChange || hasComponentChange)
				{
					// When the separators the skip needs differ from the end transition's, an
					// empty intercept node reached through a transition carrying them is placed
					// after the skip node.
					if (hasTokenChange != endNodeTransition.IsTokenChange || hasComponentChange != endNodeTransition.IsExplicitComponentChange)
					{
						var interceptNode = new Node(string.Empty);
						Nodes.Add(interceptNode);
						substituteStartNode.ChildNodeInfo = new NodeTransition()
						{
							IsTokenChange = hasTokenChange,
							IsExplicitComponentChange = hasComponentChange
						};
						substituteStartNode.ChildNodeInfo.AddChildNode(interceptNode);
						interceptNode.ParentNodeInfo = substituteStartNode.ChildNodeInfo;
						newParentNode = interceptNode;
					}
				}

				// The node the end points at has a token change before/after it. We need to splice in a node to overcome this.
				if (endNodeTransition.IsTokenChange || endNodeTransition.IsExplicitComponentChange)
				{
					// If the end transition has separators different from those the skip needs, an
					// empty node is inserted into it with the separators moved before it, so the
					// skip joins after them.
					if (hasTokenChange != endNodeTransition.IsTokenChange || hasComponentChange != endNodeTransition.IsExplicitComponentChange)
					{
						InsertEmptyNodeInExistingTransition(endNodeTransition, true);
					}
				}
				newParentNode.ChildNodeInfo = endNodeTransition;
			}

			UpdateNodeIndexes();
		}

		#endregion
		#region Substitutions

		/// <summary>
		/// Adds a placeholder node at <paramref name="insertionIndex"/> that will be replaced by a substitute from a location at query execution time.
		/// </summary>
		public void AddNeighbouringRegionPlaceholder(Index insertionIndex, Func<AddressQueryGraph, Index, bool> substituteCreationAction)
		{
			var neighbouringRegionContainerPlaceholder = new NeighbouringRegionPlaceholder()
			{
				SubstituteCreationAction = substituteCreationAction
			};

			// An end NodeIndex of -1 makes FindEndTransition return no transition, so the
			// placeholder starts as a leaf until its creation action adds children; LazyLoadNode
			// treats it as unusable until then.
			AddSubstitute(insertionIndex, new Index() { NodeIndex = -1 }, string.Empty, new Index[0], new Index[0], SubstituteType.NeighbouringRegionContainer, neighbouringRegionContainerPlaceholder);
		}

		/// <summary>
		/// Adds a substitute between <paramref name="startIndex"/> and <paramref name="endIndex"/> that allows us to traverse back up to the neighbour at a future point.
		/// </summary>
		public void AddNeighbourSubstitute(Index startIndex, Index endIndex, string substitute, List<MatchError> neighbourMatchErrors, string[] parentRegionNames)
		{
			substitute = AutocompleteGeocoder.NormalizeQueryString(substitute, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
			var neighbouringRegionData = new NeighbouringRegionData()
			{
				NeighbourMatchErrors = neighbourMatchErrors,
				ParentRegionNames = parentRegionNames
			};
			// A neighbour substitute counts as region text, both prefix and non-prefix, and
			// carries data that lets later neighbour substitutes with the same parent names share
			// its nodes.
			this.AddSubstitute(startIndex, endIndex, substitute, new Index[0], new Index[0], SubstituteType.Region | SubstituteType.NeighbouringRegion | SubstituteType.RegionNonPrefix, neighbouringRegionData);
		}

		private void AddSubstitute(Index index, Index endIndex, string substitute, Index[] equivStartIndexes, Index[] equivEndIndexes, SubstituteType substituteType, object extraData)
		{
			var substitution = new StringSubstitution()
			{
				Replacement = substitute,
				SubstitutionInfo = new SubstitutionInfo()
				{
					SubstituteType = substituteType,
					ExtraData = extraData
				}
			};

			AddSubstitute(index, endIndex, equivStartIndexes, equivEndIndexes, substitution);
		}

		public void AddSubstitute(int index, int length, string substitute, SubstituteType substituteType)
		{
			AddSubstitute(index, length, substitute, new SubstitutionInfo()
			{
				SubstituteType = substituteType,
			});
		}

		private void AddSubstitute(int index, int length, string substitute, SubstituteType substituteType, object extraData)
		{
			AddSubstitute(index, length, substitute, new SubstitutionInfo()
			{
				SubstituteType = substituteType,
				ExtraData = extraData,
			});
		}

		internal void AddSubstitute(int index, int length, string substitute, SubstitutionInfo substitutionInfo)
		{
			this.AddSubstitute(new StringSubstitution() { Index = index, Length = length, Replacement = substitute, SubstitutionInfo = substitutionInfo });
		}

		internal void AddSubstitute(StringSubstitution substitution)
		{
			Index[] equivIndexes;
			// Character offsets along the original path become graph indexes, together with the
			// other nodes merged at those positions.
			var index = AdvanceAlongOriginalQuery(StartIndex, substitution.Index, out equivIndexes);
			Index[] equivEndIndexes;
			var endIndex = AdvanceAlongOriginalQuery(index, substitution.Length, out equivEndIndexes);

			// The node we start at within a multiple-node-long substitute always represents the substitute in full, because you need the
			// whole string in order to perform the substitution. The path never starts or ends in the middle of a substitute.
			equivEndIndexes = ArrayUtils.FindAll(equivEndIndexes, (equivEndIndex) => Nodes[equivEndIndex.NodeIndex].IsStartOfSubstitute);
			AddSubstitute(index, endIndex, equivIndexes, equivEndIndexes, substitution);
		}

		/// <summary>
		/// Adds one substitute. It finds how much of the replacement existing nodes already spell
		/// from the start, finds or creates the transition to rejoin, stops on a duplicate path or
		/// when no type is allowed, and builds nodes for the rest of the replacement. The new chain
		/// is then attached at the start, and the reused nodes have their types widened.
		/// </summary>
		private void AddSubstitute(Index index, Index endIndex, Index[] equivStartIndexes, Index[] equivEndIndexes, StringSubstitution substitution)
		{
			var substitutionInfo = substitution.SubstitutionInfo;
			// Find the starting location of the substitute.
			int indexInSubstitute;
			NodeTraversalPath traversalPathToInsertLocation;
			bool substituteStartsAtNewNode;
			List<MatchError> unmatchedErrors;
			var substituteStartIndex = FindSubstituteStartIndex(substitution, index, endIndex, equivStartIndexes, out indexInSubstitute,
				out traversalPathToInsertLocation, out substituteStartsAtNewNode, out unmatchedErrors);

			// Determine the next part of the string, and the ending position.
			bool isDuplicate;
			var endNodeTransition = FindEndTransition(substituteStartIndex, endIndex, equivEndIndexes, indexInSubstitute, substitution, traversalPathToInsertLocation, out isDuplicate);
			if (isDuplicate)
				return;

			var startNode = Nodes[substituteStartIndex.NodeIndex];
			var allowedSubstituteTypes = GetAllowedSubstituteTypesForSubstitution(substitutionInfo, ref index, ref endIndex);
			// Nothing is added when the covered original nodes leave none of the substitute's
			// types allowed.
			if (allowedSubstituteTypes == 0)
				return;

			var extraErrors = unmatchedErrors ?? new List<MatchError>();
			// Only the part of the replacement not already spelled by existing nodes gets new
			// nodes, e.g. sharing "st" of "street" leaves "reet". The extra data goes on the chain
			// only when the substitute starts as a new branch.
			var substituteChain = MakeSubstituteNodes(substitution.Replacement.Substring(indexInSubstitute), endNodeTransition, indexInSubstitute > 0 ? null : substitutionInfo.ExtraData, out bool initialTokenChange, substituteStartsAtNewNode, substitutionInfo, allowedSubstituteTypes, extraErrors);
			this.Nodes.AddRange(substituteChain);

			var finalNewNode = substituteChain[0];
			// A start inside or at the end of a node: at the end of a node whose transition has no
			// space, the chain becomes another child of that transition when the listed conditions
			// hold; otherwise the node is split there.
			if (substituteStartIndex.IndexWithinNode > 0)
			{
				var startNodeChildTransition = startNode.ChildNodeInfo;
				if (startNodeChildTransition != null && // There's a transition to attach to
					substituteStartIndex.IndexWithinNode == startNode.Query.Length && // This is the last node index
					!startNodeChildTransition.IsTokenChange && // Check that there is no token change
					index.NodeIndex != endIndex.NodeIndex && // Make sure we're not already the start node of a substitute.
					!ReferenceEquals(startNodeChildTransition, endNodeTransition)) // Make sure we don't create a loop
				{
					startNodeChildTransition.AddChildNode(finalNewNode);
					finalNewNode.ParentNodeInfo = startNodeChildTransition;
				}
				else
				{
					// Splice the end node into the middle of the string.
					SplitStartNode(startNode, substituteStartIndex, finalNewNode, initialTokenChange);
				}
			} 
			else
			{
				// Indent at the start of the node.
				ForkNodeAtStartOfNode(startNode, finalNewNode);
			}

			// Keep track of any general prefix substitutes that were used to match the query more fuzzily.
			this.AdjustNodeSubstituteTypes(traversalPathToInsertLocation, substitutionInfo);

			// New nodes were appended and a root may have been inserted at position 0, so
			// positions are renumbered.
			UpdateNodeIndexes();
		}

		/// <summary>
		/// Walks OriginalChild links from the start node to the end node (or to a leaf), narrowing
		/// the substitute's types by each covered node's type.
		/// </summary>
		private SubstituteType GetAllowedSubstituteTypesForSubstitution(SubstitutionInfo substitutionInfo, ref Index index, ref Index endIndex)
		{
			// When checking if the substitute can be added we need to look at all the possibilities that the substitute could be added in.
			SubstituteType allowedSubstituteTypes = substitutionInfo.SubstituteType;
			var node = Nodes[index.NodeIndex];
			while (true)
			{
				allowedSubstituteTypes = GetAllowedSubstituteTypes(allowedSubstituteTypes, node.SubstituteType);

				// Okay, we've traversed all the equivalent paths. Let's see if we can insert the node here.
				if (node.NodeIndex == endIndex.NodeIndex || node.ChildNodeInfo == null)
					break;

				node = node.ChildNodeInfo.OriginalChild;
			}
			return allowedSubstituteTypes;
		}

		/// <summary>
		/// Bans every NoRestrictions bit the covered node lacks, so exclusive bits are never banned
		/// and placeholder nodes ban nothing. For example, a node stripped of StreetNonPrefix turns
		/// a Street | StreetNonPrefix substitute into Street alone.
		/// </summary>
		private SubstituteType GetAllowedSubstituteTypes(SubstituteType substituteNodeTypes, SubstituteType filterNodeTypes)
		{
			var allowedSubstituteTypes = substituteNodeTypes;
			if (filterNodeTypes != SubstituteType.NeighbouringRegionContainer)
			{
				// Exclusive path types are never banned by the nodes the substitute covers.
				var bannedSubstituteTypes = SubstituteType.NoRestrictions & ~filterNodeTypes;

				allowedSubstituteTypes = allowedSubstituteTypes & ~bannedSubstituteTypes;
			}
			return allowedSubstituteTypes;
		}

		/// <summary>
		/// Substitutes with a fully exclusive type always start as a new branch at the original
		/// index, carrying all their errors; others look for existing nodes to reuse first.
		/// </summary>
		private Index FindSubstituteStartIndex(StringSubstitution substitution, Index index, Index endIndex, Index[] equivStartIndexes, out int indexInSubstitute, out NodeTraversalPath traversalPathToInsertLocation, 
			out bool substituteStartsAtNewNode, out List<MatchError> unmatchedErrors)
		{
			if ((substitution.SubstitutionInfo.SubstituteType & SubstituteType.FullyExclusivePath) > 0)
			{
				// Exclusive path substitutes must be added right at the start of the node.
				substituteStartsAtNewNode = true;
				indexInSubstitute = 0;
				traversalPathToInsertLocation = null;
				unmatchedErrors = substitution.SubstitutionInfo.MatchErrors;
				return index;
			}

			return FindSubstituteStartPosition(index, endIndex, substitution.Replacement, equivStartIndexes, substitution.SubstitutionInfo, out indexInSubstitute, out traversalPathToInsertLocation, out substituteStartsAtNewNode, out unmatchedErrors);
		}

		/// <summary>
		/// Returns the transition the new chain rejoins, or null when the end index names no node.
		/// When the whole replacement is already spelled from the start node and leads to the same
		/// next node, the path is a duplicate: the reused nodes' types are widened and isDuplicate
		/// stops AddSubstitute.
		/// </summary>
		private NodeTransition FindEndTransition(Index startIndex, Index endIndex, Index[] equivEndIndexes, int indexInSubstitute, StringSubstitution substitution, NodeTraversalPath traversalPathToInsertLocation, out bool isDuplicate)
		{
			// We need the next node transition and the node for it.
			var endNode = endIndex.NodeIndex >= 0 ? Nodes[endIndex.NodeIndex] : null;
			NodeTransition endNodeTransition = null;
			isDuplicate = false;

			if (endNode != null)
			{
				endNodeTransition = endNode.ChildNodeInfo;

				if (indexInSubstitute >= substitution.Replacement.Length && startIndex.IsEndOfNode)
				{
					// We don't need to check anything if the graph already ends.
					int nextNodeIndex = int.MinValue;

					// Are we at the end of the child node & the graph already branches from that node?
					// If so, we can just add our substitute from the children of that node, they are our siblings.
					// We don't want to do this if the end node is the prefix of a substitute
					if (endIndex.IsEndOfNode && (endNodeTransition == null || endNodeTransition.OriginalChild.IsOriginalPath))
					{
						// Find the first non-empty node from the original query.
						var nextNode = NodeForNextCharacter(endNode);
						// At the end of the end node, when the following original child is on the
						// original path, the next character's node is found along the original
						// path, or the end-of-graph sentinel when there is none.
						nextNodeIndex = nextNode != null ? nextNode.NodeIndex : NodeIndexForEndOfGraph;
					}
					// If we're at the start of a node, the new node is just that node.
					else if (endIndex.IndexWithinNode == 0)
						nextNodeIndex = endNode.NodeIndex;

					// A duplicate means the start node already reaches that next node, directly or
					// through plain empty nodes.
					if (nextNodeIndex != int.MinValue && NodeIdsForNextCharacter(Nodes[startIndex.NodeIndex]).Contains(nextNodeIndex))
					{
						// This path is a duplicate of an existing one.
						this.AdjustNodeSubstituteTypes(traversalPathToInsertLocation, substitution.SubstitutionInfo);
						isDuplicate = true;
						return endNodeTransition;
					}
				}

				// Otherwise the end transition is created, splitting the end node where needed.
				endNodeTransition = CreateEndTransition(endIndex, equivEndIndexes, endNode, endNodeTransition, substitution.ForceTokenChange, substitution.ForceEndNodeSplit, substitution.SubstitutionInfo.SubstituteType);
			}
		
			return endNodeTransition;
		}

		/// <summary>
		/// Builds the transition a substitute rejoins. A forced split, an end inside the node, or
		/// equivalent end nodes make SplitNode cut the end node at the end offset; equivalent end
		/// nodes then become extra children of the split transition, without their ParentNodeInfo
		/// changing. A required token change is added last.
		/// </summary>
		private NodeTransition CreateEndTransition(Index endIndex, Index[] equivEndIndexes, Node endNode, NodeTransition endNodeTransition, bool forceTokenChange, bool forceNodeSplit, SubstituteType substituteType)
		{
			// Whether the end transition already had a space before any splitting, so a second one
			// is not forced.
			var hasTokenChange = endNodeTransition != null && endNodeTransition.IsTokenChange;

			// If the only empty node available is one where we could already parallel traverse the path through that node
			// with the path the substitute takes means that we can merge that not, having an empty end node is unhelpful.
			if (endNode.IsEmpty && endNode.ParentNodeInfo != null && !endNode.ParentNodeInfo.IsTokenChange && equivEndIndexes.Length != 0 && equivEndIndexes.All((equivEnd) => endNode.ParentNodeInfo.ChildNodes.Exists((sibling) => sibling.NodeIndex == equivEnd.NodeIndex)))
			{
				// The end node is an empty node inside a token and every equivalent end is its
				// sibling, so those paths already meet at its parent transition; that transition
				// becomes the end and no equivalents are linked.
				equivEndIndexes = new Index[0];
				endNodeTransition = endNode.ParentNodeInfo;
			}

			// If we end at the end of the node, and there's no complex merging situation, we can just splice onto the existing child transition.
			if (forceNodeSplit || !endIndex.IsEndOfNode || equivEndIndexes.Length != 0)
			{
				// We split the end node's children and modify the endNodeTransition to branch into them.
				endNodeTransition = SplitNode(endNode, endIndex);
				// And connect any equivalent path nodes in too.
				foreach (var index in equivEndIndexes)
				{
					endNodeTransition.AddChildNode(Nodes[index.NodeIndex]);
				}
			}
			
			var transitionHasTokenChange = endNodeTransition != null && endNodeTransition.IsTokenChange;
			// A substitute that must form a whole token gets a space after it when neither the old
			// nor the new end transition has one.
			if (forceTokenChange && !hasTokenChange && !transitionHasTokenChange)
			{
				// This node's effectively a prefix node, and we want it to be parsed as an entire token. We need to
				// add a token change after it.
				endNodeTransition = this.CreateForcedTokenChange(endNodeTransition, substituteType);
			}
			
			return endNodeTransition;
		}

		/// <summary>
		/// Ids of the nodes holding the next character after node, looking through plain empty
		/// nodes; reaching a leaf adds the end-of-graph sentinel.
		/// </summary>
		private Set<int> NodeIdsForNextCharacter(Node node)
		{
			var nodeIds = new Set<int>();
			AddNodeIdsForEmptyTraversal(node, nodeIds);
			return nodeIds;
		}

		private void AddNodeIdsForEmptyTraversal(Node node, Set<int> nodeIds)
		{
			if (node.ChildNodeInfo == null)
			{
				nodeIds.Add(NodeIndexForEndOfGraph);
				return;
			}

			foreach (var child in node.ChildNodeInfo.ChildNodes)
			{
				// Only empty nodes without metadata types or match errors are looked through; any
				// other child is itself a next node.
				if(child.Query.Length == 0 && (child.SubstituteType & SubstituteType.MetaDataTypes) == 0 && child.MatchErrors.Count == 0)
					AddNodeIdsForEmptyTraversal(child, nodeIds);
				else 
				nodeIds.Add(child.NodeIndex);
			}
		}

		/// <summary>
		/// Follows OriginalChild links past empty nodes to the first node with text, or null when
		/// the graph ends first.
		/// </summary>
		private Node NodeForNextCharacter(Node node)
		{
			if (node.ChildNodeInfo == null)
				return null;
			var child = node.ChildNodeInfo.OriginalChild;
			// Find the first non-empty node from the original query.
			while (child != null && child.Query.Length == 0)
			{
				var transitionNode = child.ChildNodeInfo;
				// If there are no more children, we're at the end of the graph.
				if (transitionNode == null)
				{
					return null;
				}
				child = transitionNode.OriginalChild;
			}
			return child;
		}

		/// <summary>
		/// Returns the end transition unchanged when it already has a space. Otherwise it returns a
		/// new space transition to an empty node of the substitute's type, whose child transition
		/// is the old end transition.
		/// </summary>
		private NodeTransition CreateForcedTokenChange(NodeTransition endNodeTransition, SubstituteType substituteType)
		{
			if (endNodeTransition != null && endNodeTransition.IsTokenChange)
				return endNodeTransition;

			var transition = new NodeTransition() {
				IsTokenChange = true
			};
			var interceptNode = new Node(string.Empty, endNodeTransition, transition, substituteType);
			transition.AddChildNode(interceptNode);
			this.Nodes.Add(interceptNode);
			return transition;
		}

		private void SplitStartNode(Node startNode, Index splitIndex, Node extraChild, bool initialTokenChange)
		{
			// The node the start points into has an arbitrary balance.
			var insertTransition = SplitNode(startNode, splitIndex);
			// A replacement that began with a space needs a token change before its first node, so
			// an empty node is put in front of it.
			if (initialTokenChange)
			{
				extraChild = InsertTokenChangeBeforeNode(extraChild);
			}
			insertTransition.AddChildNode(extraChild);
			extraChild.ParentNodeInfo = insertTransition;
		}

    	/// <summary>
    	/// Cuts node at splitIndex.IndexWithinNode: node keeps the head and a new transition with
    	/// no space leads to a new tail node, e.g. "mainst" cut at 4 gives "main" → "st". The tail
    	/// takes over the old children and copies type, component position, region levels and
    	/// original-path status. ExtraData stays on the head unless moved below, and the tail's
    	/// NodeIndex is only set by a later UpdateNodeIndexes.
    	/// </summary>
    	private NodeTransition SplitNode(Node node, Index splitIndex)
    	{
			string nodeString = node.Query;
			NodeTransition newTransition = new NodeTransition();
			
			var newNode = new Node(nodeString.Substring(splitIndex.IndexWithinNode), node.ChildNodeInfo, newTransition,  node.SubstituteType);
			newNode.RegionLevelMask = node.RegionLevelMask;
			newNode.ComponentPosition = node.ComponentPosition;
			newNode.IsOriginalPath = node.IsOriginalPath;

			Nodes.Add(newNode);
			newTransition.AddChildNode(newNode);

			node.Query = nodeString.Substring(0, splitIndex.IndexWithinNode);
			node.ChildNodeInfo = newTransition;

			// For a metadata node, the empty half becomes a plain street or region node and the
			// data stays with the half that has text: cut at the end, the empty tail is retyped;
			// cut at offset 0, the empty head is retyped and its data moves to the tail.
			if ((node.SubstituteType & SubstituteType.MetaDataTypes) > 0)
			{
				// If we're at the end of the first node, we need to move the substitute up to the start of the second node.
				if (splitIndex.IsEndOfNode)
				{
					newNode.SubstituteType = this.GetSubstituteTypeForSplit(node.SubstituteType);
				}
				else if (splitIndex.IndexWithinNode == 0)
				{
					node.SubstituteType = this.GetSubstituteTypeForSplit(node.SubstituteType);
					newNode.ExtraData = node.ExtraData;
					node.ExtraData = null;
				}
			}
			return newTransition;
    	}

		private SubstituteType GetSubstituteTypeForSplit(SubstituteType substituteType)
		{
			// Maps a lone metadata type to the plain type of the text it covered: street number,
			// unit and cross street give Street | StreetNonPrefix, and post code gives Region |
			// RegionNonPrefix. The switch matches exact values, so a combined value is returned
			// unchanged.
			switch (substituteType)
			{
				case SubstituteType.StreetNumber:
				case SubstituteType.Unit:
				case SubstituteType.CrossStreet:
					return SubstituteType.Street | SubstituteType.StreetNonPrefix;
				case SubstituteType.PostCode:
					return SubstituteType.Region | SubstituteType.RegionNonPrefix;
				default:
					return substituteType;
			}
		}

		/// <summary>
		/// Puts an empty node between a transition's parents and its children: parents → new
		/// transition → empty node → original transition. With putFlagsOnFirstTransition the
		/// separator moves to the new transition and the original is cleared; otherwise it stays on
		/// the original and the new one has none. The empty node takes the transition's
		/// original-path status and is returned.
		/// </summary>
		private Node InsertEmptyNodeInExistingTransition(NodeTransition origTransition, bool putFlagsOnFirstTransition)
		{
			var newChildNode = new Node(string.Empty);
			newChildNode.IsOriginalPath = origTransition.IsOriginalPath;
			Nodes.Add(newChildNode);
			var newTransition = new NodeTransition()
			{
				IsTokenChange = putFlagsOnFirstTransition ? origTransition.IsTokenChange : false,
				IsExplicitComponentChange = putFlagsOnFirstTransition ? origTransition.IsExplicitComponentChange : false,
				IsOriginalPath = origTransition.IsOriginalPath
			};
			origTransition.IsTokenChange = !putFlagsOnFirstTransition ? origTransition.IsTokenChange : false;
			origTransition.IsExplicitComponentChange = !putFlagsOnFirstTransition ? origTransition.IsExplicitComponentChange : false;

			newTransition.AddChildNode(newChildNode);
			newChildNode.ParentNodeInfo = newTransition;

			var parentNodes = new List<Node>(origTransition.ParentNodes);
			foreach (var parent in parentNodes)
			{
				parent.ChildNodeInfo = newTransition;
			}
			newChildNode.ChildNodeInfo = origTransition;
			return newChildNode;
		}

		/// <summary>
		/// Returns a new empty node of extraChild's type whose space transition leads to
		/// extraChild; the caller attaches the returned node where extraChild would have gone.
		/// </summary>
		private Node InsertTokenChangeBeforeNode(Node extraChild)
		{
			var newNode = new Node(string.Empty);
			newNode.SubstituteType = extraChild.SubstituteType;
			Nodes.Add(newNode);
			var newTransition = new NodeTransition()
           	{
           	    IsTokenChange = true
           	};
            newNode.ChildNodeInfo = newTransition;
            newTransition.AddChildNode(extraChild);
            extraChild.ParentNodeInfo = newTransition;
			return newNode;
		}

		/// <summary>
		/// Makes newNode a sibling of startNode by adding it to startNode's parent transition.
		/// Placeholder nodes instead take newNode as a child, creating their transition if needed.
		/// A root node first gets a new empty root inserted at position 0, with an original-path
		/// transition to it, which shifts every NodeIndex until UpdateNodeIndexes runs.
		/// </summary>
		private void ForkNodeAtStartOfNode(Node startNode, Node newNode)
    	{
			if ((startNode.SubstituteType & SubstituteType.NeighbouringRegionContainer) > 0)
			{
				if (startNode.ChildNodeInfo == null)
				{
					startNode.ChildNodeInfo = new NodeTransition();
				}
				newNode.ParentNodeInfo = startNode.ChildNodeInfo;
				startNode.ChildNodeInfo.AddChildNode(newNode);
				return;
			}

			// This node has no parent. Insert a parent transition before it.
			if (startNode.ParentNodeInfo == null)
			{
				var newTransition = new NodeTransition() { IsOriginalPath = true };
				newTransition.AddChildNode(startNode);
				startNode.ParentNodeInfo = newTransition;

				var newParentNode = new Node(string.Empty, newTransition, null, SubstituteType.NoRestrictions) { IsOriginalPath = true };
				this.Nodes.Insert(0, newParentNode);
			}
    		newNode.ParentNodeInfo = startNode.ParentNodeInfo;
    		newNode.ParentNodeInfo.AddChildNode(newNode);
    	}

		/// <summary>
		/// Turns the replacement into new nodes. Exclusive types keep it as one node; others get
		/// one node per whitespace-separated word, linked by spaces, and an empty replacement
		/// becomes one empty node; e.g. " a b" gives "a" → "b" with initialTokenChange true. The
		/// first node holds the extra data, start-of-substitute status and errors, and the last
		/// node links to endNodeTransition. The first node's parent is left for the caller.
		/// </summary>
		private Node[] MakeSubstituteNodes(string fullLabel, NodeTransition endNodeTransition, object extraData, out bool initialTokenChange, bool substituteStartsAtNewNode, SubstitutionInfo substitutionInfo, 
			SubstituteType substituteType, List<MatchError> matchErrors)
		{
			initialTokenChange = false;

			string[] labels;
			if ((substituteType & SubstituteType.ExclusivePath) > 0)
			{
				labels = new string[] { fullLabel };
			}
			else
			{
				if (fullLabel.StartsWith(" ", StringComparison.Ordinal))
					initialTokenChange = true;

				// An empty separator array makes Split break on whitespace, and empty entries are
				// dropped.
				labels = fullLabel.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
			}


			if (labels.Length == 0)
				labels = new string[] { string.Empty };

			// Create the new nodes for our substitution.
			var substituteChain = ArrayUtils.ConvertAll(labels, (label) => new Node(label) {
				SubstituteType = substituteType,
				ComponentPosition = substitutionInfo.ComponentPosition,
				RegionLevelMask = substitutionInfo.RegionLevelMask,
				});

			substituteChain[0].ExtraData = extraData;
			substituteChain[0].IsStartOfSubstitute = substituteStartsAtNewNode;
			substituteChain[0].AddMatchErrors(matchErrors);

			for (int labelIndex = 0; labelIndex < substituteChain.Length - 1; labelIndex++)
			{
				// Add token changes between the nodes.
				substituteChain[labelIndex].ChildNodeInfo = new NodeTransition()
				{
					IsTokenChange = true
				};
				substituteChain[labelIndex].ChildNodeInfo.AddChildNode(substituteChain[labelIndex + 1]);
				substituteChain[labelIndex + 1].ParentNodeInfo = substituteChain[labelIndex].ChildNodeInfo;
			}
			// Link the last node to the substitution end node
			substituteChain[substituteChain.Length - 1].ChildNodeInfo = endNodeTransition;

			return substituteChain;
		}

		/// <summary>
		/// Widens the type bits, region levels and, for an unrestricted substitute, the component
		/// position of every existing node the substitute reuses, so searches for the substitute's
		/// types are not filtered out on those shared nodes. A substitute with no type restriction
		/// and every region level changes nothing.
		/// </summary>
		private void AdjustNodeSubstituteTypes(NodeTraversalPath traversalPath, SubstitutionInfo substituteInfo)
		{
			if (substituteInfo.SubstituteType == SubstituteType.NoRestrictions && substituteInfo.RegionLevelMask == ushort.MaxValue)
				return;
			while (traversalPath != null)
			{
				var node = Nodes[traversalPath.NodeIndex];
				node.SubstituteType |= substituteInfo.SubstituteType;
				node.RegionLevelMask |= substituteInfo.RegionLevelMask;

				// We take the crude approach, if any of the other substitute is anywhere, we put the whole node as being 'anywhere'. 
				if (node.ComponentPosition != NormalizationProfile.ComponentPosition.AllWords && substituteInfo.ComponentPosition == NormalizationProfile.ComponentPosition.NotRestricted)
					node.ComponentPosition = NormalizationProfile.ComponentPosition.AnyWord;

				traversalPath = traversalPath.Parent;
			}
		}

		/// <summary>
		/// Follows the replacement character by character through existing nodes, starting at the
		/// original index or its equivalents, and reports how far it got. It returns the last
		/// position reached before stopping, how many characters were shared, the path of reused
		/// nodes, and the expected errors those nodes did not account for. Sharing stops at a
		/// component end, when no candidate advances, or once it passes the substitute's end on the
		/// original path.
		/// </summary>
		private Index FindSubstituteStartPosition(Index origIndex, Index endIndex, string substitute, Index[] equivStartIndexes, SubstitutionInfo substitutionInfo, out int indexInSubstitute, out NodeTraversalPath traversalPath, out bool substituteStartsAtNewNode, out List<MatchError> unmatchedErrors)
		{
			var index = origIndex;
			traversalPath = null;
			unmatchedErrors = substitutionInfo.MatchErrors;
			var matchErrors = unmatchedErrors;

			// Determine all the positions within the query graph the substitute start location can happen from.
			Index[] otherEquivIndexes = new Index[0];
			

			// From a neighbouring-region placeholder, the candidate starts are its children; a
			// placeholder with no children takes the substitute directly as a new branch.
			if ((Nodes[origIndex.NodeIndex].SubstituteType & SubstituteType.NeighbouringRegionContainer) > 0)
			{
				// Neighbouring region placeholders go after their node, don't try folding them down onto the node they precede.
				if (Nodes[origIndex.NodeIndex].ChildNodeInfo != null)
				{
					otherEquivIndexes = Nodes[origIndex.NodeIndex].ChildNodeInfo.ChildNodes.ConvertAll((child) =>
					{
						var newIndex = origIndex;
						newIndex.NodeIndex = child.NodeIndex;
						newIndex.IndexWithinNode = 0;
						SetIndexFlags(ref newIndex);
						return newIndex;
					}).ToArray();
				}
				else
				{
					// We are inserting this new node at the end of the graph.
					indexInSubstitute = 0;
					substituteStartsAtNewNode = true;
					return origIndex;
				}
			}
			else
			{
				otherEquivIndexes = ArrayUtils.Concat(new Index[] { origIndex }, equivStartIndexes);
			}

			SubstituteType restriction = SubstituteType.NoRestrictions;
			// A SuffixOnly substitute may reuse only nodes that are SuffixOnly themselves; any
			// other substitute uses NoRestrictions, which every ordinary node satisfies.
			if ((substitutionInfo.SubstituteType & SubstituteType.SuffixOnly) > 0)
			{
				restriction = substitutionInfo.SubstituteType & SubstituteType.SuffixOnly;
			}

			// Find the position where the substitute can start from existing nodes down the traversal path.
			for (int labelIndex = 0; labelIndex < substitute.Length && !otherEquivIndexes[0].IsEndOfComponent; labelIndex++)
			{
				// Each pass tries the candidates in order and keeps the first that advances by one
				// character, or two when a space is followed by more text.
				bool traversalSuccessful = false;
				foreach (var testNodeIndex in otherEquivIndexes)
				{
					// If there was data on the node we began traveling from, we need to start from a new node.
					object nodeExtraData = testNodeIndex.IndexWithinNode == 0 ? Nodes[testNodeIndex.NodeIndex].ExtraData : null;
					// At the first character, the substitute's ExtraData must equal the node's
					// data at that node start (or both be null), so substitutes carrying data
					// reuse only nodes with equal data, such as neighbour substitutes with the
					// same ParentRegionNames.
					if (labelIndex == 0 && ((substitutionInfo.ExtraData == null && nodeExtraData != null) || (substitutionInfo.ExtraData != null && !substitutionInfo.ExtraData.Equals(nodeExtraData))))
						continue;

					if (!ComponentPositionsAreCompatible(substitutionInfo.ComponentPosition, Nodes[testNodeIndex.NodeIndex].ComponentPosition))
						continue;

					// Later characters never continue from a node start that carries data.
					if (labelIndex > 0 && nodeExtraData != null)
						continue;

					var expectedErrors = unmatchedErrors;
					if (labelIndex == 0)
					{
						// The node's errors must be among the substitute's, with the remainder
						// checked further along, and the node must pass the SuffixOnly
						// restriction.
						if (!VerifyMatchErrors(Nodes[testNodeIndex.NodeIndex], new AdvanceFlags() { IsSearching = false }, matchErrors, out expectedErrors))
							continue;

						// If there is a substitute in the way we can't modify it. Ex: If you have an existing region name substitute we can't
						// then add stuff onto the end, because it will mean you can't course-match in the trie.
						if ((Nodes[testNodeIndex.NodeIndex].SubstituteType & restriction) == 0)
							continue;
					}

					var testTraversalPath = traversalPath ?? new NodeTraversalPath(testNodeIndex.NodeIndex, null);
					var advancedIndexes = this.TryAdvanceInsertion(substitute[labelIndex], testNodeIndex, testTraversalPath, expectedErrors, restriction);

					// Filter out nodes that would break component position syntax.
					advancedIndexes = advancedIndexes.FindAll((result) => ComponentPositionsAreCompatible(substitutionInfo.ComponentPosition, Nodes[result.Index.NodeIndex].ComponentPosition));

					// From a neighbouring region substitute, only continue along other neighbouring region paths, never into placeholders.
					if (nodeExtraData is NeighbouringRegionData)
					{
						advancedIndexes = advancedIndexes.FindAll((result) => (Nodes[result.Index.NodeIndex].SubstituteType & SubstituteType.NeighbouringRegion) > 0 && (Nodes[result.Index.NodeIndex].SubstituteType & SubstituteType.NeighbouringRegionContainer) == 0);
					}

					// A space followed by more text is matched together with the next character,
					// so a shared path does not end on a bare token change; if the pair fails, the
					// single-space results are kept.
					if (substitute[labelIndex] == ' ' && labelIndex < substitute.Length - 1)
					{
						// If there's two tokens in here we need to search for the next token along both paths
						var doubleAdvancedIndexes = new List<AdvanceResult>();

						foreach (var result in advancedIndexes)
						{
							doubleAdvancedIndexes.AddRange(TryAdvanceInsertion(substitute[labelIndex + 1], result.Index, result.TraversalPath, result.UnmatchedInsertionErrors, restriction));
						}

						if (doubleAdvancedIndexes.Count > 0)
						{
							advancedIndexes = doubleAdvancedIndexes;
							labelIndex++;
						}
					}

					if (advancedIndexes.Count > 0)
					{
						// Advance!
						index = advancedIndexes[0].Index;
						// The first result is taken; others reachable with the same character are
						// ignored.
						traversalPath = advancedIndexes[0].TraversalPath;
						unmatchedErrors = advancedIndexes[0].UnmatchedInsertionErrors;

						traversalSuccessful = true;
						break;
					}
				}

				// Nothing else in the original graph is compatible, time to just start duplicating nodes.
				if (!traversalSuccessful || (Nodes[index.NodeIndex].IsOriginalPath && index.IsDeeperThan(endIndex, this)))
					break;

				// The break above keeps the previous position as the result; only a successful
				// step short of the end becomes the sole candidate for the next character.
				otherEquivIndexes = new Index[] { index };
			}

			// The shared length is the character distance from the original index; 0 means the
			// substitute starts as a new branch. For example, reusing "st" of "street" gives 2.
			indexInSubstitute = otherEquivIndexes[0].CharacterIndex - origIndex.CharacterIndex;
			substituteStartsAtNewNode = indexInSubstitute == 0;
			return otherEquivIndexes[0];
		}

		/// <summary>
		/// Positions match when equal. A NotRestricted node accepts any substitute position except
		/// AllWords, and an AnyWord substitute fits any node position except AllWords.
		/// </summary>
		private bool ComponentPositionsAreCompatible(
			NormalizationProfile.ComponentPosition substituteComponentPosition,
			NormalizationProfile.ComponentPosition existingComponentPosition)
        {
			return substituteComponentPosition == existingComponentPosition ||
				(existingComponentPosition == NormalizationProfile.ComponentPosition.NotRestricted && substituteComponentPosition != NormalizationProfile.ComponentPosition.AllWords) ||
				(existingComponentPosition != NormalizationProfile.ComponentPosition.AllWords && substituteComponentPosition == NormalizationProfile.ComponentPosition.AnyWord);
		}

		private Index AdvanceAlongOriginalQuery(Index startIndex, int advanceDistance, out Index[] equivalentIndexes)
		{
			return AdvanceAlongOriginalQuery(startIndex, advanceDistance, out equivalentIndexes, (node) => { });
		}

		/// <summary>
		/// Walks OriginalChild links from startIndex, counting node text and separator characters
		/// until the target offset falls inside a node, and throws when it would pass the end.
		/// nodeAction sees each node touched. For example, in "12 main", advancing 3 from the start
		/// lands at offset 0 of "main" with CharacterIndex 3, while advancing 2 stops at the end of
		/// "12" because a space follows.
		/// </summary>
		private Index AdvanceAlongOriginalQuery(Index startIndex, int advanceDistance, out Index[] equivalentIndexes, Action<Node> nodeAction)
		{
			var currNode = Nodes[startIndex.NodeIndex];
			int charIndex = 0;
			int startNodeIndex = startIndex.IndexWithinNode;
			Node[] equivalentNodes = new Node[0];

			// First, find what node the advanced index is in.
			while (charIndex + currNode.Query.Length - startNodeIndex <= advanceDistance)
			{
				nodeAction(currNode);
				// Stopping exactly at a node's end is allowed only before a separator or at a
				// leaf; across a transition without one, the walk continues and lands at the start
				// of the next node instead.
				if (charIndex + currNode.Query.Length - startNodeIndex == advanceDistance && (currNode.ChildNodeInfo == null || currNode.ChildNodeInfo.CharacterLength > 0))
					break;

				charIndex += currNode.Query.Length - startNodeIndex;
				if (currNode.ChildNodeInfo == null)
					throw new ArgumentOutOfRangeException("Can't advance beyond the end of the query");

				startNodeIndex = 0;
				// The original child continues the walk; its siblings at this transition are
				// recorded as other nodes holding the same position.
				var nextNode = currNode.ChildNodeInfo.OriginalChild;
				if (nextNode == null)
					throw new ArgumentOutOfRangeException("Index must be less than the original query length");

				// Track the other nodes we could be in at this point in the string because of merging.
				equivalentNodes = ArrayUtils.FindAll(currNode.ChildNodeInfo.ChildNodes, (altNode) => !ReferenceEquals(altNode, nextNode));

				charIndex += currNode.ChildNodeInfo.CharacterLength;
				currNode = nextNode;
			}
			// The leftover distance becomes the offset inside the node reached.
			startNodeIndex += advanceDistance - charIndex;

			if (startNodeIndex > 0)
			{
				nodeAction(currNode);
			}

			var advancedIndex = new Index()
			{
				NodeIndex = currNode.NodeIndex,
				IndexWithinNode = startNodeIndex,
				CharacterIndex = startIndex.CharacterIndex + advanceDistance
			};
			SetIndexFlags(ref advancedIndex);

			// Equivalent positions are reported only when the index lands at offset 0 right after
			// a transition. They share the main index's CharacterIndex and flags.
			equivalentIndexes = startNodeIndex > 0 ? new Index[0] : ArrayUtils.ConvertAll(equivalentNodes, (child) =>
			{
				var newIndex = advancedIndex;
				newIndex.NodeIndex = child.NodeIndex;
				return newIndex;
			});

			return advancedIndex;
		}

		/// <summary>
		/// Restores the NodeIndex == position invariant and rebuilds LeafNodes; it must run after
		/// any change to Nodes, because indexes, path entries and id sets all store positions.
		/// </summary>
		private void UpdateNodeIndexes()
		{
			LeafNodes = new List<Node>();
			for (int nodeIndex = 0; nodeIndex < Nodes.Count; nodeIndex++)
			{
				Nodes[nodeIndex].NodeIndex = nodeIndex;
				if (Nodes[nodeIndex].ChildNodeInfo == null)
				{
					LeafNodes.Add(Nodes[nodeIndex]);
				}
			}
		}
		/// <summary>
		/// Clears the given bits on every original-path node the walk touches, from the node
		/// holding index to the one holding index + length. AddTypeBeforeSubstitutions uses it to
		/// drop StreetNonPrefix where a type-before label starts.
		/// </summary>
		public void RemoveAllowedSubstituteTypeFromOriginalQuery(int index, int length, SubstituteType substituteType)
		{
			Index[] ignore;
			var startIndex = AdvanceAlongOriginalQuery(StartIndex, index, out ignore);
			var endIndex = AdvanceAlongOriginalQuery(startIndex, length, out ignore, (node) => node.SubstituteType = node.SubstituteType & ~substituteType);
		}

    	#endregion

    	#region Debugging
    	/// <summary>
    	/// Debug dump with one line per node: its text, the ids of its child transition's nodes,
    	/// its type, T and C for a space or ", " transition, the first letter of each error type,
    	/// and OP markers for an original-path node or transition.
    	/// </summary>
    	public override string ToString()
    	{
			string graphString = string.Empty;
    		for (int nodeIndex = 0; nodeIndex < Nodes.Count; nodeIndex++)
    		{
				var transition = Nodes[nodeIndex].ChildNodeInfo;
				var transitionNodes = transition != null ? transition.ChildNodes : null;
				var transitionInfo = transition != null ? ((transition.IsTokenChange ? "T" : string.Empty) + (transition.IsExplicitComponentChange ? "C" : string.Empty)) : string.Empty;
				var parentIds = transitionNodes != null ? string.Join(", ", transitionNodes.ConvertAll((node) => node.NodeIndex.ToString()).ToArray()) : string.Empty;
				var matchErrorSubStrings = string.Join(", ", Nodes[nodeIndex].AllMatchErrors.ConvertAll((err) => err.ErrorType.ToString().Substring(0, 1)).ToArray());
				if (matchErrorSubStrings.Length > 0)
					transitionInfo += " [Errors: " + matchErrorSubStrings + "]";
				if (Nodes[nodeIndex].IsOriginalPath)
					transitionInfo += " [N:OP]";
				if (transition != null && transition.IsOriginalPath)
					transitionInfo += " [T:OP]";
				graphString += " Node " + nodeIndex + ": " + Nodes[nodeIndex].Query + ", children: " + parentIds + ", type: " + Nodes[nodeIndex].SubstituteType + ", flags: " + transitionInfo + "\n";
    		}
		return graphString;
    	}

    	#endregion

    	public void ValidateGraph()
    	{
    	}
	}
}
