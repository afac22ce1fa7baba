using TinyIoC;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Mapping
{
    /// <summary>The map tiles' downloads, tracked when map telemetry is switched on.</summary>
    public static class MapTileTelemetry
    {
        /// <summary>
        /// False when no preference service is registered, so telemetry stays off until the
        /// container has one.
        /// </summary>
        public static bool IsEnabled =>
            TinyIoCContainer.Current.TryResolve(out IPreferenceService preferences) && preferences.IsTelemetryForMapEnabled;

        public static void OnDownloadMapTileCompleted(System.Guid id, MapTileDownloadStatus status, long byteSize)
        {
            // The status and the byte size are tracked as one text, separated by a space.
            Logger.Track("MapTileDownload", id.ToString(), $"{status} {byteSize}");
        }
    }
}
