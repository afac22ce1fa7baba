using System;
using System.Collections.Generic;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;

namespace Zennetia.Navigation.SQLitePersistence
{
    /// <summary>
    /// The map data state kept in the app's database: the manifest last taken of each type, and
    /// which data groups were downloading (so their downloads go on after a restart).
    /// </summary>
    public class DataStatusPersistence : IDataUpdateEventPersistence, IDataGroupStatusPersistence
    {
        const string ManifestTable = "DataManifest";
        const string GroupTable = "DataGroupStatus";

        /// <summary>The step that makes the two tables.</summary>
        public static readonly IMigrationStep CreateTablesStep = new CreateTables();

        /// <summary>
        /// Each read or write opens, uses and disposes its own connection from this factory.
        /// </summary>
        readonly Func<ILowLevelDatabase> _openDatabase;

        public DataStatusPersistence(Func<ILowLevelDatabase> openDatabase)
        {
            _openDatabase = openDatabase;
        }

        public DataManifestRecord GetDataManifest(DataManifestType manifestType)
        {
            // Reads the whole table and filters in code; ManifestType is the primary key, so at
            // most one row matches.
            foreach (var row in ReadAll($"SELECT ManifestType, Version, Json, Received FROM \"{ManifestTable}\""))
            {
                // SQLite integers come back as long, hence Convert rather than a cast to int.
                if (Convert.ToInt32(row[0]) == (int)manifestType)
                    return new DataManifestRecord { Version = (string)row[1], Json = (string)row[2], Received = DateTime.Parse((string)row[3], null, System.Globalization.DateTimeStyles.RoundtripKind) };
            }
            // Null when no manifest of this type has been saved.
            return null;
        }

        public void Save(DataManifestRecord dataManifest, DataManifestType manifestType)
        {
            // INSERT OR REPLACE on the ManifestType key: saving a type again overwrites its one
            // row. Received is stored as round-trip ("o") text so GetDataManifest can parse it
            // back with RoundtripKind and keep its DateTimeKind.
            Write(database => database.ReplaceRow(ManifestTable, new Dictionary<string, object>
            {
                { "ManifestType", (int)manifestType },
                { "Version", dataManifest.Version },
                { "Json", dataManifest.Json },
                { "Received", dataManifest.Received.ToString("o") },
            }));
        }

        public void SetDataGroupIsDownloading(string dataGroupUniqueId) => SetDownloading(dataGroupUniqueId, true);

        public void SetDataGroupNotDownloading(string dataGroupUniqueId) => SetDownloading(dataGroupUniqueId, false);

        public bool IsDataGroupDownloading(string dataGroupUniqueId)
        {
            foreach (var row in ReadAll($"SELECT GroupId, IsDownloading FROM \"{GroupTable}\""))
            {
                // A group that was never recorded counts as not downloading.
                if ((string)row[0] == dataGroupUniqueId) return Convert.ToInt64(row[1]) != 0;
            }
            return false;
        }

        void SetDownloading(string groupId, bool isDownloading)
        {
            // Stored as 0 or 1; any non-zero value reads back as true.
            Write(database => database.ReplaceRow(GroupTable, new Dictionary<string, object>
            {
                { "GroupId", groupId },
                { "IsDownloading", isDownloading ? 1 : 0 },
            }));
        }

        void Write(Action<ILowLevelDatabase> write)
        {
            // The lock serializes reads and writes through this instance only; other instances are
            // not covered by it.
            lock (this)
            {
                using (var database = _openDatabase())
                {
                    database.Connect();
                    write(database);
                }
            }
        }

        List<object[]> ReadAll(string query)
        {
            var rows = new List<object[]>();
            lock (this)
            {
                using (var database = _openDatabase())
                {
                    database.Connect();
                    using (var reader = database.GetDataReader(query))
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                            rows.Add(row);
                        }
                    }
                }
            }
            // Rows are copied out before the connection closes, because the reader's values are
            // gone once it is disposed.
            return rows;
        }

        class CreateTables : IMigrationStep
        {
            /// <summary>
            /// Migration schema version 16; DatabaseMigrator applies it only to databases below 16.
            /// </summary>
            public int Version => 16;

            public MigrationStepResult Apply(ILowLevelDatabase database)
            {
                // Runs inside the migrator's transaction, so a failure here rolls back both
                // tables.
                database.CreateTable(ManifestTable, new[] { "ManifestType INTEGER PRIMARY KEY", "Version TEXT", "Json TEXT", "Received TEXT" });
                database.CreateTable(GroupTable, new[] { "GroupId TEXT PRIMARY KEY", "IsDownloading INTEGER" });
                return MigrationStepResult.Successful;
            }
        }
    }
}
