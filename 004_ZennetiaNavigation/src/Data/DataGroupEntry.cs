/*
 * Groups a list of DataFileEntry objects into one downloadable unit and derives group size,
 * progress and status from the per-file values. Add and Remove subscribe to or detach from each
 * file's completion, progress and version events. File progress recomputes the weighted group
 * progress, and file completion is judged on the thread invoker to set the group's outcome and
 * raise DownloadCompleted. Download, Resume, Pause, Cancel and DeleteCurrentVersion fan out to the
 * files, asking the data manager whether another group shares a file before pausing, cancelling or
 * deleting it, and the status persistence records by group label whether the group is downloading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;

// ReSharper disable ImplicitlyCapturedClosure

namespace Zennetia.Navigation.Data
{
    public class DataGroupEntry
    {
        /// <summary>
        /// Guards _progressPercentage, the reused progress event args and the SizeDownloaded
        /// summation.
        /// </summary>
        private readonly object _lock = new object();
        private readonly List<DataFileEntry> _dataList = new List<DataFileEntry>();
        /// <summary>
        /// One args object is reused for every progress event, its percentage overwritten before
        /// each raise, so handlers should read the value during the call rather than keep the
        /// object.
        /// </summary>
        private readonly ProgressEventArgs _progressEventArgs = new ProgressEventArgs(0, null);
        private IDataManager _dataManager;
        /// <summary>
        /// Running sum of Size() over the files, kept by Add and Remove and reset to zero by
        /// Cleanup; it is the denominator of ComputeProgressPercentage.
        /// </summary>
        private double _dataSize;
        private IDataGroupStatusPersistence _statusPersistence;
        private DataDownloadStatus _status;
        private double _progressPercentage;
        private IInvoker _threadInvoker;
        public event DataGroupStatusChangedEventHandler StatusChanged;
        public event DataGroupDownloadCompletedEventHandler DownloadCompleted;
        public event ProgressEventHandler ProgressChanged;
	    /// <summary>
	    /// Starts with an empty handler so it can be invoked without a null check, as
	    /// OnVersionStatusChanged and DeleteCurrentVersion do.
	    /// </summary>
	    public event Action VersionStatusChanged = () => { };
        
        public DataDownloadStatus Status 
		{
            get => _status;
            set  
            {
                // StatusChanged fires on every assignment, even when the value is unchanged.
                _status = value;
                StatusChanged?.Invoke(this, value);
            }
        }

        public string Key => DataGroup.Key;

        public bool IsDownloadStarted
        {
            get
            {
                var isDownloadStarted = false;

                foreach (var dataFileEntry in DataList)
                {
                    // Only files whose RefCount is exactly 1 are considered, so a started file
                    // with any other count does not make the group count as started.
                    if (dataFileEntry.DataFile.RefCount == 1 && dataFileEntry.IsDownloadStarted)
                    {
                        isDownloadStarted = true;
                        break;
                    }
                }

                return isDownloadStarted;
            }
        }

        public long SizeDownloaded
        {
            get
            {
                lock (_lock)
                {
                    long totalSizeDownloaded = 0;

                    foreach (var dataFileEntry in DataList)
                    {
                        totalSizeDownloaded += dataFileEntry.SizeDownloaded;
                    }

                    return totalSizeDownloaded;
                }
            }
        }

        public double DataSize
        {
            get => _dataSize;
	        set => _dataSize = value;
        }

        public long DataSizeOnDevice
        {
            get
            {
                long totalSize = 0;

                foreach (var dataFileEntry in DataList)
                {
                    totalSize += dataFileEntry.SizeOfDataOnDevice();
                }

                return totalSize;
            }
        }

        public double ProgressPercentage
        {
            get
            {
                lock (_lock)
                {
                    return _progressPercentage;
                }
            }
            set
            {
                lock (_lock)
                {
                    _progressPercentage = value;

                    if (ProgressChanged != null)
                    {
                        _progressEventArgs.ProgressPercentage = value;
                        // Handlers run while _lock is held.
                        ProgressChanged(this, _progressEventArgs);
                    }
                }
            }
        }

        public DataGroup DataGroup { get; set; }

        public List<DataFileEntry> DataList => _dataList;

        public DataGroupEntry(DataGroup dataGroup, IInvoker threadInvoker, IDataGroupStatusPersistence statusPersistence, IDataManager dataManager)
        {
            DataGroup = dataGroup;
            _threadInvoker = threadInvoker;
            _statusPersistence = statusPersistence;
            _dataManager = dataManager;
        }

        /// <summary>
        /// Size-weighted average of file progress, e.g. sizes 100 and 300 at 50% and 10% give (5000
        /// + 3000) / 400 = 20%. When DataSize is 0 the double division gives NaN or infinity
        /// instead of throwing.
        /// </summary>
        public double ComputeProgressPercentage()
        {
            double contribution = 0;

            foreach (var dataFileEntry in DataList)
            {
                contribution += dataFileEntry.ProgressPercentage * dataFileEntry.Size();
            }

            return contribution / DataSize;
        }

        public bool IsGBFS()
        {
            // Each FirstOrDefault(...) != null check in these predicates is true when at least one
            // file matches, and false for an empty list.
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.IsGBFS()) != null;
        }

        public bool IsPartiallyDownloaded()
        {
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.IsPartiallyDownloaded()) != null;
        }

        public bool HasUnfinishedDownload()
        {
	        // Files that the data manager reports as used by another group are ignored, so only
	        // downloads owned by this group count.
	        return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.HasUnfinishedDownload() && 
	                                                    (!_dataManager.IsUsedByOtherGroup(dataFileEntry.Key, Key))) != null;
        }

        public bool HasDataInstalled()
        {
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.HasDataInstalled()) != null;
        }

        public bool HasDataNotInstalled()
        {
            return DataList.FirstOrDefault (dataFileEntry => !dataFileEntry.HasDataInstalled()) != null;
        }

        public bool HasError()
        {
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.Status == DataDownloadStatus.DownloadFailed) != null;
        }

        public bool IsOutOfDate()
        {
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.IsOutOfDate()) != null;
        }

        public bool IsUpToDate()
        {
            // True when no file fails IsUpToDate, so an empty list counts as up to date.
            return DataList.FirstOrDefault(dataFileEntry => !dataFileEntry.IsUpToDate()) == null;
        }

        // check if data in final state
        public bool AreAllDownloadsInFinalState()
        {
            foreach (var dataFileEntry in DataList)
            {
                Logger.Log($"dataFileEntry.name = {dataFileEntry.DataFile.Filename}, dataFileEntry.Status = {dataFileEntry.Status}");
            }
		    // True when every file is in one of these six terminal states; an empty list also
		    // gives true.
		    return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.Status != DataDownloadStatus.Installed && 
                                                             dataFileEntry.Status != DataDownloadStatus.DownloadFailed &&
                                                             dataFileEntry.Status != DataDownloadStatus.InvalidChecksum &&
										                     dataFileEntry.Status != DataDownloadStatus.DownloadSucceeded &&
                                                             dataFileEntry.Status != DataDownloadStatus.Cancelled &&
                                                             dataFileEntry.Status != DataDownloadStatus.NotEnoughSpace) == null;
        }

        public bool IsDownloadCompleted()
        {
            // Unlike AreAllDownloadsInFinalState, only DownloadFailed counts here as a finished
            // failure; InvalidChecksum, Cancelled or NotEnoughSpace keep this false.
            return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.Status != DataDownloadStatus.DownloadSucceeded &&
                                                            dataFileEntry.Status != DataDownloadStatus.Installed &&
                                                            dataFileEntry.Status != DataDownloadStatus.DownloadFailed) == null;
        }

        public bool AreAllDownloaded()
        {
            return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.Status != DataDownloadStatus.DownloadSucceeded &&
                                                            dataFileEntry.Status != DataDownloadStatus.Installed) == null;
        }

        public bool AreAllInstalled()
        {
            return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.Status != DataDownloadStatus.Installed) == null;
        }

        public bool IsReadyToBeInstalled()
        {
            // True when each file is downloaded or installed and at least one is still only
            // downloaded; for an empty list AreAllInstalled is true, so this is false.
            return DataList.FirstOrDefault (dataFileEntry => dataFileEntry.Status != DataDownloadStatus.DownloadSucceeded &&
                                                             dataFileEntry.Status != DataDownloadStatus.Installed) == null && !AreAllInstalled();
        }

        public bool HasDataNotInProcessing()
        {
            return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.Status == DataDownloadStatus.Init ||
                                                             dataFileEntry.Status == DataDownloadStatus.DownloadFailed) != null;
        }

        public bool HasJunctionData()
        {
            return DataList.FirstOrDefault(dataFileEntry => dataFileEntry.IsJunctionData()) != null;
        }

		public void Cleanup()
        {
            // Detaches handlers and resets DataSize directly instead of going through Remove, so
            // Status is not recomputed and StatusChanged is not raised.
            foreach (var dataFileEntry in DataList)
            {
                dataFileEntry.DownloadCompleted -= OnDownloadCompleted;
                dataFileEntry.ProgressChanged -= OnProgressChanged;
            }

            DataList.Clear();
            DataSize = 0;
        }

        public void Install()
        {
            foreach (var dataFileEntry in DataList)
            {
                try
                {
                    // A failure is logged and swallowed so the remaining files still install, and
                    // the group is still marked Installed and not downloading afterwards.
                    dataFileEntry.Install();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, LogSeverity.Critical, "installing data '" + dataFileEntry.DataFile.Description + "'");
                }
            }

            _statusPersistence.SetDataGroupNotDownloading(DataGroup.Label);
            Status = DataDownloadStatus.Installed;
        }

        public void Add(DataFileEntry dataFileEntry)
        {
            DataSize += dataFileEntry.Size();
            DataList.Add(dataFileEntry);
            dataFileEntry.DownloadCompleted += OnDownloadCompleted;
            dataFileEntry.ProgressChanged += OnProgressChanged;
            dataFileEntry.VersionStatusChanged += OnVersionStatusChanged;

            // Any earlier Downloading or Paused status is replaced: the group becomes Installed
            // only if every file, including the new one, is installed, otherwise Init.
            Status = AreAllInstalled() ? DataDownloadStatus.Installed : DataDownloadStatus.Init;
        }
        
        public void Remove(DataFileEntry dataFileEntry)
        {
            // Mirrors Add. Removing the last uninstalled file turns the group Installed, and
            // removing every file also gives Installed because AreAllInstalled is true for an
            // empty list.
            DataSize -= dataFileEntry.Size();
            DataList.Remove(dataFileEntry);
            dataFileEntry.DownloadCompleted -= OnDownloadCompleted;
            dataFileEntry.ProgressChanged -= OnProgressChanged;
            dataFileEntry.VersionStatusChanged -= OnVersionStatusChanged;

            Status = AreAllInstalled() ? DataDownloadStatus.Installed : DataDownloadStatus.Init;
        }

        private void OnVersionStatusChanged()
        {
            VersionStatusChanged();
        }

        public void Clear()
        {
            // ToList takes a copy because Remove changes DataList, and changing a List<T> while
            // enumerating it throws InvalidOperationException.
            foreach (var dataFileEntry in DataList.ToList())
            {
                Remove(dataFileEntry);
            }
        }

        private void OnProgressChanged(object sender, ProgressEventArgs e)
        {
            // Any single file's progress triggers a recomputation over all files.
            ProgressPercentage = ComputeProgressPercentage();
        }

        public void OnDownloadCompleted(DataFileEntry dataFileEntry)
        {
            // The handler is marshalled through the invoker, with LogSeverity.Warning passed
            // alongside it.
            _threadInvoker.Run(() =>
            {
                // && binds tighter than ||, so the file is unregistered when it succeeded, or when
                // its checksum was invalid and the data manager has pending SD card data.
                if (dataFileEntry.Status == DataDownloadStatus.DownloadSucceeded
                    || dataFileEntry.Status == DataDownloadStatus.InvalidChecksum
                    && _dataManager.HasPendingSDCardData)
                    _dataManager.UnregisterItemDownloading(dataFileEntry);

                // Order matters: while any file is still processing, listeners are told without a
                // status change; then full success; then failure if a file failed or all reached
                // terminal states. Otherwise no event fires.
                if (IsInProcessing())
                {
                    FireDownloadCompletedEvent();
                    return;
                }

                if (AreAllDownloaded()) 
                {
                    Status = DataDownloadStatus.DownloadSucceeded;
                    FireDownloadCompletedEvent();
                    return;
                }
                
                if (HasError() || AreAllDownloadsInFinalState())
	            {
                    Status = DataDownloadStatus.DownloadFailed;
                    FireDownloadCompletedEvent();
                }
            }, LogSeverity.Warning, null);
        }

        private void FireDownloadCompletedEvent()
        {
            DownloadCompleted?.Invoke(this);
        }

        /// <summary>
        /// True as soon as one file reports IsInProcessing.
        /// </summary>
        public bool IsInProcessing()
        {
            var isDownloaded = false;

            foreach (var dataFileEntry in DataList)
            {
                if (dataFileEntry.IsInProcessing())
                {
                    isDownloaded = true;
                    break;
                }
            }

            return isDownloaded;
        }

        public bool IsDownloading()
        {
            return Status == DataDownloadStatus.Downloading;
        }

        public bool IsPaused()
        {
            return Status == DataDownloadStatus.Paused;
        }

        public bool Download()
        {
            var isDownloadStarted = false;

            // Every file is asked to download and registered as referenced by this group, even if
            // its own Download returned false.
            foreach (var dataFileEntry in DataList)
            {
                if (dataFileEntry.Download())
                {
                    isDownloadStarted = true;
                }
                _dataManager.RegisterReference(dataFileEntry.Key, DataGroup.Key);
            }

            // Status and the persisted downloading flag change only when at least one file
            // actually started.
            if (isDownloadStarted)
            {
                _statusPersistence.SetDataGroupIsDownloading(DataGroup.Label);
                Status = DataDownloadStatus.Downloading;
            }

            return isDownloadStarted;
        }

        public bool Resume()
        {
            var isResumed = false;

            foreach (var dataFileEntry in DataList)
            {
                if (dataFileEntry.Resume())
                {
                    isResumed = true;
                }
                // As in Download, the reference is registered whether or not this file resumed.
                _dataManager.RegisterReference(dataFileEntry.Key, DataGroup.Key);
            }

            if (isResumed)
            {
                _statusPersistence.SetDataGroupIsDownloading(DataGroup.Label);
                Status = DataDownloadStatus.Downloading;
            }

            return isResumed;
        }

        /// <summary>
        /// Only this explicit path clears the persisted downloading flag; a plain Pause leaves the
        /// group recorded as downloading.
        /// </summary>
        public bool PauseExplicit()
        {
            var isPaused = Pause();

            if (isPaused)
            {
                _statusPersistence.SetDataGroupNotDownloading(DataGroup.Label);
            }

            return isPaused;
        }

        public bool Pause()
        {
            var isPaused = false;

            foreach (var dataFileEntry in DataList)
            {
                // Files that another group is downloading are left running, and the group counts
                // as paused only if some file actually reached Paused.
                if (!_dataManager.IsBeingDownloadedByOtherGroup(dataFileEntry, this))
                {
                    dataFileEntry.Pause();

                    if (dataFileEntry.Status == DataDownloadStatus.Paused) 
                    {
                        isPaused = true;
                    }
                }
            }

            if (isPaused)
            {
                Status = DataDownloadStatus.Paused;
            }

            return isPaused;
        }

        public void Cancel()
        {
            foreach (var dataFileEntry in DataList)
            {
                // A file shared with another group is neither cancelled nor unregistered, yet this
                // group's reference to it is dropped either way.
                if (!(_dataManager.IsUsedByOtherGroup(dataFileEntry.Key, Key)))
                {
                    dataFileEntry.Cancel();
                    _dataManager.UnregisterItemDownloading(dataFileEntry);
                }
                
                _dataManager.DeregisterReference(dataFileEntry.Key, Key);
            }

            _statusPersistence.SetDataGroupNotDownloading(DataGroup.Label);
            // The group always ends as Init and not downloading, even when every file was skipped
            // as shared.
            Status = DataDownloadStatus.Init;
        }

        public void DeleteCurrentVersion()
        {
            foreach (var dataFileEntry in DataList)
            {
                // Only installed files that no other group has installed are deleted.
                if (dataFileEntry.HasDataInstalled()
                    && !_dataManager.IsInstalledByOtherGroup(dataFileEntry, this))
                {
                    dataFileEntry.DeleteCurrentVersion();
                }
            }

            // Other statuses such as Downloading or Paused are left as they are.
            if (Status == DataDownloadStatus.Installed)
            {
                Status = DataDownloadStatus.Init;
            }

            // Raised after every call, even when nothing was deleted.
            VersionStatusChanged();
        }

        public bool Contains(string key)
        {
            // Asks the DataGroup, not DataList, so it reflects the group definition rather than
            // the entries added so far.
            return DataGroup.Contains(key);
        }

        public override string ToString()
        {
            return $"[DataGroupEntry: Key={Key}]";
        }
    }
}
