using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Data
{
    /// <summary>
    /// The device's map data: one bundle per manifest type made from the manifest last taken,
    /// the files being downloaded and the groups that use each file, the install of downloaded
    /// groups into the data folder, and the copy of map data from the memory card.
    /// </summary>
    public class DataManager : IDataManager
    {
        readonly IInvoker _invoker;
        readonly IDownloadManager _downloadManager;
        readonly IDataGroupStatusPersistence _groupStatusPersistence;
        readonly Func<Uri> _dataServer;
        readonly string _dataFolder;
        readonly string _downloadFolder;
        readonly string _trashFolder;
        readonly string _sdCardFolder;
        /// <summary>
        /// The constructor makes the map data and road edits bundles, and no others; for any other
        /// type GetBundleForType returns null.
        /// </summary>
        readonly Dictionary<DataManifestType, DataManifestBundle> _bundles = new Dictionary<DataManifestType, DataManifestBundle>();
        /// <summary>
        /// This maps each file key to the keys of the groups that use it. An entry is removed when
        /// its last group goes.
        /// </summary>
        readonly Dictionary<string, DataRefInfo> _references = new Dictionary<string, DataRefInfo>();
        /// <summary>
        /// This holds file keys, so a file shared by several groups is registered once.
        /// </summary>
        readonly HashSet<string> _downloading = new HashSet<string>();
        /// <summary>
        /// Holds full paths, compared exactly as given.
        /// </summary>
        readonly List<string> _repositoryFiles = new List<string>();
        /// <summary>
        /// Set by Init. Before that, Save stores no manifest.
        /// </summary>
        IDataUpdateEventPersistence _dataUpdateEventPersistence;

        public event Action<DataGroupEntry> DataGroupDownloaded;
        public event EventHandler<BundleDownloadCompleteEventArgs> SDCardDataDownloadComplete;
        public event EventHandler<SingleFileDownloadCompleteEventArgs> SingleFileDownloadComplete;

        /// <param name="storageFolder">The app's folder: data, downloads and trash go below it.</param>
        /// <param name="sdCardFolder">Where map data to copy from the memory card lies.</param>
        /// <param name="dataServer">The address relative file addresses of a manifest are taken from.</param>
        public DataManager(string storageFolder, string sdCardFolder, Func<Uri> dataServer, IInvoker invoker,
                           IDownloadManager downloadManager, IDataGroupStatusPersistence groupStatusPersistence)
        {
            _dataFolder = Path.Combine(storageFolder, "mapdata");
            _downloadFolder = Path.Combine(storageFolder, "download");
            _trashFolder = Path.Combine(storageFolder, "trash");
            _sdCardFolder = sdCardFolder;
            _dataServer = dataServer;
            _invoker = invoker;
            _downloadManager = downloadManager;
            _groupStatusPersistence = groupStatusPersistence;
            foreach (DataManifestType type in new[] { DataManifestType.MapDataManifestType, DataManifestType.RoadEditsManifestType })
                _bundles[type] = new DataManifestBundle(type);
        }

        public INetworkStatusMonitor NetworkStatusMonitor { get; set; }

        public bool HasPendingSDCardData { get; set; }

        public IEnumerable<string> ValidDataDirectories => new[] { _dataFolder };

        public IEnumerable<string> GetRootDataDirectories() => new[] { _dataFolder };

        /// <summary>Takes the stored manifests up again.</summary>
        public void Init(IDataUpdateEventPersistence dataUpdateEventPersistence)
        {
            _dataUpdateEventPersistence = dataUpdateEventPersistence;
            foreach (var type in _bundles.Keys.ToList())
            {
                var record = dataUpdateEventPersistence.GetDataManifest(type);
                var manifest = record == null ? null : DataManifest.Parse(record.Json);
                // A stored manifest that does not parse is skipped, so that bundle stays empty.
                if (manifest != null) Build(manifest, type);
            }
        }

        /// <summary>Makes the data folders and takes the installed map files as the repository's.</summary>
        public void InitializeDataRepository()
        {
            Directory.CreateDirectory(_dataFolder);
            Directory.CreateDirectory(_downloadFolder);
            // Only .gbfs files are taken. Files already in the repository are not added twice, so
            // calling this again is harmless.
            foreach (var file in Directory.GetFiles(_dataFolder).Where(GeoBaseFileInfo.IsGbfsFile)) AddDataToRepository(file);
        }

        public void AddDataToRepository(string filename)
        {
            lock (_repositoryFiles)
            {
                if (!_repositoryFiles.Contains(filename)) _repositoryFiles.Add(filename);
            }
            Logger.Log($"Map data in use: {filename}");
        }

        public void RemoveRepository(string filename)
        {
            lock (_repositoryFiles) _repositoryFiles.Remove(filename);
        }

        #region Manifests

        public DataManifestBundle GetBundleForType(DataManifestType manifestType) =>
            _bundles.TryGetValue(manifestType, out var bundle) ? bundle : null;

        public DataManifest GetDataManifest(DataManifestType dataManifestType) => GetBundleForType(dataManifestType)?.Manifest;

        public DataManifestType GetDataManifestType(DataGroupEntry dataGroupEntry) =>
            _bundles.Values.FirstOrDefault(b => b.Groups.Contains(dataGroupEntry))?.ManifestType ?? DataManifestType.Unused;

        /// <summary>True when the text is a manifest whose version differs from the one taken.</summary>
        public bool IsValidAndNew(string result, DataManifestType mapDataManifestType)
        {
            var manifest = DataManifest.Parse(result);
            // A manifest with the same version as the one taken is not new. With none taken yet,
            // any manifest whose version is not null counts as new.
            return manifest != null && manifest.Version != GetDataManifest(mapDataManifestType)?.Version;
        }

        public bool HandleDataManifestResponse(string result, DataManifestType manifestType)
        {
            var manifest = DataManifest.Parse(result);
            if (manifest == null)
            {
                Logger.Log($"Refused a {manifestType} that is not a manifest.");
                return false;
            }
            // The bundle is rebuilt before saving. Save skips the write when the stored version is
            // the same.
            Build(manifest, manifestType);
            Save(manifest, manifestType);
            return true;
        }

        public void SaveMapDataManifest(DataManifest dataManifest) => Save(dataManifest, DataManifestType.MapDataManifestType);

        void Save(DataManifest manifest, DataManifestType type)
        {
            var stored = _dataUpdateEventPersistence?.GetDataManifest(type);
            // Because an equal version is not written again, Received keeps the time the version
            // was first stored.
            if (_dataUpdateEventPersistence == null || stored?.Version == manifest.Version) return;
            _dataUpdateEventPersistence.Save(new DataManifestRecord { Version = manifest.Version, Json = manifest.ToJson(), Received = DateTime.UtcNow }, type);
        }

        /// <summary>Makes the bundle's entries: one per file, shared by its groups; one per group and region.</summary>
        void Build(DataManifest manifest, DataManifestType type)
        {
            var bundle = _bundles[type];
            // The old group entries are cleaned up before they are dropped. Every file and group
            // entry is then made anew, with statuses read from the disk.
            foreach (var group in bundle.Groups) group.Cleanup();
            bundle.Groups.Clear();
            bundle.Files.Clear();
            bundle.RegionList.Clear();
            bundle.Manifest = manifest;
            foreach (var file in manifest.Files)
            {
                // A file with no Url is fetched by its Filename relative to the data server. An
                // absolute Url ignores the server address.
                var source = new Uri(_dataServer(), file.Url ?? file.Filename);
                bundle.Files[file.Key] = new DataFileEntry(file, source, _dataFolder, _downloadFolder, _downloadManager);
            }
            foreach (var group in manifest.Groups)
            {
                var entry = new DataGroupEntry(group, _invoker, _groupStatusPersistence, this);
                // Group keys that name no file of the manifest are skipped without a message.
                foreach (var key in group.Files.Where(bundle.Files.ContainsKey)) entry.Add(bundle.Files[key]);
                entry.DownloadCompleted += OnGroupDownloadCompleted;
                bundle.Groups.Add(entry);
            }
            foreach (var region in manifest.Regions)
                bundle.RegionList.Add(new RegionEntry(region, bundle.Groups.Where(g => region.Groups.Contains(g.Key))));
        }

        void OnGroupDownloadCompleted(DataGroupEntry dataGroupEntry)
        {
            // Only a successful group download is passed on to DataGroupDownloaded.
            if (dataGroupEntry.Status == DataDownloadStatus.DownloadSucceeded) DataGroupDownloaded?.Invoke(dataGroupEntry);
        }

        /// <summary>
        /// When there is no bundle or no manifest, cellular download is not allowed.
        /// </summary>
        public bool AllowCellularDownload(DataManifestBundle manifestBundle) => manifestBundle?.Manifest?.AllowCellularDownload ?? false;

        #endregion

        #region Downloads

        public bool Download(DataGroupEntry dataGroupEntry)
        {
            // The files are registered before the start. A file that is already registered is left
            // as it is.
            foreach (var file in dataGroupEntry.DataList) RegisterItem(file);
            return dataGroupEntry.Download();
        }

        /// <summary>Downloads every group of the bundle; the handler gets the errors per file once all are done.</summary>
        public void Download(DataManifestBundle bundle, Action<DataManifest, Dictionary<string, string>> handleAllDownloadsComplete)
        {
            // Declared first so the lambda can unsubscribe itself once everything is done.
            DataGroupDownloadCompletedEventHandler onDone = null;
            onDone = group =>
            {
                // This runs after each group finishes and goes on only when every group of the
                // bundle is in a final state.
                if (!bundle.Groups.All(g => g.AreAllDownloadsInFinalState())) return;
                foreach (var g in bundle.Groups) g.DownloadCompleted -= onDone;
                // Files that neither succeeded nor are installed are reported, each with its error
                // text or, when there is none, its status name.
                var errors = bundle.Files.Values.Where(f => f.Status != DataDownloadStatus.DownloadSucceeded && f.Status != DataDownloadStatus.Installed)
                                   .ToDictionary(f => f.DataFile.Filename, f => f.ErrorMessage ?? f.Status.ToString());
                handleAllDownloadsComplete(bundle.Manifest, errors);
            };
            // Subscribed before anything starts, so a group that finishes at once is still caught.
            foreach (var group in bundle.Groups) group.DownloadCompleted += onDone;
            var started = false;
            foreach (var group in bundle.Groups) started |= Download(group);
            // When nothing started, for example because everything is installed or already
            // running, the check runs at once with a null group. If groups are still running, it
            // waits for them.
            if (!started) onDone(null);
        }

        public bool Resume(DataGroupEntry dataGroupEntry)
        {
            foreach (var file in dataGroupEntry.DataList) RegisterItem(file);
            return dataGroupEntry.Resume();
        }

        public void ResumeDownloadsInProgress(IDataGroupStatusPersistence persistence)
        {
            foreach (var group in _bundles.Values.SelectMany(b => b.Groups).ToList())
            {
                // Groups are found in the persistence by their label.
                if (!persistence.IsDataGroupDownloading(group.DataGroup.Label)) continue;
                // Partly downloaded files are marked Paused so the group's Resume picks them up.
                // If nothing resumes, a new download starts.
                foreach (var file in group.DataList.Where(f => f.IsPartiallyDownloaded())) file.Status = DataDownloadStatus.Paused;
                if (!Resume(group)) Download(group);
            }
        }

        public void Pause(DataGroupEntry dataGroupEntry) => dataGroupEntry.PauseExplicit();

        public void AutoPause(DataGroupEntry dataGroupEntry) => dataGroupEntry.Pause();

        public void Cancel(DataGroupEntry dataGroupEntry) => dataGroupEntry.Cancel();

        public void Cancel(DataManifestBundle bundle)
        {
            foreach (var group in bundle.Groups) group.Cancel();
        }

        public bool RegisterItem(DataFileEntry dataFileEntry)
        {
            // HashSet.Add returns false when the key is already registered.
            lock (_downloading) return _downloading.Add(dataFileEntry.Key);
        }

        public void UnregisterItemDownloading(DataFileEntry dataFileEntry)
        {
            lock (_downloading) _downloading.Remove(dataFileEntry.Key);
        }

        public bool IsItemRegistered(DataFileEntry dataFileEntry)
        {
            lock (_downloading) return _downloading.Contains(dataFileEntry.Key);
        }

        IEnumerable<DataGroupEntry> OtherGroupsHolding(DataFileEntry dataFileEntry, DataGroupEntry dataGroupEntry) =>
            _bundles.Values.SelectMany(b => b.Groups).Where(g => g != dataGroupEntry && g.DataList.Contains(dataFileEntry));

        public bool IsBeingDownloadedByOtherGroup(DataFileEntry dataFileEntry, DataGroupEntry dataGroupEntry) =>
            IsItemRegistered(dataFileEntry) && OtherGroupsHolding(dataFileEntry, dataGroupEntry).Any(g => g.IsDownloading());

        public bool IsInstalledByOtherGroup(DataFileEntry dataFileEntry, DataGroupEntry dataGroupEntry) =>
            OtherGroupsHolding(dataFileEntry, dataGroupEntry).Any(g => g.Status == DataDownloadStatus.Installed);

        #endregion

        #region References between files and groups

        public void RegisterReference(string dataFileKey, string dataGroupKey)
        {
            lock (_references)
            {
                if (!_references.TryGetValue(dataFileKey, out var info))
                    _references[dataFileKey] = info = new DataRefInfo { Key = dataFileKey };
                var users = Users(info);
                // Registering the same group twice does nothing.
                if (users.Contains(dataGroupKey)) return;
                users.Add(dataGroupKey);
                // UsedBy stores the users as text joined by commas, so group keys must not contain
                // a comma.
                info.UsedBy = string.Join(",", users);
                info.CountUsed = users.Count;
            }
        }

        public void DeregisterReference(string dataFileKey, string dataGroupKey)
        {
            lock (_references)
            {
                // A file key that was never registered is ignored.
                if (!_references.TryGetValue(dataFileKey, out var info)) return;
                var users = Users(info);
                users.Remove(dataGroupKey);
                info.UsedBy = string.Join(",", users);
                info.CountUsed = users.Count;
                // The entry is dropped when no group uses the file, so both IsUsed checks give
                // false for it.
                if (users.Count == 0) _references.Remove(dataFileKey);
            }
        }

        public bool IsUsedByGroup(string dataFileKey, string dataGroupKey)
        {
            lock (_references) return _references.TryGetValue(dataFileKey, out var info) && Users(info).Contains(dataGroupKey);
        }

        public bool IsUsedByOtherGroup(string dataFileKey, string dataGroupKey)
        {
            lock (_references) return _references.TryGetValue(dataFileKey, out var info) && Users(info).Any(g => g != dataGroupKey);
        }

        static List<string> Users(DataRefInfo info) =>
            info.UsedBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();

        #endregion

        #region Installed data

        public bool HasMapDataInstalled => IsAnyMapDataInstalled();

        /// <summary>A map file (a .gbfs that is not road edits) lies in the data folder.</summary>
        public bool IsAnyMapDataInstalled() =>
            Directory.Exists(_dataFolder) && Directory.GetFiles(_dataFolder).Any(f => GeoBaseFileInfo.IsGbfsFile(f) && !GeoBaseFileInfo.IsRoadEditsFile(f));

        public bool HasMapDataReadyToBeInstalled() => _bundles.Keys.Any(HasMapDataReadyToBeInstalled);

        public bool HasMapDataReadyToBeInstalled(DataManifestType mapDataManifestType) =>
            GetBundleForType(mapDataManifestType)?.Groups.Any(g => g.IsReadyToBeInstalled()) ?? false;

        public void InstallData()
        {
            foreach (var type in _bundles.Keys) InstallData(type);
        }

        public void InstallData(DataManifestType mapDataManifestType)
        {
            // The list is fixed before installing, because Install changes the state that
            // IsReadyToBeInstalled reads.
            foreach (var group in GetBundleForType(mapDataManifestType).Groups.Where(g => g.IsReadyToBeInstalled()).ToList()) InstallData(group);
        }

        public void InstallData(DataGroupEntry dataGroupEntry)
        {
            dataGroupEntry.Install();
            // Only installed .gbfs files go into the repository.
            foreach (var file in dataGroupEntry.DataList.Where(f => f.Status == DataDownloadStatus.Installed && f.IsGBFS()))
                AddDataToRepository(file.InstalledPath);
        }

        public void DeleteCurrentVersion(DataGroupEntry dataGroupEntry)
        {
            foreach (var file in dataGroupEntry.DataList) RemoveRepository(file.InstalledPath);
            dataGroupEntry.DeleteCurrentVersion();
        }

        public DataPkg FindMapData(string PkgId)
        {
            if (!Directory.Exists(_dataFolder)) return null;
            // The first match in directory order is taken, so when several versions of the package
            // lie there, this picks one of them.
            var file = Directory.GetFiles(_dataFolder).Select(Path.GetFileName)
                                .FirstOrDefault(f => GeoBaseFileInfo.IsGbfsFile(f) && GeoBaseFileInfo.GetPkgId(f) == PkgId);
            return file == null ? null : new DataPkg { PkgId = PkgId, Filename = file, Version = GeoBaseFileInfo.GetMapDataVersion(file) };
        }

        public List<DataFileDownloadStatus> GetGeoBaseFileList() =>
            GetBundleForType(DataManifestType.MapDataManifestType).Files.Values.Where(f => f.IsGBFS())
                .Select(f => new DataFileDownloadStatus { Filename = f.DataFile.Filename, Status = f.Status }).ToList();

        /// <summary>Moves the .gbfs files that no manifest names out of the data folder, into the trash.</summary>
        public void DeleteUnknownGBFS()
        {
            if (!Directory.Exists(_dataFolder)) return;
            // Files are known by name, across both bundles.
            var known = new HashSet<string>(_bundles.Values.SelectMany(b => b.Files.Values).Select(f => f.DataFile.Filename));
            foreach (var file in Directory.GetFiles(_dataFolder).Where(GeoBaseFileInfo.IsGbfsFile))
            {
                if (known.Contains(Path.GetFileName(file))) continue;
                Directory.CreateDirectory(_trashFolder);
                // Removed from the repository by full path, the same form InitializeDataRepository
                // added it under.
                RemoveRepository(file);
                // A file with the same name already in the trash is replaced.
                File.Move(file, Path.Combine(_trashFolder, Path.GetFileName(file)), true);
            }
        }

        public void EmptyTrash() => DeleteFolderInBackground(_trashFolder);

        public void DeleteFolderInBackground(string folderName)
        {
            // The delete runs in the background. A failure is logged as a warning and never
            // reaches the caller.
            Task.Run(() =>
            {
                if (Directory.Exists(folderName)) Directory.Delete(folderName, true);
            }).ContinueWith(t => Logger.LogException(t.Exception, LogSeverity.Warning, "Deleting " + folderName), TaskContinuationOptions.OnlyOnFaulted);
        }

        #endregion

        /// <summary>
        /// Copies the map files lying on the memory card into the data folder, one by one, then
        /// reports each file's error (empty: none).
        /// </summary>
        public void StartSDCardDownload()
        {
            // Runs on a worker thread, and both events are raised on that thread.
            Task.Run(() =>
            {
                // A missing card folder gives zero files, and the completion is still reported
                // with no errors.
                var files = Directory.Exists(_sdCardFolder) ? Directory.GetFiles(_sdCardFolder).Where(GeoBaseFileInfo.IsGbfsFile).ToList() : new List<string>();
                var operation = new SDCardCopyOperation { TotalFiles = files.Count };
                var errors = new Dictionary<string, string>();
                Directory.CreateDirectory(_dataFolder);
                foreach (var file in files)
                {
                    var name = Path.GetFileName(file);
                    try
                    {
                        // A file with the same name in the data folder is overwritten.
                        File.Copy(file, Path.Combine(_dataFolder, name), true);
                        AddDataToRepository(Path.Combine(_dataFolder, name));
                        errors[name] = string.Empty;
                    }
                    catch (Exception e)
                    {
                        errors[name] = e.Message;
                    }
                    operation.DownloadedFiles++;
                    SingleFileDownloadComplete?.Invoke(this, new SingleFileDownloadCompleteEventArgs(operation));
                }
                // Cleared even when some copies failed.
                HasPendingSDCardData = false;
                SDCardDataDownloadComplete?.Invoke(this, new BundleDownloadCompleteEventArgs(errors));
            });
        }
    }
}
