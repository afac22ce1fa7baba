using System.Collections.Generic;

namespace Zennetia.Navigation.SQLitePersistence.Migration.DataAccess
{
    /// <summary>
    /// This interface defines low-level SQLite database functionality for us in the database migration scripts. 
    /// </summary>
    public interface ILowLevelDatabase : System.IDisposable
    {
        /// <summary>
        /// Determines if the database exists.
        /// </summary>
        bool Exists();

        /// <summary>
        /// Connect to the database.
        /// </summary>
        void Connect();

        /// <summary>
        /// Begin a transaction.
        /// </summary>
        void BeginTransaction();

        /// <summary>
        /// Commit the transactional changes made to the database.
        /// </summary>
        void Commit();
        
        /// <summary>
        /// Rollback the transactional changes made to the database.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Query the current database schema version. 
        /// </summary>
        /// <returns>
        /// The database schema version.
        /// </returns>
        int GetSchemaVersion();

        /// <summary>
        /// Update the current database schema version.
        /// </summary>
        /// <param name="schemaVersion">The new schema version.</param>
        void SetSchemaVersion(int schemaVersion);

        /// <summary>
        /// Determines whether a table exists in the database.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>
        ///   <c>true</c> if a table exists in the database; otherwise, <c>false</c>.
        /// </returns>
        bool TableExists(string tableName);

        /// <summary>
        /// Create a table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnDefinitions">The column definitions.</param>
        void CreateTable(string tableName, IEnumerable<string> columnDefinitions);

        /// <summary>
        /// Drop a table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        void DropTable(string tableName);

        /// <summary>
        /// Rename a table.
        /// </summary>
        /// <param name="currentName">The current name of the table.</param>
        /// <param name="newName">The new name of the table.</param>
        void RenameTable(string currentName, string newName);

        /// <summary>
        /// Insert a row into a table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="rowData">The row data.</param>
        void InsertRow(string tableName, Dictionary<string, object> rowData);

        /// <summary>
        /// Takes the same column-name-to-value map as InsertRow. Run it between BeginTransaction
        /// and Commit so that a failed migration step can Rollback.
        /// </summary>
        void ReplaceRow(string tableName, Dictionary<string, object> rowData);

        /// <summary>
        /// Create a data reader for a given select query.
        /// </summary>
        /// <param name="selectQuery">The select query.</param>
        /// <returns>
        /// The data reader.
        /// </returns>
        IDataReader GetDataReader(string selectQuery);

        /// <summary>
        /// Executes a query and returns the first column of the first row.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>
        /// The value of the first column of the first row of the result set returned by the query.
        /// </returns>
        object ExecuteScalar(string query);

        /// <summary>
        /// Execute a given query on the database.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>
        /// The number of rows affected by the query.
        /// </returns>
        int ExecuteNonQuery(string query);
    }
}
