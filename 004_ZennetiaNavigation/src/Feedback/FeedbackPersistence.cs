using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zennetia.Navigation.Persistence;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;

namespace Zennetia.Navigation.Feedback
{
    /// <summary>
    /// The feedback kept on the device, in the app's database: marked places the driver has not
    /// sent yet, and feedback waiting for the server. Its table comes with the database migration.
    /// </summary>
    public class FeedbackPersistence : IPersistence<FeedbackModel, int>
    {
        /// <summary>
        /// This is also the table the migration step creates.
        /// </summary>
        public const string TableName = "Feedback";

        readonly string _databasePath;

        public FeedbackPersistence(string databasePath)
        {
            _databasePath = databasePath;
        }

        /// <summary>The store in the running app's database.</summary>
        public static FeedbackPersistence ForApp() =>
            new FeedbackPersistence(Path.Combine(Zennetia.Navigation.Platform.ResourcePath(), DatabaseMigrator.DatabaseFileName));

        /// <summary>Adds the table's step to the app's migration (once).</summary>
        public static void RegisterMigration()
        {
            // The step is added only when none of its type is present, so calling this twice adds
            // it once.
            if (!DatabaseMigrator.Steps.OfType<CreateTableStep>().Any()) DatabaseMigrator.Steps.Add(new CreateTableStep());
        }

        /// <summary>
        /// Each operation opens and closes its own connection.
        /// </summary>
        SQLiteConnection Open() => new SQLiteConnection(_databasePath);

        /// <summary>Stores new feedback (it gets its PersistenceId) or updates kept feedback.</summary>
        public void Save(FeedbackModel data)
        {
            using (var connection = Open())
            {
                var json = JsonConvert.SerializeObject(data);
                // 0 marks feedback never stored, so it is inserted and takes the new row id. Any
                // other id rewrites that row.
                if (data.PersistenceId == 0)
                {
                    // Waiting is stored in its own column because IsWaitingToBeSent is left out of
                    // the JSON.
                    connection.Execute($"INSERT INTO {TableName} (Type, Waiting, Json) VALUES (?, ?, ?)", (int)data.Type, data.IsWaitingToBeSent, json);
                    // Read on the same connection right after the insert, so it is this insert's
                    // id.
                    data.PersistenceId = (int)connection.ExecuteScalar<long>("SELECT last_insert_rowid()");
                }
                else
                {
                    // INSERT OR REPLACE also stores feedback whose row was deleted, under its old
                    // id.
                    connection.Execute($"INSERT OR REPLACE INTO {TableName} (Id, Type, Waiting, Json) VALUES (?, ?, ?, ?)",
                        data.PersistenceId, (int)data.Type, data.IsWaitingToBeSent, json);
                }
            }
        }

        public int Delete(int id)
        {
            // Returns the number of rows deleted: 1, or 0 when the id is not there.
            using (var connection = Open()) return connection.Execute($"DELETE FROM {TableName} WHERE Id = ?", id);
        }

        /// <summary>
        /// Each id uses its own connection, and the sum counts the rows removed. An empty list
        /// gives 0.
        /// </summary>
        public int Delete(IEnumerable<int> idList) => idList.Sum(Delete);

        public void Clear()
        {
            using (var connection = Open()) connection.Execute($"DELETE FROM {TableName}");
        }

        /// <summary>
        /// Ordered by id, which rises with each insert (AUTOINCREMENT), so the oldest comes first.
        /// </summary>
        public IEnumerable<FeedbackModel> LoadAll() => Query($"SELECT Id, Waiting, Json FROM {TableName} ORDER BY Id");

        /// <summary>
        /// Empty when the id is not kept.
        /// </summary>
        public IEnumerable<FeedbackModel> Load(int id) => Query($"SELECT Id, Waiting, Json FROM {TableName} WHERE Id = ?", id);

        List<FeedbackModel> Query(string sql, params object[] args)
        {
            using (var connection = Open())
            {
                // The list is built before the connection closes; a lazy sequence would be read
                // after it closed.
                return connection.Query<Row>(sql, args).Select(row =>
                {
                    var model = JsonConvert.DeserializeObject<FeedbackModel>(row.Json);
                    // The id and Waiting come from the columns, since both are left out of the
                    // JSON.
                    model.PersistenceId = row.Id;
                    model.IsWaitingToBeSent = row.Waiting;
                    return model;
                }).ToList();
            }
        }

        class Row
        {
            public int Id { get; set; }

            public bool Waiting { get; set; }

            public string Json { get; set; }
        }

        class CreateTableStep : IMigrationStep
        {
            /// <summary>
            /// The migration version this table arrives with.
            /// </summary>
            public int Version => 13;

            public MigrationStepResult Apply(ILowLevelDatabase database)
            {
                // AUTOINCREMENT keeps ids of deleted rows from being given out again.
                database.CreateTable(TableName, new[] { "Id INTEGER PRIMARY KEY AUTOINCREMENT", "Type INTEGER NOT NULL", "Waiting INTEGER NOT NULL", "Json TEXT NOT NULL" });
                return MigrationStepResult.Successful;
            }
        }
    }
}
