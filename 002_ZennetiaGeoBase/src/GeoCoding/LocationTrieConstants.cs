/*
 * Bit layouts for the location trie data: masks, shifts and flags that pack offsets, lengths,
 * counts and markers into fixed-width words. A field is read by masking and then shifting, and a
 * value wider than its mask spills into the next field. Some constants share a bit value, such as
 * 0x80000000, so each has meaning only in its own word.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Geocoding
{
    [Unobfuscated]
    static class LocationTrieConstants
    {
        /// <summary>
        /// Values occupy bits 8 to 10, matching ReferenceFlags.NameComponentMask: flags 0x0302
        /// &amp; 0x700 = 0x300, which is TypeAfter.
        /// </summary>
        public enum NameComponentValues
        {
            Basename   = 0x0000,
            Prefix     = 0x0100,
            TypeBefore = 0x0200,
            TypeAfter  = 0x0300,
            Suffix     = 0x0400
        }

        /// <summary>
        /// Length goes in the top 8 bits and offset in the low 24: length 5 at offset 0x1234 packs
        /// as 0x05001234.
        /// </summary>
        public const uint LabelOffsetMask        = 0x00FFFFFF;
        public const uint LabelLengthMask        = 0xFF000000;
        public const int  LabelLengthBitshift    = 24;
        /// <summary>
        /// Equals 0x01000000, one past the largest 24-bit offset.
        /// </summary>
        public const uint MaxLabelOffset         = LabelOffsetMask + 1;

        public const uint TrieLeafHasSkipCostFlag           = 0x80000000;
        public const uint TrieLeafHasNoRegionTrieOffsetFlag = 0x40000000;

        public const uint UintIsLocationHashFlag            = 0x80000000;

        public const uint MaxSizeForSmallUnderlyingData             = (1 << 30);
        public const uint SmallUnderlyingDataHeaderBits             = (0x3u << 30);
        public const uint LastOffsetWithSmallUnderlyingDataValue    = (1 << 30);
        public const uint LastLocationHashWithSmallUnderlyingDataValue = (1u << 31);

        public static class TrieFlags
        {
            public const ushort RegionTrieFlag              = 0x0001;
            public const ushort ChildRegionTrieFlag         = 0x0002;
            public const ushort NumberRangeInLocationTreeFlag = 0x0004;
            public const ushort SmallUnderlyingDataFlag       = 0x0008;
            public const ushort BigUnderlyingLocationTrieDataFlag = 0x0010;
            public const ushort HasNameComponentInformation = 0x0020;
        }

        public static class ReferenceFlags
        {
            public const ushort HasNumberRangeFlag      = 0x0001;
            public const ushort HasInlineStringFlag     = 0x0002;
            /// <summary>
            /// Bits 2 and 3, so an inline length runs 0 to 3; flags 0x4E give (0x4E &amp; 0x0C)
            /// &gt;&gt; 2 = 3.
            /// </summary>
            public const ushort InlineStringLengthBits  = 0x3 << InlineStringLengthBitshift;
            public const ushort LocationHashCountBits   = 0xC0;// 0x40 + 0x80
            public const int    InlineStringLengthBitshift  = 2;
            public const int    LocationHashCountBitshift   = 6;
            public const int    NameComponentMask = 0x700;
        }

        public const ushort NoLeavesFlag                = 0x8000;
        public const ushort NoLeavesWithoutSkipCostFlag = 0x4000;

        /// <summary>
        /// Low 14 bits hold the child count, at most 16383, beneath the two flag bits above.
        /// </summary>
        public const ushort ChildCountBits              = 0x3FFF;

        [Unobfuscated]
        public static class RegionsFileFlags
        {
            public const uint MaxNameOffset	= 0x1FFFFFFF;
            public const uint MaxOffset		= 0x3FFFFFFF;

            public const ushort LevelMask = 0x07;

            public const ushort HasLocationFlag    = 0x0100;
            public const ushort HasChildrenFlag    = 0x0200;
            public const ushort HasNeighboursFlag  = 0x0400;
            public const ushort HeaderBits         = 0xC000;	// 2 upper bits are reserved for encoding

            public const ushort HasSizeFlag	 = 0x0080;
            public const ushort SizeMask     = 0x0070;
            public const int SizeBitshift    = 4;

            //Reserved
            public const uint ListTerminatorMask = 0xC0000000;
            /// <summary>
            /// Any offset up to MaxOffset has its top two bits clear, so it can never equal this
            /// terminator.
            /// </summary>
            public const uint ListTerminator	 = 0x80000000;
        }
    }
}
