/*
 * Polls data tasks that arrive through the event bus until each one completes. It then posts an
 * HttpRequestStatus built from the task and, when tile telemetry is enabled, reports the outcome.
 * The constructor registers the instance with the bus so its [Handle] method receives tasks, and
 * Dispose unregisters it.
 */
using System;
using Zennetia.Navigation.Comms.Http;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Watches map tile data tasks, posts their request status and logs telemetry.
    /// </summary>
    public class DataTaskMonitor : IDataTaskMonitor, IMapResourceMonitor, IDisposable
    {
        private readonly IEventBus _eventBus;
        private bool _isDisposed;

        public DataTaskMonitor(IEventBus eventBus)
        {
            _eventBus = eventBus;
            _eventBus.Register(this);
        }
        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// Guarded by _isDisposed, so repeated calls unregister at most once.
        /// </summary>
        public void Dispose(bool isDisposing)
        {
            if (!_isDisposed)
            {
                if (isDisposing)
                {
                    _eventBus.Unregister(this);
                }

                _isDisposed = true;
            }
        }

        [Handle]
        public void WatchTask(IDataTask dataTask)
        {
            CheckTaskStatus(dataTask);
        }

        private void CheckTaskStatus(IDataTask dataTask)
        {
            if (dataTask.IsCompleted)
            {
                // The status is posted for every completed task, failed or not.
                // MapResourceManager.OnRequestCompleted consumes it.
                _eventBus.Post(HttpRequestStatus.FromDataTask(dataTask));
                if (MapTileTelemetry.IsEnabled)
                {
                    if (dataTask.Error == null)
                    {
                        // A null Error means success, and the task's DataSize is reported as the
                        // byte count.
                        var downloadStatus = MapTileDownloadStatus.Succeed;
                        var tilesByteSize = dataTask.DataSize;
                        MapTileTelemetry.OnDownloadMapTileCompleted(dataTask.Id, downloadStatus, tilesByteSize);
                    }
                    else
                    {
                        // Mapbox SDK sometimes re-binds downloaded resources, current download gets cancelled.
                        var downloadStatus = dataTask.Error.ToLower().Contains("cancelled") ? MapTileDownloadStatus.Cancelled : MapTileDownloadStatus.Failed;
                        // Cancelled and failed downloads both report a size of 0.
                        MapTileTelemetry.OnDownloadMapTileCompleted(dataTask.Id, downloadStatus, 0);
                    }
                }
            }
            else
            {
                // An unfinished task is scheduled back onto the bus once, after 200 ms, so a later
                // delivery to WatchTask repeats this check until IsCompleted is true.
                _eventBus.ScheduleOnce(dataTask, TimeSpan.FromMilliseconds(200), false);
            }
        }
    }
}
