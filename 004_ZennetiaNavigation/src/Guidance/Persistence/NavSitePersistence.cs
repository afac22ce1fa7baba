using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zennetia.Navigation.Guidance.Events;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;

namespace Zennetia.Navigation.Guidance.Persistence
{
    /// <summary>
    /// The driver's places in the app's database: favourites and recent places (the destinations
    /// gone to), newest first. A place is kept once (by its id); the recent places beyond the
    /// number kept, oldest first, are dropped unless they are favourites.
    /// </summary>
    public class NavSitePersistence : INavSitePersistence
    {
        public const string TableName = "NavSite";

        readonly string _databasePath;
        readonly Func<int> _maxRecentPlaces;

        public NavSitePersistence(string databasePath, Func<int> maxRecentPlaces)
        {
            _databasePath = databasePath;
            _maxRecentPlaces = maxRecentPlaces;
        }

        /// <summary>Adds the table's step to the app's migration (once).</summary>
        public static void RegisterMigration()
        {
            // Checks by step type, so calling this again adds no second step.
            if (!DatabaseMigrator.Steps.OfType<CreateTableStep>().Any()) DatabaseMigrator.Steps.Add(new CreateTableStep());
        }

        SQLiteConnection Open() => new SQLiteConnection(_databasePath);

        /// <summary>Stores a new place (it gets its id) or updates a kept one.</summary>
        public void Save(NavSite data)
        {
            using (var connection = Open())
            {
                var json = JsonConvert.SerializeObject(data);
                // A new place is inserted to get its row id. It is then serialized again, so the
                // stored JSON carries that id too.
                if (data.Id == 0)
                {
                    connection.Execute($"INSERT INTO {TableName} (IsFavourite, IsRecentPlace, LastUpdated, Address, Json) VALUES (?, ?, ?, ?, ?)",
                        data.IsFavourite, data.IsRecentPlace, data.LastUpdated.Ticks, data.Address, json);
                    data.Id = (ulong)connection.ExecuteScalar<long>("SELECT last_insert_rowid()");
                    json = JsonConvert.SerializeObject(data);
                }
                // For a new place this replaces the row just inserted, by its id. For a kept place
                // it rewrites it.
                connection.Execute($"INSERT OR REPLACE INTO {TableName} (Id, IsFavourite, IsRecentPlace, LastUpdated, Address, Json) VALUES (?, ?, ?, ?, ?, ?)",
                    (long)data.Id, data.IsFavourite, data.IsRecentPlace, data.LastUpdated.Ticks, data.Address, json);
                // Keeps favourites and the newest N recent places, with N from _maxRecentPlaces.
                // Every other row goes, including non-recent non-favourites. For example, with N
                // 10, the 11th newest recent place is dropped. With N 0, every non-favourite goes.
                connection.Execute($"DELETE FROM {TableName} WHERE IsFavourite = 0 AND Id NOT IN " +
                                   $"(SELECT Id FROM {TableName} WHERE IsRecentPlace = 1 ORDER BY LastUpdated DESC LIMIT ?)", _maxRecentPlaces());
            }
        }

        public int Delete(int id)
        {
            using (var connection = Open()) return connection.Execute($"DELETE FROM {TableName} WHERE Id = ?", id);
        }

        /// <summary>
        /// Returns the total rows deleted; each id opens its own connection.
        /// </summary>
        public int Delete(IEnumerable<int> idList) => idList.Sum(Delete);

        public void Clear()
        {
            using (var connection = Open()) connection.Execute($"DELETE FROM {TableName}");
        }

        public IEnumerable<NavSite> LoadAll() => Query($"SELECT Id, Json FROM {TableName} ORDER BY LastUpdated DESC");

        public IEnumerable<NavSite> Load(int id) => Query($"SELECT Id, Json FROM {TableName} WHERE Id = ?", id);

        /// <summary>The places, newest first; all of them when the limit is 0.</summary>
        public IEnumerable<NavSite> LoadAllByDate(int limit = 0)
        {
            var places = LoadAll();
            // Only a positive limit cuts the list; 0 or less returns it all.
            return limit > 0 ? places.Take(limit).ToList() : places;
        }

        public IEnumerable<PersistedNavSiteViewModel> LoadAllByDateWithAsyncAddresses(int limit = 0) =>
            LoadAllByDate(limit).Select(site => new PersistedNavSiteViewModel(site)).ToList();

        /// <summary>The recent places that are not favourites go; favourites stay, no longer recent.</summary>
        public void DeleteAllRecentPlaces()
        {
            using (var connection = Open())
            {
                // Only favourites are left after this, so the prune run by each Save below removes
                // none of them.
                connection.Execute($"DELETE FROM {TableName} WHERE IsFavourite = 0");
            }
            foreach (var favourite in LoadAll().Where(site => site.IsRecentPlace))
            {
                favourite.IsRecentPlace = false;
                Save(favourite);
            }
        }

        public bool TryFindNavSite(string address, out NavSite navSite)
        {
            // A null address is looked up as empty. With several matches, the newest is taken.
            navSite = Query($"SELECT Id, Json FROM {TableName} WHERE Address = ? ORDER BY LastUpdated DESC", address ?? string.Empty).FirstOrDefault();
            return navSite != null;
        }

        public bool TryFindNavSite(int id, out NavSite navSite)
        {
            navSite = Load(id).FirstOrDefault();
            return navSite != null;
        }

        List<NavSite> Query(string sql, params object[] args)
        {
            using (var connection = Open())
            {
                return connection.Query<Row>(sql, args).Select(row =>
                {
                    var site = JsonConvert.DeserializeObject<NavSite>(row.Json);
                    // The row's id wins over whatever id the JSON holds.
                    site.Id = (ulong)row.Id;
                    return site;
                }).ToList();
            }
        }

        class Row
        {
            public long Id { get; set; }

            public string Json { get; set; }
        }

        class CreateTableStep : IMigrationStep
        {
            /// <summary>
            /// LastUpdated is stored as ticks, so ordering by it is by time. AUTOINCREMENT ids are
            /// not reused after deletes.
            /// </summary>
            public int Version => 17;

            public MigrationStepResult Apply(ILowLevelDatabase database)
            {
                database.CreateTable(TableName, new[]
                {
                    "Id INTEGER PRIMARY KEY AUTOINCREMENT", "IsFavourite INTEGER NOT NULL", "IsRecentPlace INTEGER NOT NULL",
                    "LastUpdated INTEGER NOT NULL", "Address TEXT", "Json TEXT NOT NULL",
                });
                return MigrationStepResult.Successful;
            }
        }
    }
}
