/*
 * Reads a binary search index from a seekable stream: a small header with version and feature
 * flags, trie nodes whose child references carry labels and location hashes, lists of leaf
 * offsets, and location tree nodes that branch by location hash. The flags are read once in the
 * constructor and decide the record layouts that the later reads expect. Every public read seeks
 * to an absolute offset, and the reads share the single stream position, so callers must not rely
 * on the position across calls except through PerformWithoutMovingReader. Label reads and leaf
 * callbacks jump elsewhere in the stream and restore the position before continuing.
 */
using System.Collections.Generic;
using System.IO;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
    /// <summary>
    /// Holds the stream and its decoded header flags; each read method seeks before reading.
    /// </summary>
    [Unobfuscated]
    internal class LocationTrieReader
    {
        private Stream _stream;
        private LocationTrieFlags _flags;

        private const int MaxSupportedMajorVersion = 0;

        public LocationTrieReader(Stream stream)
        {
            _stream = stream;

            _flags = ReadFlags();
        }

        private LocationTrieFlags ReadFlags()
        {
            var result = new LocationTrieFlags();
            _stream.Seek(0, SeekOrigin.Begin);
            // The layout is: byte 0 major version, byte 1 minor version, bytes 2–5 the root node
            // offset, and bytes 6–7 the flag word.
            result.MajorVersion = _stream.ReadByte();
            result.MinorVersion = _stream.ReadByte();

            if (result.MajorVersion > MaxSupportedMajorVersion)
                throw new System.NotSupportedException(
                    "The search indexes in an included GBFS file are not supported by this version of GeoBase. Please update to a newer version of GeoBase to use this file.");

            _stream.Seek(4, SeekOrigin.Current);

            uint flags = ReadUShort();
            result.HasRegionTrees = (flags & (1 << 0)) != 0;
            result.ChildTreesHaveRegionTrees = (flags & (1 << 1)) != 0;
            result.HasNumRanges = (flags & (1 << 2)) != 0;
            result.SmallUnderlyingData = (flags & (1 << 3)) != 0;
            // This flag is inverted: it is true when bit 4 is clear.
            result.SmallLocationTrieData = (flags & (1 << 4)) == 0;
            result.HasNameComponentInformation = (flags & (1 << 5)) != 0;

            return result;
        }

        public uint RootNodeOffset
        {
            get
            {
                // Moves the stream to offset 2, which changes the position for any read in
                // progress.
                _stream.Seek(2, SeekOrigin.Begin);
                return ReadUInt();
            }
        }

        public LocationTrieFlags Flags
        {
            get { return _flags; }
        }

        public TrieNode ReadTrieNode(uint offset, bool readReferences, bool readLeaves, bool readLeavesWithSkipCost)
        {
            _stream.Seek(offset, SeekOrigin.Begin);
            bool nodeHasLeaves;
            bool allLeavesHaveSkipCost;
            var result = new TrieNode();
            result.ChildNodeCount = ReadTrieNodeChildCount(out nodeHasLeaves, out allLeavesHaveSkipCost);
            // The node header's leaf bit can only turn leaf reading off, never on.
            readLeaves &= nodeHasLeaves;
            result.TrieNodeReferences = new List<TrieNodeReference>();
            for (int i = 0; i < result.ChildNodeCount; i++)
            {
                // The references are variable length, so reaching the leaf list without keeping
                // references still means skipping each one. When neither is wanted, the loop stops
                // early and leaves the stream mid-node.
                if (readReferences) result.TrieNodeReferences.Add(ReadReference());
                else if (readLeaves) ReadPastReference();
                else break;
            }

            if (readLeaves)
            {
                result.TrieLeafReferences = ReadTrieLeaves(allLeavesHaveSkipCost, readLeavesWithSkipCost);
            }
            else
            {
                result.TrieLeafReferences = new List<TrieLeafReference>();
            }
            return result;
        }

        /// <summary>
        /// Child reference record. LowNum and HighNum stay 0 unless flag bit 0 is set, and
        /// LocationHashes holds 1 to 4 raw hash words.
        /// </summary>
        internal class TrieNodeReference
        {
            public uint NodeOffset;
            public string Label;
            public ushort LowNum, HighNum;
            public uint[] LocationHashes;
            public NameComponent NameComponents;
        }

        internal class TrieLeafReference
        {
            public uint LeafOffset;
            public bool ApplySkipCost;

            public TrieLeafReference(uint leafOffset, bool applySkipCost)
            {
                LeafOffset = leafOffset;
                ApplySkipCost = applySkipCost;
            }
        }

        internal class TrieNode
        {
            public ushort ChildNodeCount;
            public List<TrieNodeReference> TrieNodeReferences;
            public List<TrieLeafReference> TrieLeafReferences;
        }

        [System.Flags]
        internal enum NameComponent
        {
            None = 0,
            Prefix = 1 << 0,
            TypeBefore = 1 << 1,
            BaseName = 1 << 2,
            TypeAfter = 1 << 3,
            Suffix = 1 << 4,

            All = Prefix | TypeBefore | BaseName | TypeAfter | Suffix,

            AllSuffixes = TypeAfter | Suffix,
        }

        private TrieNodeReference ReadReference()
        {
            // Record layout: ushort flags, then the label, a uint node offset, an optional pair of
            // ushorts (flag bit 0), and 1–4 uint location hashes (count from flag bits 6–7, plus
            // one). Bits 8–10 select the name component.
            uint nodeFlags = ReadUShort();
            var label = ReadReferenceLabel((ushort) nodeFlags, false);
            var nodeOffset = ReadUInt();
            var hasLohiNums = (nodeFlags & (1 << 0)) != 0;
            ushort lowNum = 0, highNum = 0;
            if (hasLohiNums)
            {
                lowNum = ReadUShort();
                highNum = ReadUShort();
            }
            var locationHashCount = ((nodeFlags & (3 << 6)) >> 6) + 1;
            var locationHashes = new uint[locationHashCount];
            for (int i = 0; i < locationHashCount; i++)
            {
                locationHashes[i] = ReadUInt();
            }

            var nameComponents = ReadNameComponent((ushort) nodeFlags);

            return new TrieNodeReference {
                NodeOffset = nodeOffset,
                Label = label,
                LowNum = lowNum,
                HighNum = highNum,
                LocationHashes = locationHashes,
                NameComponents = nameComponents,
            };
        }

        private NameComponent ReadNameComponent(ushort flags)
        {
            if (!_flags.HasNameComponentInformation) return NameComponent.All;

            // Codes 0 to 4 map to single components; codes 5 to 7 fall back to All, as does a file
            // without name component information.
            switch (flags & (7 << 8))
            {
                case 1 << 8: return NameComponent.Prefix;
                case 2 << 8: return NameComponent.TypeBefore;
                case 3 << 8: return NameComponent.TypeAfter;
                case 4 << 8: return NameComponent.Suffix;
                case 0 << 8: return NameComponent.BaseName;
                default: return NameComponent.All;
            }
        }

        private void ReadPastReference()
        {
            uint nodeFlags = ReadUShort();
            ReadReferenceLabel((ushort) nodeFlags, true);
            // The skipped byte count must match the fields ReadReference reads: 4 for the node
            // offset, 4 more for the number pair, and 4 per location hash.
            long bytesToSkip = 4;
            var hasLohiNums = (nodeFlags & (1 << 0)) != 0;
            if (hasLohiNums)
            {
                bytesToSkip += 4;
            }
            var locationHashCount = ((nodeFlags & (3 << 6)) >> 6) + 1;
            bytesToSkip += (locationHashCount * 4);
            _stream.Seek(bytesToSkip, SeekOrigin.Current);
        }

        private string ReadReferenceLabel(ushort flags, bool skip)
        {
            bool speculativeData = (flags & (1 << 1)) != 0;

            // An inline label always takes two bytes in the record; flag bits 2–3 give how many of
            // them are decoded.
            if (speculativeData)
            {
                var referenceSize = (flags & (3 << 2)) >> 2;
                var speculativeLabel = new byte[2];
                _stream.Read(speculativeLabel, 0, 2);
                return skip ? null : System.Text.Encoding.UTF8.GetString(speculativeLabel, 0, referenceSize);
            }

            var referenceOffsetAndSize = ReadUInt();

            if (skip) return null;

            // Otherwise the uint holds an absolute offset in its low 24 bits and a length of up to
            // 255 in its high byte. The label is read there, and the position is restored so that
            // the rest of the reference can still be read.
            var referenceOffset = referenceOffsetAndSize & 0x00FFFFFF;
            var realSize = (int) ((referenceOffsetAndSize & 0xFF000000) >> 24);
            var position = _stream.Position;
            _stream.Position = referenceOffset;
            var realData = new byte[realSize];
            _stream.Read(realData, 0, realSize);
            _stream.Position = position;

            return System.Text.Encoding.UTF8.GetString(realData, 0, realSize);
        }

        private ushort ReadTrieNodeChildCount(out bool nodeHasLeaves, out bool allSkipCost)
        {
            ushort stuff = ReadUShort();
            // Bit 15 clear means the node has leaves, bit 14 marks every leaf as having skip cost,
            // and the low 14 bits give the child count (at most 16383).
            nodeHasLeaves = (stuff & 0x8000) == 0;
            allSkipCost = (stuff & 0x4000) > 0;
            stuff &= 0x3FFF;
            return stuff;
        }

        private List<TrieLeafReference> ReadTrieLeaves(bool allLeavesHaveSkipCost, bool allowLeavesWithSkipCost)
        {
            var result = new List<TrieLeafReference>();

            bool continueReading = true;
            while (continueReading)
            {
                var value = ReadUInt();
                // A zero word ends the list. A word with the high bit clear is kept but ends the
                // list after it, so the high bit means more leaves follow.
                if (value == 0) break;

                var last = (value & 0x80000000) != 0;
                if (last) value ^= 0x80000000;

                continueReading = last;
                // The same high bit also marks a leaf as having skip cost, unless the node header
                // already marks all of them.
                last |= allLeavesHaveSkipCost;

                var leaf = new TrieLeafReference(value, last);
                // Leaves without skip cost are inserted at the front, so they come before
                // skip-cost leaves, in reverse read order. Skip-cost leaves are dropped unless
                // allowed. Example: entries 0x80000010 then 0x00000020, with
                // allowLeavesWithSkipCost true and no node-wide skip cost, give [0x20 without
                // cost, 0x10 with cost].
                if (!leaf.ApplySkipCost)
                    result.Insert(0, leaf);
                else if (allowLeavesWithSkipCost)
                    result.Add(leaf);
            }
            return result;
        }

        public TrieLeaf ReadTrieLeaf(uint leafOffset, bool isSubtree)
        {
            var couldHaveSubtrie = TrieCouldHaveSubtrie(isSubtree);

            var hasSubtrieOffset = couldHaveSubtrie;
            if (_flags.SmallLocationTrieData)
            {
                // In small-data files, bit 30 of the leaf offset means the leaf has no subtrie
                // offset. The mask clears only that bit before seeking.
                hasSubtrieOffset = hasSubtrieOffset && (leafOffset & 0x40000000) == 0;
                leafOffset &= 0xBFFFFFFF;
            }

            var result = new TrieLeaf();

            _stream.Seek(leafOffset, SeekOrigin.Begin);
            result.SubtrieOffset = hasSubtrieOffset ? ReadUInt() : 0;
            // The location tree data starts right after the optional subtrie offset.
            result.LocationTreeOffset = (uint) _stream.Position;

            return result;
        }

        internal class TrieLeaf
        {
            public uint SubtrieOffset;
            public uint LocationTreeOffset;
        }

        public LocationTreeNode ReadLocationTreeNode(uint nodeOffset)
        {
            var candidates = new List<uint>();
            // The callback always returns false, so every leaf up to the end marker is collected.
            var result = ReadLocationTreeNode(nodeOffset, (candidate, isLast) => {candidates.Add(candidate); return false;});
            return new LocationTreeNode{ChildNodes = result, Leaves = candidates};
        }

        internal class LocationTreeNode
        {
            public List<LocationTreeNodeReference> ChildNodes;
            public List<uint> Leaves;
        }

        internal class LocationTreeNodeReference
        {
            public uint ChildOffset;
            public uint LocationHash;
            public bool HasNumRange;
            public ushort LowNum;
            public ushort HighNum;
        }

        public List<LocationTreeNodeReference> ReadLocationTreeNode(uint nodeOffset, System.Func<uint, bool, bool> candidateFunc)
        {
            var result = new List<LocationTreeNodeReference>();

            _stream.Seek(nodeOffset, SeekOrigin.Begin);
            uint hashOrLeaf = ReadUInt();

            bool isLast = false;
            bool found = false;
            // Entries are uint words ended by 0xFFFFFFFF.
            for (; hashOrLeaf != uint.MaxValue; hashOrLeaf = ReadUInt())
            {
                if (_flags.SmallLocationTrieData && _flags.SmallUnderlyingData)
                {
                    // In fully small files, the top two bits 01 or 10 mark the node's last entry.
                    // 01 is stripped so the entry reads as a leaf; 10 keeps bit 31, so the entry
                    // reads as a last child reference.
                    var flags = hashOrLeaf & (3u << 30);
                    isLast = flags == (1u << 30) || flags == (2u << 30);
                    if (flags == (1u << 30)) hashOrLeaf &= 0x3FFFFFFF;
                }

                // With bit 31 set, the whole word, flag bits included, is kept as the location
                // hash, followed by the optional number range and the child offset.
                if ((hashOrLeaf & (1u << 31)) != 0) {
                    var reference = new LocationTreeNodeReference {LocationHash = hashOrLeaf};
                    reference.HasNumRange = _flags.HasNumRanges;
                    if (reference.HasNumRange)
                    {
                        reference.LowNum = ReadUShort();
                        reference.HighNum = ReadUShort();
                    }
                    reference.ChildOffset = ReadUInt();
                    result.Add(reference);
                }
                else
                {
                    // Leaf
                    var curPos = _stream.Position;
                    found = candidateFunc(hashOrLeaf, isLast);
                    // The callback may move the stream, so the position is restored before the
                    // next entry is read.
                    _stream.Seek(curPos, SeekOrigin.Begin);
                }

                // Reading stops at the marked last entry or as soon as the callback returns true.
                if (isLast || found)
                {
                    break;
                }

            }

            return result;
        }

        public bool TrieCouldHaveSubtrie(bool isSubtree)
        {
            return isSubtree ? _flags.ChildTreesHaveRegionTrees : _flags.HasRegionTrees;
        }


        public long StreamPosition
        {
            get { return _stream.Position; }
        }

        public void PerformWithoutMovingReader(System.Action action)
        {
            // Saves the position, runs the action, and then puts the position back, so the action
            // can seek freely.
            var position = _stream.Position;
            action();
            _stream.Position = position;
        }

        private uint ReadUInt()
        {
            var data = new byte[4];
            _stream.Read(data, 0, 4);
            // BitConverter decodes in the machine's byte order, which is little-endian on the
            // common platforms.
            return System.BitConverter.ToUInt32(data, 0);
        }

        private ushort ReadUShort()
        {
            var data = new byte[2];
            _stream.Read(data, 0, 2);
            return System.BitConverter.ToUInt16(data, 0);
        }

        /// <summary>
        /// Header values read once by ReadFlags; they decide the record layouts for the rest of the
        /// reads.
        /// </summary>
        public class LocationTrieFlags
        {
            public int MajorVersion;
            public int MinorVersion;
            public bool HasRegionTrees;
            public bool ChildTreesHaveRegionTrees;
            public bool HasNumRanges;
            public bool SmallUnderlyingData;
            public bool SmallLocationTrieData;
            public bool HasNameComponentInformation;
        }
    }
}
