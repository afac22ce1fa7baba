using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.Guidance;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Zennetia.NavigationHost;
using static Zennetia.Tests.Navigation.BackOffice.BackOfficeTests;

namespace Zennetia.Tests.Navigation.Search
{
    /// <summary>
    /// The destination search of the map page, in the app as the console host starts it: signed in
    /// at the fleet server stand-in, the vehicle in Testville, whose streets are the map data installed.
    /// </summary>
    [Collection("NavigationApp")]
    public class SearchTests : IDisposable
    {
        readonly FleetServer.FleetServer _server = new FleetServer.FleetServer(DataFolder(), FreePort());
        readonly string _storage = Path.Combine(Path.GetTempPath(), "nav-search-" + Guid.NewGuid().ToString("N"));
        readonly Host _host;

        public SearchTests()
        {
            _server.Start();
            var streets = Path.Combine(DataFolder(), "..", "..", "..", "tests", "data", "streets");
            var mapData = Directory.CreateDirectory(Path.Combine(_storage, "mapdata", "testville")).FullName;
            foreach (var file in Directory.GetFiles(streets)) File.Copy(file, Path.Combine(mapData, Path.GetFileName(file)));
            Zennetia.Navigation.Preferences.Initialize(_storage);
            Zennetia.Navigation.Preferences.Set(Keys.TdeServer, _server.Url);
            _host = Host.Start(_storage, new LatLon(40.0, -105.0));
            Assert.Null(_host.Execute("type Username=ann.driver"));
            Assert.Null(_host.Execute("type Password=truck123"));
            Assert.Null(_host.Execute("tap Log in"));
            WaitFor(_host, () => _host.App.MainPage is FlyoutPage, "the main page");
        }

        /// <summary>
        /// The app stays registered for preference changes after its test (Preferences' event is
        /// static), so its vehicle leaves Testville, not to judge night mode for later apps; the
        /// navigation to the place picked stops, and its map data is no longer GeoBase's default.
        /// </summary>
        public void Dispose()
        {
            _host.Platform.Location = LatLon.Empty;
            App.NavigationManager.QueueStop();
            Zennetia.GeoBase.Repositories.Repository.Default = null;
            _server.Dispose();
        }

        string Search(string text)
        {
            Assert.Null(_host.Execute("type Where to?=" + text));
            Assert.Null(_host.Execute("tap Search"));
            return Listed();
        }

        string MapDetail(string button)
        {
            Assert.Null(_host.Execute("tap " + BadgeButton.MapSetting.Text));
            Assert.Null(_host.Execute("tap " + button));
            return Listed();
        }

        /// <summary>The results once every source has answered.</summary>
        string Listed()
        {
            var search = ScreenPrinter.Views(_host.VisiblePage).Select(v => v.BindingContext).OfType<LocationSearchViewModel>().First();
            WaitFor(_host, () => search.Status == EnumSearchStaus.Completed, "the results");
            return _host.Screen();
        }

        void Pick(string name)
        {
            Assert.Null(_host.Execute("tap " + _host.Screen().Split('\n').Select(l => l.Trim()).First(l => l.StartsWith(name + " - "))));
            WaitFor(_host, () => App.NavigationManager.Destination.IsSome, "the destination");
            Assert.Equal(name, App.NavigationManager.Destination.Map(d => ((NavSite)d).SiteName).IfNone(""));
        }

        [Fact]
        public void AnAddressIsFoundInTheMapData_AndThePickedOneBecomesTheDestination()
        {
            var screen = Search("Main St");
            Assert.Contains("Main St - 730 ft\nTestville, CO 80301", screen);
            // GeoBase's local POI source stays behind its licence check; the app logs its refusal.
            Assert.Contains("Location search \"Main St\": LocalPOI: The GeoBase licence does not grant data queries.", File.ReadAllText(Path.Combine(_storage, "navigation.log")));
            Pick("Main St");
        }

        [Fact]
        public void ThePoisATruckLooksForAreListedNearestFirst()
        {
            var screen = MapDetail("POIs");
            Assert.Matches(@"Pine Fuel - [^\n]*\n210 Pine St[^\n]*\n(.*\n)*Testville Truck Stop - ", screen);
            Assert.DoesNotContain("Oak Street Depot", screen);
            Pick("Testville Truck Stop");
        }

        [Fact]
        public void ACustomerLocationIdFindsItsSiteAtTheBackOffice()
        {
            var screen = Search("CL-1001");
            Assert.Contains("Main St Warehouse - 1/4 mi\n240 Main St, Testville, CO 80301", screen);
            Pick("Main St Warehouse");
        }

        [Fact]
        public void TheFleetsMarkersAreListed()
        {
            var screen = MapDetail("Markers");
            Assert.Contains("Fleet Diesel - 1/4 mi\n300 Main St", screen);
            Assert.Contains("Fleet HQ - 1/4 mi\n1101 1st Ave", screen);
            Pick("Fleet HQ");
        }
    }
}
