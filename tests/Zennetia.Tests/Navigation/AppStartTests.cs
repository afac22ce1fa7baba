using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.Navigation;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.NightDetection;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Views;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation
{
    /// <summary>The app as the console host starts it. Xamarin.Forms state is global: one at a time.</summary>
    [Collection("NavigationApp")]
    public class AppStartTests
    {
        static string NewStorage() => Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));

        static Host StartLoggedIn(string storage, LatLon location)
        {
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            return Host.Start(storage, location);
        }

        [Fact]
        public void StartMigratesTheDatabaseAndShowsLogin_OrTheMainPageWhenLoggedIn()
        {
            var storage = NewStorage();
            var host = Host.Start(storage, LatLon.Empty);
            Assert.IsType<LoginPage>(host.VisiblePage);
            Assert.True(File.Exists(Path.Combine(storage, "navigation.db")));
            Assert.Contains("[Log in] (disabled)", host.Screen());

            host = StartLoggedIn(NewStorage(), LatLon.Empty);
            Assert.IsType<FlyoutPage>(host.App.MainPage);
            Assert.Equal("Map", host.VisiblePage.Title);
        }

        [Fact]
        public void EachMenuEntryOpensItsPage_BackOrThePagesArrowReturns()
        {
            var host = StartLoggedIn(NewStorage(), LatLon.Empty);
            var withArrow = new[] { "Feedback", "Alerts", "Settings", "Help" };
            foreach (var title in new[] { "Favourites", "Recent places", "Map data", "Feedback", "Alerts", "Settings", "Help" })
            foreach (var back in withArrow.Contains(title) ? new[] { "back", "tap <" } : new[] { "back" })
            {
                Assert.Null(host.Execute("menu"));
                Assert.Contains($"[{title}]", host.Screen());
                Assert.Null(host.Execute("tap " + title));
                Assert.Equal(title, host.VisiblePage.Title);
                Assert.Null(host.Execute(back));
                Assert.Equal("Map", host.VisiblePage.Title);
            }
        }

        [Fact]
        public void TheMenuMarksTheEntryOfThePageOpened()
        {
            var host = StartLoggedIn(NewStorage(), LatLon.Empty);
            Assert.Null(host.Execute("menu"));
            Assert.Null(host.Execute("tap Favourites"));
            Assert.Null(host.Execute("menu"));
            var entries = ScreenPrinter.Views(host.VisiblePage).OfType<MenuButton>().ToList();
            Assert.Equal(ColorPalette.CurrentPalette.MenuSelectedBackground, entries.Single(e => e.Text == "Favourites").BackgroundColor);
            Assert.Equal(Color.Transparent, entries.Single(e => e.Text == "Map").BackgroundColor);
        }

        [Fact]
        public void NightModeRuleSwitchesThePaletteAtTheHoursItComputes()
        {
            // Greenwich at the March equinox: sunrise and sunset near 06:00 and 18:00 UTC.
            var (sunrise, sunset) = DaytimeCalculator.SunriseSunset(51.48, 0, new DateTime(2024, 3, 20));
            Assert.InRange(sunrise.Value, 5.8, 6.3);
            Assert.InRange(sunset.Value, 18.0, 18.4);
            var calculator = new DaytimeCalculator();
            Assert.True(calculator.IsDaytime(new LatLon(51.48, 0), new DateTime(2024, 3, 20, 12, 0, 0, DateTimeKind.Utc)));
            Assert.False(calculator.IsDaytime(new LatLon(51.48, 0), new DateTime(2024, 3, 20, 19, 0, 0, DateTimeKind.Utc)));

            var where = new LatLon(51.48, 0);
            var host = StartLoggedIn(NewStorage(), where);
            var preferences = new MainPreferenceService();
            host.MainThread.Invoke(() => preferences.NightMode = NightMode.Night);
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(200));
            Assert.Equal(NightMode.Night, ColorPalette.CurrentMode);
            Assert.NotEqual(new Palette(NightMode.Day).MenuBackground, ColorPalette.CurrentPalette.MenuBackground);

            host.MainThread.Invoke(() => preferences.NightMode = NightMode.Auto);
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(200));
            var expected = calculator.IsDaytime(where, DateTime.Now) ? NightMode.Day : NightMode.Night;
            Assert.Equal(expected, ColorPalette.CurrentMode);
            host.MainThread.Invoke(() => preferences.NightMode = NightMode.Day); // the palette is global: the tests after see day
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(200));
        }

        [Fact]
        public void PreferenceIsKeptAfterRestart_AndAnUnsetOneReadsItsDefault()
        {
            var storage = NewStorage();
            var host = StartLoggedIn(storage, LatLon.Empty);
            var preferences = new MainPreferenceService();
            preferences.DriverFirstName = "Ann";
            Assert.Equal("api.fleetnav.example", preferences.TdeServer);

            host = Host.Start(storage, LatLon.Empty);
            Assert.Equal("Ann", new MainPreferenceService().DriverFirstName);
            Assert.IsType<FlyoutPage>(host.App.MainPage);
        }
    }

    public class EventBusTests
    {
        class Base { }
        class Derived : Base { }
        class Ping : EventBusRequest { public Guid RequestId { get; } = Guid.NewGuid(); }

        class Listener
        {
            public int Bases, Deriveds, Timeouts;
            [Handle] public void OnBase(Base e) => Bases++;
            [Handle(LogEvents = true)] public void OnDerived(Derived e) => Deriveds++;
            public void NotAHandler(Base e) => throw new InvalidOperationException();
            [Handle] public void OnTimeout(RequestTimeout e) => Timeouts++;
        }

        [Fact]
        public void PostReachesEveryHandleMethodTakingTheEventsType_UntilUnregistered()
        {
            var bus = new EventBus();
            var listener = new Listener();
            bus.Register(listener);
            bus.Post(new Derived());
            bus.Post(new Base());
            Assert.Equal((2, 1), (listener.Bases, listener.Deriveds));
            bus.Unregister(listener);
            bus.Post(new Derived());
            Assert.Equal((2, 1), (listener.Bases, listener.Deriveds));
        }

        [Fact]
        public void RequestWithoutReplyTimesOut()
        {
            var bus = new EventBus();
            var listener = new Listener();
            bus.Register(listener);
            bus.Request(new Ping(), TimeSpan.FromMilliseconds(50), this);
            SpinWait.SpinUntil(() => listener.Timeouts > 0, 2000);
            Assert.Equal(1, listener.Timeouts);
        }
    }
}
