/*
 * Reads and writes route matrices as binary files. Every file has the same header: a ushort
 * version word (the version plus VersionOffset), a ushort size, and size location entries of 18
 * bytes each (lat, lon, slot). A version-specific body follows the header. Create and
 * CreateFromFile pick the nested class for version 3, 4 or 5; the base class handles the header
 * and location table, and each subclass encodes the cells in WriteMatrix and decodes them in
 * ReadMatrix. Saving stores the FastRouteMatrix the writers read from, and loading hands each
 * decoded row to a RowCalculatedHandler. Version 5 can also be built row by row: call
 * ReserveMatrixHeader, then AppendRow repeatedly on the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zennetia.GeoBase.Internal.Routing.ContractionHierarchy;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.InternalAPI.Routing
{
    internal abstract partial class FileMatrix
    {
        /// <summary>
        /// Default version for Create and Save.
        /// </summary>
        public const ushort LatestVersion = 5;
        /// <summary>
        /// Added to the version before it is written, so a version 5 file starts with 65505;
        /// readers subtract it. The ushort cast wraps any other word, so a leading 0 becomes 36 and
        /// fails the ReadableVersions check.
        /// </summary>
        internal const ushort VersionOffset = 65500;

        /// <summary>
        /// These match the cases in Create, so once a header passes this check, Create in
        /// CreateFromFile returns an object.
        /// </summary>
        public static readonly int[] ReadableVersions = { 3, 4, 5 };
        protected string _filename;
        /// <summary>
        /// Number of locations; the matrix is _size by _size cells.
        /// </summary>
        protected int _size;
        /// <summary>
        /// Source of cells for the writers; SaveRouteMatrix sets it, and HaveEntry and
        /// WriteLocationsDictionary read from it.
        /// </summary>
        protected FastRouteMatrix _routeMatrix;
        /// <summary>
        /// Location to slot map set by CreateFromFile; the version 3 and 4 readers take each row's
        /// location from it, so it must be set before ReadMatrix runs.
        /// </summary>
        private Dictionary<LatLon, int> _locations;

        internal abstract int Version { get; }

        /// <summary>
        /// Leading bytes of the legacy serialized format; files that start with them are refused by
        /// both load paths.
        /// </summary>
        private static readonly byte[] binaryFormatterHeader = new byte[] {
            0, 1, 0, 0, 0, 255, 255, 255, 255, 1, 0, 0, 0, 0, 0, 0, 0
        };

        protected FileMatrix(string filename, int size)
        {
            this._filename = filename;
            this._size = size;
        }

        internal string FileName { get { return _filename; } }

        /// <summary>
        /// Returns null for any version other than 3, 4 or 5.
        /// </summary>
        internal static FileMatrix Create(string filename, int size, ushort version = LatestVersion)
        {
            switch (version)
            {
                case 5:
                    return new FileMatrixVersion5(filename, size);
                case 4:
                    return new FileMatrixVersion4(filename, size);
                case 3:
                    return new FileMatrixVersion3(filename, size);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads the header and location table, then builds the matching version object and gives
        /// it the filled locations map, which ReadMatrix needs later. Returns null when the file is
        /// missing, is in the legacy format or has an unreadable version. locations must be a
        /// non-null dictionary because LoadMatrixHeader clears it.
        /// </summary>
        internal static FileMatrix CreateFromFile(string filename, out int size, ref Dictionary<LatLon, int> locations, ref RouteStop[] stops)
        {
            ushort version;
            bool result = TryLoadMatrixHeader(filename, out size, out version, ref locations, ref stops);

            if (!result)
            {
                return null;
            }

            FileMatrix fileMatrix = Create(filename, size, version);
            fileMatrix.SetLocationsDictionary(locations);

            return fileMatrix;
        }

        internal static bool TryLoadMatrixHeader(string filename, out int size, out ushort version, ref Dictionary<LatLon, int> locations, ref RouteStop[] stops)
        {
            size = 0;
            version = 0;

            if (!File.Exists(filename))
            {
                return false;
            }

            using (Stream mappedMatrixMemory = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                if (IsLegacyBinaryFormatterFile(mappedMatrixMemory))
                {
                    return false;
                }

                // The legacy check read past the start of the file, so rewind before parsing the
                // version word.
                mappedMatrixMemory.Seek(0, SeekOrigin.Begin);

                return LoadMatrixHeader(mappedMatrixMemory, out size, out version, ref locations, ref stops);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The matrix must be stored in _routeMatrix
        /// before Save runs, because the location table and the body are both read from it.
        /// </summary>
        internal void SaveRouteMatrix(FastRouteMatrix matrix)
        {
            this._routeMatrix = matrix;

            using (Stream outputStream = new FileStream(this._filename, FileMode.Create))
            {
                Save(outputStream, this.Version);
            }
        }

        internal bool TryLoadRouteMatrix(RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
        {
            // Callers get a default settings object even when the file is missing or refused.
            extraSettings = new FastRouteMatrixSettings();

            if (!File.Exists(_filename))
            {
                return false;
            }

            using (Stream inputStream = new FileStream(this._filename, FileMode.Open, FileAccess.Read))
            {
                if (IsLegacyBinaryFormatterFile(inputStream))
                {
                    return false;
                }

                inputStream.Seek(0, SeekOrigin.Begin);

                return Load(inputStream, rowHandler, out extraSettings);
            }
        }

        /// <summary>
        /// Reads as many bytes as the signature holds and compares both byte sets as UTF-8 strings.
        /// On a match it closes the stream and returns true. Otherwise the stream is left past
        /// those bytes, so the caller has to rewind it.
        /// </summary>
        protected static bool IsLegacyBinaryFormatterFile(Stream filestream)
        {
            byte[] headerBuffer = new byte[binaryFormatterHeader.Length];

            filestream.Read(headerBuffer, 0, headerBuffer.Length);

            if (Encoding.UTF8.GetString(binaryFormatterHeader) == Encoding.UTF8.GetString(headerBuffer))
            {
                filestream.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Disposing the BinaryReader also closes inStream. On success, stops is replaced with a
        /// new array of size entries and locations is cleared and refilled. On an unreadable
        /// version, size is 0 and both arguments are left untouched.
        /// </summary>
        protected static bool LoadMatrixHeader(Stream inStream, out int size, out ushort version, ref Dictionary<LatLon, int> locations, ref RouteStop[] stops)
        {
            using (BinaryReader reader = new BinaryReader(inStream))
            {
                version = (ushort)(reader.ReadUInt16() - VersionOffset);

                if (ReadableVersions.Contains(version))
                {
                    size = reader.ReadUInt16();

                    locations.Clear();
                    stops = new RouteStop[size];
                    ReadLocationsDictionary(reader, size, ref locations, ref stops);

                    return true;
                }

                size = 0;
                return false;
            }
        }

        /// <summary>
        /// The row-by-row writers use this test on raw arrays. A cell counts as present only when
        /// both values are within bounds: distance below uint.MaxValue - 1 and time below
        /// float.MaxValue.
        /// </summary>
        protected static bool IsEntry(double distance, double time)
        {
            return distance < uint.MaxValue - 1 && time < float.MaxValue;
        }

        /// <summary>
        /// A later entry with the same location overwrites the earlier map value. Each slot must be
        /// below size, or the stops assignment throws IndexOutOfRangeException.
        /// </summary>
        protected static void ReadLocationsDictionary(BinaryReader reader, int size, ref Dictionary<LatLon, int> locations, ref RouteStop[] stops)
        {
            for (int locationIndex = 0; locationIndex < size; locationIndex++)
            {
                double lat = reader.ReadDouble();
                double lon = reader.ReadDouble();
                ushort slot = reader.ReadUInt16();

                var location = new LatLon(lat, lon);
                locations[location] = slot;
                stops[slot] = new RouteStop(location);
            }
        }

        /// <summary>
        /// Unlike IsEntry, this counts a cell when either its time or its distance is within
        /// bounds. The whole-matrix writers of versions 3 and 4 use this test to choose which cells
        /// to store.
        /// </summary>
        protected bool HaveEntry(ushort from, ushort to)
        {
            bool haveTime = _routeMatrix.Times(from)[to] < float.MaxValue;
            bool haveDistance = _routeMatrix.Distances(from)[to] < uint.MaxValue - 1;
            return haveTime || haveDistance;
        }

        protected void WriteLocationsDictionaryEntry(BinaryWriter writer, LatLon location, ushort slot)
        {
            writer.Write(location.Lat);
            writer.Write(location.Lon);
            writer.Write(slot);
        }

        /// <summary>
        /// Writes _size placeholder entries (LatLon.Empty, slot 0) so the table already has its
        /// final length of 18 bytes per entry. AppendRow later overwrites them in place.
        /// </summary>
        protected void ReserveLocationsDictionary(BinaryWriter writer)
        {
            for (ushort slot = 0; slot < _size; slot++)
            {
                WriteLocationsDictionaryEntry(writer, LatLon.Empty, 0);
            }
        }

        protected void Save(Stream outputStream, int version = LatestVersion)
        {
            using (BinaryWriter writer = new BinaryWriter(outputStream))
            {
                SaveMatrix(writer, version);
            }
        }

        /// <summary>
        /// The order here is what LoadMatrixHeader and FileMatrixLookup read: version word, size,
        /// location table, then the body. The size is cast to ushort, so at most 65535 locations
        /// fit.
        /// </summary>
        protected void SaveMatrix(BinaryWriter writer, int version)
        {
            writer.Write((ushort)(version + VersionOffset));

            writer.Write((ushort)(_size));
            WriteLocationsDictionary(writer);
            WriteMatrix(writer);
        }

        protected void WriteLocationsDictionary(BinaryWriter writer)
        {
            // Slots are written as array indices, so slot i on disk is the i-th location returned
            // here. Readers expect _size entries, so locations.Length must equal _size.
            LatLon[] locations = _routeMatrix.GetFlatOrderedLocations();
            for (int slot = 0; slot < locations.Length; slot++)
            {
                writer.Write(locations[slot].Lat);
                writer.Write(locations[slot].Lon);
                writer.Write((ushort)slot);
            }
        }

        protected void SetLocationsDictionary(Dictionary<LatLon, int> locations)
        {
            _locations = locations;
        }

        /// <summary>
        /// The size read here only moves the reader past the header; LoadMatrix uses the _size
        /// given at construction.
        /// </summary>
        protected bool Load(Stream inStream, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
        {
            using (BinaryReader reader = new BinaryReader(inStream))
            {
                ushort version = (ushort)(reader.ReadUInt16() - VersionOffset);
                if (ReadableVersions.Contains(version))
                {
                    ushort size = reader.ReadUInt16();
                    LoadMatrix(reader, rowHandler, out extraSettings);
                    return true;
                }

                extraSettings = new FastRouteMatrixSettings();
                return false;
            }
        }

        protected void LoadMatrix(BinaryReader reader, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
        {
            // 18 bytes per entry: two doubles and a ushort.
            reader.ReadBytes(this._size * 18); // skip the locations
            ReadMatrix(reader, rowHandler, out extraSettings);
        }

        protected abstract void WriteMatrix(BinaryWriter writer);

        protected abstract void ReadMatrix(BinaryReader reader, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings);
        
        internal abstract void AppendRow(LatLon location, ushort slot, double[] distances, double[] times);
        internal abstract void ReserveMatrixHeader(VehicleSpec vehicleSpec);


        private partial class FileMatrixVersion3 : FileMatrix
        {
            public FileMatrixVersion3(string filename, int size)
                : base(filename, size)
            {
            }

            internal override int Version { get { return 3; } }

            /// <summary>
            /// The version 3 body is one stream over all size*size cells in row order. A present
            /// cell is a uint distance followed by a float time. A run of missing cells is a single
            /// uint with the top bit set, whose low 31 bits hold the run length. Rows are rebuilt
            /// one at a time and passed to rowHandler, and missing cells stay null in currentRow.
            /// </summary>
            protected override void ReadMatrix(BinaryReader reader, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
            {
                extraSettings = new FastRouteMatrixSettings();

                // Kept across rows, because a run of missing cells can carry on from the end of
                // one row into the next.
                uint nullCount = 0;
                var costTypes = new CostType[] { CostType.Time, CostType.Distance };
                var penalty = new NoPenaltyTranscoder();

                for (ushort row = 0; row < this._size; row++)
                {
                    var currentRow = new Cost[this._size];
                    for (ushort column = 0; column < this._size; column++)
                    {
                        if (nullCount > 0)
                        {
                            nullCount--;
                            continue;
                        }

                        uint distance = reader.ReadUInt32();
                        if ((distance & 0x80000000) > 0)
                        {
                            // Example: the marker 0x80000003 is a run of 3. The current column is
                            // the first cell of the run, so nullCount drops to 2 and the next two
                            // columns are skipped.
                            nullCount = (distance ^ 0x80000000);
                            nullCount--;
                            continue;
                        }
                        // The stored time is one sixtieth of the in-memory value, hence the
                        // multiplication by 60; the lookup classes read the stored value as
                        // minutes.
                        float time = reader.ReadSingle();
                        currentRow[column] = new Cost(
												costTypes,
												distance,
												time * 60,
                                                0,
                                                0,
                                                penalty);
                    }
                    // The row's location is the key at position row in the dictionary's
                    // enumeration order, and its slot is looked up from that key.
                    var location = _locations.Keys.ToArray()[row];
                    int slot = _locations[location];

                    rowHandler(this, new RowCalculatedEventArgs(slot, location, currentRow));
                }
            }

            /// <summary>
            /// Writes the run-length layout ReadMatrix expects, using HaveEntry to choose which
            /// cells to store. Runs are not cut at row ends. The run still open after the last cell
            /// is flushed after the loop, so the stream covers all size*size cells.
            /// </summary>
            protected override void WriteMatrix(BinaryWriter writer)
            {
                uint count = 0, countCheck = 0, validCount = 0, nullCount = 0;
                for (ushort row = 0; row < this._size; row++)
                {
                    for (ushort column = 0; column < this._size; column++)
                    {
                        if (!HaveEntry(row, column))
                        {
                            nullCount++;
                            continue;
                        }

                        // A run is flushed only when a present cell ends it, so its marker comes
                        // just before that cell's data.
                        if (nullCount > 0)
                        {
                            count += nullCount;
                            countCheck += nullCount;
                            writer.Write(nullCount | 0x80000000);
                            nullCount = 0;
                        }

                        uint distance = Convert.ToUInt32(_routeMatrix.Distances(row)[column]);
                        float time = Convert.ToSingle(_routeMatrix.Times(row)[column]);
                        writer.Write(distance);
                        writer.Write(time / 60);
                        count++;
                        validCount++;
                    }
                }

                if (nullCount > 0)
                {
                    count += nullCount;
                    countCheck += nullCount;
                    writer.Write(nullCount | 0x80000000);
                }
            }
        }

        private partial class FileMatrixVersion4 : FileMatrix
        {
            /// <summary>
            /// State for the incremental AppendRow path: how many rows have been appended, and how
            /// many bytes of row data have been written after the offset table.
            /// </summary>
            protected ushort _rowsWritten;
            protected int _currentOffset;

            public FileMatrixVersion4(string filename, int size)
                : base(filename, size)
            {
            }

            internal override int Version { get { return 4; } }

            /// <summary>
            /// The version 4 body is a table of size ulong row offsets followed by the rows. Each
            /// row holds its ushort transition columns ending with size, then an 8-byte distance
            /// and time pair for every present cell. The state starts as present and flips at each
            /// transition column. This reader reads rows in order, so it skips the offset table.
            /// </summary>
            protected override void ReadMatrix(BinaryReader reader, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
            {
                extraSettings = new FastRouteMatrixSettings();

                var costTypes = new CostType[] { CostType.Time, CostType.Distance };
                var penalty = new NoPenaltyTranscoder();

            // The offset table holds 8 bytes per row.
            reader.BaseStream.Seek(8 * this._size, SeekOrigin.Current); // skip the offsets
                var transitions = new Queue<ushort>();
                for (ushort row = 0; row < this._size; row++)
                {
                    ushort transition = 0;
                    var currentRow = new Cost[this._size];
                    // read transition points (from On to NoEntry or vice versa)
                    while (transition != this._size)
                    {
                        transition = reader.ReadUInt16();
                        transitions.Enqueue(transition);
                    }

                    // populate data from transitions
                    bool haveEntryAt = true;
                    // Example: size 5 with transitions 2, 4, 5. Columns 0 and 1 are read, column 2
                    // flips to missing, and column 4 flips back and is read. The closing 5 is
                    // dequeued but never matched, so the queue is empty for the next row.
                    ushort nextTransition = transitions.Dequeue();
                    for (ushort column = 0; column < this._size; column++)
                    {
                        if (column == nextTransition)
                        {
                            haveEntryAt = !haveEntryAt;
                            nextTransition = transitions.Dequeue();
                        }

                        if (haveEntryAt)
                        {
                            uint distance = reader.ReadUInt32();
                            float time = reader.ReadSingle();
                            currentRow[column] = new Cost(
                                                    costTypes,
                                                    distance,
                                                    time * 60,
                                                    0,
                                                    0,
                                                    penalty);
                        }
                    }

                    // pass it to the callback
                    LatLon location = _locations.Keys.ToArray()[row];
                    int slot = _locations[location];

                    rowHandler(this, new RowCalculatedEventArgs(slot, location, currentRow));
                }
            }

            protected void WriteOffset(BinaryWriter writer, ulong offset)
            {
                writer.Write(offset);
            }

            /// <summary>
            /// Row form used by AppendRow, working on raw arrays with IsEntry. count is the number
            /// of present cells, and transitions always ends with _size.
            /// </summary>
            protected void PrepareData(double[] distances, double[] times, out List<ushort> transitions, out int count)
            {
                transitions = new List<ushort>();

                // calculate transition points and count valid entries
                count = 0;
                bool previouslyHadAnEntry = true;
                for (ushort column = 0; column < this._size; column++)
                {
                    // transition point
                    if (previouslyHadAnEntry != IsEntry(distances[column], times[column]))
                    {
                        transitions.Add(column);
                        previouslyHadAnEntry = IsEntry(distances[column], times[column]);
                    }
                    // count valid entries
                    if (previouslyHadAnEntry)
                    {
                        count++;
                    }
                }

                // Terminating entry that readers stop on.
                transitions.Add((ushort)this._size);
            }

            /// <summary>
            /// Writes the same row layout ReadMatrix reads and adds every byte written to
            /// _currentOffset: 2 per transition and 8 per cell. The next AppendRow uses that total
            /// to find where its row starts.
            /// </summary>
            protected void WriteRow(BinaryWriter writer, List<ushort> transitions, double[] distances, double[] times)
            {
                // write transition points
                foreach (var row in transitions)
                {
                    writer.Write(row);
                    _currentOffset += sizeof(UInt16);
                }

                // write valid entries
                for (ushort column = 0; column < this._size; column++)
                {
                    if (!IsEntry(distances[column], times[column]))
                    {
                        continue;
                    }

                    uint distance = Convert.ToUInt32(distances[column]);
                    float time = (float)times[column];
                    writer.Write(distance);
                    writer.Write(time / 60);
                    _currentOffset += sizeof(uint);
                    _currentOffset += sizeof(float);
                }
            }

            /// <summary>
            /// Zero placeholders so the file has its final offset table size; AppendRow fills in
            /// each slot's entry later.
            /// </summary>
            protected void ReserveRowOffsets(BinaryWriter writer)
            {
                for (ushort row = 0; row < this._size; row++)
                {
                    WriteOffset(writer, 0);
                }
            }

            /// <summary>
            /// All transitions are worked out first, because the offset table comes before every
            /// row and needs each row's byte length.
            /// </summary>
            protected override void WriteMatrix(BinaryWriter writer)
            {
                List<ushort>[] transitions;
                int[] count;
                PrepareData(out transitions, out count);

                WriteRowOffsets(writer, transitions, count);

                WriteRows(writer, transitions);
            }

            /// <summary>
            /// Whole-matrix form based on HaveEntry. It must agree with WriteRows, which writes
            /// cells using the same test, or the offsets will not match the rows.
            /// </summary>
            protected void PrepareData(out List<ushort>[] transitions, out int[] count)
            {
                transitions = new List<ushort>[this._size];
                count = new int[this._size];
                // calculate transition points and count valid entries
                for (ushort row = 0; row < this._size; row++)
                {
                    transitions[row] = new List<ushort>();

                    bool previouslyHadAnEntry = true;
                    for (ushort column = 0; column < this._size; column++)
                    {
                        // transition point
                        if (previouslyHadAnEntry != HaveEntry(row, column))
                        {
                            transitions[row].Add(column);
                            previouslyHadAnEntry = HaveEntry(row, column);
                        }
                        // count valid entries
                        if (previouslyHadAnEntry)
                        {
                            count[row]++;
                        }
                    }

                    transitions[row].Add((ushort)this._size);
                }
            }

            /// <summary>
            /// Offsets count from the end of the offset table. Row 0 is at 0; a row with 3 cells
            /// and transitions 2, 4, 5 adds 3*8 + 3*2 = 30 bytes to the next row's offset.
            /// </summary>
            protected void WriteRowOffsets(BinaryWriter writer, List<ushort>[] transitions, int[] count)
            {
                // write offsets
                ulong offset = 0;
                for (ushort row = 0; row < this._size; row++)
                {
                    writer.Write(offset);
                    offset += (ulong)(count[row] * 8); // 4 bytes (uint) + 4 bytes (float) == 8 bytes per entry
                    offset += (ulong)(transitions[row].Count * 2); // 2 unsigned bytes per transition point
                }
            }

            protected void WriteRows(BinaryWriter writer, List<ushort>[] transitions)
            {
                uint count = 0, validCount = 0;
                for (ushort row = 0; row < this._size; row++)
                {
                    // write transitions
                    foreach (var transition in transitions[row])
                    {
                        writer.Write(transition);
                    }

                    // write matrix
                    for (ushort column = 0; column < this._size; column++)
                    {
                        if (!HaveEntry(row, column))
                        {
                            count++;
                            continue;
                        }

                        uint distance = Convert.ToUInt32(_routeMatrix.Distances(row)[column]);
                        float time = Convert.ToSingle(_routeMatrix.Times(row)[column]);
                        writer.Write(distance);
                        writer.Write(time / 60);
                        validCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Version 5 adds a settings block between the location table and the offset table: a
        /// ushort length, then the characters of the settings JSON.
        /// </summary>
        private class FileMatrixVersion5 : FileMatrixVersion4
        {
            /// <summary>
            /// Length prefix plus settings text, set by WriteExtraSettings. AppendRow uses it to
            /// skip the settings block, so ReserveMatrixHeader must run first on the same instance.
            /// </summary>
            int _extraSettingsSize;

            public FileMatrixVersion5(string filename, int size)
                : base(filename, size)
            {
            }

            internal override int Version { get { return 5; } }

            /// <summary>
            /// Creates or truncates the file and lays out the whole header with placeholders, sized
            /// for _size locations and _size row offsets, so rows can be filled in later. The
            /// avoid-residential-streets setting is true only for a StraightTruck vehicle.
            /// </summary>
            internal override void ReserveMatrixHeader(VehicleSpec vehicleSpec)
            {
                using (Stream stream = new FileStream(this._filename, FileMode.Create))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write((ushort)(5 + VersionOffset));
                        writer.Write((ushort)(this._size));
                        this.ReserveLocationsDictionary(writer);

                        var settings = new FastRouteMatrixSettings();
                        settings.HasAvoidResidentialStreets = vehicleSpec.VehicleType == VehicleType.StraightTruck;
                        WriteExtraSettings(writer, settings);

                        this.ReserveRowOffsets(writer);
                    }
                }
            }

            /// <summary>
            /// Patches the file that ReserveMatrixHeader created; FileMode.Open fails if it does
            /// not exist. The location entry goes into table position _rowsWritten, but the offset
            /// goes into the position given by slot. The row data is then written _currentOffset
            /// bytes after the offset table. All rows must be appended on one instance, because the
            /// positions come from its in-memory counters.
            /// </summary>
            internal override void AppendRow(LatLon location, ushort slot, double[] distances, double[] times)
            {
                using (Stream stream = new FileStream(this._filename, FileMode.Open))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        // write location
                        int slotOffset = 2 + 2; // 2 headers + matrix size
                        int locationSize = 8 + 8 + 2;
                        int rowOffsetSize = 8;

                        writer.Seek(slotOffset, SeekOrigin.Begin);

                        // write location to slot
                        writer.Seek(this._rowsWritten * locationSize, SeekOrigin.Current);
                        WriteLocationsDictionaryEntry(writer, location, slot);
                        writer.Seek((this._size - this._rowsWritten - 1) * locationSize, SeekOrigin.Current);

                        // write row
                        writer.Seek(_extraSettingsSize, SeekOrigin.Current);
                        writer.Seek(slot * rowOffsetSize, SeekOrigin.Current);
                        WriteOffset(writer, (ulong)this._currentOffset);
                        writer.Seek((this._size - slot - 1) * rowOffsetSize, SeekOrigin.Current);
                        writer.Seek(this._currentOffset, SeekOrigin.Current);

                        // get flat row data
                        List<ushort> transitions;
                        int count;
                        PrepareData(distances, times, out transitions, out count);

                        WriteRow(writer, transitions, distances, times);

                        // Advanced only after a full row is written, since it picks the next
                        // location position.
                        this._rowsWritten++;
                    }
                }
            }

            /// <summary>
            /// The settings text is read before the base reader, which then starts at the offset
            /// table. The text is parsed only after every row has been handed to rowHandler, and
            /// the result replaces the default the base set.
            /// </summary>
            protected override void ReadMatrix(BinaryReader reader, RowCalculatedHandler rowHandler, out FastRouteMatrixSettings extraSettings)
            {
                ushort size = reader.ReadUInt16();
                string json = new string(reader.ReadChars(size));
                
                base.ReadMatrix(reader, rowHandler, out extraSettings);

                extraSettings = FastRouteMatrixSettings.Deserialize(json);
            }

            /// <summary>
            /// The length prefix counts characters, but BinaryWriter writes them encoded, UTF-8 by
            /// default. The prefix equals the byte count only while the text uses single-byte
            /// characters, and _extraSettingsSize relies on that.
            /// </summary>
            protected void WriteExtraSettings(BinaryWriter writer, FastRouteMatrixSettings extraSettings)
            {
                string extraJsonSettings = extraSettings.Serialize();
                char[] chars = extraJsonSettings.ToCharArray();
                ushort charsSize = (ushort)chars.Length;
                writer.Write(charsSize);
                writer.Write(chars);

                _extraSettingsSize = 2 + charsSize;
            }

            /// <summary>
            /// Writes the matrix's own settings block before the offset table and rows, in the
            /// layout ReadMatrix expects. Unlike WriteExtraSettings, it does not set
            /// _extraSettingsSize.
            /// </summary>
            protected override void WriteMatrix(BinaryWriter writer)
            {
                string extraJsonSettings = this._routeMatrix.ExtraSettings.Serialize();
                char[] chars = extraJsonSettings.ToCharArray();
               ushort charsSize = (ushort)chars.Length;
                writer.Write(charsSize);
                writer.Write(chars);

                base.WriteMatrix(writer);
            }
        }
    }
}
