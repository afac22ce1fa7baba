using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.DataDownloader;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Util;

namespace Zennetia.Tests.Navigation.Data
{
    public class RoadEditsTests
    {
        /// <summary>
        /// Runs each action at once on the caller's thread, so manifest handling is finished when
        /// HandleDataManifestResponse returns.
        /// </summary>
        class Immediate : IInvoker
        {
            public void Run(Action action, Zennetia.Navigation.Logging.LogSeverity severity, string diagnosticMessage) => action();
            public void RunSync(Action action, Zennetia.Navigation.Logging.LogSeverity severity, string diagnosticMessage) => action();
        }

        /// <summary>
        /// No data group is ever downloading, so the monitor sees the edits as missing rather than
        /// on the way.
        /// </summary>
        class NoGroupStatus : IDataGroupStatusPersistence
        {
            public void SetDataGroupIsDownloading(string id) { }
            public void SetDataGroupNotDownloading(string id) { }
            public bool IsDataGroupDownloading(string id) => false;
        }

        [Fact]
        public void StaleOrMissingRoadEditsAreNoticed_EachMissingVersionOnce()
        {
            var storage = Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));
            var dataManager = new DataManager(storage, storage, () => new Uri("http://127.0.0.1:9/"), new Immediate(), new DownloadManager(), new NoGroupStatus());
            var edits = MapDataTests.Bytes(100, 4);
            // The manifest is handed in directly rather than fetched; its "00" hash matches no
            // file.
            Assert.True(dataManager.HandleDataManifestResponse(MapDataTests.Manifest("202401150600",
                ("Edits", "202401150600000nz.gbfs", edits, "00")), DataManifestType.RoadEditsManifestType));

            var noticed = new List<string>();
            var now = new DateTime(2024, 1, 15, 9, 0, 0);
            // The clock and the exception sink are swapped in, so the test sets the time and
            // collects the messages instead of logging them.
            var monitor = new RoadEditsStalenessMonitor(new EventBus(), dataManager) { Clock = () => now, LogException = e => noticed.Add(e.Message) };

            // Three hours after the version came out, it is not installed yet.
            monitor.Handle(new CheckRoadEditsStaleness());
            Assert.Contains("has not been downloaded", Assert.Single(noticed));

            // A day on, the edits are stale; the missing version is not told again.
            now = now.AddDays(1);
            monitor.Handle(new CheckRoadEditsStaleness());
            // Two, not three: the stale notice came and the missing version was not told again.
            Assert.Equal(2, noticed.Count);
            Assert.StartsWith("Road edits manifest was detected to be stale", noticed[1]);
        }
    }
}
