/*
 * Central contract for map data. It handles manifests per DataManifestType, downloads of groups
 * and bundles with pause, resume and cancel, and installation. It also covers SD card data and
 * reference tracking between data file keys and data group keys. Init receives the manifest
 * persistence, and NetworkStatusMonitor is a settable dependency. Completion is reported through
 * three events for a group, an SD card bundle and a single file.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.Navigation.Data
{
    public interface IDataManager
    {
        event Action<DataGroupEntry> DataGroupDownloaded;
        event EventHandler<BundleDownloadCompleteEventArgs> SDCardDataDownloadComplete;

		event EventHandler<SingleFileDownloadCompleteEventArgs> SingleFileDownloadComplete;

		/// <summary>
		/// Cellular permission is asked per bundle here, while IDataFileEntry carries its own
		/// AllowCellularDownload flag.
		/// </summary>
		bool AllowCellularDownload(DataManifestBundle manifestBundle);
        void AutoPause(DataGroupEntry dataGroupEntry);
        void Cancel(DataGroupEntry dataGroupEntry);
        void Cancel(DataManifestBundle bundle);
        void DeleteCurrentVersion(DataGroupEntry dataGroupEntry);
        void DeleteFolderInBackground(String folderName);
        void DeleteUnknownGBFS();
        /// <summary>
        /// RegisterReference and DeregisterReference link a file key to a group key; IsUsedByGroup
        /// and IsUsedByOtherGroup take the same key pair.
        /// </summary>
        void DeregisterReference(String dataFileKey, String dataGroupKey);
        /// <summary>
        /// The group overload returns a bool, while the bundle overload reports through a callback
        /// given the manifest and a string dictionary.
        /// </summary>
        bool Download(DataGroupEntry dataGroupEntry);
        void Download(DataManifestBundle bundle, Action<DataManifest, Dictionary<string, string>> handleAllDownloadsComplete);
        void EmptyTrash();
        DataPkg FindMapData(String PkgId);
        DataManifestBundle GetBundleForType(DataManifestType manifestType);
        DataManifest GetDataManifest(DataManifestType dataManifestType);
        DataManifestType GetDataManifestType(DataGroupEntry dataGroupEntry);
        List<DataFileDownloadStatus> GetGeoBaseFileList();
        IEnumerable<string> GetRootDataDirectories();
        bool HandleDataManifestResponse(String result, DataManifestType manifestType);
        bool HasMapDataInstalled { get; }
        bool HasMapDataReadyToBeInstalled();
        bool HasMapDataReadyToBeInstalled(DataManifestType mapDataManifestType);
        bool HasPendingSDCardData { get; set; }
        void Init(IDataUpdateEventPersistence dataUpdateEventPersistence);
        void InitializeDataRepository();
        /// <summary>
        /// Three InstallData overloads: no argument, by manifest type, or for one group.
        /// </summary>
        void InstallData();
        void InstallData(DataManifestType mapDataManifestType);
        void InstallData(DataGroupEntry dataGroupEntry);
        bool IsAnyMapDataInstalled();
        bool IsBeingDownloadedByOtherGroup(DataFileEntry dataFileEntry, DataGroupEntry dataGroupEntry);
        bool IsInstalledByOtherGroup(DataFileEntry dataFileEntry, DataGroupEntry dataGroupEntry);
        bool IsItemRegistered(DataFileEntry dataFileEntry);
        bool IsUsedByGroup(String dataFileKey, String dataGroupKey);
        bool IsUsedByOtherGroup(String dataFileKey, String dataGroupKey);
        /// <summary>
        /// IsValidAndNew and HandleDataManifestResponse both take the raw manifest string together
        /// with its type.
        /// </summary>
        bool IsValidAndNew(String result, DataManifestType mapDataManifestType);
        INetworkStatusMonitor NetworkStatusMonitor { get; set; }
        void Pause(DataGroupEntry dataGroupEntry);
        bool RegisterItem(DataFileEntry dataFileEntry);
        void RegisterReference(String dataFileKey, String dataGroupKey);
        void RemoveRepository(String filename);
        bool Resume(DataGroupEntry dataGroupEntry);
        /// <summary>
        /// Takes the group status store declared by IDataGroupStatusPersistence.
        /// </summary>
        void ResumeDownloadsInProgress(IDataGroupStatusPersistence persistence);
        void SaveMapDataManifest(DataManifest dataManifest);
        void StartSDCardDownload();
        void UnregisterItemDownloading(DataFileEntry dataFileEntry);
        IEnumerable<string> ValidDataDirectories { get; }
        void AddDataToRepository(string filename);
    }
}
