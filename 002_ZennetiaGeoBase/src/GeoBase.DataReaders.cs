/*
 * Holds readers and writers for binary geodata. LinkIdTrie and AddressTrie build byte-keyed tries
 * through TrieNode and serialize them depth-first, each node holding absolute stream offsets to
 * its child subtrees, while BinaryPointAddressData passes header, link and trie queries straight
 * to GBMarshalHelper. NormalizationProfileReader parses a normalization profile from a stream in
 * one fixed sequence of sections during construction and exposes the parsed regexes and
 * substitution tables. CountryDesc gathers per-country settings, and Lambert implements a Lambert
 * azimuthal equal-area projection between lat/lon and rotated, recentred screen pixels, sharing
 * its parameters with native code through a MapQuery.
 */
using System;
using System.Text;
using System.Drawing;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

using System.IO;

namespace Zennetia.GeoBase
{
namespace PointAddressData
{

#pragma warning disable 612,618
	/// <summary>
	/// Keys each link ID by its eight bytes in big-endian order, so IDs sharing high-order bytes
	/// share trie prefixes and every stored value sits at depth eight.
	/// </summary>
	[Unobfuscated]
	class LinkIdTrie
	{
	    /// <summary>
	    /// Byte widths of the serialized fields; a leaf's 4-byte value occupies the same slot an
	    /// inner child's offset would, so SizeOfNode needs only the label and offset widths.
	    /// </summary>
	    const int SIZE_CHILD_COUNT = 1;
	    const int SIZE_LABEL = 1;
		const int SIZE_OFFSET = 4;

		TrieNode<Byte, UInt32> _root;

		public LinkIdTrie()
		{
			_root = new TrieNode<Byte, UInt32>();
		}

		public void Insert(UInt64 linkId, UInt32 offset)
		{
			// GetBytes follows host byte order, so reversing on little-endian hosts makes the
			// first trie level the most significant byte on every platform.
			var l = BitConverter.GetBytes(linkId);
			if (BitConverter.IsLittleEndian)
				Array.Reverse(l);
			_root.Insert(l, 0, offset);
		}

		public void Clear()
		{
			_root.Clear();
		}

		public void Write(BinaryWriter writer)
		{
			Write(writer, _root);
		}

		/// <summary>
		/// Writes one node as a child-count byte, then a label and 4-byte field per child, then the
		/// subtrees of the children in the same order. For an inner child the field is the absolute
		/// stream position where its subtree will start; for a leaf child it is the first stored
		/// value, so a link ID inserted twice keeps only its first offset.
		/// </summary>
		void Write(BinaryWriter writer, TrieNode<Byte, UInt32> node)
		{
			// Offsets are absolute stream positions computed ahead of time, so the trie must be
			// written in one forward pass; the running offset is only correct because children are
			// emitted below in exactly this order.
			var baseOffset = (uint)writer.BaseStream.Position;

			// The count is stored minus one so that all 256 possible byte labels fit in one byte.
			writer.Write((byte)(node.Children.Count - 1)); // add one byte of child count 
			var offsetForChildren = SizeOfNode(node); // node size...

			foreach (var child in node.Children)
			{
				writer.Write(child.Label);

				if (child.IsLeaf)
				{
					writer.Write(child.Values[0]);
				}
				else
				{
					// Example: a node at position 100 with two inner children whose subtrees take
					// 40 and 60 bytes is 1 + 5 * 2 = 11 bytes long, so the children start at 111
					// and 151.
					var nextLinkIdOffset = baseOffset + offsetForChildren;

					writer.Write(nextLinkIdOffset);

					offsetForChildren += SizeOfNodeAndChildren(child);
				}
			}

			// For link IDs every leaf has no children, so each leaf child is written here as a
			// lone count byte, which is why SizeOfNodeAndChildren counts one byte for a leaf.
			if (!node.IsLeaf)
				foreach (var child in node.Children)
					Write(writer, child);

			writer.Flush();
		}

		/// <summary>
		/// Must equal exactly the bytes Write emits for the node and all its descendants; any
		/// change to the layout in Write has to be mirrored here and in SizeOfNode or every later
		/// child offset points to the wrong place.
		/// </summary>
		uint SizeOfNodeAndChildren(TrieNode<Byte, UInt32> node)
		{
			var count = SizeOfNode(node); 

			if (node.IsLeaf)
				return count;

			uint multOffsets = 0;

			foreach (var child in node.Children)
				multOffsets += SizeOfNodeAndChildren(child);

			return count + multOffsets; 
		}

		uint SizeOfNode(TrieNode<Byte, UInt32> node)
		{
			return 1 + (SIZE_LABEL + SIZE_OFFSET) * (uint)node.Children.Count;
		}
	}

	/// <summary>
	/// Header fields of the binary point-address data, as filled in by
	/// GBMarshalHelper.GetPointAddressBinaryHeader.
	/// </summary>
	[Unobfuscated]
	class BinaryHeader
	{
		public Byte VersionMajor;
		public Byte VersionMinor;
		public bool IsOver2Gb;
		public UInt32 LinkIdTrieOffset;
		public UInt32 AddressTriesOffset;
	}

