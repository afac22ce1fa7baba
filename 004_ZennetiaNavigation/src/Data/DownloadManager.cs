using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Zennetia.Navigation.Logging;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// Fetches data files over HTTP into their download paths, one transfer per file in the
    /// background. A resumed transfer asks for the rest of the file (Range) and appends it; a
    /// paused or cancelled one stops where it is. The bytes read are reported to the entry as
    /// chunk 0, and the end of the transfer (with its fault, if any) through OnTransferEnded.
    /// </summary>
    public class DownloadManager : IDownloadManager
    {
        const int BufferSize = 64 * 1024;
        /// <summary>
        /// No client timeout, because large files can take any time. A transfer only ends early
        /// through its cancellation token.
        /// </summary>
        static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// One cancellation source per file key. The most recent Start for a key owns the slot.
        /// </summary>
        readonly Dictionary<string, CancellationTokenSource> _transfers = new Dictionary<string, CancellationTokenSource>();
        long _nextDownloadId;

        public void Download(DataFileEntry dataFileEntry) => Start(dataFileEntry, false);

        public void Resume(DataFileEntry dataFileEntry) => Start(dataFileEntry, true);

        public void Pause(DataFileEntry dataFileEntry) => Stop(dataFileEntry);

        public void Cancel(DataFileEntry dataFileEntry) => Stop(dataFileEntry);

        void Stop(DataFileEntry dataFileEntry)
        {
            lock (_transfers)
            {
                if (_transfers.TryGetValue(dataFileEntry.Key, out var transfer))
                {
                    transfer.Cancel();
                    // Removed as well as cancelled, so the ending task neither finds itself
                    // current nor reports an end. Pause and Cancel never lead to OnTransferEnded.
                    _transfers.Remove(dataFileEntry.Key);
                }
            }
        }

        void Start(DataFileEntry entry, bool resume)
        {
            var cancellation = new CancellationTokenSource();
            lock (_transfers)
            {
                // A second start for the same file cancels the one already running before taking
                // its slot.
                if (_transfers.TryGetValue(entry.Key, out var running)) running.Cancel();
                _transfers[entry.Key] = cancellation;
            }
            // Each start gets a fresh id, passed with every progress report so the reports are
            // tied to this transfer.
            var downloadId = Interlocked.Increment(ref _nextDownloadId);
            Task.Run(async () =>
            {
                Exception error = null;
                try
                {
                    await Transfer(entry, resume, downloadId, cancellation.Token);
                }
                catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception e)
                {
                    Logger.Log($"Download of {entry.SourceUri} failed: {e.Message}");
                    error = e;
                }
                lock (_transfers)
                {
                    // Only the transfer still registered for its key clears the slot. A replaced
                    // one that was cancelled ends silently even if it had finished.
                    if (_transfers.TryGetValue(entry.Key, out var current) && current == cancellation) _transfers.Remove(entry.Key);
                    else if (cancellation.IsCancellationRequested) return;
                }
                entry.OnTransferEnded(error);
            });
        }

        static async Task Transfer(DataFileEntry entry, bool resume, long downloadId, CancellationToken cancellation)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(entry.DownloadPath));
            // The resume point is the size of the partial file. For example, 3000000 bytes on disk
            // gives Range: bytes=3000000-.
            long offset = resume && File.Exists(entry.DownloadPath) ? new FileInfo(entry.DownloadPath).Length : 0;
            var request = new HttpRequestMessage(HttpMethod.Get, entry.SourceUri);
            if (offset > 0) request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(offset, null);
            Logger.Log($"Downloading {entry.SourceUri} from byte {offset}");
            using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellation))
            {
                // An error status throws, and the fault reaches the entry through OnTransferEnded.
                response.EnsureSuccessStatusCode();
                // A server that ignores the range sends the whole file again.
                if (offset > 0 && response.StatusCode != HttpStatusCode.PartialContent) offset = 0;
                // The file is appended only for a partial reply to a resume. Otherwise it is
                // created anew, dropping any old bytes.
                using (var source = await response.Content.ReadAsStreamAsync(cancellation))
                using (var target = new FileStream(entry.DownloadPath, offset > 0 ? FileMode.Append : FileMode.Create, FileAccess.Write))
                {
                    var buffer = new byte[BufferSize];
                    long total = offset;
                    int read;
                    while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellation)) > 0)
                    {
                        await target.WriteAsync(buffer, 0, read, cancellation);
                        total += read;
                        // Total starts at the resume offset, so progress includes bytes already on
                        // disk. It is reported after every read of up to 64 KiB.
                        entry.SaveChunkState(0, entry.Size(), null, downloadId, total);
                    }
                }
            }
        }
    }
}
