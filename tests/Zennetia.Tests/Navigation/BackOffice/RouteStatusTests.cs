using System;
using System.Reactive.Subjects;
using LanguageExt;
using TinyIoC;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation.Abstractions;
using Zennetia.Navigation.NavMon;
using Zennetia.Navigation.NavMon.CommsRequests;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Zennetia.NavigationHost;
using static LanguageExt.Prelude;

namespace Zennetia.Tests.Navigation.BackOffice
{
    public partial class BackOfficeTests
    {
        /// <summary>The remaining route as the guidance would tell it: 8 km, 12 minutes.</summary>
        class RemainingRoute : IEtaMonitorDataSource
        {
            /// <summary>
            /// Distance is given in radians, converted from 8000 m. The report turns it back into
            /// meters, so 7999 to 8001 is accepted.
            /// </summary>
            public Option<EtaMonitorData> GetEtaMonitorData() =>
                Some(new EtaMonitorData(TimeSpan.FromMinutes(12), MathUtil.ConvertUnits(8000, DistanceUnit.METERS, DistanceUnit.RADIANS)));
        }

        /// <summary>Two positions on the route, published when monitoring starts.</summary>
        class DrivenPositions : ILocationMonitor
        {
            readonly Subject<RouteStatusPositionsData> _batches = new Subject<RouteStatusPositionsData>();

            public IDisposable Subscribe(IObserver<RouteStatusPositionsData> observer) => _batches.Subscribe(observer);

            /// <summary>
            /// Subject does not replay, so the monitor must subscribe before calling Start or it
            /// misses this one batch.
            /// </summary>
            public void Start(string jobId) => _batches.OnNext(new RouteStatusPositionsData
            {
                JobId = jobId,
                ReportTimeUtc = DateTime.UtcNow,
                EncodedPositions = new RoutePositionEncoder().EncodePoints(new[] { new LatLon(-43.531, 172.636), new LatLon(-43.532, 172.637) }),
                Headings = new uint[] { 90, 92 },
                SpeedsKmh = new uint[] { 48, 50 },
                OnRoute = new[] { true, true },
                OnRoad = new[] { true, true },
            });

            /// <summary>
            /// Stop has nothing to end: the only batch goes out in Start.
            /// </summary>
            public void Stop()
            {
            }
        }

        RouteStatusMonitor ReportingMonitor(Host host)
        {
            var preferences = new MainPreferenceService();
            var eta = new EtaMonitor(new RemainingRoute(), new TimeService(), preferences, new WorkerThreadTimer(), host.Platform);
            return new RouteStatusMonitor(TinyIoCContainer.Current.Resolve<INavMonClient>(), eta, new DrivenPositions(), preferences, new TimeService());
        }

        [Fact]
        public void EtaAndPositionsReachNavMonDuringARoute()
        {
            var host = SignedIn();
            var preferences = new MainPreferenceService();
            // The fetched settings set the interval to 20. Waiting for them keeps the fetch from
            // overwriting the 1 set below.
            WaitFor(host, () => preferences.RouteStatusEtaUpdateInterval == 20, "the driver's settings");
            preferences.EnableRouteStatusReporting = true;
            // An interval of 1 brings a second ETA update well within the wait.
            preferences.RouteStatusEtaUpdateInterval = 1;
            var monitor = ReportingMonitor(host);
            monitor.Start("JOB-7");
            WaitFor(host, () => _server.Positions("JOB-7").Count == 1 && _server.LastEta("JOB-7") != null, "the route status at NavMon");
            var firstUpdate = (DateTime)_server.LastEta("JOB-7")["updateTime"];
            // A later updateTime shows the ETA is reported again, not only once.
            WaitFor(host, () => (DateTime)_server.LastEta("JOB-7")["updateTime"] > firstUpdate, "the next ETA update");
            monitor.Stop();

            var eta = _server.LastEta("JOB-7");
            Assert.InRange((double)eta["remainingDistanceMeters"], 7999, 8001);
            // 12 minutes is 720 s, so eta is updateTime plus 12 minutes.
            Assert.Equal(720, (double)eta["remainingDurationSeconds"]);
            Assert.Equal(((DateTime)eta["updateTime"]).AddMinutes(12), (DateTime)eta["eta"]);
            // 1001 is the signed-in driver's id from the fetched settings.
            Assert.Equal("1001", (string)eta["driverId"]);
            Assert.Equal(new[] { 90, 92 }, _server.Positions("JOB-7")[0]["headings"].ToObject<int[]>());
        }

        [Fact]
        public void NothingIsReportedWhileReportingIsOff()
        {
            var host = SignedIn();
            // Reporting is off unless turned on, as in the test above.
            Assert.False(new MainPreferenceService().EnableRouteStatusReporting);
            ReportingMonitor(host).Start("JOB-8");
            // 500 ms of the loop give any report the chance to be sent.
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(500));
            Assert.Null(_server.LastEta("JOB-8"));
            Assert.Empty(_server.Positions("JOB-8"));
        }

        [Fact]
        public void EncodedPositionsKeepTheirDecimalPointsUnderACommaCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // de-DE writes decimals with a comma. The encoded positions must still use points.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var encoded = new RoutePositionEncoder().EncodePoints(new[] { new LatLon(-43.531, 172.636), new LatLon(-43.532, 172.637) });
                // The encoding is base64 of gzip text: "lat,lon;" pairs with six decimals.
                using var gzip = new System.IO.Compression.GZipStream(new System.IO.MemoryStream(Convert.FromBase64String(encoded)), System.IO.Compression.CompressionMode.Decompress);
                Assert.StartsWith("-43.531000,172.636000;", new System.IO.StreamReader(gzip).ReadToEnd());
            }
            finally
            {
                // CurrentCulture is set for the running thread, so it is restored for later tests.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