	[Unobfuscated]
	class LinkRecord
	{
		public UInt64 linkId;
		public UInt32 addressTrieOffset;
		public UInt32 leftAddressMin;
		public UInt32 leftAddressMax;
		public UInt32 rightAddressMin;
		public UInt32 rightAddressMax;
		public Parity parity;
	};


	/// <summary>
	/// Each method forwards its arguments to the matching GBMarshalHelper call and adds no logic of
	/// its own.
	/// </summary>
	[Unobfuscated]
	static class BinaryPointAddressData
	{
		public static BinaryHeader GetHeader()
		{
			return GBMarshalHelper.GetPointAddressBinaryHeader();
		}

		public static LinkRecord GetLinkRecord(ulong linkId)
		{
			return GBMarshalHelper.GetPointAddressBinaryLinkRecord(linkId);
		}

		public static List<UInt64> GetLinkIds(UInt32 startOffset, Int32 pageSize, out UInt32 nextPageOffset)
		{
			return GBMarshalHelper.GetPointAddressBinaryLinkIds(startOffset, pageSize, out nextPageOffset);
		}

		public static void GetAddressTrieLevel(UInt32 startOffset, out UInt64[] linkIds, out PointAddressBinaryAddressTrieChild[] children)
		{
			GBMarshalHelper.GetPointAddressBinaryAddressTrieLevel(startOffset, out linkIds, out children);
		}

		public static bool IsPossibleStreetNumber(Repositories.LocalRepository repository, string address)
		{
			return GBMarshalHelper.PointAddressIsPossibleStreetNumber(repository, address);
		}
	};

	/// <summary>
	/// Keys each address by its UTF-8 bytes plus a terminating zero byte, so no key is a prefix of
	/// another: every stored value lands on a child labelled zero, which never has children of its
	/// own.
	/// </summary>
	[Unobfuscated]
	class AddressTrie
	{
	    const Byte FLAG_IS_LEAF = 0x01;

	    const int SIZE_CHILD_COUNT = 1;
	    const int SIZE_LABEL = 1;
	    const int SIZE_FLAGS = 1;
		const int SIZE_OFFSET = 4;

		const char TERMINATING_CHAR = '\0';

		TrieNode<byte, uint> _root;

		public AddressTrie()
		{
			_root = new TrieNode<byte, uint>();
		}

		public void Insert(string value, UInt32 offset)
		{
			// A string holding the terminator would end its key early and could make one key a
			// prefix of another, so it is rejected before encoding.
			if (value.IndexOf(TERMINATING_CHAR) >= 0)
				throw new ArgumentException(
					"Unable to add string containing null char to trie");

			var bytes = Encoding.UTF8.GetBytes(value + "\0");
			_root.Insert(bytes, 0, offset);
		}

		public void Clear()
		{
			_root.Clear();
		}

		public void Write(BinaryWriter writer)
		{
			Write(writer, _root);
		}

		/// <summary>
		/// Same layout as LinkIdTrie plus a flags byte per child entry telling readers whether the
		/// 4-byte field is an inline value or a child offset. Unlike LinkIdTrie, leaf children are
		/// never written as nodes, matching SizeOfNode returning zero for a leaf.
		/// </summary>
		void Write(BinaryWriter writer, TrieNode<Byte, UInt32> node)
		{
			var baseOffset = (uint)writer.BaseStream.Position;

			writer.Write((byte)(node.Children.Count -1)); // add one byte of child count 
			var offsetForChildTries = SizeOfNode(node); // node size...

			foreach (var child in node.Children)
			{
				writer.Write(child.Label);
				writer.Write(GetFlags(child.IsLeaf));

				if (child.IsLeaf)
				{
					writer.Write(child.Values[0]);
				}
				else
				{
					// Example: a node at position 0 with an inner child 'a' and a leaf child '\0'
					// is 1 + 6 * 2 = 13 bytes long, so 'a' gets offset 13 while the leaf stores
					// its value inline.
					var nextTrieOffset = baseOffset + offsetForChildTries;

					writer.Write(nextTrieOffset);

					offsetForChildTries += SizeOfChildTrie(child);
				}
			}

			foreach (var child in node.Children)
				if (!child.IsLeaf)
					Write(writer, child);
		}

		/// <summary>
		/// A leaf takes no bytes of its own because its value is already written inline in its
		/// parent's entry.
		/// </summary>
		uint SizeOfNode(TrieNode<Byte, UInt32> node)
		{
			if (node.IsLeaf)
				return 0;

			return 1 + 
                (SIZE_LABEL + SIZE_FLAGS + SIZE_OFFSET)
				* (uint)node.Children.Count;
		}

		/// <summary>
		/// Total bytes Write emits for this node and everything beneath it; zero for a leaf.
		/// </summary>
		uint SizeOfChildTrie(TrieNode<Byte, UInt32> node)
		{
			var count = SizeOfNode(node);

			foreach (var child in node.Children)
				count += SizeOfChildTrie(child);

			return count;
		}

		byte GetFlags(bool isLeaf)
		{
			var flags = (byte)0;
			if (isLeaf)
				flags |= FLAG_IS_LEAF;

			return flags;
		}
	}

