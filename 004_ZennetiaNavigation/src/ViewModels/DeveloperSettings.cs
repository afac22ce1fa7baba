using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using Xamarin.Forms;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// The settings that only the developer panels (Settings/Unshipped*) show, and their actions.
    /// Each property reads and writes the preference service, so a change is stored at once.
    /// </summary>
    public class DeveloperSettings : BaseViewModel
    {
        /// <summary>
        /// Protected, so subclasses share the same preference service and bus.
        /// </summary>
        protected readonly IPreferenceService _preferenceService;
        protected readonly IEventBus _eventBus;

        public DeveloperSettings(IEventBus eventBus, IPreferenceService preferenceService)
        {
            _eventBus = eventBus;
            _preferenceService = preferenceService;
            // Only posts the request; the handler of EvtClearMapTileCache does the clearing.
            ClearMapTileCache = new Command(() => _eventBus.Post(new EvtClearMapTileCache()));
            // Only AwsS3DataPathUrl's binding is told after the key is removed.
            ResetAwsS3DataPathUrlUrl = new Command(() => Reset(nameof(AwsS3DataPathUrl), Keys.AwsS3DataPathUrl));
            // The empty name makes Changed refresh every property, because the removed keys back
            // several survey properties at once.
            ResetSatisfactionSurvey = new Command(() => Reset(string.Empty,
                Keys.MinDaysSinceLastSolicitedSurvey, Keys.MinHoursSinceLastInstallationForSolicitedSurvey,
                Keys.MaxCountPromptOfSolicitedSurvey, Keys.CountPromptOfSolicitedSurvey,
                Keys.MinCountRoutesGeneratedForSolicitedSurvey, Keys.CountRoutesGenerated, Keys.DateLastSolicitedSurvey,
                Keys.UnsolicitedSurveyLimit, Keys.DateLastUnsolicitedSurvey, Keys.CountUnsolicitedSurveyRequested));
            // GetTotalMemory(false) does not force a collection, so the heap figure includes
            // garbage not yet collected.
            RunMemoryProfiling = new Command(() =>
            {
                var process = Process.GetCurrentProcess();
                // Byte counts are divided by 1024 with truncation, giving whole KB.
                Logger.Log("Memory: managed heap {0} KB, working set {1} KB, private {2} KB, collections {3}/{4}/{5}",
                    GC.GetTotalMemory(false) / 1024, process.WorkingSet64 / 1024, process.PrivateMemorySize64 / 1024,
                    GC.CollectionCount(0), GC.CollectionCount(1), GC.CollectionCount(2));
            });
            RunPerformanceProfiling = new Command(() =>
            {
                var process = Process.GetCurrentProcess();
                // Process.StartTime is local time, so DateTime.Now gives the elapsed span.
                Logger.Log("Performance: CPU {0} ms (user {1} ms) over {2}, {3} threads, {4} event bus schedulers",
                    (long)process.TotalProcessorTime.TotalMilliseconds, (long)process.UserProcessorTime.TotalMilliseconds,
                    DateTime.Now - process.StartTime, process.Threads.Count, _eventBus.CountSchedulerInPool);
            });
            // The data download test and the second traffic server are not part of this build.
            RunDataDownloadTest = new Command(() => { }, () => false);
            // CanExecute always returns false here, so controls bound to this command stay
            // disabled.
            SwapLiveTrafficServerCommand = new Command(() => { }, () => false);
        }

        /// <summary>The binding path of the setting a short key names: its property.</summary>
        public string BindingPropertyName(string key) => key;

        /// <summary>
        /// Passes through the preference service's list: each entry gives the key, the value type,
        /// an optional label and description, and where the setting is shown.
        /// </summary>
        public System.Collections.Generic.IEnumerable<(string key, Type type, LanguageExt.Option<string> label, LanguageExt.Option<string> description, string settingsLocation)> UnshippedSettings() =>
            _preferenceService.UnshippedSettings();

        /// <summary>Stores the value under the key and tells the views bound to the property.</summary>
        protected void Set<T>(string key, T value, [CallerMemberName] string propertyName = null)
        {
            // Stored before notifying, so a binding that reads back gets the new value. Through
            // CallerMemberName, propertyName is the calling property's own name, which is only
            // right when Set is called from that property's setter.
            _preferenceService.Set(key, value);
            Changed(propertyName);
        }

        protected T Get<T>(string key) => _preferenceService.Get<T>(key);

        /// <summary>Tells the views that the property changed; an empty name: all properties.</summary>
        protected virtual void Changed(string propertyName)
        {
            // Virtual, so a subclass can add notifications for properties that derive from this
            // one.
            OnPropertyChanged(propertyName);
        }

        /// <summary>Returns the settings to their defaults.</summary>
        void Reset(string propertyName, params string[] keys)
        {
            // All keys are removed first, and the views are then told once.
            foreach (var key in keys)
                _preferenceService.Remove(key);
            Changed(propertyName);
        }

        public ICommand ClearMapTileCache { get; }
        public ICommand ResetAwsS3DataPathUrlUrl { get; }
        public ICommand ResetSatisfactionSurvey { get; }
        public ICommand RunMemoryProfiling { get; }
        public ICommand RunPerformanceProfiling { get; }
        public ICommand RunDataDownloadTest { get; }
        public ICommand SwapLiveTrafficServerCommand { get; }

        // Mapping and routing
        public bool IsMapTrafficLayerEnabled { get => _preferenceService.IsMapTrafficLayerEnabled; set { _preferenceService.IsMapTrafficLayerEnabled = value; Changed(nameof(IsMapTrafficLayerEnabled)); } }
        /// <summary>
        /// Setters here write to the service and then notify, with no equality check. Writing the
        /// same value still raises a change.
        /// </summary>
        public bool IsTelemetryForMapEnabled { get => _preferenceService.IsTelemetryForMapEnabled; set { _preferenceService.IsTelemetryForMapEnabled = value; Changed(nameof(IsTelemetryForMapEnabled)); } }
        public bool IsSmartTrafficMgrEnabled { get => _preferenceService.IsSmartTrafficMgrEnabled; set { _preferenceService.IsSmartTrafficMgrEnabled = value; Changed(nameof(IsSmartTrafficMgrEnabled)); } }
        /// <summary>
        /// Set inside a setter notifies this property by its own name through CallerMemberName.
        /// </summary>
        public int ScreenLockMinBattery { get => Get<int>(Keys.ScreenLockMinBattery); set => Set(Keys.ScreenLockMinBattery, value); }
        public int ScreenLockStationaryTime { get => Get<int>(Keys.ScreenLockStationaryTime); set => Set(Keys.ScreenLockStationaryTime, value); }
        public bool ShowUnfilteredGps { get => Get<bool>(Keys.ShowUnfilteredGps); set => Set(Keys.ShowUnfilteredGps, value); }
        public int TimeThresholdReportNoGPS { get => _preferenceService.TimeThresholdReportNoGPS; set { _preferenceService.TimeThresholdReportNoGPS = value; Changed(nameof(TimeThresholdReportNoGPS)); } }
        public double RouteOorThreshold { get => _preferenceService.RouteOorThreshold; set { _preferenceService.RouteOorThreshold = value; Changed(nameof(RouteOorThreshold)); } }
        public int LastMileSatelliteViewThresholdInMeters { get => _preferenceService.LastMileSatelliteViewThresholdInMeters; set { _preferenceService.LastMileSatelliteViewThresholdInMeters = value; Changed(nameof(LastMileSatelliteViewThresholdInMeters)); } }
        /// <summary>The threshold applies while the last-mile satellite view is on.</summary>
        public bool IsLastMileSatelliteViewThresholdEnabled => _preferenceService.EnableLastMileSatelliteMapView;
        public int TestTimerFrequency { get => _preferenceService.TestTimerFrequency; set { _preferenceService.TestTimerFrequency = value; Changed(nameof(TestTimerFrequency)); } }
        public bool LiveTrafficForceDisable { get => _preferenceService.LiveTrafficForceDisable; set { _preferenceService.LiveTrafficForceDisable = value; Changed(nameof(LiveTrafficForceDisable)); } }
        public string LiveTrafficUrl { get => _preferenceService.LiveTrafficUrl; set { _preferenceService.LiveTrafficUrl = value; Changed(nameof(LiveTrafficUrl)); } }
        public string LiveTrafficAppId { get => _preferenceService.LiveTrafficAppId; set { _preferenceService.LiveTrafficAppId = value; Changed(nameof(LiveTrafficAppId)); } }
        public string LiveTrafficAppCode { get => _preferenceService.LiveTrafficAppCode; set { _preferenceService.LiveTrafficAppCode = value; Changed(nameof(LiveTrafficAppCode)); } }
        public string AwsS3DataPathUrl { get => _preferenceService.AwsS3DataPathUrl; set { _preferenceService.AwsS3DataPathUrl = value; Changed(nameof(AwsS3DataPathUrl)); } }
        public bool ShouldFilterUnnecessaryMapUpdate { get => _preferenceService.ShouldFilterUnnecessaryMapUpdate; set { _preferenceService.ShouldFilterUnnecessaryMapUpdate = value; Changed(nameof(ShouldFilterUnnecessaryMapUpdate)); } }
        public bool IsMemoryUsageWatcherEnabled { get => _preferenceService.IsMemoryUsageWatcherEnabled; set { _preferenceService.IsMemoryUsageWatcherEnabled = value; Changed(nameof(IsMemoryUsageWatcherEnabled)); } }
        public bool ShouldSendStandardRouteFeedback { get => _preferenceService.ShouldSendStandardRouteFeedback; set { _preferenceService.ShouldSendStandardRouteFeedback = value; Changed(nameof(ShouldSendStandardRouteFeedback)); } }

        // The settings MainPreferenceService.UnshippedSettings lists
        public bool ShouldEnableOffboard { get => _preferenceService.ShouldEnableOffboard; set { _preferenceService.ShouldEnableOffboard = value; Changed(nameof(ShouldEnableOffboard)); } }
        public string RestrictedRegions { get => Get<string>(Keys.RestrictedRegions); set => Set(Keys.RestrictedRegions, value); }
        public int RoutingRemoteTimeoutSeconds { get => _preferenceService.RoutingRemoteTimeoutSeconds; set { _preferenceService.RoutingRemoteTimeoutSeconds = value; Changed(nameof(RoutingRemoteTimeoutSeconds)); } }
        public bool DisableOnboardRoutingWhenOffboardEnabled { get => _preferenceService.DisableOnboardRoutingWhenOffboardEnabled; set { _preferenceService.DisableOnboardRoutingWhenOffboardEnabled = value; Changed(nameof(DisableOnboardRoutingWhenOffboardEnabled)); } }
        public bool ShouldDisplayOffboardRouteIndicator { get => _preferenceService.ShouldDisplayOffboardRouteIndicator; set { _preferenceService.ShouldDisplayOffboardRouteIndicator = value; Changed(nameof(ShouldDisplayOffboardRouteIndicator)); } }
        public double DriverSettingsMinimumSyncIntervalSeconds { get => _preferenceService.DriverSettingsMinimumSyncIntervalSeconds; set { _preferenceService.DriverSettingsMinimumSyncIntervalSeconds = value; Changed(nameof(DriverSettingsMinimumSyncIntervalSeconds)); } }
        public string FakeJobId { get => _preferenceService.FakeJobId; set { _preferenceService.FakeJobId = value; Changed(nameof(FakeJobId)); } }
        public bool OffboardJVs { get => _preferenceService.OffboardJVs; set { _preferenceService.OffboardJVs = value; Changed(nameof(OffboardJVs)); } }

        // Autozoom
        public double AutoZoomRuleDistanceThresholdToShowManeuver { get => _preferenceService.AutoZoomRuleDistanceThresholdForShowManeuver; set { _preferenceService.AutoZoomRuleDistanceThresholdForShowManeuver = value; Changed(nameof(AutoZoomRuleDistanceThresholdToShowManeuver)); } }
        public string AutoZoomRuleZoomLevelOnSpeed { get => _preferenceService.AutoZoomRuleZoomLevelOnSpeed; set { _preferenceService.AutoZoomRuleZoomLevelOnSpeed = value; Changed(nameof(AutoZoomRuleZoomLevelOnSpeed)); } }

        // Guidance
        /// <summary>Announcements play unless the app is muted.</summary>
        public bool AreAnnouncementsPlayed { get => !_preferenceService.IsMuted; set { _preferenceService.IsMuted = !value; Changed(nameof(AreAnnouncementsPlayed)); } }
        /// <summary>
        /// Set notifies DisplayNameMode through the caller's name. The friendly name derives from
        /// it, so it is raised as well.
        /// </summary>
        public DisplayNameMode DisplayNameMode { get => Get<DisplayNameMode>(Keys.DisplayNameMode); set { Set(Keys.DisplayNameMode, value); Changed(nameof(DisplayNameModeFriendlyName)); } }
        /// <summary>
        /// This is the [Description] key, or the name when there is none; it is not translated
        /// here.
        /// </summary>
        public string DisplayNameModeFriendlyName => DisplayNameMode.GetDescription(true);
        public bool IsTTSInstructionPreviewEnabled { get => _preferenceService.IsTTSInstructionPreviewEnabled; set { _preferenceService.IsTTSInstructionPreviewEnabled = value; Changed(nameof(IsTTSInstructionPreviewEnabled)); } }
        public double LongRouteSegementThresholdInMeters { get => _preferenceService.LongRouteSegementThresholdInMeters; set { _preferenceService.LongRouteSegementThresholdInMeters = value; Changed(nameof(LongRouteSegementThresholdInMeters)); } }
        public string DistanceToTurnAnnouncePolicyInMeters { get => _preferenceService.DistanceToTurnAnnouncePolicy; set { _preferenceService.DistanceToTurnAnnouncePolicy = value; Changed(nameof(DistanceToTurnAnnouncePolicyInMeters)); } }
        public string TimeToTurnAnnouncePolicyInMeters { get => _preferenceService.TimeToTurnAnnouncePolicy; set { _preferenceService.TimeToTurnAnnouncePolicy = value; Changed(nameof(TimeToTurnAnnouncePolicyInMeters)); } }
        public int MinIntervalBetweenSpeechTurnAnnouncePolicyInSeconds { get => _preferenceService.MinIntervalBetweenSpeechTurnAnnouncePolicy; set { _preferenceService.MinIntervalBetweenSpeechTurnAnnouncePolicy = value; Changed(nameof(MinIntervalBetweenSpeechTurnAnnouncePolicyInSeconds)); } }
        public bool IsSpeedControlEnabled { get => _preferenceService.IsSpeedControlEnabled; set { _preferenceService.IsSpeedControlEnabled = value; Changed(nameof(IsSpeedControlEnabled)); } }
        /// <summary>Speed control matters only while speed alerts are announced.</summary>
        public bool IsEnableSpeedControlVisible => _preferenceService.AnnounceSpeedAlerts;

        // Motion lock
        public MotionLockLevel MotionLockLevel { get => _preferenceService.MotionLockLevel; set { _preferenceService.MotionLockLevel = value; Changed(nameof(MotionLockLevel)); Changed(nameof(MotionLockLevelFriendlyName)); } }
        /// <summary>
        /// Derived from MotionLockLevel, whose setter also raises this name.
        /// </summary>
        public string MotionLockLevelFriendlyName => MotionLockLevel.GetDescription(true);

        // Searches
        public int PoiSearchTimeoutSeconds { get => _preferenceService.PoiSearchTimeoutSeconds; set { _preferenceService.PoiSearchTimeoutSeconds = value; Changed(nameof(PoiSearchTimeoutSeconds)); } }
        public int MinFetchMarkerCategoryDurationMinutes { get => _preferenceService.MinFetchMarkerCategoryDurationMinutes; set { _preferenceService.MinFetchMarkerCategoryDurationMinutes = value; Changed(nameof(MinFetchMarkerCategoryDurationMinutes)); } }

        // Road edits and data manifest
        public int RoadEditsUpdateFrequency { get => Get<int>(Keys.RoadEditManifestPollIntervalSeconds); set => Set(Keys.RoadEditManifestPollIntervalSeconds, value); }
        public int RoadEditExpiryMinutes { get => _preferenceService.RoadEditExpiryMinutes; set { _preferenceService.RoadEditExpiryMinutes = value; Changed(nameof(RoadEditExpiryMinutes)); } }
        public string DataManifestServer { get => Get<string>(Keys.DataManifestServer); set => Set(Keys.DataManifestServer, value); }
        public string RoadEditManifestPath { get => Get<string>(Keys.RoadEditManifestPath); set => Set(Keys.RoadEditManifestPath, value); }
        public bool IsFleetLevelDataManifestEnabled { get => _preferenceService.IsFleetLevelDataManifestEnabled; set { _preferenceService.IsFleetLevelDataManifestEnabled = value; Changed(nameof(IsFleetLevelDataManifestEnabled)); } }

        // Servers
        public string GeoStreamAuthToken { get => _preferenceService.GeoStreamAuthToken; set { _preferenceService.GeoStreamAuthToken = value; Changed(nameof(GeoStreamAuthToken)); } }
        public string GeoStreamTileUrl { get => _preferenceService.GeoStreamTileUrl; set { _preferenceService.GeoStreamTileUrl = value; Changed(nameof(GeoStreamTileUrl)); } }
        public bool EnableSimulateGeoStreamServerUpdated { get => _preferenceService.EnableSimulateGeoStreamServerUpdated; set { _preferenceService.EnableSimulateGeoStreamServerUpdated = value; Changed(nameof(EnableSimulateGeoStreamServerUpdated)); } }
        public bool ShouldUseAlternateGlympseApiUrl { get => _preferenceService.ShouldUseAlternateGlympseApiUrl; set { _preferenceService.ShouldUseAlternateGlympseApiUrl = value; Changed(nameof(ShouldUseAlternateGlympseApiUrl)); } }
        public string AlternateGlympseApiUrl { get => _preferenceService.AlternateGlympseApiUrl; set { _preferenceService.AlternateGlympseApiUrl = value; Changed(nameof(AlternateGlympseApiUrl)); } }
        public bool ShouldUseAlternateNavMonUrl { get => _preferenceService.ShouldUseAlternateNavMonUrl; set { _preferenceService.ShouldUseAlternateNavMonUrl = value; Changed(nameof(ShouldUseAlternateNavMonUrl)); } }
        public string AlternateNavMonUrl { get => _preferenceService.AlternateNavMonUrl; set { _preferenceService.AlternateNavMonUrl = value; Changed(nameof(AlternateNavMonUrl)); } }
        public string AlternateNavMonAuthToken { get => _preferenceService.AlternateNavMonAuthToken; set { _preferenceService.AlternateNavMonAuthToken = value; Changed(nameof(AlternateNavMonAuthToken)); } }
        public string AlternateNavMonCustomerId { get => _preferenceService.AlternateNavMonCustomerId; set { _preferenceService.AlternateNavMonCustomerId = value; Changed(nameof(AlternateNavMonCustomerId)); } }
        public string PathServiceUrl { get => _preferenceService.PathServiceUrl; set { _preferenceService.PathServiceUrl = value; Changed(nameof(PathServiceUrl)); } }
        public int PathServicePort { get => _preferenceService.PathServicePort; set { _preferenceService.PathServicePort = value; Changed(nameof(PathServicePort)); } }
        public int PathServiceTimeoutMs { get => _preferenceService.PathServiceTimeoutMs; set { _preferenceService.PathServiceTimeoutMs = value; Changed(nameof(PathServiceTimeoutMs)); } }
        public bool PathServiceAllowFallback { get => _preferenceService.PathServiceAllowFallback; set { _preferenceService.PathServiceAllowFallback = value; Changed(nameof(PathServiceAllowFallback)); } }
        public bool PathServiceAllowDetour { get => _preferenceService.PathServiceAllowDetour; set { _preferenceService.PathServiceAllowDetour = value; Changed(nameof(PathServiceAllowDetour)); } }
        public bool UsePathService { get => _preferenceService.UsePathService; set { _preferenceService.UsePathService = value; Changed(nameof(UsePathService)); } }
        /// <summary>
        /// ServerType and ServerTypeFriendly are worked out from this address, and only
        /// ServerTypeFriendly is notified with it.
        /// </summary>
        public string TdeServer { get => _preferenceService.TdeServer; set { _preferenceService.TdeServer = value; Changed(nameof(TdeServer)); Changed(nameof(ServerTypeFriendly)); } }
        /// <summary>The kind of the TDE server; a customer or custom kind keeps the address typed.</summary>
        public TdeServerTypes ServerType
        {
            // A null address is treated as empty when its kind is worked out.
            get => TdeServerType.Convert(TdeServer ?? string.Empty);
            // Assigning goes through TdeServer, which stores the new address and notifies
            // TdeServer and ServerTypeFriendly.
            set => TdeServer = TdeServerType.Convert(value, TdeServer);
        }
        /// <summary>
        /// This is the description key of the kind, not translated here.
        /// </summary>
        public string ServerTypeFriendly => ServerType.GetDescription(true);
        public double TokenExpiryInHours { get => _preferenceService.TokenExpiryInHours; set { _preferenceService.TokenExpiryInHours = value; Changed(nameof(TokenExpiryInHours)); } }

        // Logging
        public bool AlwaysLogToFile { get => Get<bool>(Keys.AlwaysLogToFile); set => Set(Keys.AlwaysLogToFile, value); }
        public bool DoNavMonLogging { get => Get<bool>(Keys.DoNavMonLogging); set => Set(Keys.DoNavMonLogging, value); }
        public int FeedbackLogFileSizeInBytes { get => _preferenceService.FeedbackLogFileSizeInBytes; set { _preferenceService.FeedbackLogFileSizeInBytes = value; Changed(nameof(FeedbackLogFileSizeInBytes)); } }
        public int SendLogsMaxSizeBytes { get => _preferenceService.SendLogsMaxSizeBytes; set { _preferenceService.SendLogsMaxSizeBytes = value; Changed(nameof(SendLogsMaxSizeBytes)); } }

        // Route start time and route status reporting
        public bool EnableRouteStartTime { get => _preferenceService.EnableRouteStartTime; set { _preferenceService.EnableRouteStartTime = value; Changed(nameof(EnableRouteStartTime)); } }
        public bool EnableRouteStatusReporting { get => _preferenceService.EnableRouteStatusReporting; set { _preferenceService.EnableRouteStatusReporting = value; Changed(nameof(EnableRouteStatusReporting)); } }
        public int RouteStatusEtaUpdateInterval { get => _preferenceService.RouteStatusEtaUpdateInterval; set { _preferenceService.RouteStatusEtaUpdateInterval = value; Changed(nameof(RouteStatusEtaUpdateInterval)); } }
        public int RouteStatusPositionsUpdateInterval { get => _preferenceService.RouteStatusPositionsUpdateInterval; set { _preferenceService.RouteStatusPositionsUpdateInterval = value; Changed(nameof(RouteStatusPositionsUpdateInterval)); } }

        // Satisfaction survey
        public bool ShouldEnableWebUserSatisfactionSurvey { get => _preferenceService.ShouldEnableWebUserSatisfactionSurvey; set { _preferenceService.ShouldEnableWebUserSatisfactionSurvey = value; Changed(nameof(ShouldEnableWebUserSatisfactionSurvey)); } }
        /// <summary>
        /// ResetSatisfactionSurvey notifies all properties, so the survey values shown here refresh
        /// after it runs.
        /// </summary>
        public double MinDaysSinceLastSolicitedSurvey { get => _preferenceService.MinDaysSinceLastSolicitedSurvey; set { _preferenceService.MinDaysSinceLastSolicitedSurvey = value; Changed(nameof(MinDaysSinceLastSolicitedSurvey)); } }
        public int MinCountRouteCompletedForSatisfactionSurveryAfterNav { get => _preferenceService.MinCountRoutesGeneratedForSolicitedSurvey; set { _preferenceService.MinCountRoutesGeneratedForSolicitedSurvey = value; Changed(nameof(MinCountRouteCompletedForSatisfactionSurveryAfterNav)); } }
        public double MinHoursSinceLastInstallationForSolicitedSurvey { get => _preferenceService.MinHoursSinceLastInstallationForSolicitedSurvey; set { _preferenceService.MinHoursSinceLastInstallationForSolicitedSurvey = value; Changed(nameof(MinHoursSinceLastInstallationForSolicitedSurvey)); } }
        public int MaxCountPromptOfSolicitedSurvey { get => _preferenceService.MaxCountPromptOfSolicitedSurvey; set { _preferenceService.MaxCountPromptOfSolicitedSurvey = value; Changed(nameof(MaxCountPromptOfSolicitedSurvey)); } }
        public int UnsolicitedSurveyLimit { get => _preferenceService.UnsolicitedSurveyLimit; set { _preferenceService.UnsolicitedSurveyLimit = value; Changed(nameof(UnsolicitedSurveyLimit)); } }

        // Data usage reports
        public bool IsTripDataUsageReportEnabled { get => _preferenceService.IsTripDataUsageReportEnabled; set { _preferenceService.IsTripDataUsageReportEnabled = value; Changed(nameof(IsTripDataUsageReportEnabled)); } }
        public bool IsScheduledDataUsageReportEnabled { get => _preferenceService.IsScheduledDataUsageReportEnabled; set { _preferenceService.IsScheduledDataUsageReportEnabled = value; Changed(nameof(IsScheduledDataUsageReportEnabled)); } }
        public int ScheduledDataUsageReportIntervalMins { get => _preferenceService.ScheduledDataUsageReportIntervalMins; set { _preferenceService.ScheduledDataUsageReportIntervalMins = value; Changed(nameof(ScheduledDataUsageReportIntervalMins)); } }
    }
}
