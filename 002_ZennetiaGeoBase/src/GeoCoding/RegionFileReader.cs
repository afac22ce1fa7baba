/*
 * Reads a binary region hierarchy from a seekable stream. A header gives each level's section
 * offset, and each region record holds a level, a parent link, a name pointer, a bounding box and
 * optional location, size, neighbour and child lists. Lookups either scan whole level sections in
 * order or follow parent and child offsets, filtering names by prefix or equality. Every
 * seek-and-read sequence on the shared stream runs under one lock.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zennetia.GeoBase.Geocoding
{
	internal class RegionFileReader
	{
		internal int SubregionLevels { get { return this.subregionLevels; } }
		internal int RegionLevels { get { return this.regionLevels; } }
		private System.IO.Stream regionStream;

		private const int MaxSupportedMajorVersion = 0;
		private int majorVersion;
		private int subregionLevels;
		private int regionLevels;

		private uint[] levelOffsets;

		/// <summary>
		/// The private read helpers do not lock; GetParentRegionNames and ReadRegion hold this
		/// around each seek-and-read sequence because the stream position is shared.
		/// </summary>
		private object streamLock = new object();

		public RegionFileReader(System.IO.Stream regionStream)
		{
			this.regionStream = regionStream;

			// Read header
			regionStream.Seek(0, System.IO.SeekOrigin.Begin);

			// Header layout: major version, an ignored byte, then the subregion and region level
			// counts, one byte each.
			this.majorVersion = this.regionStream.ReadByte();
			this.regionStream.ReadByte();
			this.subregionLevels = this.regionStream.ReadByte();
			this.regionLevels = this.regionStream.ReadByte();

			if (this.majorVersion > MaxSupportedMajorVersion)
			{
				throw new NotSupportedException("The search indexes in an included GBFS file are not supported by this version of GeoBase. Please update to a newer version of GeoBase to use this file.");
			}
			else
			{
				// The extra slot holds the stream length, so section i spans levelOffsets[i] to
				// levelOffsets[i + 1], and this holds for the last section too.
				this.levelOffsets = new uint[this.subregionLevels + this.regionLevels + 1];

				for (int i = 0; i < this.subregionLevels + this.regionLevels; i++)
				{
					this.levelOffsets[i] = this.ReadUInt();
				}

				this.levelOffsets[subregionLevels + regionLevels] = (uint)regionStream.Length;
			}
		}

		public string[] GetParentRegionNames(uint parentOffset)
		{
			List<string> parentRegionNames = new List<string>();

			while (parentOffset > 0)
			{
				string parentRegionName;
				lock (this.streamLock)
				{
					// Adding 2 skips the record's ushort header. The walk starts with the record
					// at the given offset and stops when a record has parent offset 0, so names
					// run from that record upward.
					this.regionStream.Seek(parentOffset + 2, System.IO.SeekOrigin.Begin);

					parentOffset = this.ReadUInt() & 0x3fffffff;

					uint nameOffset = this.ReadUInt() & 0x1fffffff;
					parentRegionName = this.ReadString(nameOffset);
				}
				parentRegionNames.Add(parentRegionName);

			}

			return parentRegionNames.ToArray();
		}

		public List<Region> ReadDescendants(uint parentOffset, int minLevel, int maxLevel, uint limit, string prefix, RegionSearchMethod searchMethod, RequestContext.Token token)
		{
			var regions = new List<Region>();
			uint nextOffset;
			Region parent = this.ReadRegion(parentOffset, false, true, out nextOffset);
			this.ReadDescendants(parent, minLevel, maxLevel, limit, prefix, searchMethod, token, regions);
			return regions;
		}

		/// <summary>
		/// Depth-first. Children have lower levels than their parent, so a child below minLevel is
		/// skipped along with its subtree, and recursion stops at minLevel. The limit and
		/// cancellation are checked before each child.
		/// </summary>
		private void ReadDescendants(Region parent, int minLevel, int maxLevel, uint limit, string prefix, RegionSearchMethod searchMethod, RequestContext.Token token, List<Region> results)
		{
			foreach (uint childOffset in parent.ChildOffsets)
			{
				if (token.Cancelled || results.Count >= limit)
					return;

				Region child = this.ReadFullRegion(childOffset);

				if (child.Level >= minLevel)
				{
					if (child.Level <= maxLevel && this.ValidateRegion(child, prefix, searchMethod))
					{
						results.Add(child);
					}

					if (child.Level > minLevel)
					{
						this.ReadDescendants(child, minLevel, maxLevel, limit, prefix, searchMethod, token, results);
					}
				}
			}
		}

		/// <summary>
		/// Assumes each parent is exactly one level above its child. Example: with a descendant at
		/// level 0 and an ancestor at level 2, the loop reads one parent (level 1), whose parent
		/// offset must equal the ancestor's offset.
		/// </summary>
		public bool IsDescendant(Region descendant, Region ancestor)
		{
			if (descendant.Level >= ancestor.Level)
				return false;

			for (int level = descendant.Level; level < ancestor.Level - 1; level++)
			{
				descendant = this.ReadRegion(descendant.ParentOffset);
			}

			return descendant.ParentOffset == ancestor.Offset;
		}

		public List<Region> ReadRegionsAtLevel(int level, uint limit, string prefix, RegionSearchMethod searchMethod, RequestContext.Token token)
		{
			return ReadRegionsAtLevels(level, level, limit, prefix, searchMethod, token);
		}
		public List<Region> ReadRegionsAtLevels(int minLevel, int maxLevel, uint limit, string prefix, RegionSearchMethod searchMethod, RequestContext.Token token)
		{
			var results = new List<Region>();

			// Scans from maxLevel downward, reading records back to back through nextOffset.
			// Neighbour and child lists are read so that the position moves past them.
			for (int level = maxLevel; level >= minLevel && results.Count < limit && !token.Cancelled; level--)
			{
				// Stored levels are shifted down by subregionLevels, so subregion levels are
				// negative. Example: with 2 subregion levels, level -1 maps to section 1 and level
				// 0 to section 2. Levels outside the file are skipped.
				int sectionIndex = level + this.subregionLevels;
				if (sectionIndex >= 0 && level < this.regionLevels)
				{
					uint offset = this.levelOffsets[sectionIndex];
					uint endOffset = this.levelOffsets[sectionIndex + 1];
					while (offset < endOffset && results.Count < limit && !token.Cancelled)
					{
						Region region = this.ReadRegion(offset, true, true, out offset);

						if (this.ValidateRegion(region, prefix, searchMethod))
						{
							results.Add(region);
						}
					}
				}
			}

			return results;
		}

		private bool ValidateRegion(Region region, string prefix, RegionSearchMethod searchMethod)
		{
			// The prefix is compared with the normalized name, so callers must pass it already
			// normalized. A search method other than the two handled accepts every region.
			if (String.IsNullOrEmpty(prefix))
				return true;

			if (searchMethod == RegionSearchMethod.NameBeginsWith)
				return StringUtil.Normalize(region.Name).StartsWith(prefix, StringComparison.Ordinal);

			return searchMethod != RegionSearchMethod.NameEqualTo || StringUtil.Normalize(region.Name) == prefix;
		}

		public Region ReadRegion(uint offset)
		{
			uint nextOffset;
			return this.ReadRegion(offset, false, false, out nextOffset);
		}

		public Region ReadRegionWithNeighbours(uint offset)
		{
			uint nextOffset;
			return this.ReadRegion(offset, true, false, out nextOffset);
		}

		public Region ReadFullRegion(uint offset)
		{
			uint nextOffset;
			return this.ReadRegion(offset, true, true, out nextOffset);
		}

		private Region ReadRegion(uint offset, bool readNeighbours, bool readChildren, out uint nextOffset)
		{
			// Offset 0 means no region and yields null.
			if (offset == 0)
			{
				nextOffset = 0;
				return null;
			}
			Region region = new Region();
			region.Offset = offset;

			lock (this.streamLock)
			{
				this.regionStream.Seek(offset, System.IO.SeekOrigin.Begin);

				ushort headerData = this.ReadUShort();

				// Header bits: 0-2 level, 4-6 size, 7 size present, 8 location present, 9 children
				// present, 10 neighbours present.
				region.Level = headerData & 0x07;
				region.Level -= this.subregionLevels;

				region.ParentOffset = this.ReadUInt() & 0x3fffffff;

				uint nameStringOffset = this.ReadUInt() & 0x1fffffff;

				ulong bbox1 = this.ReadULong();
				ulong bbox2 = this.ReadULong();

				region.BoundingBox = new BoundingBox
				{
					P1 = new LatLon(bbox1),
					P2 = new LatLon(bbox2)
				};

				if ((headerData & 0x100) > 0)
				{
					region.Location = new LatLon(this.ReadULong());
				}

				// -1 means the record stores no size.
				region.Size = -1;

				if ((headerData & 0x80) > 0)
				{
					region.Size = (headerData & 0x70) >> 4;
				}

				bool hasNeighbours = (headerData & 0x400) > 0;
				bool hasChildren = (headerData & 0x200) > 0;

				// Children follow the neighbour list, so the neighbours are read whenever children
				// are wanted, even if they are then discarded.
				if (hasNeighbours && (readNeighbours || readChildren))
				{
					List<uint> neighbours = this.ReadOffsetList();
					if (readNeighbours)
						region.NeighbourOffsets = neighbours;
				}
				else if (readNeighbours)
				{
					region.NeighbourOffsets = new List<uint>();
				}

				if (readChildren)
				{
					if (hasChildren)
					{
						region.ChildOffsets = this.ReadOffsetList();
					}
					else
					{
						region.ChildOffsets = new List<uint>();
					}
				}
				// Taken before ReadString seeks to the name elsewhere, so sequential scans resume
				// at the next record.
				nextOffset = (uint)this.regionStream.Position;

				region.Name = this.ReadString(nameStringOffset);
			}
			return region;
		}

		private List<uint> ReadOffsetList()
		{
			var offsets = new List<uint>();
			bool last = false;
			while (!last)
			{
				uint offset = this.ReadUInt();

				// When an entry's top two bits are 10, it is the last entry; the remaining 30 bits
				// are the offset.
				if ((offset & 0xc0000000) == 0x80000000)
				{
					last = true;
				}

				offset &= 0x3FFFFFFF;

				offsets.Add(offset);
			}
			return offsets;
		}

		private string ReadString(uint stringOffset)
		{
			// Reads up to a zero byte and decodes the collected bytes as UTF-8.
			this.regionStream.Seek(stringOffset, System.IO.SeekOrigin.Begin);
			var stringBytes = new List<byte>();
			while (true)
			{
				byte b = (byte)this.regionStream.ReadByte();
				if (b == 0)
					break;

				stringBytes.Add(b);
			}

			return Encoding.UTF8.GetString(stringBytes.ToArray(), 0, stringBytes.Count);
		}

		private ushort ReadUShort()
		{
			byte[] buffer = new byte[2];
			this.regionStream.Read(buffer, 0, 2);
			return BitConverter.ToUInt16(buffer, 0);
		}

		private uint ReadUInt()
		{
			byte[] buffer = new byte[4];
			this.regionStream.Read(buffer, 0, 4);
			return BitConverter.ToUInt32(buffer, 0);
		}

		private ulong ReadULong()
		{
			byte[] buffer = new byte[8];
			this.regionStream.Read(buffer, 0, 8);
			return BitConverter.ToUInt64(buffer, 0);
		}

		internal class Region
		{
			public uint Offset;
			public uint ParentOffset;
			public string Name;
			public int Level;
			public BoundingBox BoundingBox;
			public LatLon Location;
			public int Size;

			/// <summary>
			/// Null unless neighbours were requested; ChildOffsets likewise stays null unless
			/// children were requested.
			/// </summary>
			public List<uint> NeighbourOffsets;
			public List<uint> ChildOffsets;
		}
	}
}
