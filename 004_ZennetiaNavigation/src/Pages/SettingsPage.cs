/*
 * Builds the settings menu as a scrolling list of SettingSection rows, each holding a delegate
 * that creates its settings screen, with a version block below them. The general, route and
 * vehicle sections are always shown. Five more sections are added only when the preference service
 * reports developer mode at construction time. The version text is not set in the constructor; it
 * is recomputed from preferences, the data manager and the map resource cache each time the page
 * appears. The GoTo methods let other code open a specific settings screen directly, and
 * OnSettingChanged swaps in a replacement view model raised by the current one.
 */
using Acr.UserDialogs;
using LanguageExt;
using System;
using System.Text;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Data;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Services;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Pages
{
    public class SettingsPage : BasePage
    {
        private readonly IPreferenceService _preferenceService;
        private readonly INightModeDetector _nightModeDetector;
        private readonly ITranslator _translator;
        private readonly IMapResourceCache _mapResourceCache;
        private readonly IDataManager _dataManager;

        /// <summary>
        /// Replaced by OnSettingChanged. The section delegates read this field when they are
        /// invoked, so screens opened later receive the current instance.
        /// </summary>
        private SettingsViewModel _viewModel;
        /// <summary>
        /// Created by BuildVersionDetails during construction and filled in by UpdateVersionInfo on
        /// each appearance; it is null until BuildVersionDetails runs.
        /// </summary>
        private Label _versionInfo;
        private IEventBus _eventBus;
        private readonly IPlatform _platform;
        private readonly IInvoker _mainThreadInvoker;

        ///<summary>
        /// Create the preselected Settings Page
        ///</summary>
        public SettingsPage(IPreferenceService preferenceService,
                            IDataManager dataManager,
                            INightModeDetector nightModeDetector,
                            ITranslator translator,
                            IEventBus eventBus,
                            IMapResourceCache mapResourceCache,
                            IPlatform platform,
                            IInvoker invoker) : base("/pages/navbar/settings")
        {
            _preferenceService = preferenceService;
            _dataManager = dataManager;
            _nightModeDetector = nightModeDetector;
            // The page builds its own view model from the event bus, preference service and
            // translator; all palette colors bind to its CurrentPalette.
            _viewModel = new SettingsViewModel(eventBus, _preferenceService, translator);
            _translator = translator;
            _mapResourceCache = mapResourceCache;
            _eventBus = eventBus;
            _platform = platform;
            _mainThreadInvoker = invoker;

            BindingContext = _viewModel;

            SetBinding(BackgroundColorProperty, new Binding(nameof(SettingsViewModel.CurrentPalette) + "." + nameof(IColorScheme.LightBackground)));

            // Subscribed before any section is built, so a replacement view model raised later is
            // adopted through OnSettingChanged; the finalizer removes this handler.
            _viewModel.OnSettingChanged += OnSettingChanged;

            var contentContainer = new StackLayout
            {
                Padding = UISizeManager.GetContentMarginOfSettingsScreen(),
                Spacing = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Each section takes an icon, a translation key for its title, the shared view model,
            // a delegate that builds the target settings screen, an automation id and the
            // translator.
            contentContainer.Children.Add(new SettingSection("settings.png",
                                                          "/pages/driverdetails/mobile/general",
                                                          _viewModel,
                                                          delegate { return new DriverSettings(_viewModel, _nightModeDetector, _preferenceService, eventBus, _translator, this, _platform, _mainThreadInvoker); },
                                                          "Settings.GeneralSettings", _translator)
            { WidthRequest = 500 }); // magic number to make it small on mobile but bigger on tablets

            contentContainer.Children.Add(new SettingSection("route.png",
                                                          "/pages/navbar/zennetia_route",
                                                          _viewModel,
                                                          delegate { return new RouteSettings(_viewModel, _preferenceService, _platform, _eventBus, _mainThreadInvoker); },
                                                          "Settings.RouteSettings", _translator));

            contentContainer.Children.Add(new SettingSection("vehicle.png",
                                                          "/pages/pack/vehicle",
                                                            _viewModel,
                                                          delegate { return new Settings.VehicleSettings(_preferenceService, _translator, _viewModel, _platform, _eventBus, _mainThreadInvoker); },
                                                          "Settings.VehicleSettings", _translator));

            // The developer sections are decided once, here; a later change to the developer
            // preference does not add or remove them on this page instance.
            if (_preferenceService.IsDeveloper())
            {
                var developerGroup = new StackLayout
                {
                    Spacing = 0
                };

                developerGroup.Children.Add(new SettingSection("gps.png",
                                                          "settings/menu/gps",
                                                          _viewModel,
                                                          delegate { return new GPSSettings(_viewModel, _preferenceService, eventBus); },
                                                          "Settings.GPSSettings", _translator, true));

                developerGroup.Children.Add(new SettingSection("hos.png",
                                                          "settings/menu/h_o_s",
                                                          _viewModel,
                                                          delegate { return new HosSettings(_viewModel); },
                                                          "Settings.HOSSettings", _translator, true));

                developerGroup.Children.Add(new SettingSection("map_data.png",
                                                          "settings/menu/data_download",
                                                          _viewModel,
                                                          delegate { return new DataMgrSettings(_viewModel); },
                                                          "Settings.DataDownload", _translator,
                                                          true));

                developerGroup.Children.Add(new SettingSection("alerts.png",
                                                          "settings/menu/alerts",
                                                          _viewModel,
                                                          delegate { return new AlertSettings(_viewModel); },
                                                          "Settings.AlertSettings", _translator,
                                                          true));

                developerGroup.Children.Add(new SettingSection("developer_settings.png",
                                                          "settings/menu/developer_settings",
                                                          _viewModel,
                                                          delegate { return new UnshippedSettings(_viewModel, _preferenceService, _eventBus, _mainThreadInvoker); },
                                                          "Settings.DeveloperSettings", _translator,
                                                          true));

                // A thin horizontal rule separates the developer group from the standard sections,
                // and another rule separates the version block below.
                contentContainer.Children.Add(new Rule(Rule.RuleOrientation.Horizontal, 0.5));
                contentContainer.Children.Add(developerGroup);
            }
            // This must run here because it creates _versionInfo, which OnAppearing writes to; the
            // label has no text until the page appears.
            var versionDetails = BuildVersionDetails();

            contentContainer.Children.Add(new Rule(Rule.RuleOrientation.Horizontal, 0.5));
            contentContainer.Children.Add(versionDetails);

            // The container carries the same palette-bound background as the page, resolved
            // against the same binding context.
            contentContainer.SetBinding(BackgroundColorProperty, new Binding("CurrentPalette." + nameof(IColorScheme.LightBackground)));

            var scrollerView = new ScrollView
            {
                IsClippedToBounds = true,
                Content = contentContainer
            };

            try
            {
                SetContent(scrollerView, false);
            }
            catch (Exception e)
            {
                var ex = e.Message;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Recomputed on every appearance, so the cache size, route status and map server
            // details reflect the current state rather than the state at construction.
            UpdateVersionInfo();
        }

        /// <summary>
        /// Back pops this page off the navigation stack, and the back button gets a fixed
        /// automation id.
        /// </summary>
        protected override NavigationBar CreateNavigationBar() => new NavigationBar(Title, BadgeButton.BackArrow, () => App.PopPage())
        {
            BackButton = { AutomationId = "Settings.ButtonBack" }
        };

        /// <summary>
        /// Builds a fresh DriverSettings that shares this page's view model and services, then
        /// calls LocaleType to jump straight to the language setting; the night mode and units
        /// shortcuts follow the same pattern.
        /// </summary>
        public void GoToLanguageSettings()
        {
            var driverSettings = new DriverSettings(_viewModel, _nightModeDetector, _preferenceService, _eventBus, _translator, this, _platform, _mainThreadInvoker);
            driverSettings.LocaleType();
        }

        public void GoToNightModeSettings()
        {
            var driverSettings = new DriverSettings(_viewModel, _nightModeDetector, _preferenceService, _eventBus, _translator, this, _platform, _mainThreadInvoker);
            driverSettings.NightMode();
        }

        /// <summary>
        /// Opens vehicle load info through a new VehicleSettings instance, without going through
        /// the vehicle section row.
        /// </summary>
        public void GoToHazmatSettings()
        {
            var hzmatSettings = new Settings.VehicleSettings(_preferenceService, _translator, _viewModel, _platform, _eventBus, _mainThreadInvoker);
            hzmatSettings.VehicleLoadInfo();
        }

        public void GoToNavUnitsSettings()
        {
            var driverSettings = new DriverSettings(_viewModel, _nightModeDetector, _preferenceService, _eventBus, _translator, this, _platform, _mainThreadInvoker);
            driverSettings.NavUnitsSystem();
        }

        /// <summary>
        /// Creates a SettingSection identical to the one in the menu, without adding it to the
        /// page, and calls its OnClick to open the route screen as if the row had been tapped; the
        /// vehicle and general shortcuts work the same way.
        /// </summary>
        public void GoToRouteSettings()
        {
            var routeScreen = new SettingSection("route.png",
                                                          "/pages/navbar/zennetia_route",
                                                          _viewModel,
                                                          delegate { return new RouteSettings(_viewModel, _preferenceService, _platform, _eventBus, _mainThreadInvoker); },
                                                          "Settings.RouteSettings", _translator);
            routeScreen.OnClick();
        }

        public void GoToVehicleSettings()
        {
            var vehicleScreen = new SettingSection("vehicle.png",
                                                          "/pages/pack/vehicle",
                                                            _viewModel,
                                                          delegate { return new Settings.VehicleSettings(_preferenceService, _translator, _viewModel, _platform, _eventBus, _mainThreadInvoker); },
                                                          "Settings.VehicleSettings", _translator);
            vehicleScreen.OnClick();
        }
        
        public void GoToGeneralSettings()
        {
            var generalSettingsPage = new SettingSection("settings.png",
                                                          "/pages/driverdetails/mobile/general",
                                                          _viewModel,
                                                          delegate { return new DriverSettings(_viewModel, _nightModeDetector, _preferenceService, _eventBus, _translator, this, _platform, _mainThreadInvoker); },
                                                          "Settings.GeneralSettings", _translator)
            { WidthRequest = 500 }; // magic number to make it small on mobile but bigger on tablets
            generalSettingsPage.OnClick();
        }
        /// <summary>
        /// Depends on _versionInfo, so it must not run before BuildVersionDetails.
        /// </summary>
        private void UpdateVersionInfo()
        {
            _versionInfo.Text = GetVersionInfo(_dataManager);
        }

        private string GetVersionInfo(IDataManager dataManager)
        {
            // The data manager is wrapped in a LanguageExt Option with Some, and the file names
            // come back joined by newlines.
            string geobaseFilenames = VersionInfo.GeoBaseFileNames(Some(dataManager), "\n", true);
            return BuildVersionString(geobaseFilenames);
        }

        private View BuildVersionDetails()
        {
            _versionInfo = new Label { HorizontalOptions = LayoutOptions.Start };
            _versionInfo.SetBinding(Label.TextColorProperty, new Binding("CurrentPalette." + nameof(IColorScheme.DarkText)));

            var versionDetailsContainer = new StackLayout
            {
                Padding = new Thickness(UISizeManager.ScaledX(10), 0)
            };
            versionDetailsContainer.Children.Add(_versionInfo);

            return versionDetailsContainer;
        }

        private string BuildVersionString(string geobaseFilenames)
        {
            // Labels are translated on every call, so a language change shows up the next time the
            // page appears.
            string servicesName = Zennetia.Navigation.Platform.Translate("/search/sites");
            string versionContextString = Zennetia.Navigation.Platform.Translate("/pages/supervisor/version");

            var routeStatusIsEnabled = _preferenceService.EnableRouteStatusReporting;
            string routeStatusReporting = _preferenceService.EnableRouteStatusReporting ? Zennetia.Navigation.Platform.Translate("settings/routeStatus/enabled") : Zennetia.Navigation.Platform.Translate("settings/routeStatus/disabled");

            var text = new StringBuilder();

            // The first line is the translated version label, then VersionNumber, then
            // BuildNumber, ChangesetNumber and BranchName in parentheses, separated by colons.
            text.AppendLine(string.Format("{0}: {1} ({2}:{3}:{4})", versionContextString, ApplicationVersion.VersionNumber, ApplicationVersion.BuildNumber, ApplicationVersion.ChangesetNumber, ApplicationVersion.BranchName));
            text.AppendLine(routeStatusReporting);

            // Map server details are listed only when offboard maps are enabled and server info is
            // stored; MapTileServerInfo parses that stored string.
            if (_preferenceService.ShouldEnableOffboard && !string.IsNullOrWhiteSpace(_preferenceService.GeoStreamServerInfo))
            {
                var mapTileServerInfo = new MapTileServerInfo(_preferenceService.GeoStreamServerInfo);

                var datasetNames = mapTileServerInfo.DataSetNamesString;
                if (!string.IsNullOrWhiteSpace(datasetNames))
                    text.AppendLine(string.Format("{0}: {1}", Zennetia.Navigation.Platform.Translate("geostream/dataset_names"), datasetNames));

                var serverVersion = mapTileServerInfo.ServerVersion;
                if (!string.IsNullOrWhiteSpace(serverVersion))
                    text.AppendLine(string.Format("{0}: {1}", Zennetia.Navigation.Platform.Translate("geostream/server_version"), serverVersion));

                string mapStyleVersion;
                string dayVersion = mapTileServerInfo.DayMapStyleVersion;
                string nightVersion = mapTileServerInfo.NightMapStyleVersion;
                // Equal day and night style versions print once. Differing ones print as
                // day;night, so "A" and "" give "A;". If they differ but both are blank, the line
                // is skipped, and two equal nulls are skipped by the check below.
                if (dayVersion == nightVersion)
                    mapStyleVersion = dayVersion;
                else if (!string.IsNullOrWhiteSpace(dayVersion) || !string.IsNullOrWhiteSpace(nightVersion))
                    mapStyleVersion = dayVersion + ";" + nightVersion;
                else
                    mapStyleVersion = string.Empty;

                if (!string.IsNullOrWhiteSpace(mapStyleVersion))
                    text.AppendLine(string.Format("{0}: {1}", Zennetia.Navigation.Platform.Translate("geostream/mapstyle_version"), mapStyleVersion));

                var cachedOffboardMapDataSize = GetSizeOfCachedOffboardMapData();

                // The cache size is treated as bytes: 5242880 divided by 1048576.0 gives 5.00,
                // which prints as "5.00M". A size of zero or less adds no line.
                if (cachedOffboardMapDataSize > 0)
                {
                    var fileSizeMB = cachedOffboardMapDataSize / (1024 * 1024.0);
                    text.AppendLine($"{Zennetia.Navigation.Platform.Translate("map/offboard/cached_offboard_map_data")}: {fileSizeMB:F2}M");
                }
            }

            // The GeoBase and sites versions are always listed. The file names follow with no
            // trailing newline, because Append is used rather than AppendLine.
            text.AppendLine(string.Format("GeoBase {0}:  {1}", versionContextString, ApplicationVersion.GeoBaseVersionNumber));
            text.AppendLine(string.Format("{0} {1}:  {2}", servicesName, versionContextString, ApplicationVersion.SitesVersionNumber));
            text.Append(geobaseFilenames);

            return text.ToString();
        }

        private long GetSizeOfCachedOffboardMapData()
        {
            return _mapResourceCache.GetDataSize();
        }

        /// <summary>
        /// Pushing the palette onto the view model updates every CurrentPalette binding on this
        /// page, including the background and version text color.
        /// </summary>
        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            _viewModel.CurrentPalette = palette;
        }

        /// <summary>
        /// Adopts the view model raised by the current one and resets BindingContext, so the
        /// palette bindings on the page resolve against the new instance.
        /// </summary>
        public void OnSettingChanged(SettingsViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = _viewModel;
        }

        /// <summary>
        /// Detaches OnSettingChanged from whichever view model the field holds when the page is
        /// finalized.
        /// </summary>
        ~SettingsPage()
        {
            _viewModel.OnSettingChanged -= OnSettingChanged;
        }
    }
}