	/// <summary>
	/// Children keep insertion order, which is the order both tries serialize in, and a node counts
	/// as a leaf as soon as it holds any value, even if it also has children.
	/// </summary>
	class TrieNode<TLabel, TValue> where TLabel : IEquatable<TLabel>
	{
		public TLabel Label { get; set; }

		public List<TValue> Values { get; private set; }
		public List<TrieNode<TLabel, TValue>> Children { get; private set; }

		public bool IsLeaf { get { return Values.Count > 0; } }

		public TrieNode()
		{
			Values = new List<TValue>();
			Children = new List<TrieNode<TLabel, TValue>>();
		}

		/// <summary>
		/// Walks nodeLabels from labelIndex, creating missing children with a linear search per
		/// level, and adds value to the node reached by the last label; inserting the same key
		/// twice appends a second value. nodeLabels must not be empty, since its first label is
		/// read before any check.
		/// </summary>
		public void Insert(TLabel[] nodeLabels, int labelIndex, TValue value)
		{
			var label = nodeLabels[labelIndex];

			var child = Children.Find(
				c => c.Label.Equals(label));

			if (child == null)
			{
				child = new TrieNode<TLabel, TValue> { Label = label };
				Children.Add(child);
			}

			if (labelIndex == nodeLabels.Length - 1)
			{
				child.Values.Add(value);
				return;
			}

			child.Insert(nodeLabels, labelIndex + 1, value);
		}

		/// <summary>
		/// Resets this node in place; called on the root it drops the whole trie so the same
		/// instance can be refilled.
		/// </summary>
		public void Clear()
		{
			Label = default(TLabel);
			Values.Clear();
			Children.Clear();
		}
	}

	[Unobfuscated]
	class ParityConstants
	{
		public const int LEFT_PARITY_SHIFT = 2;
	};

}

namespace Normalization
{
	/// <summary>
	/// Parses the whole profile during construction, starting at the stream's current position,
	/// which must be the version bytes; every section is consumed in file order, so the read calls
	/// must keep their order.
	/// </summary>
	[Unobfuscated]
	class NormalizationProfileReader
	{
		Stream _stream;

		byte _majorVersion;
		byte _minorVersion;
		/// <summary>
		/// Shift that moves a stored region-level byte into the ushort mask, set from 8 -
		/// numberOfSubregions; for example 3 subregions give a shift of 5.
		/// </summary>
		internal int RegionLevelsBitShiftAmount;
		bool _normaliseSubstitutes;
		internal AddressFormatFlags AddressFormatFlags;
		internal Regex PostCodeRegex;
		internal Regex CrossStreetRegex;
		internal Dictionary<Addresses.UnitType, List<NormalizationProfile.SubstituteValue>> UnitSubstitutions;
		internal List<NormalizationProfile.SubstituteSet> SubstituteSets;
		internal List<NormalizationProfile.ExclusionRegex> ExclusionRegexes;

		internal string Version
		{
			get { return _majorVersion + "." + _minorVersion; }
		}

		internal NormalizationProfileReader(Stream stream, int numberOfSubregions, bool normaliseSubstitutes = true)
		{
			_stream = stream;
			_normaliseSubstitutes = normaliseSubstitutes;
			RegionLevelsBitShiftAmount = 8 - numberOfSubregions;

			ReadProfile();
		}

		/// <summary>
		/// Peeks the two version bytes and restores the position, so the stream must be seekable.
		/// Only versions above 1.0 qualify: 1.1 and 2.0 do, 1.0 and 0.9 do not, and a stream that
		/// ends early yields -1 and fails.
		/// </summary>
		internal static bool IsUsableVersion(Stream stream)
		{
			var offset = stream.Position;

			var major = stream.ReadByte();
			var minor = stream.ReadByte();

			stream.Position = offset;

			return major > 1 || (major == 1 && minor > 0);
		}

		/// <summary>
		/// Section order: major and minor version bytes, a skipped 4-byte field, address format
		/// flags, postcode pattern, cross-street pattern, unit substitutes, substitute sets,
		/// exclusion regexes.
		/// </summary>
		void ReadProfile()
		{
			_majorVersion = (byte)_stream.ReadByte();
			_minorVersion = (byte)_stream.ReadByte();

			// Read line ending offset (not used).
			ReadUInt();

			AddressFormatFlags = ReadAddressFormatFlags();

			var postcodeString = ReadNullTerminatedString();
			// Anchoring makes the postcode pattern match only whole inputs; an empty pattern stays
			// empty and so matches any string.
			if (postcodeString != string.Empty)
				postcodeString = '^' + postcodeString + '$';
			PostCodeRegex = new Regex(postcodeString, RegexOptions.IgnoreCase | RegexOptions.Compiled);

			CrossStreetRegex = new Regex(ReadNullTerminatedString(), RegexOptions.IgnoreCase | RegexOptions.Compiled);

			UnitSubstitutions = ReadUnitSubstitutes();
			SubstituteSets = ReadSubstituteSets();
			ExclusionRegexes = ReadExclusionRegexes();
		}

