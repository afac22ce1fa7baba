using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// One manifest file on this device: its download (through the download manager, into the
    /// download folder), the SHA-1 check of what arrived, and its install into the data folder,
    /// where it replaces the other versions of the same package.
    /// </summary>
    public class DataFileEntry : IDataFileEntry
    {
        readonly IDownloadManager _downloadManager;
        readonly string _installFolder;
        /// <summary>
        /// This holds the bytes read per chunk index, and SizeDownloaded is their sum. It is locked
        /// wherever it is read or written.
        /// </summary>
        readonly Dictionary<int, long> _chunkBytesRead = new Dictionary<int, long>();
        /// <summary>
        /// One instance is reused for every progress report, so a handler must read it before the
        /// next report comes.
        /// </summary>
        readonly ProgressEventArgs _progressEventArgs = new ProgressEventArgs(0, null);
        DataDownloadStatus _status;

        public event DataFileDownloadCompletedEventHandler DownloadCompleted;
        public event DataFileStatusChangedEventHandler StatusChanged;
        public event ProgressEventHandler ProgressChanged;
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action VersionStatusChanged = () => { };

        public DataFileEntry(DataFile dataFile, Uri sourceUri, string installFolder, string downloadFolder, IDownloadManager downloadManager)
        {
            DataFile = dataFile;
            SourceUri = sourceUri;
            _installFolder = installFolder;
            // For example, "x.gbfs" downloads to "<download folder>/x.gbfs.part".
            DownloadPath = Path.Combine(downloadFolder, dataFile.Filename + ".part");
            _downloadManager = downloadManager;
            // At start the status depends only on the disk: Installed when this exact file is
            // installed, otherwise Init, even when a .part file exists.
            _status = IsUpToDate() ? DataDownloadStatus.Installed : DataDownloadStatus.Init;
            // A leftover .part file counts as chunk 0, so progress starts from its length.
            if (File.Exists(DownloadPath)) _chunkBytesRead[0] = new FileInfo(DownloadPath).Length;
        }

        public DataFile DataFile { get; }

        public string Key => DataFile.Key;

        /// <summary>Where the file is fetched from.</summary>
        public Uri SourceUri { get; }

        /// <summary>Where the download is written until it is checked and installed.</summary>
        public string DownloadPath { get; }

        public string InstalledPath => Path.Combine(_installFolder, DataFile.Filename);

        public bool AllowCellularDownload => DataFile.AllowCellularDownload;

        public string ErrorMessage { get; set; }

        public DataDownloadStatus Status
        {
            get => _status;
            set
            {
                _status = value;
                // Raised on every set, even when the value does not change.
                StatusChanged?.Invoke(this, value);
            }
        }

        public long Size() => DataFile.Size;

        public long SizeDownloaded
        {
            get
            {
                lock (_chunkBytesRead) return _chunkBytesRead.Values.Sum();
            }
        }

        /// <summary>
        /// A size of 0 gives 0 rather than a division by zero. For example, 250 of 1000 bytes gives
        /// 25.
        /// </summary>
        public double ProgressPercentage => Size() > 0 ? 100.0 * SizeDownloaded / Size() : 0;

        public bool IsDownloadStarted => Status == DataDownloadStatus.Downloading || Status == DataDownloadStatus.Paused;

        /// <summary>
        /// Only index and totalBytesRead are used. The value replaces the chunk's earlier count, so
        /// it must be that chunk's running total.
        /// </summary>
        public void SaveChunkState(int index, long fileSize, string mD5HashString, long downloadId, long totalBytesRead)
        {
            lock (_chunkBytesRead) _chunkBytesRead[index] = totalBytesRead;
            _progressEventArgs.ProgressPercentage = ProgressPercentage;
            ProgressChanged?.Invoke(this, _progressEventArgs);
        }

        public bool IsGBFS() => GeoBaseFileInfo.IsGbfsFile(DataFile.Filename);

        public bool IsJunctionData() => string.Equals(DataFile.Kind, "Junction", StringComparison.OrdinalIgnoreCase);

        /// <summary>The installed files of this package, this version or another.</summary>
        IEnumerable<string> InstalledVersions()
        {
            if (!Directory.Exists(_installFolder)) return Enumerable.Empty<string>();
            var pkgId = GeoBaseFileInfo.GetPkgId(DataFile.Filename);
            // Packages are matched by the id taken from file names, so installed files of other
            // versions of the package count too.
            return Directory.GetFiles(_installFolder).Where(f => GeoBaseFileInfo.GetPkgId(Path.GetFileName(f)) == pkgId);
        }

        public bool HasDataInstalled() => InstalledVersions().Any();

        /// <summary>
        /// This checks the exact file name, version included.
        /// </summary>
        public bool IsUpToDate() => File.Exists(InstalledPath);

        /// <summary>
        /// True when some version of the package is installed but not this one.
        /// </summary>
        public bool IsOutOfDate() => HasDataInstalled() && !IsUpToDate();

        public long SizeOfDataOnDevice() => InstalledVersions().Sum(f => new FileInfo(f).Length);

        /// <summary>
        /// A .part file as long as Size or longer does not count as partial.
        /// </summary>
        public bool IsPartiallyDownloaded() => File.Exists(DownloadPath) && new FileInfo(DownloadPath).Length < Size();

        public bool HasUnfinishedDownload() => IsDownloadStarted || Status == DataDownloadStatus.Preparing || IsPartiallyDownloaded();

        public bool IsInProcessing()
        {
            switch (Status)
            {
                case DataDownloadStatus.Preparing:
                case DataDownloadStatus.Downloading:
                case DataDownloadStatus.Pausing:
                case DataDownloadStatus.Cancelling:
                case DataDownloadStatus.Decompressing:
                case DataDownloadStatus.Validating:
                case DataDownloadStatus.Installing:
                    return true;
            }
            return false;
        }

        /// <summary>Starts the download unless this version is installed or a download runs.</summary>
        public bool Download()
        {
            if (IsUpToDate())
            {
                Status = DataDownloadStatus.Installed;
                return false;
            }
            // A download that is checked but not yet installed is not started again, because that
            // would overwrite the file waiting for Install.
            if (IsInProcessing() || Status == DataDownloadStatus.DownloadSucceeded) return false;
            ErrorMessage = null;
            // Downloading is set before the download manager is called, so IsInProcessing is
            // already true while the manager starts.
            Status = DataDownloadStatus.Downloading;
            _downloadManager.Download(this);
            return true;
        }

        public bool Resume()
        {
            if (Status != DataDownloadStatus.Paused) return false;
            Status = DataDownloadStatus.Downloading;
            _downloadManager.Resume(this);
            return true;
        }

        public void Pause()
        {
            if (Status != DataDownloadStatus.Downloading) return;
            _downloadManager.Pause(this);
            Status = DataDownloadStatus.Paused;
        }

        public void Cancel()
        {
            if (IsDownloadStarted) _downloadManager.Cancel(this);
            DeleteDownload();
            // An installed version is kept: only the .part file is deleted, so the Installed
            // status stays.
            if (Status != DataDownloadStatus.Installed) Status = DataDownloadStatus.Init;
        }

        /// <summary>
        /// The download manager's report that the transfer ended: a fault fails the download;
        /// otherwise the file is checked against the manifest's SHA-1 and refused when it differs.
        /// </summary>
        public void OnTransferEnded(Exception error)
        {
            if (error != null)
            {
                ErrorMessage = error.Message;
                Status = DataDownloadStatus.DownloadFailed;
            }
            else
            {
                // Validating is set before hashing, so listeners see the status while the check
                // runs.
                Status = DataDownloadStatus.Validating;
                var hash = new UtilSHA1().ComputeHash(DownloadPath);
                if (string.Equals(hash, DataFile.SHA1, StringComparison.OrdinalIgnoreCase))
                {
                    Status = DataDownloadStatus.DownloadSucceeded;
                }
                else
                {
                    Logger.Log($"Refused {DataFile.Filename}: SHA-1 {hash}, the manifest gives {DataFile.SHA1}.");
                    // ErrorMessage gets this key, while the two hashes go to the log.
                    ErrorMessage = "map/data/invalid_checksum";
                    // The refused file is deleted, so the next Download starts from nothing rather
                    // than resuming bad bytes.
                    DeleteDownload();
                    Status = DataDownloadStatus.InvalidChecksum;
                }
            }
            // Raised once for each transfer end, after the status is final.
            DownloadCompleted?.Invoke(this);
        }

        /// <summary>Puts the checked download in place of the installed versions of the package.</summary>
        public void Install()
        {
            // Installing again does nothing.
            if (Status == DataDownloadStatus.Installed) return;
            if (Status != DataDownloadStatus.DownloadSucceeded)
                throw new InvalidOperationException($"{DataFile.Filename} is not downloaded ({Status}).");
            Status = DataDownloadStatus.Installing;
            Directory.CreateDirectory(_installFolder);
            // The file list is fixed before deleting, and the other versions go before the move.
            // If the move then fails, no version of the package is left.
            foreach (var other in InstalledVersions().ToList()) File.Delete(other);
            File.Move(DownloadPath, InstalledPath, true);
            // The .part file has been moved away, so the chunk counts would no longer match
            // anything on disk.
            lock (_chunkBytesRead) _chunkBytesRead.Clear();
            Status = DataDownloadStatus.Installed;
            VersionStatusChanged();
        }

        public void DeleteCurrentVersion()
        {
            foreach (var installed in InstalledVersions().ToList()) File.Delete(installed);
            // The status goes back to Init only from Installed; any other status stays as it is.
            if (Status == DataDownloadStatus.Installed) Status = DataDownloadStatus.Init;
            VersionStatusChanged();
        }

        void DeleteDownload()
        {
            if (File.Exists(DownloadPath)) File.Delete(DownloadPath);
            lock (_chunkBytesRead) _chunkBytesRead.Clear();
        }

        public override string ToString() => $"{DataFile.Filename} ({Status})";
    }
}
