using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using TinyIoC;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Stats.DataUsage;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation.Data
{
    [Collection("NavigationApp")]
    public class AppIntegrationTests
    {
        /// <summary>
        /// AppStartTests starts the same way. This copy is shared with HosTests.
        /// </summary>
        internal static Host StartLoggedIn()
        {
            var storage = Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            return Host.Start(storage, LatLon.Empty);
        }

        [Fact]
        public void MenuOffersTheIntegratedAppTheDeviceHas_AndBringsItUpThroughTheIntent()
        {
            var host = StartLoggedIn();
            // The menu offers the named app only once its package is installed.
            host.StartedBy("WorkPlan:com.example.workplan");
            host.Execute("menu");
            Assert.DoesNotContain("[WorkPlan]", host.Screen());

            host.Platform.InstalledApps.Add("com.example.workplan");
            // Hiding the drawer and opening the menu again rebuilds it, so the newly installed app
            // appears.
            host.MainThread.Invoke(App.HideDrawer);
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(50));
            host.Execute("menu");
            Assert.Contains("[WorkPlan]", host.Screen());
            Assert.Null(host.Execute("tap WorkPlan"));
            // Tapping launches the app by its package name.
            Assert.Equal(new[] { "com.example.workplan" }, host.Platform.Launched);
        }

        [Fact]
        public void DataUsedDuringATripIsCountedAndLogged()
        {
            var host = StartLoggedIn();
            // The trip monitor is the container's registration named "tripDataUsageMonitor".
            var trip = TinyIoCContainer.Current.Resolve<IDataUsageMonitor>("tripDataUsageMonitor");
            trip.Start();
            using (var server = new FileServer())
            {
                // 300,000 bytes are downloaded, and counted traffic also includes headers, so the
                // check is at least this many.
                server.Files["big.bin"] = new byte[300_000];
                using (var client = new HttpClient()) Assert.Equal(300_000, client.GetByteArrayAsync(server.Url + "big.bin").Result.Length);
            }
            trip.Stop();
            var log = File.ReadAllText(Path.Combine(host.Platform.ResourcePath(), "navigation.log"));
            // The RxBytes line directly follows the "Data usage captured for route" line in the
            // log.
            var received = long.Parse(Regex.Match(log, @"Data usage captured for route .*\n RxBytes: (\d+)").Groups[1].Value);
            Assert.True(received >= 300_000, $"{received} bytes counted");
        }
    }
}
