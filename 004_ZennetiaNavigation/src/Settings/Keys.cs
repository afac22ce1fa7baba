/*
 * Holds the fixed string names under which the navigation app's settings are saved and read back.
 * Most names are built by appending a suffix to the private PrefixKey, often with a "settings."
 * segment in between; a few are written out as full literals instead. GetValues uses reflection to
 * list every public constant name. GetDisplayValue and GetKeyValue convert between a full key and
 * its short form by removing or adding SettingsPrefix. No state is shared, so the members can be
 * called in any order.
 */
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Zennetia.Navigation.Settings
{
	/// <summary>
	/// All members are static, so the class is used only as a namespace for constants and helpers.
	/// Because the names are const, the C# compiler copies each string into every assembly that
	/// uses it, so changing a value means recompiling those callers. Changing a string also means
	/// values saved under the old string are no longer found under the new one.
	/// </summary>
	public class Keys
    {
		/// <summary>
		/// Private, so GetValues does not return it, because that method asks reflection for public
		/// fields only. Every key built from it starts with "com.zennetia.navglobal.".
		/// </summary>
		const string PrefixKey = "com.zennetia.navglobal.";

        /// Prefix of almost all keys in the settings file
                public const string SettingsPrefix             = PrefixKey + "settings."                                    ;

                /// <summary>
                /// The Belbemex keys add no "settings." segment, so they do not start with
                /// SettingsPrefix and GetDisplayValue returns them unchanged. For example, this key
                /// stays "com.zennetia.navglobal.BelbemexCustomerId".
                /// </summary>
                public const string BelbemexCustomerId        = PrefixKey + "BelbemexCustomerId"                          ;
                public const string BelbemexDriverId          = PrefixKey + "BelbemexDriverId"                            ;
                public const string BelbemexLicenseCheckInterval= PrefixKey + "BelbemexLicenseCheckInterval"              ;
                public const string BelbemexDeviceIsActive    = PrefixKey + "BelbemexDeviceIsActive"                      ;
                public const string BelbemexNavIsEnabled      = PrefixKey + "BelbemexNavIsEnabled"                        ;
                /// <summary>
                /// Like the other Belbemex keys, this name sits directly under PrefixKey rather
                /// than under SettingsPrefix.
                /// </summary>
                public const string BelbemexTimeDeviceDeactivated= PrefixKey + "BelbemexTimeDeviceDeactivated"            ;
                public const string BelbemexTimeNavDisabled          = PrefixKey + "BelbemexTimeNavDisabled"                      ;
                /// <summary>
                /// The stored name is "BelbemexGracePeriod", which is shorter than the field name.
                /// Saved values live under that exact string.
                /// </summary>
                public const string BelbemexGracePeriodToUseNavHours = PrefixKey + "BelbemexGracePeriod"                          ; // NPT-303
                /// <summary>
                /// Sits directly under PrefixKey with no "settings." segment, so its display value
                /// is the full key.
                /// </summary>
                public const string BelbemexTimeoutLicenseAlerts     = PrefixKey + "BelbemexTimeoutLicenseAlerts"                 ; // NPT-303
                /// <summary>
                /// AccountType and AccountName also sit outside SettingsPrefix, so GetDisplayValue
                /// leaves both unchanged.
                /// </summary>
                public const string AccountType                = PrefixKey + "AccountType"                                  ;
                public const string AccountName                = PrefixKey + "AccountName"                                  ;
				/// <summary>
				/// The "settings." text is written out here rather than taken from SettingsPrefix,
				/// but the joined result is the same, so GetDisplayValue shortens this key to
				/// "InstallationDateTime".
				/// </summary>
				public const string InstallationDateTime       = PrefixKey + "settings.InstallationDateTime"                ;
				/// <summary>
				/// Built the same way as the line above, with the segment spelled out inline, so
				/// the display value is "LastVersionNumber".
				/// </summary>
				public const string LastVersionNumber          = PrefixKey + "settings.LastVersionNumber"                   ;


                /// <summary>
                /// These three keys have no "settings." segment, so GetDisplayValue returns them
                /// whole.
                /// </summary>
                public const string IsTelemetryForMapEnabled   = PrefixKey + "IsTelemetryForMapEnabled"                     ;
                /// <summary>
                /// The stored name is "TTSInstructionPreviewIsEnabled", which has a different word
                /// order from the field name. Saved values live under that exact string.
                /// </summary>
                public const string IsTTSInstructionPreviewEnabled = PrefixKey + "TTSInstructionPreviewIsEnabled"           ;
                        public const string LongRouteSegementThresholdInMeters = PrefixKey + "LongRouteSegementThresholdInMeters"   ;

				/// <summary>
				/// Lies under SettingsPrefix, so its display value is "IsDummyHosEnabled".
				/// </summary>
				public const string IsDummyHosEnabled       = PrefixKey + "settings.IsDummyHosEnabled"                   ;
                /// <summary>
                /// Written as a full literal rather than built from PrefixKey. Its text does not
                /// contain SettingsPrefix, so GetDisplayValue returns it unchanged and GetKeyValue
                /// cannot produce it from a short name.
                /// </summary>
                public const string IsDummyBelbemexHosEnabled = "com.zennetia.navigatoion.settings.IsDummyBelbemexHosEnabled";
				/// <summary>
				/// Despite the missing spaces around the plus sign, the result is SettingsPrefix +
				/// "NavGEEnabled".
				/// </summary>
				public const string NavGEEnabled            =PrefixKey+ "settings.NavGEEnabled"                          ;
                /// <summary>
                /// The stored name is "AllowDriverOverrideRoutingSettings", not the field name.
                /// Saved values live under that exact string.
                /// </summary>
                public const string AllowDriverChangeRoutingSettings = PrefixKey + "settings.AllowDriverOverrideRoutingSettings"   ;

                /// <summary>
                /// The vehicle and routing pairs below have no "settings." segment, so their
                /// display values are the full keys.
                /// </summary>
                public const string LastTimeVehicleSettingsModified             = PrefixKey + "LastTimeVehicleSettingsModified";
                public const string WasVehicleSettingsModified                  = PrefixKey + "WasVehicleSettingsModified";

                public const string LastTimeRoutingSettingsModified             = PrefixKey + "LastTimeRoutingSettingsModified";
                public const string WasRoutingSettingsModified                  = PrefixKey + "WasRoutingSettingsModified";

                /// <summary>
                /// The stored name leaves out "InSeconds", which the field name carries.
                /// </summary>
                public const string MinTimeSpanInSecondsAutoSyncRouteSetting    = PrefixKey + "MinTimeSpanAutoSyncRouteSetting";

                /// <summary>
                /// Lies under SettingsPrefix, so its display value is "ExternalNavEntryPoint".
                /// </summary>
                public const string ExternalNavEntryPoint                       = PrefixKey + "settings.ExternalNavEntryPoint";

                public const string FirstRun                        = PrefixKey + "settings.FirstRun"                       ;
                public const string ApplicationBuildNumber          = PrefixKey + "settings.ApplicationBuildNumber"         ;
                public const string CustomerId                      = PrefixKey + "settings.CustomerId"                     ;
                public const string CustomerName                    = PrefixKey + "settings.CustomerName"                     ;
				/// <summary>
				/// The stored name is "UsernameInput", which differs from the field name
				/// LoginUsername. A lookup by display name must use "UsernameInput".
				/// </summary>
				public const string LoginUsername                   = PrefixKey + "settings.UsernameInput"                  ;
                public const string ExternalLoginToken              = PrefixKey + "settings.ExternalLoginToken"             ;
                public const string ExternalLoginTokenType          = PrefixKey + "settings.ExternalLoginTokenType"         ;
                public const string ExternalLoginDeviceType         = PrefixKey + "settings.ExternalLoginDeviceType"        ;
				public const string LoginToken                      = PrefixKey + "settings.LoginToken"                     ;
				public const string TokenExpiry                     = PrefixKey + "settings.TokenExpiry"                    ;
                public const string TokenExpiryInHours              = PrefixKey + "settings.TokenExpiryInHours"             ;
                public const string LocaleType                      = PrefixKey + "settings.LocaleType"                     ;
                public const string LocaleTypeSelectedFromDidYouKnow = PrefixKey + "settings.LocaleTypeSelectedFromDidYouKnow"   ;
                public const string Units                           = PrefixKey + "settings.Units"                          ;
                public const string DimensionUnits                  = PrefixKey + "settings.DimensionUnits"                 ;
                public const string WeightUnits                     = PrefixKey + "settings.WeightUnits"                    ;
                public const string VehicleType                     = PrefixKey + "settings.VehicleType"                    ;
                public const string AnnounceSpeedAlerts             = PrefixKey + "settings.AnnounceSpeedAlerts"            ;
                public const string VerbalSpeedAlerts               = PrefixKey + "settings.VerbalSpeedAlerts"              ;
                public const string AutoZoom                        = PrefixKey + "settings.AutoZoom"                       ;
                /// <summary>
                /// Written as a full literal whose text does not begin with PrefixKey, because
                /// there is no dot between "zennetia" and "navglobal". SettingsPrefix is not found
                /// in it, so GetDisplayValue returns the key unchanged.
                /// </summary>
                public const string AutoZoomRuleDistanceThresholdForShowManeuver = "com.zennetianavglobal.settings.AutoZoomRuleDistanceThresholdForShowManeuver" ;

                /// <summary>
                /// Same literal form as the line above, so it is also outside SettingsPrefix and
                /// keeps its full text as its display value.
                /// </summary>
                public const string AutoZoomRuleZoomLevelOnSpeed    = "com.zennetianavglobal.settings.AutoZoomRuleZoomLevelOnSpeed" ;

                public const string EnhancedTurnNotifs              = PrefixKey + "settings.EnhancedTurnNotifs"             ;
                public const string AlwaysShowCurrentSpeedAndLimit  = PrefixKey + "settings.AlwaysShowCurrentSpeedAndLimit" ;
                public const string AudibleTurnNotifs               = PrefixKey + "settings.AudibleTurnNotifs"              ;
                /// <summary>
                /// Nests a second segment, so GetDisplayValue gives
                /// "AudibleTurnNotifs.AudibleTurnNotifsVolume". The AudibleTurnNotifs key on the
                /// line above is a leading part of this key.
                /// </summary>
                public const string AudibleTurnNotifsVolume         = PrefixKey + "settings.AudibleTurnNotifs.AudibleTurnNotifsVolume";
                public const string ShouldSendStandardRouteFeedback = PrefixKey + "settings.ShouldSendStandardRouteFeedback";
                public const string DistanceToTurnAnnouncePolicy    = PrefixKey + "settings.DistanceToTurnAnnouncePolicy"    ;
                public const string TimeToTurnAnnouncePolicy        = PrefixKey + "settings.TimeToTurnAnnouncePolicy"       ;
                public const string MinIntervalBetweenSpeechTurnAnnouncePolicy = PrefixKey + "settings.MinIntervalBetweenSpeechTurnAnnouncePolicy" ;
                public const string LoadInfo                        = PrefixKey + "settings.LoadInfo"                       ;
                public const string LoadInfoSelectedFromDidYouKnow  = PrefixKey + "settings.LoadInfoSelectedFromDidYouKnow" ;
                /// <summary>
                /// These four vehicle keys start their suffix with a lowercase letter, for example
                /// "vehicleWidth". That exact case is the saved name, whatever case the field name
                /// uses.
                /// </summary>
                public const string VehicleWidth                    = PrefixKey + "settings.vehicleWidth"                   ;
                public const string VehicleHeight                   = PrefixKey + "settings.vehicleHeight"                  ;
                public const string VehicleLength                   = PrefixKey + "settings.vehicleLength"                  ;
                public const string VehicleWeight                   = PrefixKey + "settings.vehicleWeight"                  ;
                /// <summary>
                /// The suffix repeats "settings", giving "...settings.settingsVehicleId".
                /// GetDisplayValue removes only the dotted SettingsPrefix text, so the result is
                /// "settingsVehicleId".
                /// </summary>
                public const string SettingsVehicleId               = PrefixKey + "settings.settingsVehicleId"              ;
                public const string VehicleSettingsUpdatedDateTime  = PrefixKey + "settings.vehicleSettingsUpdatedDateTime" ;
                public const string SettingsVehicleName             = PrefixKey + "settings.settingsVehicleName"            ;
                public const string DriverEmail                     = PrefixKey + "settings.DriverEmail"                    ;
                public const string Location                        = PrefixKey + "settings.Location"                       ;
                /// <summary>
                /// Uses a lowercase stored suffix, "locationPersistenceThresholdKM".
                /// </summary>
                public const string LocationPersistenceThresholdKM  = PrefixKey + "settings.locationPersistenceThresholdKM" ;
                public const string Heading                         = PrefixKey + "settings.Heading"                        ;
                /// <summary>
                /// The suffixes of JunctionView and the route keys below start with a lowercase
                /// letter, for example "routeAvoidUTurns".
                /// </summary>
                public const string JunctionView                    = PrefixKey + "settings.junctionView"                   ;
                public const string RouteAvoidUTurns                = PrefixKey + "settings.routeAvoidUTurns"               ;
                public const string RouteUseTollRoads               = PrefixKey + "settings.routeUseTollRoads"              ;
				public const string RouteOorThreshold               = PrefixKey + "settings.routeOorThreshold"              ;
                public const string ShouldUseCustomTDEServer        = PrefixKey + "settings.shouldUseCustomTDEServer"       ;
                public const string RouteSameSideRouting            = PrefixKey + "settings.routeSameSideRouting"           ;
				public const string RouteUseHistoricTrafficData     = PrefixKey + "settings.routeUseHistoricTrafficData"    ;
				public const string RouteAvoidFerries               = PrefixKey + "settings.routeAvoidFerries"              ;
                public const string RouteUseLiveTrafficData         = PrefixKey + "settings.routeUseLiveTrafficData"        ;
                public const string MotionLockLevel                 = PrefixKey + "settings.MotionLockLevel"                   ;
                public const string MotionLockAutoTest              = PrefixKey + "settings.MotionLockAutoTest"                ;
                public const string EnableRouteStartTime            = PrefixKey + "settings.EnableRouteStartTime"              ;
                public const string RouteStartTimeUtc               = PrefixKey + "settings.RouteStartTimeUtc"                 ;

                public const string CurrencyType                    = PrefixKey + "settings.CurrencyType"                   ;
                public const string DirectionTravel                 = PrefixKey + "settings.DirectionTravel"                ;
                public const string MapPerspective                  = PrefixKey + "settings.MapPerspective"                 ;
                /// <summary>
                /// The stored name is "RouteTraceColor", without the "Type" the field name ends in.
                /// </summary>
                public const string RouteTraceColorType             = PrefixKey + "settings.RouteTraceColor"                ;
                public const string IsMuted                         = PrefixKey + "settings.IsMuted"                        ;
                public const string MapTilt                         = PrefixKey + "settings.MapTilt"                        ;
                public const string MapOrientation                  = PrefixKey + "settings.MapOrientation"                 ;
                public const string MapAltitude                     = PrefixKey + "settings.MapAltitude"                    ;
                /// <summary>
                /// These two traffic keys have no "settings." segment, so their display values are
                /// the full keys.
                /// </summary>
                public const string IsMapTrafficLayerEnabled        = PrefixKey + "IsMapTrafficLayerEnabled"                ;
				public const string IsSmartTrafficMgrEnabled        = PrefixKey + "IsSmartTrafficMgrEnabled"                ;
				// for features flags
				public const string PreferredGuidanceView           = PrefixKey + "settings.PreferredGuidanceView"          ;
                public const string GpsPlanningModeEnabled          = PrefixKey + "settings.GpsPlanningModeEnabled"         ;
                public const string GpsOorTestModeEnabled           = PrefixKey + "settings.GpsOorTestModeEnabled"          ;
                public const string GpsOorTestModeMinCrowFliesKms   = PrefixKey + "settings.GpsOorTestModeMinCrowFliesKms"  ;
                /// <summary>
                /// Nests a "Gps." segment, so GetDisplayValue gives "Gps.Feeder". The next two keys
                /// likewise become "Gps.FeedIpAddress" and "Gps.FeedPortNumber".
                /// </summary>
                public const string GpsFeeder                       = PrefixKey + "settings.Gps.Feeder"                     ;
                public const string GpsFeedIpAddress                = PrefixKey + "settings.Gps.FeedIpAddress"              ;
                public const string GpsFeedPortNumber               = PrefixKey + "settings.Gps.FeedPortNumber"         ;
                /// <summary>
                /// Unlike the three keys above, this suffix has no "Gps." segment, so its display
                /// value is "GpsFeedFilename".
                /// </summary>
                public const string GpsFeedFilename                 = PrefixKey + "settings.GpsFeedFilename"            ;
                public const string KalmanFilteredGpsUpdateFrequency= PrefixKey + "settings.KalmanFilteredGpsUpdateFrequency" ;
                public const string ShowUnfilteredGps               = PrefixKey + "settings.ShowUnfilteredGps"              ;
                public const string TimeThresholdReportNoGPS        = PrefixKey + "settings.TimeThresholdReportNoGPS"       ;
                public const string SimulatedLocation               = PrefixKey + "settings.SimulatedLocation"              ;
                public const string DisplayCurrentAddress           = PrefixKey + "settings.DisplayCurrentAddress"          ;
                public const string DisplayNextTwoTurns             = PrefixKey + "settings.DisplayNextTwoTurns"            ;
                public const string ResumeDestinationID             = PrefixKey + "settings.ResumeDestinationID"            ;
                /// <summary>
                /// The stored suffix is spelled "ResumeDestionationJobId", which differs from the
                /// field name. Saved values live under that exact string.
                /// </summary>
                public const string ResumeDestinationJobId          = PrefixKey + "settings.ResumeDestionationJobId"        ;
                /// <summary>
                /// Stored in all lowercase as "nightmode".
                /// </summary>
                public const string NightMode                       = PrefixKey + "settings.nightmode"                      ;
                public const string NightModeSelectedFromDidYouKnow = PrefixKey + "settings.NightModeSelectedFromDidYouKnow" ;
                /// <summary>
                /// Has no "settings." segment, so GetDisplayValue leaves it whole.
                /// </summary>
                public const string DataDownloadViaBackgroundService= PrefixKey + "DataDownloadViaBackgroundService"        ;
                public const string DataManifestServer              = PrefixKey + "settings.DataManifestServer"             ;
                public const string IsFleetLevelDataManifestEnabled = PrefixKey + "settings.IsFleetLevelDataManifestEnabled";
                public const string DataManifestUrl                 = PrefixKey + "settings.DataManifestUrl"                ;
                /// <summary>
                /// The stored name is "DefaultAwsDataManifestPath", longer than the field name.
                /// </summary>
                public const string AwsDataManifestPath             = PrefixKey + "settings.DefaultAwsDataManifestPath"     ;
                public const string LocalDataManifestPath           = PrefixKey + "settings.LocalDataManifestPath"          ;
                public const string LocalDataRoot                   = PrefixKey + "settings.LocalDataRoot"                  ;
                public const string DisplayDataManifestPage         = PrefixKey + "settings.DisplayDataManifestPage"        ;
                public const string RoadEditManifestPath            = PrefixKey + "settings.RoadEditManifestPath"           ;
                public const string RoadEditManifestPollIntervalSeconds=PrefixKey + "settings.RoadEditManifestPollIntervalSeconds";
                public const string RoadEditExpiryMinutes           = PrefixKey + "settings.RoadEditExpiryMinutes"          ;
                public const string GeoStreamTilesUrl               = PrefixKey + "settings.GeoStreamTilesUrl"              ;
                public const string GeoStreamServerInfo             = PrefixKey + "settings.GeoStreamServerInfo"            ;
                /// <summary>
                /// The stored suffix is "GeostreamAuthToken", with a lowercase "s" where the field
                /// name has "GeoStream".
                /// </summary>
                public const string GeoStreamAuthToken              = PrefixKey + "settings.GeostreamAuthToken"             ;
				public const string EnableLastMileSatelliteMapView  = PrefixKey + "settings.EnableLastMileSatelliteMapView" ;
				public const string LastMileSatelliteViewThresholdInMeters = PrefixKey + "settings.LastMileSatelliteViewThresholdInMeters";
				public const string EnableSimulateGeoStreamServerUpdated = PrefixKey + "settings.EnableSimulateGeoStreamServerUpdated";
                public const string PathServiceUrl                  = PrefixKey + "settings.PathServiceUrl"                 ;
                public const string PathServicePort                 = PrefixKey + "settings.PathServicePort"                ;
                public const string UsePathService                  = PrefixKey + "settings.UsePathService"                 ;
                public const string PathServiceTimeout              = PrefixKey + "settings.PathServiceTimeout"             ;
                public const string PathServiceAllowFallback        = PrefixKey + "settings.PathServiceAllowFallback"       ;
                public const string PathServiceAllowDetour          = PrefixKey + "settings.PathServiceAllowDetour"         ;
                public const string MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo = PrefixKey + "settings.MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo";
                public const string RoutingRemoteTimeoutSeconds     = PrefixKey + "settings.RoutingRemoteTimeoutSeconds"    ;
                public const string TdeServer                       = PrefixKey + "settings.TdeServer"                      ;
                public const string AlertServerPollingInterval      = PrefixKey + "settings.AlertServerPollingInterval"     ;
                public const string OffboardAlertsEnabled           = PrefixKey + "settings.OffboardAlertsEnabled"          ;
                public const string EnabledAnnouncements            = PrefixKey + "settings.EnabledAnnouncements"           ;
                public const string EnableAA                        = PrefixKey + "settings.EnableAA"                       ;
                public const string TestTimerFrequency              = PrefixKey + "settings.TestTimerFrequency"             ;
                public const string DisplayNameMode                 = PrefixKey + "settings.DisplayNameMode"                ;
                public const string ScreenLockMinBattery            = PrefixKey + "settings.ScreenLockMinBattery"           ;
                /// <summary>
                /// The stored name is "ScreenLockStationary", without "Time".
                /// </summary>
                public const string ScreenLockStationaryTime        = PrefixKey + "settings.ScreenLockStationary"           ;
				/// <summary>
				/// The stored name is "LogToFile", not "AlwaysLogToFile".
				/// </summary>
				public const string AlwaysLogToFile                 = PrefixKey + "settings.LogToFile"                      ;
                public const string DoNavMonLogging                 = PrefixKey + "settings.DoNavMonLogging"                ;
                public const string DoGpsLogging                    = PrefixKey + "settings.DoGpsLogging"                   ;
                public const string FeedbackLogFileSizeInBytes      = PrefixKey + "settings.FeedbackLogFileSizeInBytes"     ;
                /// <summary>
                /// The stored name is "SendLogsSizeBytes", without "Max".
                /// </summary>
                public const string SendLogsMaxSizeBytes            = PrefixKey + "settings.SendLogsSizeBytes"              ;
                public const string EnableSpeedControl              = PrefixKey + "settings.EnableSpeedControl"             ;
                public const string PoiSearchTimeoutSeconds         = PrefixKey + "settings.PoiSearchTimeoutSeconds"        ;
                /// <summary>
                /// The stored name is abbreviated to "DriverSettingsSyncTstamp".
                /// </summary>
                public const string DriverSettingsSyncTimestamp     = PrefixKey + "settings.DriverSettingsSyncTstamp"       ;
                public const string DriverSettingsMinimumSyncIntervalSeconds = PrefixKey + "settings.DriverSettingsMinimumSyncIntervalSeconds" ;
                public const string DriverFirstName                 = PrefixKey + "settings.DriverFirstName"                 ;
                public const string DriverId                        = PrefixKey + "settings.DriverId"                        ;
                public const string DriverMobilePhone               = PrefixKey + "settings.DriverMobilePhone"                ;
                public const string DriverNickname                  = PrefixKey + "settings.DriverNickname"                   ;
                public const string DriverRuleType                  = PrefixKey + "settings.DriverRuleType"                   ;
                public const string DriverSurname                   = PrefixKey + "settings.DriverSurname"                   ;
                public const string DriverTags                      = PrefixKey + "settings.DriverTags"                      ;
                public const string DriverUnitId                    = PrefixKey + "settings.DriverUnitId"                    ;
                public const string DriverUsername                  = PrefixKey + "settings.DriverUsername"               ;
                public const string DriverImagePath                 = PrefixKey + "settings.DriverImagePath"                 ;
				public const string MaxNumRecentPlaces              = PrefixKey + "settings.MaxNumRecentPlaces"              ;
				public const string MaxNumFavourites                = PrefixKey + "settings.MaxNumFavourites"                ;
				public const string MaxNumRecentRoutes              = PrefixKey + "settings.MaxNumRecentRoutes"              ;
                public const string AllowDataDownloadOverCellular   = PrefixKey + "settings.AllowDataDownloadOverCellular"   ;
                public const string HosRetrieveInterval             = PrefixKey + "settings.HosRetrieveInterval"              ;
                /// <summary>
                /// The stored name is "HosExpiredTime", while the field is HosExpireTime.
                /// </summary>
                public const string HosExpireTime                   = PrefixKey + "settings.HosExpiredTime"                   ;
                public const string LiveTrafficForceDisable         = PrefixKey + "settings.LiveTrafficForceDisable"         ;
                public const string LiveTrafficAppCode              = PrefixKey + "settings.LiveTrafficAppCode"              ;
                public const string LiveTrafficAppId                = PrefixKey + "settings.LiveTrafficAppId"              ;
                public const string LiveTrafficBaseUrl              = PrefixKey + "settings.LiveTrafficBaseUrl"              ;
                public const string MixpanelToken                   = PrefixKey + "settings.MixpanelToken"                   ;
                public const string MixpanelUrl                     = PrefixKey + "settings.MixpanelUrl"                   ;
                public const string EnableRouteStatusReporting      = PrefixKey + "settings.EnableRouteStatusReporting"   ;
                public const string ShouldUseAlternateNavMonUrl     = PrefixKey + "settings.ShouldUseAlternateNavMonUrl"   ;
                public const string AlternateNavMonUrl              = PrefixKey + "settings.AlternateNavMonUrl"            ;
                public const string AlternateNavMonCustomerId       = PrefixKey + "settings.AlternateNavMonCustomerId"      ;
                /// <summary>
                /// The suffix starts with a dot instead of "settings.", so the joined key has two
                /// dots in a row after "navglobal". It does not contain SettingsPrefix, so
                /// GetDisplayValue returns it whole. Saved values live under that exact string.
                /// </summary>
                public const string AlternateNavMonAuthToken        = PrefixKey + ".AlternateNavMonAuthToken"              ;
                public const string ShouldUseAlternateGlympseApiUrl = PrefixKey + "settings.ShouldUseAlternateGlympseApiUrl";
                public const string AlternateGlympseApiUrl          = PrefixKey + "settings.AlternateGlympseApiUrl"        ;
                public const string RouteStatusEtaUpdateInterval    = PrefixKey + "settings.RouteStatusEtaUpdateInterval"  ;
                public const string RouteStatusPositionsUpdateInterval = PrefixKey + "settings.RouteStatusPositionsUpdateInterval" ;
                public const string RouteStatusPositionsUpdateTarget=PrefixKey + "settings.RouteStatusPositionsUpdateTarget"        ;
                public const string FakeJobId                       = PrefixKey + "settings.FakeJobId"                        ;
                public const string ShouldEnableOffboard            = PrefixKey + "settings.ShouldEnableOffboard"             ;
                public const string ShouldDisplayOffboardRouteIndicator= PrefixKey + "settings.ShouldDisplayOffboardRouteIndicator"  ;
                public const string DisableOnboardRoutingWhenOffboardEnabled= PrefixKey + "settings.DisableOnboardRoutingWhenOffboardEnabled"  ;
                public const string IsMemoryUsageWatcherEnabled     = PrefixKey + "settings.IsMemoryUsageWatcherEnabled";
                public const string ShouldFilterUnnecessaryMapUpdate= PrefixKey + "settings.ShouldFilterUnnecessaryMapUpdate";
                public const string AwsS3DataPathUrl                = PrefixKey + "settings.AwsS3DataPathUrl"               ;
                /// <summary>
                /// Written as a full literal whose text reads "navgloba" rather than "navglobal".
                /// SettingsPrefix is therefore not found in it, and GetDisplayValue returns the key
                /// unchanged.
                /// </summary>
                public const string ShouldEnableWebUserSatisfactionSurvey = "com.zennetia.navgloba.settings.ShouldEnableWebUserSatisfactionSurvey" ;
                public const string OffboardJVs                     = PrefixKey + "settings.OffboardJVs"                     ;

                // Feedback Solicitation
                public const string DateLastSolicitedSurvey         = PrefixKey + "settings.DateLastSolicitedSurvey"        ;
                /// <summary>
                /// This and the survey keys below lie under SettingsPrefix, so each display value
                /// is the suffix alone, for example "CountRoutesGenerated".
                /// </summary>
                public const string MinCountRoutesGeneratedForSolicitedSurvey = PrefixKey + "settings.MinCountRoutesGeneratedForSolicitedSurvey";
                public const string CountRoutesGenerated            = PrefixKey + "settings.CountRoutesGenerated"           ;
                public const string MinDaysSinceLastSolicitedSurvey = PrefixKey + "settings.MinDaysSinceLastSolicitedSurvey";
                public const string MinHoursSinceLastInstallationForSolicitedSurvey = PrefixKey + "settings.MinHoursSinceLastInstallationForSolicitedSurvey" ;
                public const string MaxCountPromptOfSolicitedSurvey = PrefixKey +"settings.MaxCountPromptOfSolicitedSurvey" ;
                public const string CountPromptOfSolicitedSurvey    = PrefixKey + "settings.CountPromptOfSolicitedSurvey"   ;
                public const string UnsolicitedSurveyLimit          = PrefixKey + "settings.UnsolicitedSurveyLimit"         ;

                // Feature Suggestion
                public const string NavigramBannerRotationDurationInSec = PrefixKey + "settings.NavigramBannerRotationDuration";
                public const string NavUnits                        = PrefixKey + "settings.NavUnits"                       ;
                public const string ShouldShowFeatureSuggestionsOnLogin= PrefixKey + "settings.ShouldShowFeatureSuggestionsOnLogin";
                public const string ShouldShowFeatureSuggestionsOnUpdate= PrefixKey + "settings.ShouldShowFeatureSuggestionsOnUpdate";
                public const string LastCheckedAppVersionForDidYouKnowPrompt= PrefixKey + "settings.LastCheckedAppVersionForDidYouKnowPrompt";
                public const string IsNewLogin                      = PrefixKey + "settings.IsNewLogin"                     ;
                public const string IsDidYouKnowEnabled             = PrefixKey + "settings.IsDidYouKnowEnabled"            ;
                public const string NavUnitsSelectedFromDidYouKnow  = PrefixKey + "settings.NavUnitsSelectedFromDidYouKnow" ;
                public const string ShouldSupressFeedbackSentToast  = PrefixKey + "settings.ShouldSupressFeedbackSentToast" ;
                /// <summary>
                /// The stored name is "IsWhatsNewAlertDisplayed", without "Already".
                /// </summary>
                public const string IsWhatsNewAlertDisplayedAlready = PrefixKey + "settings.IsWhatsNewAlertDisplayed"       ;
                public const string VehicleSettingsPageSelectedFromDidYouKnow=PrefixKey + "settings.VehicleSettingsPageSelectedFromDidYouKnow";
                public const string RoutingSettingsPageSelectedFromDidYouKnow=PrefixKey + "settings.RoutingSettingsPageSelectedFromDidYouKnow";
                public const string SearchingForLocationsSelectedFromDidYouKnow=PrefixKey + "settings.SearchingForLocationsSelectedFromDidYouKnow";

                public const string DateLastUnsolicitedSurvey       = PrefixKey + "settings.DateLastUnsolicitedSurvey"      ;
                public const string CountUnsolicitedSurveyRequested = PrefixKey + "settings.CountUnsolicitedSurveyRequested";
                /// <summary>
                /// The stored suffix keeps the field's own spelling,
                /// "RecievedVehicleSettingsFromIntegratedApp", so a lookup by name must match it
                /// letter for letter.
                /// </summary>
                public const string RecievedVehicleSettingsFromIntegratedApp       = PrefixKey + "settings.RecievedVehicleSettingsFromIntegratedApp"   ; // NPT-477

                public const string LastTimeFetchMarkerCategory         = PrefixKey + "settings.LastTimeFetchMarkerCategory"   ;
                public const string MinFetchMarkerCategoryDurationMinutes= PrefixKey + "settings.MinFetchMarkerCategoryDurationMinutes";
                /// <summary>
                /// RestrictedRegions and DeviceId have no "settings." segment, so GetDisplayValue
                /// returns them whole.
                /// </summary>
                public const string RestrictedRegions                   = PrefixKey+"RestrictedRegions"                          ;
                
                public const string DeviceId = PrefixKey+"DeviceId"                                                         ;
                /// <summary>
                /// The three data usage report keys lie under SettingsPrefix, so their display
                /// values are their suffixes.
                /// </summary>
                public const string IsTripDataUsageReportEnabled        = PrefixKey + "settings.IsTripDataUsageReportEnabled"   ; // DA-61253
                public const string IsScheduledDataUsageReportEnabled   = PrefixKey + "settings.IsScheduledDataUsageReportEnabled"; // DA-61253
                public const string ScheduledDataUsageReportIntervalMins= PrefixKey + "settings.ScheduledDataUsageReportIntervalMins"; // DA-61253

                /// <summary>
                /// Lists every public static field of Keys as its string value, and all of those
                /// fields are the const strings above. The list includes SettingsPrefix itself but
                /// leaves out the private PrefixKey. Reflection does not promise declaration order,
                /// so the list should be treated as unordered.
                /// </summary>
                public static IList<string> GetValues()
		{
			// FlattenHierarchy also brings in public static fields from base types, and Keys
			// derives straight from object. Adding a public static readonly field here would make
			// GetRawConstantValue throw, because that call works only on const fields.
			var fields = typeof (Keys).GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
			// GetRawConstantValue returns the literal stored in the const field, and "as string"
			// keeps it as text. The result is a new List, so callers may change it without
			// affecting anything else.
			return fields.Select(x => x.GetRawConstantValue() as string).ToList();
		}

		/// <summary>
		/// Turns a full key into its short form by removing SettingsPrefix. For example, Keys.Units
		/// becomes "Units". A key without that prefix, such as Keys.AccountType, comes back
		/// unchanged. A null key returns null through the ?. operator.
		/// </summary>
		public static string GetDisplayValue (string key)
		{
			// Replace removes every place SettingsPrefix appears, not just the start, and it
			// matches by ordinal comparison. An empty string returns empty.
			return key?.Replace(SettingsPrefix, "");
		}

		/// <summary>
		/// Does the reverse of GetDisplayValue for keys under SettingsPrefix: "Units" becomes
		/// "com.zennetia.navglobal.settings.Units", which equals Keys.Units. A null key returns
		/// null, and an empty string returns SettingsPrefix itself.
		/// </summary>
		public static string GetKeyValue (string key)
		{
			// The prefix is added without checking whether the key already has it. So passing
			// Keys.AccountType, whose display value is the full key, gives
			// "com.zennetia.navglobal.settings.com.zennetia.navglobal.AccountType". A round trip
			// gives back the original key only for keys that start with SettingsPrefix.
			return key == null ? null : SettingsPrefix + key;
		}
    }
}