		/// <summary>
		/// Copies file bits into AddressFormatFlags one at a time; bits not listed are dropped, and
		/// with none set the result stays Unknown.
		/// </summary>
		AddressFormatFlags ReadAddressFormatFlags()
		{
			var addressFlags = AddressFormatFlags.Unknown;

			var flags = ReadUShort();
			if ((flags & AddressFlags.StreetNumFirst) > 0)
				addressFlags |= AddressFormatFlags.StreetNumFirst;

			if ((flags & AddressFlags.StreetNumLast) > 0)
				addressFlags |= AddressFormatFlags.StreetNumLast;

			if ((flags & AddressFlags.AllowStreetNumberComma) > 0)
				addressFlags |= AddressFormatFlags.AllowStreetNumberComma;

			if ((flags & AddressFlags.AllowPostcodeBeforeRegions) > 0)
				addressFlags |= AddressFormatFlags.AllowPostcodeBeforeRegions;

			if ((flags & AddressFlags.ReversedFormat) > 0)
				addressFlags |= AddressFormatFlags.ReversedFormat;

			return addressFlags;
		}

		/// <summary>
		/// Collects bytes up to the next zero byte, which is consumed but not kept, and decodes
		/// them as UTF-8; a zero byte straight away gives an empty string.
		/// </summary>
		string ReadNullTerminatedString()
		{
			var currentByte = (byte)_stream.ReadByte();
			var stringBytes = new List<byte> ();

			while (currentByte != 0)
			{
				stringBytes.Add(currentByte);
				currentByte = (byte)_stream.ReadByte();
			}

			return Encoding.UTF8.GetString(stringBytes.ToArray());
		}

		/// <summary>
		/// Seeds every UnitType with an empty list so lookups never miss, then reads records of
		/// type byte, value count byte, the values and two reserved bytes; a later record for the
		/// same type replaces an earlier one.
		/// </summary>
		Dictionary<Addresses.UnitType, List<NormalizationProfile.SubstituteValue>> ReadUnitSubstitutes()
		{
			var unitSubstitutions = new Dictionary<Addresses.UnitType, List<NormalizationProfile.SubstituteValue>> ();

			foreach (Addresses.UnitType unitType in Enum.GetValues(typeof(Addresses.UnitType)))
				unitSubstitutions[unitType] = new List<NormalizationProfile.SubstituteValue> ();
			
			var totalTypes = ReadUShort();

			for (var i = 0; i < totalTypes; i++)
			{
				var type = (Addresses.UnitType)_stream.ReadByte();

				int totalNames = _stream.ReadByte();
				unitSubstitutions[type] = ReadSubstituteValues(totalNames);

				//2 Byte Reserved
				ReadUShort();
			}

			return unitSubstitutions;
		}

		List<NormalizationProfile.SubstituteValue> ReadSubstituteValues(int numberOfValues)
		{
			var substituteValues = new List<NormalizationProfile.SubstituteValue>();

			for (int i = 0; i < numberOfValues; i++)
			{
				substituteValues.Add(ReadSubstituteValue());
			}

			return substituteValues;
		}

		/// <summary>
		/// Value layout: zero-terminated string, flag byte, two reserved bytes. The string is
		/// normalized here at load time only when the constructor asked for it.
		/// </summary>
		NormalizationProfile.SubstituteValue ReadSubstituteValue()
		{
			var value = ReadNullTerminatedString();

			if (_normaliseSubstitutes)
				value = AutocompleteGeocoder.NormalizeQueryString(value, AutocompleteGeocoder.NormalizationLevel.NormalizationProfileReading);

			var flags = (byte)_stream.ReadByte();
			var isApproximate = (flags & SubstituteValueFlags.IsApproximate) > 0;

			ReadUShort(); // Reserved.

			return new NormalizationProfile.SubstituteValue(value, isApproximate);
		}

		/// <summary>
		/// Each set record is a ushort of component bits and flags, a region-level byte, a position
		/// byte, a ushort value count, the values, then two reserved bytes.
		/// </summary>
		List<NormalizationProfile.SubstituteSet> ReadSubstituteSets()
		{
			var substituteSets = new List<NormalizationProfile.SubstituteSet>();

			int total = ReadUShort();

			for (int i = 0; i < total; i++)
			{
				var componentMaskAndFlags = ReadUShort();

				NormalizationProfile.SubstituteType substituteTypes;
				bool IsUnidirectional;
				ReadComponentMaskAndFlags(componentMaskAndFlags, out substituteTypes, out IsUnidirectional);

				var regionLevelMask = ReadRegionLevelMask((byte)_stream.ReadByte());

				NormalizationProfile.WordPosition wordPosition;
				NormalizationProfile.ComponentPosition componentPosition;
				var positionMask = (byte)_stream.ReadByte();
				ReadPositionMask(positionMask, out wordPosition, out componentPosition);

				// Sets carrying the Version9HousenumberBug type bit are remapped to a street-name
				// substitution matching any word, with that bit cleared.
				if ((substituteTypes & NormalizationProfile.SubstituteType.Version9HousenumberBug) > 0)
				{
					substituteTypes &= ~NormalizationProfile.SubstituteType.Version9HousenumberBug;
					substituteTypes |= NormalizationProfile.SubstituteType.StreetName;

					componentPosition = NormalizationProfile.ComponentPosition.AnyWord;
				}

				var valueCount = ReadUShort();
				var values = ReadSubstituteValues(valueCount);

				string primaryName = null;
				// A unidirectional set therefore needs at least one value; the remaining values
				// become its alternatives.
				if (IsUnidirectional)
				{
					// The primary name is always first in a unidirectional set.
					primaryName = values[0].Value;
					values.RemoveAt(0);
				}

				substituteSets.Add(new NormalizationProfile.SubstituteSet
				{
					SubstituteTypes = substituteTypes,
					IsUnidirectional = IsUnidirectional,
					RegionLevelMask = regionLevelMask,
					PrimaryName = primaryName,
					Values = values,
					WordPosition = wordPosition,
					ComponentPosition = componentPosition
				});

				ReadUShort(); // Reserved.
			}

			return substituteSets;
		}

