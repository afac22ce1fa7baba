using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.Settings;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation.Data
{
    [Collection("NavigationApp")]
    public class HosTests
    {
        /// <summary>
        /// The HOS view shows two labels, a status line and a time.
        /// </summary>
        static string[] Shown() => ((StackLayout)((ContentView)App.HosView).Content).Children.OfType<Label>().Select(l => l.Text).ToArray();

        [Fact]
        public void HoursFromTheDevicesHosServiceShowOnTheMapPage()
        {
            var storage = Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            // The host reads hos.txt in the storage folder as the HOS service's data. "Driving"
            // shows as "On duty".
            File.WriteAllText(Path.Combine(storage, "hos.txt"), "status=Driving;timetoviolation=05:12;consecutivetimeoff=00:00");

            // apps.txt lists the installed packages. The HOS service counts only when its app is
            // there.
            File.WriteAllText(Path.Combine(storage, "apps.txt"), "com.allera.ignition");
            var host = Host.Start(storage, LatLon.Empty);
            Assert.Equal(new[] { "On duty, time to violation", "05:12" }, Shown());
            Assert.Contains("On duty, time to violation\n05:12", host.Screen());

            // Without the service there are no hours to show.
            host = AppIntegrationTests.StartLoggedIn();
            // Without the service, the labels read "unavailable" and empty, and the view is not on
            // screen.
            Assert.Equal(new[] { "Hours of service unavailable", "" }, Shown());
            Assert.DoesNotContain("Hours of service", host.Screen());
        }
    }
}
