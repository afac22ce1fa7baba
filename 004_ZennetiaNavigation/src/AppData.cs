using System;
using System.IO;
using TinyIoC;
using Zennetia.Navigation.AppRequests;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.SQLitePersistence;
using Zennetia.Navigation.SQLitePersistence.Migration;
using Zennetia.Navigation.SQLitePersistence.Migration.DataAccess;
using Zennetia.Navigation.Stats.DataUsage;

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

            container.Register(new AppRequestManager());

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

        /// <summary>Takes up the stored manifests and goes on with the downloads that ran.</summary>
        void InitMapData()
        {
            _dataManager.Init(_dataStatusPersistence);
            _dataManager.InitializeDataRepository();
            _dataManager.ResumeDownloadsInProgress(_dataStatusPersistence);
        }
    }
}
