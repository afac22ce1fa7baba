/*
 * Keeps the tile server pointed at the URL stored in preferences and decides when its server info
 * must be refreshed. Completed requests arrive as HttpRequestStatus events. An error-free tile
 * request under the current server URL that the server judges out of date triggers a throttled
 * refresh. The new info comes back as a MapTileServerInfo event, which stamps the update time and
 * posts EvtMapServerInfoRefreshed. The stamp and the info snapshot are shared under
 * _lockServerInfo.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Keeps the offboard map tile server info up to date and gives access to the map resource cache.
    /// </summary>
    public class MapResourceManager : IMapResourceManager, IDisposable
    {
        public DateTime LastTimeServerInfoUpdated => _timeServerInfoUpdated;
        public string GetStyleUrl(MapStyleArgs mapStyleArgs)
        {
            return _mapTileServer.GetStyleUrl(mapStyleArgs);
        }

        /// <summary>
        /// Runs the refresh. By default it calls the action at once on the calling thread, and
        /// callers may replace it to change where or when the refresh runs.
        /// </summary>
        public Action<Action> RefreshServerInfoInvoker = invoke => { invoke(); };
        /// <summary>
        /// UTC stamp of the last server info received. It is DateTime.MinValue until then.
        /// </summary>
        private DateTime _timeServerInfoUpdated = DateTime.MinValue;
        private object _lockServerInfo = new object();

        private readonly IEventBus _eventBus;
        private readonly IPreferenceService _preferenceService;
        private readonly IMapResourceCache _mapResourceCache;
        private readonly IInvoker _mainThreadInvoker;
        private readonly IMapTileServer _mapTileServer;
        private MapTileServerInfo _mapTileServerInfo;
        private bool _isDisposed;

        public MapResourceManager(
            IEventBus eventBus, IInvoker invoker,
            IPreferenceService preferenceService, IMapResourceCache mapResourceCache, IMapTileServer mapTileServer)
        {
            _eventBus = eventBus;
            _mainThreadInvoker = invoker;
            _preferenceService = preferenceService;
            _mapResourceCache = mapResourceCache;
            _mapTileServer = mapTileServer;
            // The server URL is set before the info snapshot is read. Registration comes last, so
            // no handler runs before every field is assigned.
            _mapTileServer.SetServerUrl(preferenceService.GeoStreamTileUrl);
            _mapTileServerInfo = _mapTileServer.MapTileServerInfo;
            _eventBus.Register(this);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                _eventBus.Unregister(this);
            }

            _isDisposed = true;
        }

        [Handle]
        public void OnMapTileServerInfoUpdated(MapTileServerInfo mapTileServerInfo)
        {
            // Time and info change together under the lock, so the throttle check never sees one
            // without the other. The event is posted after the lock is released.
            lock (_lockServerInfo)
            {
                _timeServerInfoUpdated = DateTime.UtcNow;
                _mapTileServerInfo = mapTileServerInfo;
            }

            _eventBus.Post(new EvtMapServerInfoRefreshed());
        }

        [Handle]
        public void OnPreferenceChanged(PreferenceChanged e)
        {
            // Only this key re-points the server. _mapTileServerInfo, used by
            // IsMapResourceRequest, keeps the old ServerUrl until the new server's info arrives.
            if (e.Key == "com.zennetia.navglobal.settings.GeoStreamTilesUrl")
            {
                _mapTileServer.SetServerUrl(_preferenceService.GeoStreamTileUrl);
                // A URL change refreshes at once and bypasses the throttle applied to tile
                // failures.
                RefreshServerInfoInvoker(RefreshServerInfo);
            }
        }

        private void RefreshServerInfo()
        {
            _mapTileServer.RefreshServerInfo();
        }

        /// <summary>
        /// Rewrite url. The original url is like: geostream://{host}?a={auth}&t=1689543400187752448-1527923748810311680-1527904337332141056
        /// {auth} and {geoStreamHostName} needs to be replaced with actual server info.
        /// </summary>
        public string TransformUrl(ResourceKind kind, string url)
        {
            return _mapTileServer.TransformUrl(kind, url);
        }

        public void ClearCache()
        {
            _mapResourceCache.Clear();
        }

        [Handle]
        public void OnClearMapTileCacheRequestReceieved(EvtClearMapTileCache e)
        {
            _mainThreadInvoker.Run(() =>
            {
                ClearCache();
            }, LogSeverity.Warning);
        }

        /// <summary>
        /// This should only be dealing with offboard tiles requests, eventBus.Post(DataTask).
        /// </summary>
        private void OnRequestFailedDueToServerInfoOutOfDate(DateTime timeRequestStarted, DateTime timeRequestCompleted)
        {
            lock (_lockServerInfo)
            {
                // Skips requests that started before the last update, because they used the old
                // info. It also skips requests that finished within the minimum interval after it.
                // Example with a 5000 ms interval and an update at T: a request from T+1s to T+3s
                // is ignored, while one from T+2s to T+6s triggers a refresh.
                if (timeRequestStarted < _timeServerInfoUpdated || timeRequestCompleted < _timeServerInfoUpdated.AddMilliseconds(_preferenceService.MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo))
                {
                    return;
                }
            }

            // The refresh runs after the lock is released.
            RefreshServerInfoInvoker(() => {
                RefreshServerInfo();
            });
        }
        [Handle]
        public void Hander(EvtSimulateServerInfoOutOfDate e)
        {
            // With the stamp back at MinValue, the next out-of-date failure passes the throttle
            // check.
            _timeServerInfoUpdated = DateTime.MinValue;
            _mapTileServer.SetServerInfoOutOfDate();
        }
        [Handle]
        public void OnRequestCompleted(HttpRequestStatus status)
        {
            if(IsMapResourceRequest(status.Url))
            {
                // Failed requests are only logged. The server-info check applies only to
                // error-free tile requests.
                if (!string.IsNullOrWhiteSpace(status.Error))
                {                   
                    // e.g. 401 Unauthorized or 404 Not found
                    Logger.Log(LogType.Map, $"Failed to download {status.Url}, error:{status.Error}");
                }
                else if (IsMapTileRequest(status.Url))
                {
                    if(_mapTileServer.IsFailureDueToSeverInfoOutOfDate(status))
                    {
                        Logger.Log(LogType.Map, $"Map tile request failure due to map server info is out of date, url: {status.Url}");
                        OnRequestFailedDueToServerInfoOutOfDate(status.StartTime, status.EndTime);
                    }
                }
            }
        }

        private bool IsMapResourceRequest(string url)
        {
            // Case-insensitive prefix match against the current snapshot's ServerUrl. An empty
            // ServerUrl, as in a default MapTileServerInfo, matches every URL.
            return url.StartsWith(_mapTileServerInfo.ServerUrl, StringComparison.OrdinalIgnoreCase);
        }

        private bool IsMapTileRequest(string url)
        {
            // True when the URL's 't' query value contains an xyz/Z/X/Y.format path.
            return TileUrlParser.IsMapTileResourceUrl(url);
        }
    }
}
