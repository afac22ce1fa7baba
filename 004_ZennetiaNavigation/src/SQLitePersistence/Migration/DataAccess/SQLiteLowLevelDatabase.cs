using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using SQLitePCL;

namespace Zennetia.Navigation.SQLitePersistence.Migration.DataAccess
{
    /// <summary>
    /// ILowLevelDatabase over a sqlite-net connection to one database file. The schema version is
    /// SQLite's user_version. Names of tables and columns are quoted into the SQL; values always
    /// go in as parameters.
    /// </summary>
    public class SQLiteLowLevelDatabase : ILowLevelDatabase
    {
        readonly string _path;
        SQLiteConnection _connection;

        public SQLiteLowLevelDatabase(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Everything except Exists, Connect and Dispose throws until Connect has been called.
        /// </summary>
        SQLiteConnection Connection => _connection ?? throw new InvalidOperationException("Connect first.");

        public bool Exists() => File.Exists(_path);

        public void Connect()
        {
            // A second Connect keeps the open connection; opening creates the file if it is
            // missing.
            if (_connection == null) _connection = new SQLiteConnection(_path);
        }

        public void BeginTransaction() => Connection.BeginTransaction();

        public void Commit() => Connection.Commit();

        public void Rollback() => Connection.Rollback();

        public int GetSchemaVersion() => Connection.ExecuteScalar<int>("PRAGMA user_version");

        public void SetSchemaVersion(int schemaVersion) => Connection.Execute("PRAGMA user_version = " + schemaVersion);

        public bool TableExists(string tableName) =>
            Connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", tableName) > 0;

        /// <summary>
        /// Column definitions go in verbatim, types and constraints included; only the table name
        /// is quoted.
        /// </summary>
        public void CreateTable(string tableName, IEnumerable<string> columnDefinitions) =>
            Connection.Execute($"CREATE TABLE {Quote(tableName)} ({string.Join(", ", columnDefinitions)})");

        public void DropTable(string tableName) => Connection.Execute($"DROP TABLE IF EXISTS {Quote(tableName)}");

        public void RenameTable(string currentName, string newName) =>
            Connection.Execute($"ALTER TABLE {Quote(currentName)} RENAME TO {Quote(newName)}");

        public void InsertRow(string tableName, Dictionary<string, object> rowData) => WriteRow("INSERT", tableName, rowData);

        public void ReplaceRow(string tableName, Dictionary<string, object> rowData) => WriteRow("INSERT OR REPLACE", tableName, rowData);

        void WriteRow(string verb, string tableName, Dictionary<string, object> rowData)
        {
            // One list fixes the column order, so names, '?' placeholders and values line up.
            var columns = rowData.Keys.ToList();
            Connection.Execute($"{verb} INTO {Quote(tableName)} ({string.Join(", ", columns.Select(Quote))}) " +
                               $"VALUES ({string.Join(", ", columns.Select(_ => "?"))})",
                               columns.Select(c => rowData[c]).ToArray());
        }

        /// <summary>
        /// The caller must dispose the reader, which finalizes the statement, before this
        /// connection is disposed.
        /// </summary>
        public IDataReader GetDataReader(string selectQuery) => new StatementReader(Connection.Handle, selectQuery);

        public object ExecuteScalar(string query)
        {
            using (var reader = GetDataReader(query))
            {
                // Null for no rows, no columns, or an SQL NULL in the first column.
                return reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
            }
        }

        public int ExecuteNonQuery(string query) => Connection.Execute(query);

        public void Dispose()
        {
            _connection?.Dispose();
            _connection = null;
        }

        /// <summary>
        /// Embedded quotes are doubled, e.g. a"b becomes "a""b".
        /// </summary>
        static string Quote(string name) => "\"" + name.Replace("\"", "\"\"") + "\"";

        /// <summary>Reads the rows of one prepared statement.</summary>
        class StatementReader : IDataReader
        {
            sqlite3_stmt _statement;

            public StatementReader(sqlite3 handle, string query)
            {
                // prepare_v2 compiles only the first statement of the query; on failure SQLite's
                // own message from the handle is reported.
                if (raw.sqlite3_prepare_v2(handle, query, out _statement) != raw.SQLITE_OK)
                    throw SQLiteException.New(SQLite3.Result.Error, raw.sqlite3_errmsg(handle).utf8_to_string());
            }

            public int FieldCount => raw.sqlite3_column_count(_statement);

            public bool Read()
            {
                int rc = raw.sqlite3_step(_statement);
                if (rc == raw.SQLITE_ROW) return true;
                if (rc == raw.SQLITE_DONE) return false;
                // Any other result code (busy, constraint, I/O) throws instead of quietly ending
                // the read.
                throw SQLiteException.New((SQLite3.Result)rc, "Reading rows failed.");
            }

            public string GetName(int index) => raw.sqlite3_column_name(_statement, index).utf8_to_string();

            public object GetValue(int index)
            {
                switch (raw.sqlite3_column_type(_statement, index))
                {
                    // Integers always come back as long and reals as double, whatever the declared
                    // column type.
                    case raw.SQLITE_INTEGER: return raw.sqlite3_column_int64(_statement, index);
                    case raw.SQLITE_FLOAT: return raw.sqlite3_column_double(_statement, index);
                    case raw.SQLITE_TEXT: return raw.sqlite3_column_text(_statement, index).utf8_to_string();
                    case raw.SQLITE_BLOB: return raw.sqlite3_column_blob(_statement, index).ToArray();
                    // SQL NULL and any unknown type read as null.
                    default: return null;
                }
            }

            public void Dispose()
            {
                _statement?.Dispose();
                _statement = null;
            }
        }
    }
}
