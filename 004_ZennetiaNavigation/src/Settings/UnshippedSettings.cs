/*
 * Builds the developer settings hub: a vertical list of SettingSection entries grouped under three
 * bold headings ("Application Behaviour Modifiers", "Debugging & Testing", "External Service
 * Endpoints"), with horizontal rules between the groups. Each entry gets an icon, a title, the
 * shared view model, a lambda that returns its sub-panel, and a key string. Most lambdas build a
 * new panel each time they run, but the guidance and data usage panels are created once in the
 * constructor and returned by their lambdas, so the close handlers attached here stay on the panel
 * the user sees. When the guidance panel closes, Close reloads the turn distance and time policy.
 * When the data usage panel closes, DataUsageOnClose starts or stops two named data usage monitors
 * to match the current preference flags. The event bus, main-thread invoker and preference service
 * passed in are only forwarded to the sub-panels that take them, apart from the preference
 * service, which DataUsageOnClose also reads.
 */
namespace Zennetia.Navigation.Settings
{
    using Guidance;
    using Helpers;
    using Stats.DataUsage;
    using TinyIoC;
    using Util;
    using ViewModels;
    using Views = Zennetia.Navigation.Views;
    using Xamarin.Forms;
	using Zennetia.Navigation.Event;

	public class UnshippedSettings : SettingsPanel
    {
        /// <summary>
        /// Read only in DataUsageOnClose, so the data usage flags it sees are their values at the
        /// moment the data usage panel closes, including any edits just made there.
        /// </summary>
        private readonly IPreferenceService _preferenceService;

        public UnshippedSettings(SettingsViewModel settings, IPreferenceService preferenceService, IEventBus eventBus, IInvoker mainThreadInvoker)
            : base(settings)
        {
            _preferenceService = preferenceService;
            // Created once rather than inside the section's lambda; a panel built inside the
            // lambda would not have the OnCloseAction subscription below, so Close would not run.
            var unshippedGuidanceSettings = new UnshippedGuidanceSettings(settings);
            // This subscription is the only place in this class that triggers Close.
            unshippedGuidanceSettings.OnCloseAction += Close;

            // Kept as a single instance for the same reason as the guidance panel, so
            // DataUsageOnClose stays attached to the panel that is shown.
            var unshippedDataUsageSettings = new UnshippedDataUsageSettings(settings);
            unshippedDataUsageSettings.OnCloseAction += DataUsageOnClose;

            // The order of Children is the display order, so moving an entry between a heading and
            // the next rule moves it into that group.
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Children =
                {
                    BuildLabel("Application Behaviour Modifiers",
                        StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label)),

                    new SettingSection("developer_settings.png", "Autozoom Strategies", settings,
                        () => new UnshippedAutozoomSettings(settings),
                        "Settings.DeveloperSettings.AutozoomStrategies"),

                    new SettingSection("developer_settings.png", "Guidance", settings, () => unshippedGuidanceSettings,
                        "Settings.DeveloperSettings.Guidance"),

                    new SettingSection("developer_settings.png", "Mapping & Routing", settings,
                        () => new UnshippedMappingAndRoutingSettings(settings),
                        "Settings.DeveloperSettings.MappingAndRouting"),

                    new SettingSection("developer_settings.png", "Motion Lock", settings,
                        () => new UnshippedMotionLockSettings(settings),
                        "Settings.DeveloperSettings.MotionLock"),

                    new SettingSection("developer_settings.png", "POI Search", settings,
                        () => new UnshippedPOISearchSettings(settings), "Settings.DeveloperSettings.PoiSearch"),

                    new SettingSection("developer_settings.png", "Custom Marker Search", settings,
                        () => new UnshippedCustomMarkerSearchSettings(settings),
                        "Settings.DeveloperSettings.CustomMarkerSearch"),

                    new SettingSection("developer_settings.png", "Road Edits", settings,
                        () => new UnshippedRoadEditsSettings(settings), "Settings.DeveloperSettings.RoadEdits"),

                    new SettingSection("developer_settings.png", "Route Status Reporting", settings,
                        () => new UnshippedRouteStatusReportingSettings(settings, preferenceService),
                        "Settings.DeveloperSettings.RouteStatusReporting"),

                    new Views.Rule(Views.Rule.RuleOrientation.Horizontal, 0.5, null, 8),

                    BuildLabel("Debugging & Testing",
                        StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label)),

                    new SettingSection("developer_settings.png", "App Center Reporting", settings,
                        () => new UnshippedAppCenterReportingSettings(settings),
                        "Settings.DeveloperSettings.AppCenterReporting"),

                    new SettingSection("developer_settings.png", "Clear Offboard Cache", settings,
                        () => new UnshippedClearOffboardCacheSettings(settings),
                        "Settings.DeveloperSettings.ClearOffboardCache"),

                    new SettingSection("developer_settings.png", "Data Download", settings,
                        () => new UnshippedDataDownloadSettings(settings),
                        "Settings.DeveloperSettings.DataDownload"),