		/// <summary>
		/// Each listed file bit maps to one SubstituteType; IsUnidirectional is a flag rather than
		/// a type and is returned separately, and unlisted bits are ignored.
		/// </summary>
		void ReadComponentMaskAndFlags(ushort componentMaskAndFlags, out NormalizationProfile.SubstituteType substituteTypes, out bool isUnidirectional)
		{
			substituteTypes = NormalizationProfile.SubstituteType.None;
			isUnidirectional = false;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetNamePrefix) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetNamePrefix;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetTypeBefore) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetTypeBefore;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetTypeAfter) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetTypeAfter;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetNameSuffix) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetNameSuffix;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetName) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetName;

			if ((componentMaskAndFlags & SubstituteTypeFlags.RegionName) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.RegionName;

			if ((componentMaskAndFlags & SubstituteTypeFlags.Country) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.Country;

			if ((componentMaskAndFlags & SubstituteTypeFlags.FGCOnly) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.FGCOnly;

			if ((componentMaskAndFlags & SubstituteTypeFlags.StreetBasename) > 0)
				substituteTypes |= NormalizationProfile.SubstituteType.StreetBasename;

			if ((componentMaskAndFlags & SubstituteTypeFlags.IsUnidirectional) > 0)
				isUnidirectional = true;
		}

		/// <summary>
		/// The low nibble holds the word position and the high nibble the component position; for
		/// example 0x21 gives Prefix and LastWord.
		/// </summary>
		void ReadPositionMask(byte mask, out NormalizationProfile.WordPosition wordPosition, out NormalizationProfile.ComponentPosition componentPosition)
		{
			int wordPositionMask = mask & WordPositionValues.ByteMask;
			switch (wordPositionMask)
			{
				case WordPositionValues.WholeWord:
					wordPosition = NormalizationProfile.WordPosition.WholeWord;
					break;
				case WordPositionValues.Prefix:
					wordPosition = NormalizationProfile.WordPosition.Prefix;
					break;
				case WordPositionValues.Suffix:
					wordPosition = NormalizationProfile.WordPosition.Suffix;
					break;
				case WordPositionValues.Any:
					wordPosition = NormalizationProfile.WordPosition.Any;
					break;

				// Dump any reserved mask into a default.
				default:
					wordPosition = NormalizationProfile.WordPosition.WholeWord;
					break;
			}

			switch (mask >> ComponentPositionValues.BitShiftAmount)
			{
				case ComponentPositionValues.AnyWord:
					componentPosition = NormalizationProfile.ComponentPosition.AnyWord;
					break;
				case ComponentPositionValues.FirstWord:
					componentPosition = NormalizationProfile.ComponentPosition.FirstWord;
					break;
				case ComponentPositionValues.LastWord:
					componentPosition = NormalizationProfile.ComponentPosition.LastWord;
					break;
				case ComponentPositionValues.AllWords:
					componentPosition = NormalizationProfile.ComponentPosition.AllWords;
					break;

				// Dump any reserved mask into the default
				default:
					componentPosition = NormalizationProfile.ComponentPosition.AnyWord;
					break;
			}
		}

		/// <summary>
		/// Example: with a shift of 5, a stored byte 0x05 becomes 0x00A0. A zero result is widened
		/// to all bits so the set applies at every region level.
		/// </summary>
		ushort ReadRegionLevelMask(byte mask)
		{
			var regionLevelMask = (ushort)(mask << RegionLevelsBitShiftAmount);

			// ADRN-762: This ensures substitutions that didn't previously apply to countries 
			// still apply. 
			if (regionLevelMask == 0)
				return ushort.MaxValue;
			else
				return regionLevelMask;
		}

		List<NormalizationProfile.ExclusionRegex> ReadExclusionRegexes()
		{
			var totalExclusionRegexes = ReadUShort();
			ExclusionRegexes = new List<NormalizationProfile.ExclusionRegex>();

			for (int i = 0; i < totalExclusionRegexes; i++)
			{
				ExclusionRegexes.Add(ReadExclusionRegex());
			}

			return ExclusionRegexes;
		}

		NormalizationProfile.ExclusionRegex ReadExclusionRegex()
		{
			var regexValue = ReadNullTerminatedString();
			var exclusionFlags = (byte)_stream.ReadByte();
			var flags = ReadExclusionFlags(exclusionFlags);

			ReadUShort(); // Reserved.

			return new NormalizationProfile.ExclusionRegex(new Regex(regexValue, RegexOptions.IgnoreCase | RegexOptions.Compiled), flags);
		}

		/// <summary>
		/// The component bit is tested first so it wins when both are set; a byte with neither bit
		/// gives None.
		/// </summary>
		NormalizationProfile.ExclusionRegex.ExclusionFlags ReadExclusionFlags(byte flags)
		{
			// Component change includes token change as well.
			if ((flags & ExclusionFlags.ForceComponentChange) > 0)
				return NormalizationProfile.ExclusionRegex.ExclusionFlags.ForceTokenChange | NormalizationProfile.ExclusionRegex.ExclusionFlags.ForceComponentChange;
			
			if ((flags & ExclusionFlags.ForceTokenChange) > 0)
				return NormalizationProfile.ExclusionRegex.ExclusionFlags.ForceTokenChange;

			return NormalizationProfile.ExclusionRegex.ExclusionFlags.None;
		}

		/// <summary>
		/// BitConverter uses host byte order, so on little-endian machines profile integers are
		/// read as little-endian.
		/// </summary>
		uint ReadUInt()
		{
			var bytes = new byte[sizeof(uint)];
			_stream.Read(bytes, 0, bytes.Length);
			return BitConverter.ToUInt32(bytes, 0);
		}

		ushort ReadUShort()
		{
			var bytes = new byte[sizeof(ushort)];
			_stream.Read(bytes, 0, bytes.Length);
			return BitConverter.ToUInt16(bytes, 0);
		}

		/// <summary>
		/// Bit values of the ushort address format field as stored in the profile.
		/// </summary>
		[Unobfuscated]
		internal static class AddressFlags
		{
			public const ushort StreetNumFirst = 0x01;
			public const ushort StreetNumLast = 0x02;
			public const ushort AllowStreetNumberComma = 0x04;
			public const ushort AllowPostcodeBeforeRegions = 0x08;
			public const ushort ReversedFormat = 0x10;
		}

		/// <summary>
		/// Component position lives in the high nibble of the position byte, hence the shift by
		/// four.
		/// </summary>
		internal static class ComponentPositionValues
		{
			public const int BitShiftAmount = 4;

			public const int AnyWord = 0;
			public const int FirstWord = 1;
			public const int LastWord = 2;
			public const int AllWords = 3;
		}

		internal static class ExclusionFlags
		{
			public const byte ForceTokenChange = 0x01;
			public const byte ForceComponentChange = 0x02;
		}

		/// <summary>
		/// Bit values of a substitute set's first ushort; bit 15 is the unidirectional flag, not a
		/// component type.
		/// </summary>
		internal static class SubstituteTypeFlags
		{
			public const ushort StreetNamePrefix = 0x0001;
			public const ushort StreetTypeBefore = 0x0002;
			public const ushort StreetTypeAfter = 0x0004;
			public const ushort StreetNameSuffix = 0x0008;
			public const ushort StreetName = 0x0010;
			public const ushort RegionName = 0x0020;
			public const ushort Country = 0x0040;
			public const ushort StreetBasename = 0x0080;
			public const ushort FGCOnly = 0x0100;
			public const ushort IsUnidirectional = 0x8000;
		}

		internal static class SubstituteValueFlags
		{
			public const byte IsApproximate = 0x01;
		}

		/// <summary>
		/// Word position lives in the low nibble of the position byte, selected by ByteMask.
		/// </summary>
		internal static class WordPositionValues
		{
			public const byte ByteMask = 0x0F;

			public const int WholeWord = 0;
			public const int Prefix = 1;
			public const int Suffix = 2;
			public const int Any = 3;
		}
	}
}
#pragma warning restore
}

