/*
 * Answers single time and distance queries from a saved matrix file without loading the whole
 * matrix. Create reads the version word and picks the subclass. The constructor then reads the
 * size, the location table into a location-to-slot map and, for version 5, the settings block,
 * after which the reader is closed. Each GetTimeAndDistance call reopens the file, checks the
 * version again, skips the header and lets the subclass walk that version's body to the one cell
 * requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennetia.GeoBase.Util;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    public abstract class FileMatrixLookup
    {
        protected string _path;
        protected string _filename;
        protected ushort _size;
        /// <summary>
        /// Maps each location in the file's table to its slot, which is both its row and its column
        /// index.
        /// </summary>
        protected Dictionary<LatLon, ushort> _locations;
        protected FastRouteMatrixSettings _extraSettings;

        public abstract int Version { get; }
        protected abstract TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot);

        /// <summary>
        /// Expects reader to be just past the version word, as Create leaves it. LoadExtraData is a
        /// virtual call from this constructor; the version 5 override only reads from reader, so it
        /// does not rely on subclass fields.
        /// </summary>
        protected FileMatrixLookup(string path, string filename, BinaryReader reader)
        {
            this._path = path;
            this._filename = filename;

            this._size = reader.ReadUInt16();
            this._locations = LoadLocations(reader);
            this._extraSettings = LoadExtraData(reader);
            AvoidResidentialStreets = _extraSettings.HasAvoidResidentialStreets;
        }

        public bool AvoidResidentialStreets
        {
            get;
            protected set;
        }

        public bool HasFileBacking { get { return true; } }

        /// <summary>
        /// Locations ordered by their slot values, through ArrayUtils.SortBy on the map's values.
        /// </summary>
        public LatLon[] Locations
        {
            get
            {
                return (from loc in
                            ArrayUtils.SortBy(_locations, loc => loc.Value)
                        select loc.Key).ToArray();
            }
        }

        public string RouteMatrixPath
        {
            get
            {
                return Path.Combine(this._path, this._filename);
            }
        }

        public bool CheckVersion(BinaryReader reader)
        {
            return GetVersion(reader) == Version;
        }

        /// <summary>
        /// Returns null for a null path, a missing file or a version other than 3, 4 or 5. The
        /// reader, and the file with it, is closed once the constructor has read the header.
        /// </summary>
        public static FileMatrixLookup Create(string path, string filename)
        {
            if (path == null)
            {
                return null;
            }

            var fileMatrixPath = Path.Combine(path, filename);
            if (!File.Exists(fileMatrixPath))
            {
                return null;
            }

            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileMatrixPath)))
            {
                switch(GetVersion(reader))
                {
                    case 3:
                        return new FileMatrixLookupVersion3(path, filename, reader);
                    case 4:
                        return new FileMatrixLookupVersion4(path, filename, reader);
                    case 5:
                        return new FileMatrixLookupVersion5(path, filename, reader);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Null when either location is not in the file's table or the cell holds no entry.
        /// </summary>
        public TimeAndDistance? GetTimeAndDistance(LatLon from, LatLon to)
        {
            if (_locations.ContainsKey(from) && _locations.ContainsKey(to))
            {
                return ReadValue(_locations[from], _locations[to]);
            }

            return null;
        }

        protected virtual FastRouteMatrixSettings LoadExtraData(BinaryReader reader)
        {
            return new FastRouteMatrixSettings();
        }

        private bool MatrixFileExists
        {
            get
            {
                var directory = Path.Combine(_path, _filename);
                var files = Directory.GetFiles(directory);
                return files.Length != 0;
            }
        }

        private Dictionary<LatLon, ushort> LoadLocations(BinaryReader reader)
        {
            var locations = new Dictionary<LatLon, ushort>();
            for (int locationIndex = 0; locationIndex < this._size; locationIndex++ )
            {
                var lat = reader.ReadDouble();
                var lon = reader.ReadDouble();
                var slot = reader.ReadUInt16();
                locations[new LatLon(lat, lon)] = slot;
            }
            return locations;
        }

        /// <summary>
        /// Opens the file for every lookup. CheckVersion consumes the version word, so the size
        /// comes next, and a version that no longer matches gives null.
        /// </summary>
        private TimeAndDistance? ReadValue(ushort fromSlot, ushort toSlot)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(RouteMatrixPath)))
            {
                if (CheckVersion(reader))
                {
                    ushort size = reader.ReadUInt16();
                    return ReadValue(reader, size, fromSlot, toSlot);
                }
            }
            return null;
        }

        private TimeAndDistance? ReadValue(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
        {
            SkipLocationsDictionary(reader, size);

            return ReadValueFromMatrix(reader, size, fromSlot, toSlot);
        }

        /// <summary>
        /// skip locations
        /// </summary>
        private static void SkipLocationsDictionary(BinaryReader reader, ushort size)
        {
            // 18 bytes per entry; for a size of 100 this skips 1800 bytes.
            long offset = size * (sizeof(double) + sizeof(double) + sizeof(ushort));
            reader.BaseStream.Seek(offset, SeekOrigin.Current);
        }

        private static int GetVersion(BinaryReader reader)
        {
            // Plain int subtraction: a stored 65505 gives 5, and any other word gives a value that
            // reaches the default case in Create.
            return reader.ReadUInt16() - FileMatrix.VersionOffset;
        }

        private class FileMatrixLookupVersion3 : FileMatrixLookup
        {
            public FileMatrixLookupVersion3(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            {
            }

            public override int Version { get { return 3; } }

            /// <summary>
            /// Walks the run-length stream from the start of the body, counting cells. A marker
            /// advances the count by its run length; a present cell skips its 4-byte time and
            /// advances it by one. Example with size 10: slot 2 to slot 3 is cell 23. If a run
            /// steps past that cell, the cell lies inside the run and null is returned. If the walk
            /// lands on it exactly, the next word is either another marker (missing) or the
            /// distance.
            /// </summary>
            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                uint desiredPosition = fromSlot * (uint)size + toSlot;
                uint currentPosition = 0;
                while (currentPosition < desiredPosition)
                {
                    uint value = reader.ReadUInt32();

                    if ((value & 0x80000000) > 0) //we're on a null counter
                    {
                        currentPosition += (value ^ 0x80000000);
                        continue;
                    }

                    reader.BaseStream.Seek(sizeof(uint), SeekOrigin.Current); //this is a number, move on
                    currentPosition++;
                }

                if (currentPosition == desiredPosition)
                {
                    uint distance = reader.ReadUInt32();
                    if ((distance & 0x80000000) > 0)
                    {
                        return null; //indicates no route
                    }
                    float time = reader.ReadSingle();
                    // The stored time is read as minutes.
                    return new TimeAndDistance(TimeSpan.FromMinutes(time), distance);
                }

                return null;
            }
        }

        private class FileMatrixLookupVersion4 : FileMatrixLookup
        {
            public FileMatrixLookupVersion4(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            {
            }

            public override int Version { get { return 4; } }

            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                // The reader starts at the offset table. The stored offset counts from the end of
                // that table, so the remaining offsets are added before the jump to the row.
                reader.BaseStream.Seek(8 * fromSlot, SeekOrigin.Current); // skip offsets
                long offset = (long)reader.ReadUInt64(); // offset
                offset += 8 * (size - fromSlot - 1); // continue skipping offsets
                reader.BaseStream.Seek(offset, SeekOrigin.Current); // jump to desired row

                // columnIndex starts at toSlot and loses the width of each missing run that ends
                // at or before toSlot, which leaves the position of toSlot among the row's stored
                // cells. Example with transitions 2, 4, 5: for toSlot 4 the run 2..3 is
                // subtracted, giving 2; for toSlot 3 that run reaches past it, so null is
                // returned. The loop reads up to the closing size, which leaves the reader at the
                // row's first cell.
                int columnIndex = toSlot;
                bool haveEntryAt = true;
                ushort transition = 0; ushort oldTransition = 0;
                // load transition points (from On to NoEntry or vice versa) until row end
                while (transition != size)
                {
                    oldTransition = transition;
                    transition = reader.ReadUInt16();

                    if (!haveEntryAt)
                    {
                        if (transition > toSlot)
                        {
                            return null;
                        }
                        columnIndex -= transition - oldTransition;
                    }
                    if (!haveEntryAt || transition <= toSlot)
                    {
                        haveEntryAt = !haveEntryAt;
                    }
                }

                if (columnIndex >= 0)
                {
                    reader.BaseStream.Seek(columnIndex * 8, SeekOrigin.Current); // jump to desired entry
                    uint desiredDistance = reader.ReadUInt32();
                    float desiredTime = reader.ReadSingle();
                    return new TimeAndDistance(TimeSpan.FromMinutes(desiredTime), desiredDistance);
                }
                // no valid entries
                return null;
            }
        }

        private class FileMatrixLookupVersion5 : FileMatrixLookupVersion4
        {
            public FileMatrixLookupVersion5(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            {
            }

            public override int Version { get { return 5; } }

            protected override FastRouteMatrixSettings LoadExtraData(BinaryReader reader)
            {
                // The settings block follows the location table, which the constructor has just
                // read.
                ushort size = reader.ReadUInt16();
                string json = new string(reader.ReadChars(size));
                return FastRouteMatrixSettings.Deserialize(json);
            }

            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                // The stored length is used as a byte count to skip the settings block, reaching
                // the offset table that the version 4 logic expects.
                SkipExtraData(reader);

                return base.ReadValueFromMatrix(reader, size, fromSlot, toSlot);
            }

            private void SkipExtraData(BinaryReader reader)
            {
                ushort size = reader.ReadUInt16();
                reader.BaseStream.Seek(size, SeekOrigin.Current);
            }
        }
    }
}