                    new SettingSection("developer_settings.png", "Data Usage", settings,
                        () => unshippedDataUsageSettings, "Settings.DeveloperSettings.DataUsage"),

                    new SettingSection("developer_settings.png", "Logging", settings,
                        () => new UnshippedLoggingSettings(settings), "Settings.DeveloperSettings.Logging"),

                    new SettingSection("developer_settings.png", "Belbemex Device Verification", settings,
                        () => new UnshippedBelbemexDeviceLicenseTestStub(eventBus, preferenceService, settings), "Settings.BelbemexDeviceLicenseSettings"),

                    new SettingSection("developer_settings.png", "Belbemex HOS Service Stub", settings,
                        () => new BelbemexHOSServicsStubSettings(eventBus, mainThreadInvoker, settings), "Settings.BelbemexHOSSettings"),

                    new SettingSection("developer_settings.png", "Profiling", settings,
                        () => new UnshippedProfilingSettings(settings), "Settings.DeveloperSettings.Profiling"),

                    new SettingSection("developer_settings.png", "Route Start Time (UTC)", settings,
                        () => new UnshippedRouteStartTimeSettings(settings, preferenceService),
                        "Settings.DeveloperSettings.RouteStartTime"),

                    new SettingSection("developer_settings.png", "Text To Speech (TTS)", settings,
                        () => new TextToSpeechTestPage(settings, preferenceService), "Settings.DeveloperSettings.TextToSpeech"),

                    new SettingSection("developer_settings.png", "UI Test", settings,
                        () => new UITestPage(settings, preferenceService), "Settings.DeveloperSettings.UITest"),

                    new Views.Rule(Views.Rule.RuleOrientation.Horizontal, 0.5, null, 8),

                    BuildLabel("External Service Endpoints",
                        StyleHelper.GetStyle(StyleHelper.FontStyle.BoldStyle, StyleHelper.UIElementType.Label)),

                    new SettingSection("developer_settings.png", "Data Manifest", settings,
                        () => new UnshippedDataManifestSettings(settings),
                        "Settings.DeveloperSettings.DataManifest"),

                    new SettingSection("developer_settings.png", "Geostream Server", settings,
                        () => new UnshippedGeostreamServerSettings(settings),
                        "Settings.DeveloperSettings.GeoStreamServer"),

                    new SettingSection("developer_settings.png", "Glympse Api", settings,
                        () => new UnshippedGlympseApiSettings(settings),
                        "Settings.DeveloperSettings.GlympseApi"),

                    new SettingSection("developer_settings.png", "Mixpanel", settings,
                        () => new UnshippedMixpanelSettings(settings), "Settings.DeveloperSettings.Mixpanel"),

                    new SettingSection("developer_settings.png", "NavMon Service", settings,
                        () => new UnshippedNavMonSettings(settings), "Settings.DeveloperSettings.NavMonService"),

                    new SettingSection("developer_settings.png", "Path Service", settings,
                        () => new UnshippedPathServiceSettings(settings), "Settings.DeveloperSettings.PathService"),

                    new SettingSection("developer_settings.png", "Satisfaction Survey", settings,
                        () => new UnshippedSolicitedSurveySettings(settings), "Settings.DeveloperSettings.SolicitedSurvey"),

                    new SettingSection("developer_settings.png", "TDE Server", settings,
                        () => new UnshippedTDEServerSettings(settings), "Settings.DeveloperSettings.TDEServer"),
                }
            };
        }

        /// <summary>
        /// Uses TryResolve, so when no INotificationCoordinator is registered the reload is skipped
        /// and closing the guidance panel does nothing further.
        /// </summary>
        private void Close()
        {
            INotificationCoordinator notificationCoordinator;
            if (TinyIoCContainer.Current.TryResolve(out notificationCoordinator))
                notificationCoordinator.ReloadDistanceAndTimeToTurnPolicy();
        }

        /// <summary>
        /// Looks up two IDataUsageMonitor registrations by name and sets each running state from
        /// its own flag. For example, trip reporting on and scheduled reporting off gives Start on
        /// the trip monitor and Stop on the scheduled one.
        /// </summary>
        private void DataUsageOnClose()
        {
            // Unlike Close this uses Resolve rather than TryResolve; the null-conditional calls
            // below only cover a null result.
            var tripDataUsageMonitor =
                TinyIoCContainer.Current.Resolve<IDataUsageMonitor>("tripDataUsageMonitor");
            // Start or Stop is called every time the panel closes, whether or not the flag changed
            // during this visit.
            if (_preferenceService.IsTripDataUsageReportEnabled)
                tripDataUsageMonitor?.Start();
            else
                tripDataUsageMonitor?.Stop();


            // A separate named registration of the same interface, handled independently of the
            // trip monitor above.
            var scheduledDataUsageMonitor =
                TinyIoCContainer.Current.Resolve<IDataUsageMonitor>("scheduledDataUsageMonitor");
            if (_preferenceService.IsScheduledDataUsageReportEnabled)
                scheduledDataUsageMonitor?.Start();
            else
                scheduledDataUsageMonitor?.Stop();
        }
    }
}
