/*
 * Reads, measures and empties the SQLite database that Mapbox uses as its offline cache. Each
 * public call opens the connection lazily, using a file name from the supplied factory, and keeps
 * it in an Option that is None while unconnected. Every database access holds _lockDB, which is
 * re-entered when public methods call Connect. Errors from connecting and from queries are logged
 * and turned into false or 0.
 */
using System;
using SQLite;
using LanguageExt;
using Zennetia.Navigation.Logging;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// The underlying cache solution is Mapbox.
    /// </summary>
    public class MapboxMapResourceCache : IMapResourceCache, IDisposable
    {
        /// <summary>
        /// Clear empties every table listed here inside one transaction.
        /// </summary>
        private readonly string[] TableNames = new string[] { "tiles", "resources", "regions", "region_tiles", "region_resources", "sqlite_sequence" };

        /// <summary>
        /// This object is to lock on.
        /// </summary>
        private readonly object _lockDB = new object();
        /// <summary>
        /// Some holds the open connection. Disconnect sets it back to None, so the next call
        /// reconnects.
        /// </summary>
        private Option<SQLiteConnection> _connection = None;
        private bool _isDisposed;
        /// <summary>
        /// Called on each connect attempt while unconnected, so a database file that appears later
        /// is picked up.
        /// </summary>
        private readonly Func<string> _dbFileNameFactory;

        public bool IsConnected => _connection.IsSome;

        public MapboxMapResourceCache(Func<string> dbFileNameFactory)
        {
            _dbFileNameFactory = dbFileNameFactory;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    this.Disconnect();
                }

                _isDisposed = true;
            }
        }

        /// <summary>
        /// Does nothing when already connected. An empty name leaves the cache unconnected. The
        /// file is opened read-write without a create flag, so a missing file fails, is logged and
        /// is retried on the next call.
        /// </summary>
        private void Connect()
        {
            lock (_lockDB)
            {
                if (!this.IsConnected)
                {
                    try
                    {
                        var dbFilename = _dbFileNameFactory();
                        if (!string.IsNullOrWhiteSpace(dbFilename))
                        {
                            Logger.Log(LogType.Map, $"Connect to Mapbox resource cache DB {dbFilename}");
                            _connection = Some(new SQLiteConnection(dbFilename, SQLiteOpenFlags.ReadWrite, true));
                        }
                        else
                        {
                            Logger.Log(LogType.Map, "Mapbox resource cache DB has not been created yet");
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, LogSeverity.Error, "Connecting to Mapbox resource cache DB.");
                    }
                }
            }
        }

        /// <summary>
        /// Closes the connection if there is one and resets the Option to None.
        /// </summary>
        private void Disconnect()
        {
            lock (_lockDB)
            {
                _connection.IfSome(connection => {
                    connection.Close();
                });
                _connection = None;
            }
        }

        public bool IsMapTileCached(string url)
        {
            lock (_lockDB)
            {
                this.Connect();
                // Some maps the open connection to an answer, and None gives false.
                return _connection.Some<bool>(db => 
                {
                    var found = false;
                    // A URL that does not parse as a tile leaves found false without a query. For
                    // a 't' value containing xyz/14/8192/5461.mvt, the query looks for z 14, x
                    // 8192, y 5461 with a geostream tile template.
                    TileUrlParser.ParseMapTileUrl(url).IfSome((queryParams) => 
                    {
                        // Mapbox SQL tables: https://docs.mapbox.com/terms-and-feedback/data/#offline-caching-limits
                        var query = @"SELECT id as Id, url_template as UrlTemplate, pixel_ratio as PixelRate, Z as ZoomLevel, x as TileX, y as TileY, length(data) as DataSize, compressed as IsCompressed FROM 'tiles' where url_template like '%geostream://tile.aspx%' and z == ? and x == ? and y == ?";
                        try
                        {
                            var mapTile = db.FindWithQuery<MapTile>(query, queryParams.zoom, queryParams.x, queryParams.y);
                            found = mapTile != null;
                        }
                        catch(Exception e)
                        {
                            Logger.LogException(e, LogSeverity.Error, "Check if a map tile is cached.");
                        }
                    });
                    return found;
                }).None(() => { return false; });
            }
        }

        public bool IsMapResourceCached(string url)
        {
            var query = @"SELECT id as Id, url as Url, kind as Kind, length(data) as DataSize, compressed as IsCompressed from resources where url = ?";
            lock (_lockDB)
            {
                this.Connect();
                return _connection.Some<bool>(x =>
                {
                    var found = false;
                    try
                    {
                        // Matches the resource URL exactly.
                        found = x.FindWithQuery<MapResource>(query, url) != null;
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, LogSeverity.Error, "Check if a map tile is cached.");
                    }
                    return found;
                }).None(() => { return false; });
            }
        }

        /// <summary>
        /// Nothing happens without a connection. A failing delete rolls back the whole transaction,
        /// so the cache is emptied completely or not at all.
        /// </summary>
        public void Clear()
        {
            lock (_lockDB)
            {
                this.Connect();
                _connection.IfSome(x => {
                    try
                    {
                        x.BeginTransaction();
                        foreach(var tableName in TableNames)
                        {
                            x.Execute($"delete from {tableName}");
                        }
                        x.Commit();
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, LogSeverity.Error, "Clear cached offboard map data.");
                        x.Rollback();
                    }
                });
            }
        }

        public long GetDataSize()
        {
            lock (_lockDB)
            {
                this.Connect();
                // Adds up the byte lengths of data in the tiles and resources tables. The result
                // is 0 without a connection, on error, or when no row comes back.
                var query = @"select sum(Size) as Size from ((select sum(length(data)) as Size from tiles union select sum(length(data)) as Size from resources));";
                return _connection.Some(x => {
                    try
                    {
                        var size = x.FindWithQuery<MapboxMapResourceCache.Data>(query);
                        return size != null ? size.Size : 0;
                    }
                    catch (Exception e)
                    {
                        Logger.LogException(e, LogSeverity.Error, "Reading the size of cached offboard map data.");
                        return 0;
                    }
                }).None(() => { return 0; });
            }
        }

        /// <summary>
        /// Row holder for the single Size column of the size query.
        /// </summary>
        internal class Data
        {
            public long Size { get; set; }
        }
    }    
}