namespace Zennetia.GeoBase
{
#pragma warning disable 612,618
	/// <summary>
	/// Per-country settings; every field starts as Unknown, null, false or an empty dictionary
	/// until filled in, so readers must cope with those defaults.
	/// </summary>
	class CountryDesc
	{  
		public bool HasLexicon = false;
		public Country Country;
		public Navigation.UnitSystem Units;
		public SpeedUnit SpeedUnit = SpeedUnit.Unknown;
		public Navigation.DrivingSide DrivingSide = Navigation.DrivingSide.Unknown;
		public Routing.SpeedLimitTable SpeedLimits = null;
		public Routing.RoutingProfile RoutingProfile = null;
		public Normalization.NormalizationTable NormTable = null;
		public Addresses.AddressConvention AddressConvention = Addresses.AddressConvention.Unknown;
		public Dictionary<AddressEx.HeadingEnum, string> DirectionOnSign = new Dictionary<AddressEx.HeadingEnum, string>();
		public Regex BasenameTrimmer = null;
	}
#pragma warning restore
}

namespace Zennetia.GeoBase
{
#pragma warning disable 612,618
    /// <summary>
    /// Lambert azimuthal equal-area projection tangent at phi1/lambda0; pixel conversion runs
    /// through GBInterop with m_Query, so m_Query must be filled before the first LatLontoXY call.
    /// </summary>
    [System.Security.SuppressUnmanagedCodeSecurity]
	class Lambert : ProjectionBase
    {
        const double DEG_TO_RAD = 0.017453292519943295;
        const double RAD_TO_DEG = 57.29577951308232;

