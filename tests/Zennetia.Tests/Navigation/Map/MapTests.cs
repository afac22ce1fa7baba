using System.Linq;
using TinyIoC;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.Traffic;
using Zennetia.Navigation;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Routing;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Views;
using Zennetia.NavigationHost;
using static LanguageExt.Prelude;
using TrafficSpeeds = Zennetia.GeoBase.Traffic.Traffic;

namespace Zennetia.Tests.Navigation.BackOffice
{
    /// <summary>Places, traffic and the map view, signed in at the fleet server stand-in.</summary>
    public partial class BackOfficeTests
    {
        static readonly LatLon Testville = new LatLon(40.0, -105.0);

        [Fact]
        public void ADestinationBecomesARecentPlace_AFavouriteAfterARestart_ThenIsRemoved()
        {
            var host = SignedIn();
            // The destination is queued only so that it becomes a recent place.
            host.MainThread.Invoke(() => App.NavigationManager.QueueSetDestination(Some<INavSite>(new NavSite(Testville, "North Depot")), None));
            Open(host, "phrase/recent_places");
            Assert.Contains("North Depot", host.Screen());
            Assert.Null(host.Execute("tap Add to favourites"));

            // A restart: the favourite must have been stored, not only held in memory.
            host = StartApp();
            Open(host, "/pages/frameheader/favorites");
            Assert.Contains("North Depot", host.Screen());
            // Removing the favourite leaves the recent place in place.
            Assert.Null(host.Execute("tap Remove"));
            Assert.Contains("No favourites yet.", host.Screen());
            Open(host, "phrase/recent_places");
            Assert.Contains("North Depot", host.Screen());
        }

        [Fact]
        public void LiveTrafficComesFromTheFeedTheBackOfficeNames_AndTheSmartTrafficManagerShowsItOnTheMap()
        {
            var host = SignedIn();
            var preferences = new MainPreferenceService();
            // The traffic address comes from the server after sign-in, so it is awaited.
            WaitFor(host, () => preferences.LiveTrafficUrl.StartsWith(_server.Url), "the traffic address");
            host.Platform.Location = Testville;
            var live = new LiveTrafficProvider(new Zennetia.Navigation.HereApi.HereApi(preferences), new LiveTrafficSourceFactory(), host.Platform);
            var sources = live.GetTrafficSources().Result;
            host.Platform.Location = LatLon.Empty; // the app's night mode follows it, after this test too
            // GeoBase's licence refuses the traffic, so the route does without; behind the check its speeds reach the links.
            Assert.True(new TrafficFactory().GetTraffic(new AggregateTrafficProvider(live, null), new RoutingStrategyInfo(false, true), System.DateTime.UtcNow).IsNone);
            using (var repo = new SimpleRepository(System.IO.Path.Combine(DataFolder(), "..", "..", "..", "tests", "data", "streets")))
            using (new WithRepository(repo))
            {
                var traffic = new TrafficSpeeds { native = TrafficInterop.TrafficCreateUnmanaged() };
                TrafficInterop.TrafficRegisterSource(traffic.native, ((INativeTrafficSource)sources.Single()).UnmanagedSource);
                // Link 111's speed at that time must equal 18 mph to six decimal places.
                Assert.Equal(18, traffic.GetSpeed(111, TrafficDirectionType.ToRef, new System.DateTime(2024, 5, 1, 10, 5, 0, System.DateTimeKind.Utc), SpeedUnit.MilesPerHour), 6);
                traffic.Dispose();
            }

            // On a route, the smart traffic manager switches the map's traffic layer on: the style asks for the server's supplement
            // (of the night style when Testville's night came on above).
            var map = ScreenPrinter.Views(host.VisiblePage).OfType<MapboxMap>().Single();
            host.MainThread.Invoke(() => TinyIoCContainer.Current.Resolve<ITrafficManager>().OnRouteGenerated("Main St", "Oak St", 900, System.TimeSpan.FromMinutes(2), 3));
            // The style's traffic supplement follows the map's current day or night mode.
            WaitFor(host, () => map.StyleUrl.Contains("traffic=traffic-" + (map.IsNightMode ? "night" : "day")), "the traffic layer");
        }

        [Fact]
        public void TheMapFollowsTheVehicle_TakesItsStyleAndTilesFromTheGeoStreamTheBackOfficeNames_IntoItsTileCache_AtNightTheNightStyle()
        {
            var host = SignedIn();
            var map = ScreenPrinter.Views(host.VisiblePage).OfType<MapboxMap>().Single();
            // Null when the map has no world yet.
            var renderer = (HostMapRenderer)map.World.MatchUnsafe(w => w, () => null);
            // The vehicle stands at Testville (the location of route planning): no route, no pan.
            host.MainThread.Invoke(() => TinyIoCContainer.Current.Resolve<ILocationService>().SetupSimulatedLocation("40.0, -105.0"));
            WaitFor(host, () => renderer.TileTemplates.Count > 0 && renderer.GetCenter().IsValid, "the style and the camera");
            var cache = TinyIoCContainer.Current.Resolve<IMapResourceCache>();
            var zoom = (int)System.Math.Round(renderer.ZoomLevel);
            var n = System.Math.Pow(2, zoom);
            var x = (int)((Testville.Lon + 180) / 360 * n);
            // Web Mercator tile indexes: at zoom 15, n = 32768, x = 75/360 × 32768 = 6826 and y =
            // 12405.
            var y = (int)((1 - System.Math.Log(System.Math.Tan(Testville.Lat * System.Math.PI / 180) + 1 / System.Math.Cos(Testville.Lat * System.Math.PI / 180)) / System.Math.PI) / 2 * n);
            WaitFor(host, () => cache.IsMapTileCached($"geostream://tile.aspx?a=t&t=xyz/{zoom}/{x}/{y}.mvt"), "the tile under the vehicle");
            // A tile five columns east stays uncached, so the cache holds what the view asked for,
            // not the whole area.
            Assert.False(cache.IsMapTileCached($"geostream://tile.aspx?a=t&t=xyz/{zoom}/{x + 5}/{y}.mvt"));
            Assert.True(cache.GetDataSize() > 0);

            // Night mode comes on: the map asks for the night style, and back.
            var preferences = new MainPreferenceService();
            host.MainThread.Invoke(() => preferences.NightMode = NightMode.Night);
            // The night style must also be in the cache, not only named.
            WaitFor(host, () => map.StyleUrl.Contains("styles/navigation-night.json") && cache.IsMapResourceCached(map.StyleUrl), "the night style");
            host.MainThread.Invoke(() => preferences.NightMode = NightMode.Day);
            WaitFor(host, () => map.StyleUrl.Contains("styles/navigation.json"), "the day style");
        }
    }
}
