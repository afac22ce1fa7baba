using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TinyIoC;
using Xamarin.Forms;
using Xunit;
using Zennetia.FleetServer;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Feedback;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation.BackOffice
{
    /// <summary>
    /// The app as the console host starts it, signed in at the fleet server stand-in (in this
    /// process, on a free port of 127.0.0.1).
    /// </summary>
    [Collection("NavigationApp")]
    public partial class BackOfficeTests : IDisposable
    {
        readonly FleetServer.FleetServer _server;
        readonly string _storage = Path.Combine(Path.GetTempPath(), "nav-backoffice-" + Guid.NewGuid().ToString("N"));

        public BackOfficeTests()
        {
            _server = new FleetServer.FleetServer(DataFolder(), FreePort());
            _server.Start();
        }

        public void Dispose() => _server.Dispose();

        internal static string DataFolder()
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "Zennetia.sln"))) folder = folder.Parent;
            return Path.Combine(folder.FullName, "stubs", "FleetServer", "data");
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Starts (or restarts) the app with its back-office setting on the stand-in.</summary>
        Host StartApp()
        {
            Directory.CreateDirectory(_storage);
            Zennetia.Navigation.Preferences.Initialize(_storage);
            Zennetia.Navigation.Preferences.Set(Keys.TdeServer, _server.Url);
            return Host.Start(_storage, LatLon.Empty);
        }

        internal static void WaitFor(Host host, Func<bool> condition, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out waiting for " + what + "\n" + host.Screen());
                host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(50));
            }
        }

        static void SignIn(Host host, string username, string password)
        {
            Assert.Null(host.Execute("type Username=" + username));
            Assert.Null(host.Execute("type Password=" + password));
            Assert.Null(host.Execute("tap Log in"));
        }

        Host SignedIn(string username = "ann.driver", string password = "truck123")
        {
            var host = StartApp();
            SignIn(host, username, password);
            WaitFor(host, () => host.App.MainPage is FlyoutPage, "the main page");
            return host;
        }

        void Open(Host host, string key)
        {
            host.MainThread.Invoke(() => App.SetPage(key));
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(100));
        }

        [Fact]
        public void WrongAndEmptyPasswordsAreRefusedWithTheirMessages_TheRightOneEnters_LogoutReturns()
        {
            var host = StartApp();
            Assert.Null(host.Execute("type Username=ann.driver"));
            Assert.Equal("'Log in' is disabled", host.Execute("tap Log in"));

            // A request that skips the page's check (another app's sign-in) still meets the service's.
            var login = (LoginViewModel)host.VisiblePage.BindingContext;
            host.MainThread.Invoke(() => TinyIoCContainer.Current.Resolve<IEventBus>().Post(new AuthRequest("ann.driver", "", login)));
            WaitFor(host, () => host.Screen().Contains("Enter your username and password."), "the empty-field message");
            SignIn(host, "ann.driver", "wrong");
            WaitFor(host, () => host.Screen().Contains("The username or password is wrong."), "the wrong-password message");
            Assert.IsType<LoginPage>(host.VisiblePage);
            Assert.Equal("", new MainPreferenceService().LoginToken);

            SignIn(host, "ann.driver", "truck123");
            WaitFor(host, () => host.App.MainPage is FlyoutPage, "the main page");
            Assert.NotEqual("", new MainPreferenceService().LoginToken);

            host.MainThread.Invoke(App.Logout);
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(100));
            Assert.IsType<LoginPage>(host.VisiblePage);
            Assert.Equal("", new MainPreferenceService().LoginToken);
            Assert.Null(Zennetia.Navigation.Comms.CommsLayer.Instance.Tde.Authorization);
        }

        [Fact]
        public void AUserOfSeveralRegionsChoosesOneOnTheRegionPage_HisUnitWithoutAVehicleEndsTheSettingsFetchAtOnce()
        {
            var host = StartApp();
            SignIn(host, "bo.driver", "road456");
            WaitFor(host, () => host.Screen().Contains("Choose your region"), "the region page");
            Assert.Contains("[United States]", host.Screen());
            Assert.Null(host.Execute("tap Europe"));
            WaitFor(host, () => host.App.MainPage is FlyoutPage, "the main page");
            // The server knows no vehicle T-200: its failed reply, not the 20 s timeout, lets his settings through.
            var started = DateTime.UtcNow;
            WaitFor(host, () => new MainPreferenceService().DriverFirstName == "Bo", "the driver's settings");
            Assert.InRange((DateTime.UtcNow - started).TotalSeconds, 0, 5);
        }

        [Fact]
        public void AnUnreachableServerIsReported()
        {
            var host = StartApp();
            _server.Stop();
            SignIn(host, "ann.driver", "truck123");
            WaitFor(host, () => host.Screen().Contains("The server could not be reached."), "the connection message");
        }

        [Fact]
        public void TheDriversVehicleSettingsComeDownIntoThePreferences()
        {
            var host = SignedIn();
            var preferences = new MainPreferenceService();
            WaitFor(host, () => preferences.VehicleHeight == 4.1, "the vehicle height");
            Assert.Equal(VehicleType.StandardDouble, preferences.VehicleType);
            Assert.Equal((22.5, 2.6, 36000.0), (preferences.VehicleLength, preferences.VehicleWidth, preferences.VehicleWeight));
            Assert.Equal(("Ann", "T-100", 20), (preferences.DriverFirstName, preferences.DriverUnitId, preferences.RouteStatusEtaUpdateInterval));
        }

        [Fact]
        public void TheDriversLanguageIsReadFromTheReply_AndAReplyWithoutAnIdKeepsTheStoredId()
        {
            Directory.CreateDirectory(_storage);
            Zennetia.Navigation.Preferences.Initialize(_storage);
            var preferences = new MainPreferenceService { DriverId = 1001 };
            var settings = new Zennetia.Navigation.TDE.DriversSettings("{\"firstname\":\"Ann\",\"navLanguage\":\"de_DE\"}", preferences);
            Assert.Equal((Zennetia.Navigation.Locale.LocaleType.de_DE, 1001), (settings.LocaleType, settings.Id));
        }

        [Fact]
        public void FeedbackIsSent_AndKeptWhileTheServerIsDown_ThenSentAfterwards()
        {
            var host = SignedIn();
            Open(host, "/pages/feedback/feedback");
            Assert.Null(host.Execute("tap General feedback"));
            Assert.Null(host.Execute("type Your feedback=Low bridge on Main St"));
            Assert.Null(host.Execute("tap Send"));
            WaitFor(host, () => _server.Feedback.Any(f => (string)f["comment"] == "Low bridge on Main St"), "the feedback at the server");
            WaitFor(host, () => host.VisiblePage is FeedbackPage, "the feedback page again");

            _server.Stop();
            Assert.Null(host.Execute("tap General feedback"));
            Assert.Null(host.Execute("type Your feedback=Gate code changed"));
            Assert.Null(host.Execute("tap Send"));
            WaitFor(host, () => host.Screen().Contains("it is kept and sent later"), "the kept message");
            Assert.Equal("Gate code changed", FeedbackPersistence.ForApp().LoadAll().Single(f => f.IsWaitingToBeSent).Comment);

            _server.Start();
            host = StartApp();
            WaitFor(host, () => _server.Feedback.Any(f => (string)f["comment"] == "Gate code changed"), "the kept feedback at the server");
            WaitFor(host, () => !FeedbackPersistence.ForApp().LoadAll().Any(), "the store to empty");
            Assert.Equal(2, _server.Feedback.Count);
        }

        [Fact]
        public void FleetAlertsAreShown_AndTheHelpPageOpensItsLocalPage()
        {
            var host = SignedIn();
            var monitor = TinyIoCContainer.Current.Resolve<AlertMonitor>();
            WaitFor(host, () => monitor.ActiveAlerts.Count == 2, "the alerts");
            Open(host, "settings/menu/alerts");
            Assert.Equal("Alerts", host.VisiblePage.Title);
            Assert.Contains("Depot gate closed", host.Screen());
            Assert.DoesNotContain("No alerts", host.Screen());

            Open(host, "/buttons/help");
            Assert.Equal("Help", host.VisiblePage.Title);
            Assert.Contains("Navigation help", host.Screen());
        }

        [Fact]
        public void AlertsClearedWhileTheAlertsPageIsShownLeaveTheNoAlertsMessage()
        {
            var host = SignedIn();
            var monitor = TinyIoCContainer.Current.Resolve<AlertMonitor>();
            WaitFor(host, () => monitor.ActiveAlerts.Count == 2, "the alerts");
            Open(host, "settings/menu/alerts");
            host.MainThread.Invoke(() => monitor.RemoveAlerts(TypeOfAlert.AllAlerts));
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(100));
            Assert.Contains("No alerts", host.Screen());
            Assert.DoesNotContain("Depot gate closed", host.Screen());
        }
    }
}
