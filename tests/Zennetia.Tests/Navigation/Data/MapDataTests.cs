using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Xunit;
using System.Threading.Tasks;
using LanguageExt;
using TinyIoC;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geocoding;
using Zennetia.Navigation;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.LocationSearch;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Zennetia.NavigationHost;
using Zennetia.Tests.Navigation.BackOffice;
using Zennetia.Tests.Navigation.Guidance;

namespace Zennetia.Tests.Navigation.Data
{
    /// <summary>The app's reverse geocoding begins behind GeoBase's licence check (which refuses in the app).</summary>
    class UncheckedReverseGeoCoder : Zennetia.Navigation.Guidance.IReverseGeoCoder
    {
        /// <summary>
        /// Only the single-location calls are served; the bulk and argument forms throw
        /// NotSupportedException, so a test path reaching them fails.
        /// </summary>
        public Address ReverseGeoCode(LatLon location) => GBMarshalHelper.ReverseGeocode(location);
        public GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args) => throw new NotSupportedException();

        /// <summary>The nearest road, as GeoBase's local geocoder finds it behind its check.</summary>
        public GeoCodeFull ReverseGeoCodeFull(LatLon location)
        {
            // The argument values are passed as given; the result keeps only the address,
            // intersection and location.
            var found = GBMarshalHelper.ReverseGeoCodeFull(new ReverseGeoCodeArgs
            {
                Location = location, Speed = -1, MaxDistance = 1, Global = true, Mode = ReverseGeoCodeMode.RealLinksOnly,
                FallbackMode = ReverseGeoCodeMode.AllLinks, CrossStreetDist = GeoCoder.CrossStreetDist, Heading = double.MaxValue, AlignSearchLimit = 30,
            }, GBMarshalHelper.ZLevelInfo.NoZLevel);
            // Null when no road is found, which callers here meet through ?. .
            return found == null ? null : new GeoCodeFull { Address = found.gcAddressPlain, Intersection = found.Intersection, Location = found.Location };
        }
        public Task<Option<Address[]>> BulkReverseGeoCodeAsync(LatLon[] locations) => throw new NotSupportedException();
        public Task<Option<GeoCodeFull[]>> BulkReverseGeoCodeFullAsync(ReverseGeoCodeArgs[] args) => throw new NotSupportedException();
    }

    [Collection("NavigationApp")]
    public class MapDataTests
    {
        /// <summary>
        /// The same seed gives the same bytes, so a test can build a file, and with another seed a
        /// hash that does not match it.
        /// </summary>
        internal static byte[] Bytes(int size, int seed)
        {
            var bytes = new byte[size];
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        /// <summary>
        /// Upper-case hex, the form Convert.ToHexString gives.
        /// </summary>
        static string Sha1(byte[] bytes) => Convert.ToHexString(SHA1.HashData(bytes));

        /// <summary>A manifest in the data server's form: one region per file, the file under navge-data/.</summary>
        internal static string Manifest(string version, params (string Region, string File, byte[] Bytes, string Sha1)[] files) => JsonConvert.SerializeObject(new
        {
            Version = version,
            Regions = files.Select(f => new { Name = f.Region, Groups = new[] { f.File } }),
            Groups = files.Select(f => new { Key = f.File, Label = f.Region, Files = new[] { f.File } }),
            Files = files.Select(f => new { Key = f.File, Filename = f.File, Description = f.Region + " streets", Url = "navge-data/" + f.File, Size = f.Bytes.Length, SHA1 = f.Sha1 }),
        });

        /// <summary>
        /// Pumps the main thread in 50 ms slices for up to 20 s; on failure the message is the
        /// screen text, showing where the app stood.
        /// </summary>
        static void WaitFor(Host host, Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < deadline) host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(50));
            Assert.True(condition(), host.Screen());
        }

        [Fact]
        public void MapDataPageListsTheRegions_ARegionIsDownloadedCheckedInstalledSearchedAndRoutedOver_ADamagedFileIsRefused()
        {
            using var server = new FileServer();
            // The region file the fleet server stand-in holds: Testville (tests/data/streets) as a GBFS.
            var streets = File.ReadAllBytes(Path.Combine(BackOfficeTests.DataFolder(), "mapdata", "navge-data", "test_streets_24Q1.gbfs"));
            // Australia is listed with the SHA1 of the seed-3 bytes but served the seed-2 bytes,
            // so its download must fail the check.
            var damaged = Bytes(50_000, 2);
            server.Files["navge-data/test_streets_24Q1.gbfs"] = streets;
            server.Files["navge-data/au_streets_24Q1.gbfs"] = damaged;
            server.Files["navge-manifests/QuailWorld"] = System.Text.Encoding.UTF8.GetBytes(Manifest("202401150000",
                ("Testville", "test_streets_24Q1.gbfs", streets, Sha1(streets)),
                ("Australia", "au_streets_24Q1.gbfs", damaged, Sha1(Bytes(50_000, 3)))));

            // A fresh folder for each test, so no map data or preferences carry over from another.
            var storage = Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            // Preferences are initialised on the folder before any Set, and all are set before the
            // host starts and reads them.
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            Preferences.Set(Keys.DataManifestServer, server.Url);
            // The start of the guidance traces, on Main St.
            var host = Host.Start(storage, new LatLon(40.0001, -104.9995));

            host.Execute("menu");
            host.Execute("tap Map data");
            // Waiting for the last region listed, then checking the first, shows the whole
            // manifest was read.
            WaitFor(host, () => host.Screen().Contains("Australia"));
            Assert.Contains("Testville", host.Screen());

            Assert.Null(host.Execute("tap Testville"));
            Assert.Contains("To download", host.Screen());
            Assert.Null(host.Execute("tap Download"));
            var installed = Path.Combine(storage, "mapdata", "test_streets_24Q1.gbfs");
            // Both the file and the page's status are awaited, as either can come first.
            WaitFor(host, () => File.Exists(installed) && host.Screen().Contains("On this device"));
            Assert.Equal(streets, File.ReadAllBytes(installed));

            // The region installed is the map data the app searches, and routes over (behind the routing licence check).
            var pine = TinyIoCContainer.Current.Resolve<ILocationSearcher>()
                .SearchAsync("250 Pine St", new LatLon(40.0001, -104.9995), new PoiType[0], TimeSpan.FromSeconds(10), 5).Result.First();
            // Four decimal places: the longitude must round to -104.9961.
            Assert.Equal(-104.9961, pine.Position.Lon, 4);
            // The route starts from the GPS fix, so it must be had first.
            WaitFor(host, () => App.NavigationManager.Gps.Position.HasFix);
            GuidanceTests.BehindTheRoutingCheck(() =>
            {
                host.MainThread.Invoke(() => App.NavigationManager.QueueSetDestination(Prelude.Optional<INavSite>(new NavSite(pine.Position, "Pine St")), Prelude.None));
                WaitFor(host, () => App.NavigationManager.State == NavigatorStateAutomata.State.OnCourse);
            });
            // Each direction set's roads are joined with commas; only the route's start is
            // checked.
            Assert.StartsWith("Main St,3rd Ave [CO-7],Pine St", App.NavigationManager.Route.Diections.Map(d => string.Join(",", d.Values.Select(s => s.Road))).IfNone(""));
            App.NavigationManager.QueueStop();
            // Cleared so the next app in the collection does not start from this position.
            host.Platform.Location = LatLon.Empty;
            Zennetia.GeoBase.Repositories.Repository.Default = null; // the next app starts from no map data

            host.Execute("back");
            host.Execute("tap Australia");
            host.Execute("tap Download");
            WaitFor(host, () => host.Screen().Contains("Refused: damaged file"));
            // The refused file is not left among the map data.
            Assert.False(File.Exists(Path.Combine(storage, "mapdata", "au_streets_24Q1.gbfs")));
        }
    
        [Fact]
        public void WithNoMapDataInstalled_ThePromptOffersTheMapDataPage()
        {
            var storage = Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            // A position away from Testville's streets, with no map data installed.
            var host = Host.Start(storage, new LatLon(51.48, 0));
            T Get<T>() where T : class => TinyIoCContainer.Current.Resolve<T>();
            WaitFor(host, () => App.NavigationManager.Gps.Position.HasFix);
            Zennetia.GeoBase.Repositories.Repository.Default = null; // as in a fresh process: no map data was ever opened
            // As the app starts it when the main page opens, with the reverse geocoding behind its licence check.
            host.MainThread.Invoke(() => new MissingMapDataChecker(Get<IDataManager>(), Get<ITranslator>(), App.NavigationManager, Get<IInvoker>(),
                new UncheckedReverseGeoCoder(), Get<IEventBus>()).CheckForMissingMapData(Option<NavSite>.None));
            // The checker's prompt appears as a dialog once its work on the main thread is done.
            WaitFor(host, () => host.Dialog != null);
            Assert.Contains("No map data is installed.", host.Screen());
            Assert.Null(host.Execute("tap Get map data"));
            WaitFor(host, () => host.VisiblePage is Zennetia.Navigation.Pages.MapDataListPage);
        }
    }
}
