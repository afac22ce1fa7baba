/*
 * Builds the GPS section of the settings screen from controls bound to the settings view model. It
 * holds a planning-mode switch and a location entry. When the preference service reports a
 * developer, it also holds feed controls: an OOR test switch, a feeder-type selector, the feed IP,
 * port and filename entries, and the filtered update frequency. The constructor snapshots the
 * location-service configuration from preferences. OnClose rebuilds that configuration and posts
 * GpsSettingsChanged on the event bus only when the two differ. Picking a feeder opens a selector
 * page whose callback writes the choice back and refreshes the selector's text.
 */
namespace Zennetia.Navigation.Settings
{
    using Core.Gps;
    using Event;
    using Events;
    using Helpers;
    using Pages;
    using Util;
    using ViewModels;
    using Views;
    using Xamarin.Forms;

    internal class GPSSettings : SettingsPanel
    {
        private readonly Label _feedIpAddressLabel;
        private readonly TextEntry _feedIpAddress;
        private readonly Label _feedPortNumberLabel;
        private readonly TextEntry _feedPortNumber;
        private readonly Label _feedFilenameLabel;
        private readonly TextEntry _feedFilename;
        private readonly Label _updateFrequencyLabel;
        private readonly TextEntry _updateFrequency;
        /// <summary>
        /// Assigned only in the developer branch and null otherwise. GPSSelect, which dereferences
        /// it, is referenced only by this selector.
        /// </summary>
        private readonly SettingSelector _gpsFeederType;
        /// <summary>
        /// Passed both to the selector on the panel and to the selector page it opens.
        /// </summary>
        private const string _gpsSource = "settings/gps/gps_source";
        private readonly IPreferenceService _preferenceService;
        private readonly IEventBus _eventBus;
        /// <summary>
        /// Configuration as it stood when the panel was built; OnClose compares against it.
        /// </summary>
        private readonly Zennetia.Navigation.Core.Gps.LocationServiceConfig _locationServiceConfig;

        public GPSSettings(SettingsViewModel settings, IPreferenceService preferenceService, IEventBus eventBus) : base(settings)
        {
            // The entries below bind by property name, such as GpsFeedIpAddress, so their paths
            // resolve against the settings view model.
            BindingContext = _settings;
            _preferenceService = preferenceService;
            _eventBus = eventBus;
            // Taken here, before the user can edit anything, so that OnClose sees only changes
            // made while the panel was open.
            _locationServiceConfig =  Zennetia.Navigation.Core.Gps.LocationServiceConfig.FromSettings(preferenceService);
            var controlWidth = UISizeManager.ScaledX(10);


            StackLayout oorPanel;
            if (_preferenceService.IsDeveloper())
            {
                var oorEnabled = new SwitchPanel(settings, "settings/gps/oortest",
                    "GpsOorTestModeEnabled", "Settings.GPSSettings.OORTestMode");

                // Shows the current feeder's friendly name as a plain value rather than a binding,
                // which is why GPSSelect has to refresh it.
                _gpsFeederType = new SettingSelector(_gpsSource, _settings.GpsFeederFriendlyName, settings, GPSSelect, "Settings.GPSSettings.GPSSource");
                _feedIpAddressLabel = BuildLabel("settings/gps/feed_ip");
                _feedIpAddress = BuildInputBox("GpsFeedIpAddress", Keyboard.Default, "Settings.GPSSettings.FeedIPAddress");
                _feedPortNumberLabel = BuildLabel("settings/gps/feed_port");
                // Unlike the other entries, the port binding goes through IntConverter, which
                // converts between the entry's text and the bound value.
                _feedPortNumber = BuildInputBox(new Binding("GpsFeedPortNumber", converter: new IntConverter()), Keyboard.Numeric, "Settings.GPSSettings.FeedPort");
                _feedFilenameLabel = BuildLabel("settings/gps/feed_file");
                _feedFilename = BuildInputBox("GpsFeedFilename", Keyboard.Default, "Settings.GPSSettings.FeedFileName");

                _updateFrequencyLabel = BuildLabel("settings/gps/kalman_filtered_gps_update_frequency");
                _updateFrequency = BuildInputBox("KalmanFilteredGpsUpdateFrequency", Keyboard.Default, "Settings.GPSSettings.UpdateFrequency");

                oorPanel = new StackLayout
                {
                    Padding = 0,
                    Spacing = 5,
                    Children =
                    {
                        oorEnabled,
                        _gpsFeederType,
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                _feedIpAddressLabel,
                                _feedIpAddress,
                            },
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                _feedPortNumberLabel,
                                _feedPortNumber,
                            },
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                _feedFilenameLabel,
                                _feedFilename,
                            },
                        },
                        new StackLayout
                        {
                            Orientation = StackOrientation.Horizontal,
                            Children =
                            {
                                _updateFrequencyLabel,
                                _updateFrequency,
                            },
                        },
                    },
                };
            }
            else
            {
                // An empty placeholder keeps the outer layout's children the same, while every
                // developer-only field stays null.
                oorPanel = new StackLayout();
            }

            var locationLabel = BuildLabel("settings/gps/location");
            var location = BuildInputBox("GpsLocation", Keyboard.Default, "Settings.GPSSettings.Location");
            // The location entry's enabled state follows the planning switch below, since both
            // bind to GpsPlanningModeEnabled.
            location.SetBinding(IsEnabledProperty, "GpsPlanningModeEnabled");
            var planningPanel = new SwitchPanel(settings, "settings/gps/planning",
                "GpsPlanningModeEnabled", "Settings.GPSSettings.PlanningMode");

            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    planningPanel,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            locationLabel,
                            location,
                        },
                    },
                    oorPanel,
                },
            };
        }

        private void GPSSelect()
        {
            // Opens a list of GpsFeederType values with the current feeder preselected, grouped
            // under the GpsFeeder automation id.
            App.PushPage(SelectorPage<GpsFeederType>.CreateSelector(
                _settings,
                _gpsSource,
                _settings.GpsFeeder,
                gpsfeed =>
                {
                    // The view model is updated first; then the selector's text is rebound to the
                    // new value's description, because it was built from a fixed string.
                    _settings.GpsFeeder = gpsfeed;
                    _gpsFeederType.BindValue(gpsfeed.GetDescription());
                },
                null,
                null,
                groupAutomationId: "GpsFeeder"));
        }

        public override void OnClose()
        {
            // The configuration is rebuilt from preferences rather than the view model, so edits
            // count only once they have reached the preference service. Closing with nothing
            // changed posts no event.
            var newConfig = Zennetia.Navigation.Core.Gps.LocationServiceConfig.FromSettings(_preferenceService);
            if (!newConfig.IsEqual(_locationServiceConfig))
            {
                _eventBus.Post(new Zennetia.Navigation.Core.Gps.GpsSettingsChanged(newConfig));
            }
        }
    }
}
