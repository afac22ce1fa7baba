/*
 * Downloads a manifest by string, optionally without error logging, and reports through a
 * completion event.
 */
using System;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Data
{
    public interface IDataManifestDownloader
    {
        void Cancel();
        void Download(String manifest, bool logErrors = true);

        event Action<AsyncCompletedEventArgs<String>> OnDataManifestDownloadCompleted;
    }
}
