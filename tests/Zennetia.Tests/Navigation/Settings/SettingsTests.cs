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
using Zennetia.Navigation.TDE;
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

        /// <summary>
        /// Every host starts with a stored login token. The before action runs once Preferences
        /// point at the storage and before Host.Start, so what it stores is present when the app
        /// starts.
        /// </summary>
        static Host Start(string storage, Action<string> before = null)
        {
            Directory.CreateDirectory(storage);
            Preferences.Initialize(storage);
            Preferences.Set(Keys.LoginToken, "token");
            before?.Invoke(storage);
            return Host.Start(storage, LatLon.Empty);
        }

        /// <summary>Opens the settings page from the menu and taps a section row: its panel opens on a page of its own.</summary>
        static void Open(Host host, string section)
        {
            Assert.Null(host.Execute("menu"));
            Assert.Null(host.Execute("tap Settings"));
            Assert.Null(host.Execute("tap " + section));
            Assert.Equal(section, host.VisiblePage.Title);
        }

        /// <summary>
        /// A new folder per call keeps one test's preferences from reaching another.
        /// </summary>
        static string NewStorage() => Path.Combine(Path.GetTempPath(), "nav-test-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public void ASwitchASelectorChoiceAndANumberChangeThePreferences_KeptAfterRestart()
        {
            var storage = NewStorage();
            var host = Start(storage);
            Open(host, "Route");
            Assert.Equal("Route", host.VisiblePage.Title);
            Assert.Contains("Avoid U-turns [on]", host.Screen());
            Assert.Null(host.Execute("tap Avoid U-turns"));
            // Leaving the page with < is what marks the routing settings modified.
            Assert.Null(host.Execute("tap <"));
            Assert.True(new MainPreferenceService().WasRoutingSettingsModified);

            Open(host, "Vehicle");
            Assert.Null(host.Execute("tap Dimension units"));
            Assert.Null(host.Execute("tap m"));
            Assert.Contains("[x] m", host.Screen());
            // This closes the unit selector and returns to the Vehicle panel.
            Assert.Null(host.Execute("back"));
            Assert.Null(host.Execute("type Height=4.2"));
            Assert.Null(host.Execute("tap <"));

            // A second host starts on the same storage, so the values below must have been stored,
            // not just held by the first app.
            host = Start(storage);
            var preferences = new MainPreferenceService();
            Assert.False(preferences.RouteAvoidUTurns);
            Assert.Equal(DimensionUnits.m, preferences.DimensionUnits);
            Assert.Equal(4.2, preferences.VehicleHeight);
            Open(host, "Vehicle");
            Assert.Contains("Height: <4.2>", host.Screen());

            // Each language of the selector is named.
            Open(host, "General");
            Assert.Null(host.Execute("tap Language"));
            Assert.Contains("Deutsch", host.Screen());
            // No untranslated resource path may show among the language names.
            Assert.DoesNotContain("type/language/", host.Screen());
        }

        [Fact]
        public void ANumberOutOfItsRangeIsRefused_TheSettingKeepsItsValue()
        {
            var host = Start(NewStorage(), _ => DriverTags.StoreTags(new[] { DriverTags.DeveloperTag }));
            var preferences = new MainPreferenceService();
            Open(host, "Vehicle");
            // Feet and inches: 13' 6" by default; the inches part holds 0 to 11.
            Assert.Contains("Settings.VehicleSettings.VehicleHeightUnit: <6>", host.Screen());
            // 12 is past the inches range, so the height stays at 13' 6": 13.5 × 0.3048 = 4.115 m.
            Assert.Null(host.Execute("type Settings.VehicleSettings.VehicleHeightUnit=12"));
            Assert.Equal(13.5 * 0.3048, preferences.VehicleHeight, 3);
            // 11 is accepted: 13 × 12 + 11 = 167 in, and 167 × 0.0254 = 4.242 m.
            Assert.Null(host.Execute("type Settings.VehicleSettings.VehicleHeightUnit=11"));
            Assert.Equal((13 * 12 + 11) * 0.0254, preferences.VehicleHeight, 3);
            Assert.Null(host.Execute("type Height=-1"));
            Assert.Equal((13 * 12 + 11) * 0.0254, preferences.VehicleHeight, 3);

            var weight = preferences.VehicleWeight;
            Assert.Null(host.Execute("type Weight=-5"));
            Assert.Equal(weight, preferences.VehicleWeight);
            // 44092 is read as pounds and stored in kilograms: 44092 × 0.4536 ≈ 20000, compared to
            // 0 decimals.
            Assert.Null(host.Execute("type Weight=44092"));
            Assert.Equal(20000, preferences.VehicleWeight, 0);

            Open(host, "Alerts");
            // A value far past the range leaves the interval at 24 × 60 × 60 = 86400.
            Assert.Null(host.Execute("type Settings.AlertSettings.PollingInterval=99999999999"));
            Assert.Equal(24 * 60 * 60, preferences.AlertServerPollingInterval);
        }

        [Fact]
        public void TheDeveloperSectionsShowOnlyForADeveloper()
        {
            var host = Start(NewStorage());
            Assert.Null(host.Execute("menu"));
            Assert.Null(host.Execute("tap Settings"));
            Assert.Contains("[Vehicle]", host.Screen());
            // Without the developer tag, neither Developer nor Alerts is listed.
            Assert.DoesNotContain("[Developer]", host.Screen());
            Assert.DoesNotContain("[Alerts]", host.Screen());

            // The back office tags the driver a developer.
            DriverTags.StoreTags(new[] { DriverTags.DeveloperTag });
            Open(host, "Developer");
            Assert.Contains("[Road Edits]", host.Screen());
        }

        [Fact]
        public void SettingsTheFleetLocksCantBeChanged()
        {
            // The lock is stored before the app starts.
            var host = Start(NewStorage(), _ => new MainPreferenceService().AllowDriverChangeRoutingSettings = false);
            Open(host, "Route");
            Assert.Contains("Your fleet administrator has locked these settings.", host.Screen());
            // Execute returns null on success and the refusal text for a disabled control.
            Assert.Equal("'Avoid U-turns' is disabled", host.Execute("tap Avoid U-turns"));
            Assert.Null(host.Execute("tap <"));
            Open(host, "Vehicle");
            Assert.Equal("'Weight' is disabled", host.Execute("type Weight=1"));
            // U-turn avoidance keeps its default of on.
            Assert.True(new MainPreferenceService().RouteAvoidUTurns);
        }

        [Fact]
        public void NoLoadStandsAlone()
        {
            var host = Start(NewStorage());
            var preferences = new MainPreferenceService();
            Open(host, "Vehicle");
            Assert.Null(host.Execute("tap Load"));
            Assert.Contains("None [on]", host.Screen());
            Assert.Null(host.Execute("tap Hazmat_1"));
            Assert.Null(host.Execute("tap Hazmat_3"));
            // Picking any load turns None off. LoadInfo keeps the picks comma-joined, in tap
            // order.
            Assert.Contains("None [off]", host.Screen());
            Assert.Equal("Hazmat_1,Hazmat_3", preferences.LoadInfo);
            // Tapping None clears every other load.
            Assert.Null(host.Execute("tap None"));
            Assert.Contains("Hazmat_1 [off]", host.Screen());
            Assert.Equal("None", preferences.LoadInfo);
        }

        [Fact]
        public void TheServersVehicleBecomesASpecInMetresAndKilograms()
        {
            var spec = new GetServerVehicleSettingsReply().FillWithTestData().CreateNavVehicleSpec(new MainPreferenceService());
            // The test data reply converts to a truck 1.5 m high, 5 m long and 2 m wide, weighing
            // 3000 kg.
            Assert.Equal((VehicleType.Truck, 1.5, 5.0, 2.0, 3000.0), (spec.VehicleType, spec.HeightMeters, spec.LengthMeters, spec.WidthMeters, spec.GrossWeightKg));
            Assert.Equal(VehicleType.StandardDouble, GetServerVehicleSettingsReply.GetVehicleType("StandardDoubleTruck"));
        }
    }
}
