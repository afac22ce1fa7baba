/*
 * A generic compressed trie maps string keys to lists of values and answers fuzzy lookups that
 * tolerate edit errors. Insert walks down from Root through child nodes whose labels are key
 * fragments, and splits a node when a new key shares only part of its label. Find visits nodes
 * breadth first and carries an incremental edit-distance state from each parent to its children,
 * so no path is scored again from the start. A subtree is pruned once the state reports no
 * acceptable distance. Values stored on a visited node are reported with their distance, the
 * joined labels and bounds on the matched length, best distance first.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zennetia.GeoBase.Geocoding{
    internal class MemoryTrie<T>
        : ITrie<T>
        where T : class
    {
        /// <summary>
        /// The root has an empty label; values inserted with an empty key land in its Leaves.
        /// </summary>
        internal MemoryTrie<T>.MemoryTrieNode Root;

        public MemoryTrie()
        {
            Root = new MemoryTrieNode();
        }

        /// <summary>
        /// One queued entry of the breadth-first search in Find: the node to visit, the
        /// edit-distance state after the labels on the path to it (null only for Root), and those
        /// labels joined.
        /// </summary>
        internal class FrontierNode
        {
            public MemoryTrieNode Node;
            public StringSimilarityUtil.FuzzyMatchState MatchState;
            public string MatchedKey;
        }

        /// <summary>
        /// The full key of a value is the concatenation of labels from Root down to the node whose
        /// Leaves hold it. Children are located with BinarySearch, which orders nodes through
        /// CompareTo on Label.
        /// </summary>
        internal class MemoryTrieNode
            : IComparable<MemoryTrieNode>
        {
            public string Label;
            public List<MemoryTrieNode> Children;
            public List<T> Leaves;

            public MemoryTrieNode()
            {
                Children = new List<MemoryTrieNode>();
                Leaves = new List<T>();
                Label = string.Empty;
            }

            /// <summary>
            /// Stores value under key relative to this node. A child whose label equals the key
            /// takes the value. A child whose label is a prefix of the key takes the rest of the
            /// key recursively. A child that shares only a leading part is split. For a child
            /// "apple" and key "apply", the insertion index is 1 and "apple" is not a prefix. The
            /// common prefix is "appl", so that child becomes "appl" with children "e" (old
            /// subtree) and "y" (new value).
            /// </summary>
            public void Insert(string key, T value)
            {
                if (key.Length == 0)
                {
                    Leaves.Add(value);
                    return;
                }
                MemoryTrieNode searchNode = new MemoryTrieNode { Label = key };
                int index = Children.BinarySearch(searchNode);
                if (index >= 0)
                {
                    Children[index].Leaves.Add(value);
                    return;
                }
                // The complement of a negative BinarySearch result is the index where key would
                // go, so index - 1 is the nearest label that sorts before key.
                index = ~index;
                MemoryTrieNode sibling = null;
                string commonPrefix = string.Empty;
                if (index > 0)
                {
                    sibling = Children[index - 1];
                    // Example: with a child "new" and key "newport", the key sorts right after
                    // "new", so the remainder "port" is inserted below that child.
                    if (key.StartsWith(sibling.Label))
                    {
                        sibling.Insert(key.Substring(sibling.Label.Length), value);
                        return;
                    }
                    commonPrefix = GetCommonPrefix(key, sibling.Label);
                }
                // The following sibling is checked only when the preceding one shares no leading
                // character with key.
                if (commonPrefix.Length == 0 && index < Children.Count)
                {
                    sibling = Children[index];
                    commonPrefix = GetCommonPrefix(key, sibling.Label);
                }
                if (commonPrefix.Length == 0)
                {
                    Children.Insert(index, new MemoryTrieNode { Label = key, Leaves = new List<T> { value } });
                    return;
                }
                // The old node object stays in place and becomes the shared-prefix parent. Its
                // remaining label, children and values move to a new child, and the new key's
                // remainder becomes a second child.
                MemoryTrieNode existingSuffix = new MemoryTrieNode { Label = sibling.Label.Substring(commonPrefix.Length), Children = sibling.Children, Leaves = sibling.Leaves };
                MemoryTrieNode newSuffix = new MemoryTrieNode { Label = key.Substring(commonPrefix.Length), Leaves = new List<T> { value } };
                sibling.Children = new List<MemoryTrieNode> { existingSuffix, newSuffix };
                sibling.Leaves = new List<T>();
                sibling.Label = commonPrefix;
            }

            /// <summary>
            /// Compares character by character and returns string1 up to the first mismatch, or up
            /// to the shorter length when one string runs out. The result is empty when the first
            /// characters differ.
            /// </summary>
            private string GetCommonPrefix(string string1, string string2)
            {
                int length = System.Math.Min(string1.Length, string2.Length);
                for (int i = 0; i < length; i++)
                {
                    if (string1[i] != string2[i])
                    {
                        return string1.Substring(0, i);
                    }
                }
                return string1.Substring(0, length);
            }

            public int CompareTo(MemoryTrieNode other)
            {
                return Label.CompareTo(other.Label);
            }

            /// <summary>
            /// Writes this node and its subtree, one line per node, indented one space per depth
            /// level, with leaf values shown through ToString.
            /// </summary>
            public void BuildString(StringBuilder builder, int nesting)
            {
                builder.Append(' ', nesting);
                builder.Append(Label);
                if (Leaves.Count > 0)
                {
                    builder.Append(" (leaves: ");
                    builder.Append(string.Join(", ", Leaves.ConvertAll(leaf => leaf.ToString()).ToArray()));
                    builder.Append(")");
                }
                builder.AppendLine();
                foreach (MemoryTrieNode child in Children)
                {
                    child.BuildString(builder, nesting + 1);
                }
            }
        }

        public void Insert(string key, T value)
        {
            Root.Insert(key, value);
        }

        /// <summary>
        /// key is compared against the joined labels, and maxDistance bounds the edit distance.
        /// With matchTrieKeyPrefix, a stored key counts when a prefix of it matches the query. With
        /// matchSearchKeyPrefix, it counts when it matches a prefix of the query. A value reached
        /// through several nodes is kept once, unless its entries trade edit distance against trie
        /// prefix distance.
        /// </summary>
        public List<TrieSearchResult<T>> Find(string key, int maxDistance, MathUtil.EditDistanceOptions options, MathUtil.IncrementalEditDistanceOptions incrementOptions, bool matchTrieKeyPrefix, bool matchSearchKeyPrefix)
        {
            List<TrieSearchResult<T>> results = new List<TrieSearchResult<T>>();
            Queue<FrontierNode> frontier = new Queue<FrontierNode>();
            frontier.Enqueue(new FrontierNode { Node = Root, MatchState = null, MatchedKey = string.Empty });
            while (frontier.Count > 0)
            {
                FrontierNode current = frontier.Dequeue();
                if (current.Node.Leaves.Count > 0)
                {
                    int distance;
                    int triePrefixDistance = 0;
                    int minMatchedLength = key.Length;
                    int maxMatchedLength = key.Length;
                    // Root is the only entry with a null state. Its values have an empty key, so
                    // their distance is the full query length, and they are dropped when that
                    // exceeds maxDistance.
                    if (current.MatchState != null)
                    {
                        // A value of -1 from the state means there is no acceptable match in that
                        // mode.
                        distance = matchTrieKeyPrefix ? current.MatchState.BestDistanceForPrefixOfString1 : current.MatchState.DistanceIfFinal;
                        if (matchSearchKeyPrefix && current.MatchState.BestDistanceForPrefixOfString2 != -1)
                        {
                            // The search-key-prefix distance replaces the other only when it is
                            // strictly lower or the other is missing. The matched-length bounds
                            // then shrink by how much of the query's end may stay unmatched.
                            if (distance == -1 || distance > current.MatchState.BestDistanceForPrefixOfString2)
                            {
                                distance = current.MatchState.BestDistanceForPrefixOfString2;
                                minMatchedLength -= current.MatchState.MaxUnmatchedString2SuffixLength;
                                maxMatchedLength -= current.MatchState.MinUnmatchedString2SuffixLength;
                            }
                        }
                        triePrefixDistance = matchTrieKeyPrefix ? current.MatchState.MinUnmatchedString1SuffixLength : 0;
                    }
                    else
                    {
                        distance = key.Length;
                        if (distance > maxDistance)
                        {
                            distance = -1;
                        }
                    }
                    if (distance >= 0)
                    {
                        foreach (T leaf in current.Node.Leaves)
                        {
                            int existingIndex = results.FindIndex(result => result.Result == leaf);
                            if (existingIndex >= 0)
                            {
                                TrieSearchResult<T> existing = results[existingIndex];
                                // Example: an existing entry with distance 2 and prefix distance 1
                                // is replaced by a new one with 1 and 1. A new one with 1 and 3 is
                                // added beside it, since neither dominates. Equal pairs count as
                                // no better and are skipped.
                                bool isBetter = distance <= existing.EditDistance && triePrefixDistance <= existing.TriePrefixDistance;
                                bool isNoBetter = distance >= existing.EditDistance && triePrefixDistance >= existing.TriePrefixDistance;
                                if (isNoBetter)
                                {
                                    continue;
                                }
                                if (isBetter)
                                {
                                    results.RemoveAt(existingIndex);
                                }
                            }
                            results.Add(new TrieSearchResult<T>
                            {
                                Result = leaf,
                                EditDistance = distance,
                                TriePrefixDistance = triePrefixDistance,
                                MatchedKey = current.MatchedKey,
                                MinMatchedLength = minMatchedLength,
                                MaxMatchedLength = maxMatchedLength
                            });
                        }
                    }
                }
                foreach (MemoryTrieNode child in current.Node.Children)
                {
                    StringSimilarityUtil.FuzzyMatchState matchState;
                    if (current.MatchState == null)
                    {
                        // Children of Root start a fresh state from the whole query; deeper
                        // children extend the parent's state with their own label only.
                        matchState = StringSimilarityUtil.IncrementalEditDistance(child.Label, key, options, maxDistance);
                    }
                    else
                    {
                        matchState = StringSimilarityUtil.IncrementalEditDistance(child.Label, string.Empty, options, incrementOptions, current.MatchState);
                    }
                    // A negative best distance prunes this child and its whole subtree.
                    if (matchState.BestDistance >= 0)
                    {
                        frontier.Enqueue(new FrontierNode { Node = child, MatchState = matchState, MatchedKey = current.MatchedKey + child.Label });
                    }
                }
            }
            // Only EditDistance orders the results, and List.Sort is not stable, so ties may come
            // out in any order.
            results.Sort((res1, res2) => res1.EditDistance.CompareTo(res2.EditDistance));
            return results;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            Root.BuildString(builder, 0);
            return builder.ToString();
        }
    }
}
