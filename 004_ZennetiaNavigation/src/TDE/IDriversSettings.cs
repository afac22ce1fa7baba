using Zennetia.Navigation.Types;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Settings;
using System.Collections.Generic;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.RouteReporting;

namespace Zennetia.Navigation.TDE
{
    /// <summary>
    /// Driver settings held in memory; the Persist methods write subsets of them.
    /// </summary>
    public interface IDriversSettings
    {
        List<NavType> NavEnablingTypes { get; set; }
        /// <summary>
        /// Follows the ShouldSerialize naming pattern that .NET serializers use to decide whether
        /// GpsTracking is written.
        /// </summary>
        bool ShouldSerializeGpsTracking();
        bool GpsTracking { get; set; }
        string ApplicationLanguage { get; set; }
        string GeostreamAuthToken { get; }
        string GeostreamTilesUrl { get; }
        NavType NavType { get; set; }
        bool HomeNav { get; set; }
        bool HomeHOS { get; set; }
        string Username { get; }
        string Firstname { get; }
        string Surname { get; }

        string CustomerId { get; }
        string Nickname { get; }
        string UnitId { get; }
        string[] Tags { get; }
        /// <summary>
        /// Id is an int, unlike the string identifiers above.
        /// </summary>
        int Id { get; }

        string VehicleName { get; set; }

        string EmailAddress { get; }

        LocaleType LocaleType { get; set; }

        bool AnnounceSpeedAlerts { get; }
        bool AudibleTurnNotifs { get; }
        bool OffboardAlertsEnabled { get; }
        bool VerbalSpeedAlerts { get; }
        bool EnableAutoZoom { get; }
        double AutoZoomRuleDistanceThresholdForShowManeuver { get; }
        string AutoZoomRuleZoomLevelOnSpeed { get; }

        bool EnableLastMileSatelliteMapView { get; set; }

        /// <summary>
        /// Threshold is in metres, as the name says.
        /// </summary>
        int LastMileSatelliteViewThresholdInMeters { get; set; }

        NightMode NightMode { get; set; }

        bool AllowDriverChangeRoutingSettings { get; set; }
        bool AllowUTurns { get; set; }
        bool UseTollRoads { get; set; }
        bool SameSideRouting { get; set; }

        VehicleType VehicleType { get; set; }
        /// <summary>
        /// Dimensions are stored in centimetres and weight in kilograms whatever DistanceUnits or
        /// WeightUnits say. For example, a 4.1 m height is stored as 410.
        /// </summary>
        double VehicleLengthCm { get; set; }
        double VehicleWidthCm { get; set; }
        double VehicleHeightCm { get; set; }
        double GrossVehicleWeightKg { get; set; }

        UnitSystem DistanceUnits { get; set; }
        WeightUnits WeightUnits { get; set; }

        MotionLockLevel MotionLockLevel { get; set; }

        /// <summary>
        /// Size limits are in bytes.
        /// </summary>
        int FeedbackLogMaxSizeBytes { get; set; }

        int SendLogsMaxSizeBytes { get; set; }

        /// <summary>
        /// Interval is in whole seconds.
        /// </summary>
        int AlertPollingIntervalSeconds { get; set; }

        /// <summary>
        /// Seconds as a double, so fractions are allowed.
        /// </summary>
        double DriverSettingsMinimumSyncIntervalSeconds { get; set; }

        bool LiveTrafficForceDisable { get; set; }
        bool EnableLiveTraffic { get; set; }
        string LiveTrafficAppCode { get; }
        string LiveTrafficAppId { get; set; }
        string LiveTrafficBaseUrl { get; set; }

        string MixpanelToken { get; set; }
        string MixpanelUrl { get; set; }

        ExternalNavEntryPoint LandingPage { get; set; }

        int RouteStatusEtaUpdateInterval { get; set; }

        int RouteStatusPositionsUpdateInterval { get; set; }

        PositionsUpdateTarget RouteStatusPositionsUpdateTarget { get; set; }

        bool ShouldEnableOffboard { get; set; }

        bool IsFleetLevelManifestEnabled { get; set; }

        bool IsMapTrafficLayerEnabled { get; set; }

        bool ShouldEnableWebUserSatisfactionSurvey { get; set; }

        bool RoutingAllowFerries { get; set; }

        string TdeServer { get; set; }

        bool OffboardJVs { get; set; }

        bool ShouldSendStandardRouteFeedback { get; set; }

        bool ShowFeatureSuggestionsOnLogin { get; set; }

        /// <summary>
        /// Hours as a double; for example, 1.5 means 90 minutes.
        /// </summary>
        double BelbemexGracePeriodToUseNavHours { get; set; }

        /// <summary>
        /// Reset the settings to the default values
        /// </summary>
        void ResetToDefaultSettings();

        /// <summary>
        /// Persists the current settings that should be present to nav consumers other than tde.
        /// This is used to prevent writing to the Preferences file unless necessary.
        /// </summary>
        void PersistBaseSettings();

        /// <summary>
        /// Persists all of the current drivers settings from memory by serializing it to json and saving it in a secure way
        /// </summary>
        void PersistAllSettings();

        /// <summary>
        /// Persists all of the drivers general settings only
        /// </summary>
        void PersistGeneralSettings();

        /// <summary>
        /// Persists the drivers routing settings.
        /// </summary>
        void PersisteRoutingSettings();

        /// <summary>
        /// Persists all of the drivers vehicle settings only
        /// </summary>
        void PersistVehicleSettings();
    }
}
