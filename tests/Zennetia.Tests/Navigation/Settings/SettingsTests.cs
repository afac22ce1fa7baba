using System;
using System.IO;
using TinyIoC;
using Xunit;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.VehicleSettings.Event;
using Zennetia.Navigation.ViewModels;
using Zennetia.NavigationHost;

namespace Zennetia.Tests.Navigation.Settings
{
    /// <summary>The settings sections as the settings page opens them, through the console host.</summary>
    [Collection("NavigationApp")]
    public class SettingsTests
    {
        static T Get<T>() where T : class => TinyIoCContainer.Current.Resolve<T>();

        static Host Start(string storage, Action<string> before = null)
        {
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            before?.Invoke(storage);
            return Host.Start(storage, LatLon.Empty);
        }

        /// <summary>Taps a section row of the settings page: its panel opens on a page of its own.</summary>
        static void Open(Host host, string titleKey, Func<SettingsViewModel, SettingsPanel> panel)
        {
            host.MainThread.Invoke(() =>
            {
                var settings = new SettingsViewModel(Get<IEventBus>(), Get<IPreferenceService>(), Get<ITranslator>());
                new SettingSection("settings.png", titleKey, settings, () => panel(settings), titleKey, Get<ITranslator>()).OnClick();
            });
            host.MainThread.RunUntilIdle(TimeSpan.FromMilliseconds(100));
        }

        static SettingsPanel Route(SettingsViewModel s) =>
            new RouteSettings(s, Get<IPreferenceService>(), Get<IPlatform>(), Get<IEventBus>(), Get<IInvoker>());

        static SettingsPanel Vehicle(SettingsViewModel s) =>
            new Zennetia.Navigation.Settings.VehicleSettings(Get<IPreferenceService>(), Get<ITranslator>(), s, Get<IPlatform>(), Get<IEventBus>(), Get<IInvoker>());

        static string NewStorage() => Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void N4_ASwitchASelectorChoiceAndANumberChangeThePreferences_KeptAfterRestart()
        {
            var storage = NewStorage();
            var host = Start(storage);
            Open(host, "/pages/navbar/zennetia_route", Route);
            Assert.Equal("Route", host.VisiblePage.Title);
            Assert.Contains("Avoid U-turns [on]", host.Screen());
            Assert.Null(host.Execute("tap Avoid U-turns"));
            Assert.Null(host.Execute("tap <"));
            Assert.True(new MainPreferenceService().WasRoutingSettingsModified);

            Open(host, "/pages/pack/vehicle", Vehicle);
            Assert.Null(host.Execute("tap Dimension units"));
            Assert.Null(host.Execute("tap m"));
            Assert.Contains("[x] m", host.Screen());
            Assert.Null(host.Execute("back"));
            Assert.Null(host.Execute("type Height=4.2"));
            Assert.Null(host.Execute("tap <"));

            host = Start(storage);
            var preferences = new MainPreferenceService();
            Assert.False(preferences.RouteAvoidUTurns);
            Assert.Equal(DimensionUnits.m, preferences.DimensionUnits);
            Assert.Equal(4.2, preferences.VehicleHeight);
            Open(host, "/pages/pack/vehicle", Vehicle);
            Assert.Contains("Height: <4.2>", host.Screen());
        }

        [Fact]
        public void ANumberOutOfItsRangeIsRefused_TheSettingKeepsItsValue()
        {
            var host = Start(NewStorage());
            var preferences = new MainPreferenceService();
            Open(host, "/pages/pack/vehicle", Vehicle);
            // Feet and inches: 13' 6" by default; the inches part holds 0 to 11.
            Assert.Contains("Settings.VehicleSettings.VehicleHeightUnit: <6>", host.Screen());
            Assert.Null(host.Execute("type Settings.VehicleSettings.VehicleHeightUnit=12"));
            Assert.Equal(13.5 * 0.3048, preferences.VehicleHeight, 3);
            Assert.Null(host.Execute("type Settings.VehicleSettings.VehicleHeightUnit=11"));
            Assert.Equal((13 * 12 + 11) * 0.0254, preferences.VehicleHeight, 3);
            Assert.Null(host.Execute("type Height=-1"));
            Assert.Equal((13 * 12 + 11) * 0.0254, preferences.VehicleHeight, 3);

            var weight = preferences.VehicleWeight;
            Assert.Null(host.Execute("type Weight=-5"));
            Assert.Equal(weight, preferences.VehicleWeight);
            Assert.Null(host.Execute("type Weight=44092"));
            Assert.Equal(20000, preferences.VehicleWeight, 0);

            Open(host, "settings/menu/alerts", s => new AlertSettings(s));
            Assert.Null(host.Execute("type Settings.AlertSettings.PollingInterval=99999999999"));
            Assert.Equal(24 * 60 * 60, preferences.AlertServerPollingInterval);
        }

        [Fact]
        public void SettingsTheFleetLocksCantBeChanged()
        {
            var host = Start(NewStorage(), _ => new MainPreferenceService().AllowDriverChangeRoutingSettings = false);
            Open(host, "/pages/navbar/zennetia_route", Route);
            Assert.Contains("Your fleet administrator has locked these settings.", host.Screen());
            Assert.Equal("'Avoid U-turns' is disabled", host.Execute("tap Avoid U-turns"));
            Assert.Null(host.Execute("tap <"));
            Open(host, "/pages/pack/vehicle", Vehicle);
            Assert.Equal("'Weight' is disabled", host.Execute("type Weight=1"));
            Assert.True(new MainPreferenceService().RouteAvoidUTurns);
        }

        [Fact]
        public void NoLoadStandsAlone()
        {
            var host = Start(NewStorage());
            var preferences = new MainPreferenceService();
            Open(host, "/pages/pack/vehicle", Vehicle);
            Assert.Null(host.Execute("tap Load"));
            Assert.Contains("None [on]", host.Screen());
            Assert.Null(host.Execute("tap Hazmat_1"));
            Assert.Null(host.Execute("tap Hazmat_3"));
            Assert.Contains("None [off]", host.Screen());
            Assert.Equal("Hazmat_1,Hazmat_3", preferences.LoadInfo);
            Assert.Null(host.Execute("tap None"));
            Assert.Contains("Hazmat_1 [off]", host.Screen());
            Assert.Equal("None", preferences.LoadInfo);
        }

        [Fact]
        public void TheServersVehicleBecomesASpecInMetresAndKilograms()
        {
            var spec = new GetServerVehicleSettingsReply().FillWithTestData().CreateNavVehicleSpec(new MainPreferenceService());
            Assert.Equal((VehicleType.Truck, 1.5, 5.0, 2.0, 3000.0), (spec.VehicleType, spec.HeightMeters, spec.LengthMeters, spec.WidthMeters, spec.GrossWeightKg));
            Assert.Equal(VehicleType.StandardDouble, GetServerVehicleSettingsReply.GetVehicleType("StandardDoubleTruck"));
        }
    }
}
