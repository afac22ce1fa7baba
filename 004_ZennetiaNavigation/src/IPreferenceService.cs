using System;
using System.Collections.Generic;
using LanguageExt;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Constants;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Login;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The app's settings, each read from and written to the Preferences store on every access.
    /// MainPreferenceService implements it.
    /// </summary>
    public interface IPreferenceService
    {
        event EventHandler<PreferenceChangedEventArgs> OnPreferencesChangedEvent;
        void Set<T>(string key, T value);
        /// <summary>
        /// Every Get and Set goes to the store, so keep a value that is read in a loop or per frame
        /// in a local.
        /// </summary>
        T Get<T>(string key);
        void Remove(string key);
        void ResetDefaults();
        void ResetDriverDetails();
        void ResetVehicleSettingsToLocalDefaults();
        void ResetRoutingSettingsToLocalDefaults();
        DateTime InstallationDateTime { get; set; }
        string LastVersionNumber { get; set; }
        AuthServices.Platform AccountType { get; set; }
        string AccountName { get; set; }
        DateTime LastTimeVehicleSettingsModified { get; set; }
        bool WasVehicleSettingsModified { get; set; }
        DateTime LastTimeRoutingSettingsModified { get; set; }
        bool WasRoutingSettingsModified { get; set; }
        bool AllowDriverChangeRoutingSettings { get; set; }
        bool IsAutoZoomEnabled { get; set; }
        bool IsTelemetryForMapEnabled { get; set; }
        double AutoZoomRuleDistanceThresholdForShowManeuver { get; set; }
        string AutoZoomRuleZoomLevelOnSpeed { get; set; }
        string DistanceToTurnAnnouncePolicy { get; set; }
        string TimeToTurnAnnouncePolicy { get; set; }
        int MinIntervalBetweenSpeechTurnAnnouncePolicy { get; set; }
        NightMode NightMode { get; set; }
        bool NightModeSelectedFromDidYouKnow { get; set; }
        bool IsAuthorizedUser { get; set; }
        /// <summary>
        /// A query, not a stored setting: there is no setter.
        /// </summary>
        bool IsDeveloper();
        string BelbemexCustomerId { get; set; }
        string BelbemexDriverId { get; set; }
        double BelbemexLicenseCheckInterval { get; set; }
        double BelbemexGracePeriodToUseNavHours { get; set; }
        bool BelbemexDeviceIsActive { get; set; }
        bool BelbemexNavIsEnabled { get; set; }
        DateTime BelbemexTimeDeviceDeactivated { get; set; }
        DateTime BelbemexTimeNavDisabled { get; set; }
        int BelbemexTimeoutLicenseAlerts { get; set; }
        string CustomerId { get; set; }
        int DriverId { get; set; }
        string CustomerName { get; set; }
        string DriverEmail { get; set; }
        string DriverUsername { get; set; }
        string DriverFirstName { get; set; }
        string DriverSurname { get; set; }
        string DriverNickname { get; set; }
        string DriverUnitId { get; set; }
        string DriverRuleType { get; set; }
        int FeedbackLogFileSizeInBytes { get; set; }
        int SendLogsMaxSizeBytes { get; set; }
        bool IsTTSInstructionPreviewEnabled { get; set; }
        double LongRouteSegementThresholdInMeters { get; set; }
        bool IsDummyHosEnabled { get; set; }
        bool IsDummyBelbemexHosEnabled { get; set; }
        GpsFeederType GpsFeeder { get; set; }
        string GpsFeedFilename { get; set; }
        int TimeThresholdReportNoGPS { get; set; }
        int KalmanFilteredGpsUpdateFrequency { get; set; }
        string SimulatedLocation { get; set; }
        string LoadInfo { get; set; }
        bool LoadInfoSelectedFromDidYouKnow { get; set; }
        string MixpanelToken { get; set; }
        string MixpanelUrl { get; set; }
        LocaleType LocaleType { get; set; }
        bool LocaleTypeSelectedFromDidYouKnow { get; set; }
        MotionLockLevel MotionLockLevel { get; set; }
        bool MotionLockAutoTest { get; set; }
        bool RouteUseTollRoads { get; set; }
        bool IsMuted { get; set; }
        bool RouteSameSideRouting { get; set; }
        bool RouteAvoidFerries { get; set; }
        bool RouteAvoidUTurns { get; set; }
        bool RouteUseHistoricTrafficData { get; set; }
        bool EnableRouteStartTime { get; set; }
        DateTime RouteStartTimeUtc { get; set; }
        bool RouteUseLiveTrafficData { get; set; }
        bool LiveTrafficForceDisable { get; set; }
        /// <summary>
        /// HereApi sends the id and code escaped, with null as empty, and appends them to
        /// LiveTrafficUrl with &amp; when it already has a query.
        /// </summary>
        string LiveTrafficAppId { get; set; }
        string LiveTrafficAppCode { get; set; }
        string LiveTrafficUrl { get; set; }
        /// <summary>
        /// DistanceFormatter reads this for every distance it formats.
        /// </summary>
        UnitSystem DistanceUnits { get; set; }
        DimensionUnits DimensionUnits { get; set; }
        WeightUnits WeightUnits { get; set; }
        double VehicleLength { get; set; }
        double VehicleHeight { get; set; }
        VehicleType VehicleType { get; set; }
        double VehicleWidth { get; set; }
        double VehicleWeight { get; set; }
        /// <summary>
        /// This interface offers no setter for the resume destination; SaveDestination and
        /// ClearDestination change it.
        /// </summary>
        int ResumeDestinationId { get; }
        string ResumeDestinationJobId { get; }
        /// <summary>
        /// jobId defaults to empty when only a site is given.
        /// </summary>
        void SaveDestination(int navSiteId, string jobId = "");
        void ClearDestination();
        bool EnableRouteStatusReporting { get; set; }
        bool ShouldUseAlternateNavMonUrl { get; set; }
        string AlternateNavMonAuthToken { get; set; }
        string AlternateNavMonCustomerId { get; set; }
        string AlternateNavMonUrl { get; set; }
        bool EnhancedTurnNotifs { get; set; }
        bool AlwaysShowCurrentSpeedAndLimit { get; set; }
        bool AudibleTurnNotifs { get; set; }
        AudibleTurnAlertVolume AudibleTurnNotifsVolume { get; set; }
        bool ShouldSendStandardRouteFeedback { get; set; }
        /// <summary>
        /// Each entry names a setting's key and value type, an optional label and description, and
        /// where it sits in the settings.
        /// </summary>
        IEnumerable<(string key, Type type, Option<string> label, Option<string> description, string settingsLocation)> UnshippedSettings();
        /// <summary>
        /// Time settings differ in unit, which the name gives where it has one: seconds here, and
        /// elsewhere milliseconds, minutes or hours. Check it before comparing or converting.
        /// </summary>
        double DriverSettingsMinimumSyncIntervalSeconds { get; set; }
        int RouteStatusEtaUpdateInterval { get; set; }
        int RouteStatusPositionsUpdateInterval { get; set; }
        int RoutingRemoteTimeoutSeconds { get; set; }
        string GeoStreamServerInfo { get; set; }
        string GeoStreamAuthToken { get; set; }
        string GeoStreamTileUrl { get; set; }
        bool EnableLastMileSatelliteMapView { get; set; }
        int LastMileSatelliteViewThresholdInMeters { get; set; }
        bool IsMapTrafficLayerEnabled { get; set; }
        bool IsSmartTrafficMgrEnabled { get; set; }
        string PathServiceUrl { get; set; }
        string AwsS3DataPathUrl { get; set; }
        int PathServicePort { get; set; }
        bool UsePathService { get; set; }
        /// <summary>
        /// Milliseconds, while RoutingRemoteTimeoutSeconds and PoiSearchTimeoutSeconds are in
        /// seconds.
        /// </summary>
        int PathServiceTimeoutMs { get; set; }
        bool PathServiceAllowFallback { get; set; }
        bool PathServiceAllowDetour { get; set; }
        bool EnableSimulateGeoStreamServerUpdated { get; set; }
        int MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo { get; set; }
        bool OffboardAlertsEnabled { get; set; }
        string FakeJobId { get; set; }
        bool ShouldUseAlternateGlympseApiUrl { get; set; }
        string AlternateGlympseApiUrl { get; set; }
        PositionsUpdateTarget RouteStatusPositionsUpdateTarget { get; set; }
        bool ShouldEnableOffboard { get; set; }
        bool ShouldDisplayOffboardRouteIndicator { get; set; }
        bool DisableOnboardRoutingWhenOffboardEnabled { get; set; }
        string LoginToken { get; set; }
        double TokenExpiryInHours { get; set; }
        string ExternalLoginToken { get; set; }
        ExternalTokenType ExternalLoginTokenType { get; set; }
        string ExternalLoginDeviceType { get; set; }
        bool IsMemoryUsageWatcherEnabled { get; set; }
        bool ShouldFilterUnnecessaryMapUpdate { get; set; }
        string SettingsVehicleName { get; set; }
        int GpsOorTestModeMinCrowFliesKms { get; set; }
        bool ShouldEnableWebUserSatisfactionSurvey { get; set; }
        string DriverTagsString { get; set; }
        bool OffboardJVs { get; set; }
        int TestTimerFrequency { get; set; }
        double MinDaysSinceLastSolicitedSurvey { get; set; }
        double MinHoursSinceLastInstallationForSolicitedSurvey { get; set; }
        int MaxCountPromptOfSolicitedSurvey { get; set; }
        int CountPromptOfSolicitedSurvey { get; set; }
        int MinCountRoutesGeneratedForSolicitedSurvey { get; set; }
        int CountRoutesGenerated { get; set; }
        DateTime DateLastSolicitedSurvey { get; set; }
        int UnsolicitedSurveyLimit { get; set; }
        bool IsSpeedControlEnabled { get; set; }
        int PoiSearchTimeoutSeconds { get; set; }
        bool IsFleetLevelDataManifestEnabled { get; set; }
        int RoadEditExpiryMinutes { get; set; }
        bool ShouldShowFeatureSuggestionsOnLogin { get; set; }
        string LastCheckedAppVersionForDidYouKnowPrompt { get; set; }
        bool IsNewLogin { get; set; }
        bool IsDidYouKnowEnabled { get; set; }
        bool AnnounceSpeedAlerts { get; set; }
        bool VerbalSpeedAlerts { get; set; }
        ExternalNavEntryPoint LandingPageForExternalApps { get; set; }
        NavUnits NavUnits { get; set; }
        bool NavUnitsSelectedFromDidYouKnow { get; set; }
        bool ShouldSupressFeedbackSentToast { get; set; }
        bool VehicleSettingsPageSelectedFromDidYouKnow { get; set; }
        bool RoutingSettingsPageSelectedFromDidYouKnow { get; set; }
        bool SearchingForLocationsSelectedFromDidYouKnow { get; set; }
        DateTime DateLastUnsolicitedSurvey { get; set; }
        int CountUnsolicitedSurveyRequested { get; set; }
        DateTime DriverSettingsSyncTimestamp { get; set; }
        string GeoStreamTilesUrl { get; set; }
        int AlertServerPollingInterval { get; set; }
        double RouteOorThreshold { get; set; }
        bool ShouldUseCustomTDEServer { get; set; }
        string TdeServer { get; set; }
        bool RecievedVehicleSettingsFromIntegratedApp { get; set; }
        DateTime LastTimeFetchMarkerCategory { get; set; }
        int MinFetchMarkerCategoryDurationMinutes { get; set; }
        string DeviceId { get; set; }
        bool IsTripDataUsageReportEnabled { get; set; }
        bool IsScheduledDataUsageReportEnabled { get; set; }
        int ScheduledDataUsageReportIntervalMins { get; set; }
    }
}
