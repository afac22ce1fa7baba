/*
 * One indexed piece of a download that starts with an id and can pause, resume and cancel;
 * completion uses the delegate below with object data.
 */
using System;
using Zennetia.Navigation.Comms;

namespace Zennetia.Navigation.Data
{
    public interface IChunkDownloader
    {
        int Index { get; }

        void Cancel();
        void Pause();
        void Resume();
        void Start(long chunkDownloadId);
    }

    public delegate void DownloadCompleteEventHandler(IChunkDownloader ChunkDownloader, AsyncCompletedEventArgs<object> response);
}