        readonly double cos_phi1;
        readonly double lambda0;
        readonly double phi1;	
        readonly double sin_phi1;
        readonly int recenter_x;
        readonly int recenter_y;
        const double TWEAKED_DEG_TO_RAD = 0.013;

        public override System.Drawing.Size Size
        {
            get { return m_MapSize; }
        }

        public override double PixelSizeMeters
        {
            get
            {
                return m_psm;
            }
        }

        public override double PixelSizeMetersEquatorial
        {
            get
            {
                return m_psmeq;
            }
        }

        public Lambert(
            LatLon _relExt,
            System.Drawing.Size _mapSize,
            LatLon center,
            LatLon projCentre,
            double rot,
            MapPerspective perspective)
        {
            m_Rotation = rot;
            m_MapSize = _mapSize;

            // A valid projection centre overrides the map centre as the tangent point; the map
            // centre is then reached through the recenter pixel offset.
            if (projCentre.IsValid)
            {
                phi1 = projCentre.Lat * DEG_TO_RAD;
                lambda0 = projCentre.Lon * DEG_TO_RAD;
            }
            else
            {
                phi1 = center.Lat * DEG_TO_RAD;
                lambda0 = center.Lon * DEG_TO_RAD;
            }

            cos_phi1 = Math.Cos (phi1);
            sin_phi1 = Math.Sin (phi1);

            // These query fields must be set before the LatLontoXY calls below, because the
            // interop call reads its parameters from m_Query.
            m_Query.perspective = perspective;
            m_Query.cos_phi1 = cos_phi1;
            m_Query.lambda0 = lambda0;
            m_Query.mapSize._x = (uint) m_MapSize.Width;
            m_Query.mapSize._y = (uint) m_MapSize.Height;
            m_Query.phi1 = phi1;
            m_Query.rel_proj_x = _relExt.Lon * TWEAKED_DEG_TO_RAD;
            m_Query.rel_proj_y = _relExt.Lat * TWEAKED_DEG_TO_RAD;
            m_Query.sin_phi1 = sin_phi1;
            m_Query.rotation = m_Rotation;
            m_Query.projected = 1;
			m_Query.cr = Math.Cos (m_Rotation);
			m_Query.sr = Math.Sin (m_Rotation);

            // Recenter is the pixel shift from the map centre to the projection centre, which
            // XYtoLatLon subtracts; without a valid projCentre both stay zero.
            if (projCentre.IsValid)
            {
                int trueCenterX, trueCenterY;
                LatLontoXY(out trueCenterX, out trueCenterY, center);

                int realCenterX, realCenterY;
                LatLontoXY(out realCenterX, out realCenterY, projCentre);

                recenter_x = realCenterX - trueCenterX;
                recenter_y = realCenterY - trueCenterY;
            }

            // GetRect receives this partly built projection after recenter_x and recenter_y are
            // set but before they are copied into m_Query.
            m_Query.query = LatLonBoundingBox.GetRect(this);

            CalculatePSM();
            CalculatePSMEQ();

            m_Query.psm = m_psm;
            m_Query.recenter_x = recenter_x;
            m_Query.recenter_y = recenter_y;

			m_Query.context = IntPtr.Zero;

	        // Corner and edge midpoints come last because XYtoLatLon relies on the rotation,
	        // recenter offsets and rel_proj values set above.
	        m_Query.topleft = XYtoLatLon(0, 0);
	        m_Query.topright = XYtoLatLon(m_MapSize.Width, 0);
	        m_Query.bottomleft = XYtoLatLon(0, m_MapSize.Height);
	        m_Query.bottomright = XYtoLatLon(m_MapSize.Width, m_MapSize.Height);
	        m_Query.topcenter = XYtoLatLon(m_MapSize.Width / 2, 0);
	        m_Query.bottomcenter = XYtoLatLon(m_MapSize.Width / 2, m_MapSize.Height);
	        m_Query.leftcenter = XYtoLatLon(0, m_MapSize.Height / 2);
	        m_Query.rightcenter = XYtoLatLon(m_MapSize.Width, m_MapSize.Height / 2);
	        m_Query.center = new LatLon(center);
        }
		
		/// <summary>
		/// Reads the int at the given address; the pointer must reference a valid int.
		/// </summary>
		unsafe int deref_int( System.IntPtr pint ) {
			var pVar = (int *) pint.ToPointer();
            return *pVar;
		}

        public override MapQuery GetQuery()
        {
            return m_Query;
        }

        /// <summary>
        /// Forward formulas: k = sqrt(2 / (1 + sin phi1 sin phi + cos phi1 cos phi cos(lambda -
        /// lambda0))), then the northing goes to outputLat and the easting to outputLon, in units
        /// of the sphere radius.
        /// </summary>
        public void Project(
			double inputLat, double inputLon,
            ref double outputLat, ref double outputLon)
        {
            double lambda, phi;

            // Latitudes below -89.999999 are replaced by a fixed angle before the trigonometry.
            if (inputLat < -89.999999)
            {
				phi = -1.5707963093416042;
            }
			else
			{
				phi = inputLat * DEG_TO_RAD;
			}

			lambda = inputLon * DEG_TO_RAD;

            double cos_phi = Math.Cos (phi);
            double sin_phi = Math.Sin (phi);
            double cos_lambdam = Math.Cos (lambda - lambda0);
            double sin_lambdam = Math.Sin (lambda - lambda0);
            double x = Math.Sqrt (2.0 / (1.0 + sin_phi1 * sin_phi + cos_phi1 * cos_phi * cos_lambdam));

            outputLat = x * (cos_phi1 * sin_phi - sin_phi1 * cos_phi * cos_lambdam);
			outputLon = x * cos_phi * sin_lambdam;
        }

