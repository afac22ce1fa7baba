namespace Zennetia.Navigation.Mapping
{
    /// <summary>
    /// Denotes the possible states of a map tile download request.
    /// </summary>
    public enum MapTileDownloadStatus
    {
        /// <summary>
        /// The <see cref="MapTileDownload"/> is in progress.
        /// </summary>
        Inprogress,

        /// <summary>
        /// The <see cref="MapTileDownload"/> succeeded. The file was downloaded
        /// successfully.
        /// </summary>
        Succeed,

        /// <summary>
        /// The <see cref="MapTileDownload"/> failed. Something went wrong when trying to
        /// obtain the file contents.
        /// </summary>
        Failed,

        /// <summary>
        /// The <see cref="MapTileDownload"/> was cancelled.
        /// The map tile download has since moved out of the cache range.
        /// </summary>
        Cancelled,
    }
}
