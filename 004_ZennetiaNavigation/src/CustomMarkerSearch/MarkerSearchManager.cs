using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.PoiSearch;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;

namespace Zennetia.Navigation.CustomMarkerSearch
{
    /// <summary>
    /// The fleet's markers: their categories (fetched from NavMon, kept per customer) and the
    /// marker searches, whose answers go on the event bus (CustomMarkerSearchResponse; a search by
    /// category answers with NavMon's suggestions).
    /// </summary>
    public class MarkerSearchManager : IMarkerSearchManager
    {
        /// <summary>
        /// This is a factory that is called on every request, so each request goes to the server it
        /// returns at that moment.
        /// </summary>
        readonly Func<INavMonServer> _navMon;
        readonly IEventBus _eventBus;
        readonly IMarkerCategoryPersistence _persistence;

        public MarkerSearchManager(Func<INavMonServer> navMon, IEventBus eventBus, IMarkerCategoryPersistence persistence)
        {
            _navMon = navMon;
            _eventBus = eventBus;
            _persistence = persistence;
        }

        /// <summary>
        /// Reads only what the last successful refresh saved and sends no request; with nothing
        /// saved the categories are empty.
        /// </summary>
        public MarkerCategories GetMarkerCategories(string customerId) => _persistence.GetMarkerCategories(customerId);

        /// <summary>
        /// The answer comes later through the callback, so the saved categories change, and the bus
        /// hears of them, only once NavMon answers.
        /// </summary>
        public void RefreshMarkerCategories(string customerId)
        {
            _navMon().SendGetMarkerCategoriesRequest((sender, e) =>
            {
                // A failed, cancelled or empty answer keeps the saved categories and posts
                // nothing, so listeners hear only of successful fetches.
                if (e.Error != null || e.Cancelled || e.Result == null)
                {
                    Logger.Log($"The marker categories were not fetched: {e.Error?.Message}");
                    return;
                }
                var categories = new MarkerCategories(e.Result.Categories);
                // Saved before posting, so a listener that calls GetMarkerCategories on the event
                // already gets the new list.
                _persistence.Save(customerId, categories);
                _eventBus.Post(categories);
            }, new SearchGetMarkerCategoriesData { CustomerId = customerId });
        }

        public void SearchMarkersByCategory(MarkerSearchByCategoryData data)
        {
            _navMon().SendMarkerSearchByCategoryRequest((sender, e) =>
            {
                if (e.Error != null) Logger.Log($"The marker search by category failed: {e.Error.Message}");
                // Something is always posted so that a waiting search ends; a failed, cancelled or
                // empty answer posts an empty SearchGetSuggestionsResponse. A cancel is not
                // logged.
                _eventBus.Post(e.Error == null && !e.Cancelled && e.Result != null ? e.Result : new SearchGetSuggestionsResponse());
            }, data);
        }

        public void SearchMarkers(MarkersSearchRequestParameters data)
        {
            _navMon().SendMarkersSearchRequest((sender, e) =>
            {
                // A cancelled answer and an empty one without an error both count as not found;
                // Status then reads "cancelled". Request carries the caller's data so listeners
                // can match the answer to their search.
                var found = e.Error == null && !e.Cancelled && e.Result != null;
                if (!found) Logger.Log($"The marker search failed: {e.Error?.Message}");
                _eventBus.Post(new CustomMarkerSearchResponse
                {
                    Request = data,
                    Status = found ? e.Result.Status : e.Error?.Message ?? "cancelled",
                    TotalMatches = found ? e.Result.TotalMatches : 0,
                    Matches = found ? e.Result.Matches : new List<LocationSearch.NavServiceMarkersSearchResultData>(),
                });
            }, data);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The marker categories kept per customer in the app's database (migration step 18).</summary>
    public class MarkerCategoryPersistence : IMarkerCategoryPersistence
    {
        /// <summary>
        /// Only this constant is written into the SQL text; the customer id and the JSON are always
        /// passed as ? parameters.
        /// </summary>
        const string TableName = "MarkerCategories";

        readonly string _databasePath;

        public MarkerCategoryPersistence(string databasePath)
        {
            _databasePath = databasePath;
        }

        public static void RegisterMigration()
        {
            // The step is added at most once, so calling this again does nothing.
            if (!DatabaseMigrator.Steps.OfType<CreateTableStep>().Any()) DatabaseMigrator.Steps.Add(new CreateTableStep());
        }

        public MarkerCategories GetMarkerCategories(string customerId)
        {
            using (var connection = new SQLiteConnection(_databasePath))
            {
                // A null customer id is read, and saved, as empty text, so all null ids share one
                // row. When no row matches, json is null and the result is empty categories.
                var json = connection.ExecuteScalar<string>($"SELECT Json FROM {TableName} WHERE CustomerId = ?", customerId ?? string.Empty);
                return new MarkerCategories(json == null ? null : JsonConvert.DeserializeObject<List<MarkerCategory>>(json));
            }
        }

        public void Save(string customerId, MarkerCategories markerCategories)
        {
            using (var connection = new SQLiteConnection(_databasePath))
            {
                // CustomerId is the primary key, so INSERT OR REPLACE keeps one row per customer
                // and the last save wins.
                connection.Execute($"INSERT OR REPLACE INTO {TableName} (CustomerId, Json) VALUES (?, ?)", customerId ?? string.Empty,
                    JsonConvert.SerializeObject(markerCategories.Categories));
            }
        }

        class CreateTableStep : IMigrationStep
        {
            public int Version => 18;

            public MigrationStepResult Apply(ILowLevelDatabase database)
            {
                // Json is NOT NULL; Save always writes the serialized list, which is at least
                // "[]".
                database.CreateTable(TableName, new[] { "CustomerId TEXT PRIMARY KEY", "Json TEXT NOT NULL" });
                return MigrationStepResult.Successful;
            }
        }
    }
}
