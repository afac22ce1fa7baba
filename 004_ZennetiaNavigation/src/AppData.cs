using System;
using System.IO;
using System.Threading;
using TinyIoC;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.DataDownloader;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.SQLitePersistence;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;
using Zennetia.Navigation.Stats.DataUsage;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The app's map data, logs, data usage and integrated apps: the services are made with the
    /// others (RegisterPages), the stored map data state is taken up once the database is
    /// migrated (when the main page opens).
    /// </summary>
    public partial class App
    {
        DataManager _dataManager;
        DataStatusPersistence _dataStatusPersistence;
        RoadEditsStalenessMonitor _roadEditsStalenessMonitor;
        Timer _roadEditsPoll;

        void RegisterAppData()
        {
            var container = TinyIoCContainer.Current;
            var storage = _platform.ResourcePath();
            var databasePath = Path.Combine(storage, DatabaseMigrator.DatabaseFileName);

            if (!DatabaseMigrator.Steps.Contains(DataStatusPersistence.CreateTablesStep)) DatabaseMigrator.Steps.Add(DataStatusPersistence.CreateTablesStep);
            _dataStatusPersistence = new DataStatusPersistence(() => new SQLiteLowLevelDatabase(databasePath));
            _dataManager = new DataManager(storage, _platform.GetExternalSdCopyDataPath(),
                                           () => new Uri(_preferences.Get<string>(Preferences.DataManifestServer).TrimEnd('/') + "/"),
                                           _mainThreadInvoker, new DownloadManager(), _dataStatusPersistence);
            container.Register<IDataManager>(_dataManager);
            // A downloaded group is installed straight away.
            _dataManager.DataGroupDownloaded += group => _mainThreadInvoker.Run(() => _dataManager.InstallData(group));
            PageBuilders[MapDataPageKey] = () => new MapDataListPage(
                new RegionListViewModel(_mainThreadInvoker, _dataManager, config => new UserDialog(config).Show(), _platform, _eventBus),
                _dataManager, _mainThreadInvoker, _platform, MapDataManifestUrl(),
                _preferences.IsFleetLevelDataManifestEnabled ? _preferences.CustomerId : string.Empty);
            // The menu and the missing-data prompt open it as "phrase/map_data" while no regions are known.
            PageBuilders["phrase/map_data"] = PageBuilders[MapDataPageKey];

            container.Register(new AppRequestManager());
            _eventBus.Register(new SimpleFileDownloader(_eventBus));

            var logCache = new LogFileCache(Logger.LogFilePath, () => _preferences.Get<bool>(Preferences.AlwaysLogToFile));
            container.Register<ILoggingCache>(logCache);
            container.Register<ILogCenter>(new LogCenter());

            // On the device, its network statistics report the data used.
            if (Android.App.Application.Context != null) container.Register<IDataUsageReporter>(new AndroidDataUsageReporter());
            Func<IDataUsageReporter> reporter = () => container.TryResolve(out IDataUsageReporter r) ? r : null;
            var tripMonitor = new DataUsageMonitor(reporter, () => null);
            var scheduledMonitor = new DataUsageMonitor(reporter, () => TimeSpan.FromMinutes(_preferences.ScheduledDataUsageReportIntervalMins));
            container.Register<IDataUsageMonitor>(tripMonitor, "tripDataUsageMonitor");
            container.Register<IDataUsageMonitor>(scheduledMonitor, "scheduledDataUsageMonitor");
            if (_preferences.IsTripDataUsageReportEnabled) tripMonitor.Start();
            if (_preferences.IsScheduledDataUsageReportEnabled) scheduledMonitor.Start();

            StartHos();
        }

        /// <summary>The map data manifest's address: the one set, or the data server's manifest path.</summary>
        string MapDataManifestUrl()
        {
            var url = _preferences.Get<string>(Preferences.DataManifestUrl);
            return !string.IsNullOrWhiteSpace(url) ? url
                : _preferences.Get<string>(Preferences.DataManifestServer).TrimEnd('/') + "/" + _preferences.Get<string>(Preferences.AwsDataManifestPath);
        }

        /// <summary>
        /// Takes up the stored manifests, goes on with the downloads that ran, and starts taking
        /// the road edits (and watching that they stay fresh).
        /// </summary>
        void InitMapData()
        {
            _dataManager.Init(_dataStatusPersistence);
            _dataManager.InitializeDataRepository();
            _dataManager.ResumeDownloadsInProgress(_dataStatusPersistence);
            if (_roadEditsPoll != null) return;
            // No map data for the position: the driver is offered the map data page.
            new MissingMapDataChecker(_dataManager, _translator, _navigationManager, _mainThreadInvoker,
                TinyIoCContainer.Current.Resolve<Guidance.IReverseGeoCoder>(), _eventBus).CheckForMissingMapData(LanguageExt.Option<Guidance.NavSite>.None);
            _roadEditsStalenessMonitor = new RoadEditsStalenessMonitor(_eventBus, _dataManager);
            _roadEditsStalenessMonitor.Start();
            var interval = TimeSpan.FromSeconds(_preferences.Get<int>(Preferences.RoadEditManifestPollIntervalSeconds));
            _roadEditsPoll = new Timer(_ => FetchRoadEdits(), null, TimeSpan.Zero, interval);
        }

        /// <summary>Takes a new road edits manifest and downloads its files; each group is installed when it is in.</summary>
        void FetchRoadEdits()
        {
            var downloader = new DataManifestDownloader();
            downloader.OnDataManifestDownloadCompleted += response => _mainThreadInvoker.Run(() =>
            {
                if (response.Cancelled || response.Error != null) return;
                if (!_dataManager.IsValidAndNew(response.Result, DataManifestType.RoadEditsManifestType)
                    || !_dataManager.HandleDataManifestResponse(response.Result, DataManifestType.RoadEditsManifestType)) return;
                _dataManager.Download(_dataManager.GetBundleForType(DataManifestType.RoadEditsManifestType), (manifest, errors) =>
                {
                    foreach (var error in errors) Logger.Log($"Road edits {manifest.Version}: {error.Key}: {error.Value}");
                });
            });
            downloader.Download(_preferences.Get<string>(Preferences.DataManifestServer).TrimEnd('/') + "/" + _preferences.Get<string>(Preferences.RoadEditManifestPath), false);
        }
    }
}