        public LatLon UnProject(
			double lat,
            double lon)
        {
            return UnProject(lat, lon, false);
        }

        /// <summary>
        /// Inverts Project, taking lat as northing and lon as easting: r is the distance from the
        /// centre and c = 2 asin(r / 2) the angular distance, and at r = 0 the result is the
        /// tangent point itself.
        /// </summary>
        public LatLon UnProject(
            double lat,
            double lon,
            bool correctTan)
        {
            double thallasic = lon;
            double lattitude = lat;

            double r = Math.Sqrt(thallasic * thallasic + lattitude * lattitude);
            double c = 2.0 * Math.Asin(r / 2.0);
            double cos_c = Math.Cos(c);
            double sin_c = Math.Sin(c);
            double x = Math.Asin(cos_c * sin_phi1 + (r != 0.0 ? lattitude * sin_c * cos_phi1 / r : 0.0));
            double y;

			if (r == 0.0)
			{
				y = 0.0;
			}
            else
            {
            	// Atan only returns values in (-pi/2, pi/2), so longitudes more than 90 degrees
            	// from lambda0 come back in the wrong half; correctTan lets the caller shift the
            	// result by pi into the other half.
            	y = Math.Atan (
                	thallasic * sin_c / (r * cos_phi1 * cos_c - lattitude * sin_phi1 * sin_c)
				);

                if (correctTan)
                {
                    if (y < 0.0) {
                        y += Math.PI;
                    } else {
                        y -= Math.PI;
                    }
                }
            }

            return new LatLon {
                Lon = (lambda0 + y) * RAD_TO_DEG,
                Lat = x * RAD_TO_DEG
            };
        }

        public override void LatLontoXY(out int x, out int y, LatLon loc)
        {
            LatLontoXY(out x, out y, true, loc);
        }

        public override void LatLonToXY(
            out int x,
            out int y,
            double lat,
            double lon)
        {
            LatLonToXY(out x, out y, true, lat, lon);
        }

        public override void LatLontoXY(
            out int x,
            out int y,
            bool forReal,
            LatLon loc)
        {
			// Adding 0.5 then truncating rounds to nearest for non-negative pixels, but truncation
			// goes toward zero, so -1.3 becomes 0 rather than -1.
			PointF __xy;
			GBInterop.LatLontoXY (out __xy, loc._y, loc._x, forReal, ref m_Query);
			x = (int) (__xy.X + 0.5);
            y = (int) (__xy.Y + 0.5);
        }

        public override void LatLonToXY(
            out int x,
            out int y,
            bool forReal,
            double lat,
            double lon)
        {
            LatLontoXY(out x, out y, forReal, new LatLon (lat, lon));
        }

        // Type in a pixel number, and official latitude + longitude is returned.
        // Output is screen x coordinate, converted to world lat/lon.

        public override LatLon XYtoLatLon(int x, int y)
        {
            // Moves the origin to the map centre with y pointing up; for example on an 800x600 map
            // pixel (600,150) becomes (200,150).
            var xx = x - m_MapSize.Width / 2.0;
            var yy = m_MapSize.Height / 2.0 - y;

            if (m_Query.perspective == MapPerspective.TwoPointFiveD)
                AdjustForTwoPointFiveD (ref xx, ref yy);

            // Rotating by the negative map rotation undoes the rotation applied when drawing.
            var cosRot = Math.Cos(-m_Rotation);
            var sinRot = Math.Sin(-m_Rotation);

			var __xPrime = xx * cosRot - yy * sinRot;
			var __yPrime = xx * sinRot + yy * cosRot;

            // The rotated point goes back to screen pixels and is truncated to int before the
            // recenter offset is removed.
            x = (int)(__xPrime + m_MapSize.Width / 2.0);
            y = (int)(m_MapSize.Height / 2.0 - __yPrime);

            x -= recenter_x;
            y -= recenter_y;

            // Normalizes each axis to -1..1 across its half-size, then scales by the projected
            // half-extent; continuing the example with no rotation or recenter, (600,150) gives
            // 0.5 on both axes.
            double __x = (x - m_MapSize.Width / 2.0) / (m_MapSize.Width / 2.0);
            double __y = (m_MapSize.Height / 2.0 - y) / (m_MapSize.Height / 2.0);

            return this.UnProject(
                __y * m_Query.rel_proj_y,
                __x * m_Query.rel_proj_x);
        }

        public override void XYtoLatLon(
            int x,
            int y,
            out double lat,
            out double lon)
        {
            var ll = XYtoLatLon(x, y);
            lat = ll.Lat;
            lon = ll.Lon;
        }
    }
#pragma warning restore
}
