namespace Zennetia.Navigation.Mapping
{
    public interface IMapTileServer
    {
        MapTileServerInfo MapTileServerInfo { get; }

        void RefreshServerInfo();

        /// <summary>
        /// The hash depends on the AuthVersion as well as the URL, so the same URL can hash
        /// differently.
        /// </summary>
        string CalculateDataSetHash(string url, AuthVersion authVersion);

        /// <summary>
        /// Check whether the server info was properly initialised.
        /// </summary>
        /// <return>true if the server info was initialised.</return>
        bool HasServerInfo { get; }

        string TransformUrl(ResourceKind kind, string url);

        string GetStyleUrl(MapStyleArgs mapStyleArgs);

        /// <summary>
        /// Checks whether a failed request came from stale server info; SetServerInfoOutOfDate and
        /// RefreshServerInfo handle that state.
        /// </summary>
        bool IsFailureDueToSeverInfoOutOfDate(HttpRequestStatus status);

        void SetServerInfoOutOfDate();

        void SetServerUrl(string url);
    }
}
