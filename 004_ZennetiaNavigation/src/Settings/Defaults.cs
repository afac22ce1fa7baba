/*
 * Holds the program's built-in setting defaults in one static dictionary keyed by the names in
 * Keys, and lets other code read them by key. Initialize picks a local data directory and hands
 * that same dictionary to a DefaultsAdapterInitializer, which then runs its config-file step. Any
 * exception in that setup is logged and swallowed. Get returns a typed value, with a fallback when
 * the key is missing or holds another type. GetCaseCorrectKey maps a key written in any letter
 * case to its stored spelling, and GetValueTypeForKey reports a stored default's runtime type. All
 * three read the one dictionary, so they see whatever state it is in after Initialize.
 */
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Constants;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Mapping;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;
using System.Linq;
using Zennetia.Navigation.Core.Gps;
using System;
using System.Collections.Generic;
using LanguageExt;
using DefaultsKeys = Zennetia.Navigation.Settings.Keys;
using RouteTraceColorType = Zennetia.Navigation.Constants.RouteTraceColorType;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Being static, its fields are set up once, in textual order, before first use, and every
    /// caller shares the same dictionary.
    /// </summary>
    public static class Defaults
    {
        /// <summary>
        /// Within this class, only this method passes _defaults to outside code. The other methods
        /// only read it, so any read made before Initialize runs returns the values listed in the
        /// initializer below.
        /// </summary>
        public static void Initialize(IPlatform platform)
        {
            // Everything is wrapped so that a failure in the path lookup, the adapter setup or the
            // config step never reaches the caller.
            try
            {
                // The candidate directory is the platform's external SD copy data path with a
                // fixed folder name appended; Path.Combine adds a separator if one is needed.
                string path = System.IO.Path.Combine(platform.GetExternalSdCopyDataPath(), "com.zennetia.navge.localdata");
                // If that folder is absent, the auxiliary data path is used instead.
                // Directory.Exists also returns false for an invalid or inaccessible path, so
                // those cases fall back as well.
                if (!System.IO.Directory.Exists(path))
                    path = Platform.AuxillaryDataPath;
                // A new initializer is created on each call to Initialize.
                DefaultsAdapterInitializer defaultsAdapterInitilizer = new DefaultsAdapterInitializer();
                // Order matters here. The adapter is first given the dictionary and the chosen
                // path, and UpdateDefaultsFromConfigFile is then called on whatever
                // InitializeDefaultsAdapter returns. The dictionary is passed by reference, so any
                // entries the adapter changes are the ones Get later returns.
                defaultsAdapterInitilizer
                    .InitializeDefaultsAdapter(_defaults, path)
                    .UpdateDefaultsFromConfigFile();
            }
            catch (Exception e)
            {
                // The exception is turned into its ToString text, which includes the stack trace,
                // and Initialize returns normally. The dictionary keeps whatever entries it held
                // when the exception was thrown.
                Logger.Log("Exception in class Defaults static initializer: " + e);
            }
        }

        /// <summary>
        /// This must stay above _defaults. Static field initializers run in textual order, so if it
        /// were moved below, the vehicle entries in _defaults would be built from the enum's zero
        /// value instead of VehicleType.Unknown.
        /// </summary>
        private static VehicleType _defaultVehicleType = VehicleType.Unknown;

        /// <summary>
        /// Values are boxed as object, and each literal fixes the stored type: 6.0 and 0d are
        /// double, 30 is int, and DriverSettingsSyncTimestamp stores a long of ticks. Arithmetic is
        /// done once at type initialization. For example, 120 * 1000 gives 120000 ms, 10*60 gives
        /// 600 seconds, 512 * 1024 gives 524288 bytes, 3.0 * 24.0 gives 72.0 hours, and
        /// 24*1.0*60*60 gives the double 86400.0. RouteStartTimeUtc holds the UtcNow of that single
        /// moment. The collection initializer calls Add for each entry, so every key must appear
        /// only once; a repeated key throws during type initialization.
        /// </summary>
        private static Dictionary<string, Object> _defaults = new Dictionary<string, Object>
        {
            {DefaultsKeys.InstallationDateTime, DateTime.MinValue},
            {DefaultsKeys.LastVersionNumber, "1.0.0"},
            {DefaultsKeys.DeviceId, string.Empty},

            {DefaultsKeys.BelbemexCustomerId, string.Empty},
            {DefaultsKeys.BelbemexDriverId, string.Empty},
            {DefaultsKeys.BelbemexLicenseCheckInterval, 6.0/*hours*/},
            {DefaultsKeys.BelbemexDeviceIsActive, true},
            {DefaultsKeys.BelbemexNavIsEnabled, true},
            {DefaultsKeys.BelbemexTimeDeviceDeactivated, DateTime.MaxValue},
            {DefaultsKeys.BelbemexTimeNavDisabled, DateTime.MaxValue},
            {DefaultsKeys.BelbemexGracePeriodToUseNavHours, 24.0/*hours*/},
            {DefaultsKeys.BelbemexTimeoutLicenseAlerts, 30 /*minutes*/},

            {DefaultsKeys.AccountType, AuthServices.Platform.Unknown},
            {DefaultsKeys.AccountName, string.Empty},
            {DefaultsKeys.WasVehicleSettingsModified, false},

            {DefaultsKeys.IsTTSInstructionPreviewEnabled, false},

            {DefaultsKeys.LongRouteSegementThresholdInMeters, 8000.0},

            {DefaultsKeys.IsDummyHosEnabled, false},
            {DefaultsKeys.IsDummyBelbemexHosEnabled, false},
            {DefaultsKeys.IsTelemetryForMapEnabled, false},

            {DefaultsKeys.NavGEEnabled, false},
            {DefaultsKeys.AllowDriverChangeRoutingSettings, true},
            {DefaultsKeys.LastTimeRoutingSettingsModified, DateTime.MinValue}, // UTC
            {DefaultsKeys.LastTimeVehicleSettingsModified, DateTime.MinValue}, // UTC

            {DefaultsKeys.MinTimeSpanInSecondsAutoSyncRouteSetting, 4 /*hours*/*60*60},

            {DefaultsKeys.AlertServerPollingInterval, 24 /*hours*/*60*60},
            {DefaultsKeys.AnnounceSpeedAlerts, true},
            {DefaultsKeys.OffboardAlertsEnabled, false},
            {DefaultsKeys.CurrencyType, CurrencyType.USD},
            {DefaultsKeys.CustomerId, string.Empty},
            {DefaultsKeys.CustomerName, "unset"},

            {DefaultsKeys.DataManifestServer, "http://127.0.0.1:5080"},
            {DefaultsKeys.IsFleetLevelDataManifestEnabled, false},
            {DefaultsKeys.DataManifestUrl, ""},
            {DefaultsKeys.AwsDataManifestPath, "navge-manifests/QuailWorld"},
            {DefaultsKeys.AwsS3DataPathUrl, "http://127.0.0.1:5080/navge-data/Junction/"},
            {DefaultsKeys.LocalDataManifestPath, ""},
            {DefaultsKeys.LocalDataRoot, "sdcard"},
            {DefaultsKeys.DisplayDataManifestPage, true},
            {DefaultsKeys.RoadEditManifestPath, "navge-manifests/roadedits"},
            {DefaultsKeys.DataDownloadViaBackgroundService, true},
            {DefaultsKeys.RoadEditManifestPollIntervalSeconds, 10 /*minutes*/*60},
            {DefaultsKeys.RoadEditExpiryMinutes, 5 /*hours*/*60},


            {DefaultsKeys.DirectionTravel, DirectionTravelType.TravelUp},
            {DefaultsKeys.DisplayCurrentAddress, true},
            {DefaultsKeys.DisplayNameMode, DisplayNameMode.PrimaryName},
            {DefaultsKeys.GeoStreamTilesUrl, "http://127.0.0.1:5080/geostream"},
            {DefaultsKeys.GeoStreamServerInfo, string.Empty},

            {DefaultsKeys.PathServiceUrl, "https://pathservice-prod.fleetnav.example"},
            {DefaultsKeys.PathServicePort, 443},
            {DefaultsKeys.UsePathService, true},
            {DefaultsKeys.PathServiceTimeout, 120 * 1000 /*2 minutes*/},
            {DefaultsKeys.PathServiceAllowFallback, true},
            {DefaultsKeys.PathServiceAllowDetour, false},

            {DefaultsKeys.EnableSimulateGeoStreamServerUpdated, false},
            {DefaultsKeys.MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo, 60000},
            {DefaultsKeys.EnableLastMileSatelliteMapView, true},
            {DefaultsKeys.LastMileSatelliteViewThresholdInMeters, 1609},
            {DefaultsKeys.IsMapTrafficLayerEnabled, true},
            {DefaultsKeys.IsSmartTrafficMgrEnabled, true},
            {DefaultsKeys.RoutingRemoteTimeoutSeconds, 5},
            {DefaultsKeys.DisplayNextTwoTurns, true},
            {DefaultsKeys.DriverSettingsSyncTimestamp, DateTimeHelper.Epoch.Ticks},
            {DefaultsKeys.DriverSettingsMinimumSyncIntervalSeconds, 24 /*hours*/*1.0*60*60},
            {DefaultsKeys.DriverEmail, string.Empty},
            {DefaultsKeys.DriverFirstName, string.Empty},
            {DefaultsKeys.DriverId, 0},
            {DefaultsKeys.DriverImagePath, string.Empty},
            {DefaultsKeys.DriverMobilePhone, string.Empty},
            {DefaultsKeys.DriverNickname, string.Empty},
            {DefaultsKeys.DriverRuleType, string.Empty},
            {DefaultsKeys.DriverSurname, string.Empty},
            {DefaultsKeys.DriverTags, string.Empty},
            {DefaultsKeys.DriverUnitId, string.Empty},
            {DefaultsKeys.DriverUsername, "unset"},
            {DefaultsKeys.ExternalNavEntryPoint, ExternalNavEntryPoint.RouteOverview},
            {DefaultsKeys.FirstRun, true},
            {DefaultsKeys.ApplicationBuildNumber, -1},
            {DefaultsKeys.GpsFeeder, GpsFeederType.Gps},
            {DefaultsKeys.GpsFeedIpAddress, "localhost"},
            {DefaultsKeys.GpsFeedPortNumber, 12000},
            {DefaultsKeys.KalmanFilteredGpsUpdateFrequency, 500},
            {DefaultsKeys.GpsFeedFilename, "chch_gps_trace.txt"},
            {DefaultsKeys.GpsPlanningModeEnabled, false},
            {DefaultsKeys.GpsOorTestModeEnabled, false},
            {DefaultsKeys.GpsOorTestModeMinCrowFliesKms, 10},
            {DefaultsKeys.JunctionView, true},
            {DefaultsKeys.LocaleType, LocaleType.en_US},
            {DefaultsKeys.LocaleTypeSelectedFromDidYouKnow, false},
            {DefaultsKeys.LoadInfo, "None"},
            {DefaultsKeys.LoadInfoSelectedFromDidYouKnow, false},
            {DefaultsKeys.Location, "43.651102, -79.371873"},
            {DefaultsKeys.LocationPersistenceThresholdKM, 1},
            {DefaultsKeys.Heading, 0d},
            {DefaultsKeys.ExternalLoginToken, string.Empty},
            {DefaultsKeys.ExternalLoginTokenType, "None"},
            {DefaultsKeys.ExternalLoginDeviceType, string.Empty},
            {DefaultsKeys.LoginToken, string.Empty},
            {DefaultsKeys.MapOrientation, InteractiveMapDelegate.MapOrientation.Vehicle},
            {DefaultsKeys.MapAltitude, 500.0},
            {DefaultsKeys.MapPerspective, MapPerspectiveType.TwoPointFiveD},
            {DefaultsKeys.MapTilt, Math.PI/4},
            {DefaultsKeys.MotionLockLevel, MotionLockLevel.None},
            {DefaultsKeys.MotionLockAutoTest, false},
            {DefaultsKeys.IsMuted, false},
            {DefaultsKeys.NightMode, NightMode.Auto},
            {DefaultsKeys.NightModeSelectedFromDidYouKnow, false},
            {DefaultsKeys.PreferredGuidanceView, 0},
            {DefaultsKeys.RouteAvoidUTurns, true},
            {DefaultsKeys.RouteSameSideRouting, false},
            {DefaultsKeys.RouteOorThreshold, 30d},
            {DefaultsKeys.RouteAvoidFerries, true},
            {DefaultsKeys.RouteUseHistoricTrafficData, true},
            {DefaultsKeys.RouteUseLiveTrafficData, false},
            {DefaultsKeys.RouteTraceColorType, RouteTraceColorType.Blue},
            {DefaultsKeys.RouteUseTollRoads, true},
            {DefaultsKeys.ShowUnfilteredGps, false},
            {DefaultsKeys.SimulatedLocation, string.Empty},





            {DefaultsKeys.TdeServer, "api.fleetnav.example"},
            {DefaultsKeys.TokenExpiry, string.Empty},
            {DefaultsKeys.TokenExpiryInHours, 30 * 24.0},
            {DefaultsKeys.Units, UnitSystem.ImperialFeet},

            {DefaultsKeys.LoginUsername, string.Empty},

            {DefaultsKeys.VehicleHeight, NavVehicleSpec.DefaultHeight(_defaultVehicleType)},
            {DefaultsKeys.VehicleLength, NavVehicleSpec.DefaultLength(_defaultVehicleType)},
            {DefaultsKeys.VehicleType, _defaultVehicleType},
            {DefaultsKeys.VehicleWeight, NavVehicleSpec.DefaultWeight(_defaultVehicleType)},
            {DefaultsKeys.VehicleWidth, NavVehicleSpec.DefaultWidth(_defaultVehicleType)},
            {DefaultsKeys.SettingsVehicleId, string.Empty},
            {DefaultsKeys.SettingsVehicleName, string.Empty},
            {DefaultsKeys.VerbalSpeedAlerts, true},
            {DefaultsKeys.AutoZoom, true},
            {DefaultsKeys.AutoZoomRuleDistanceThresholdForShowManeuver, 3500.0},
            {DefaultsKeys.AutoZoomRuleZoomLevelOnSpeed, "[0,16],[75,15],[100,14],[120,13]"},
            {DefaultsKeys.EnhancedTurnNotifs, true},
            {DefaultsKeys.AudibleTurnNotifs, false},
            {DefaultsKeys.AudibleTurnNotifsVolume, AudibleTurnAlertVolume.High},
            {DefaultsKeys.DimensionUnits, DimensionUnits.ft},
            {DefaultsKeys.WeightUnits, WeightUnits.lb},
            {DefaultsKeys.ResumeDestinationID, -1},
            {DefaultsKeys.ResumeDestinationJobId, ""},
            {DefaultsKeys.AlwaysShowCurrentSpeedAndLimit, false},
            {DefaultsKeys.ShouldSendStandardRouteFeedback, true},

            {DefaultsKeys.DistanceToTurnAnnouncePolicy, "[200000,20000],[20000,6100],[6000,2100],[2000,1750],[1000,450]" },
            {DefaultsKeys.TimeToTurnAnnouncePolicy, "20,5" },
            {DefaultsKeys.MinIntervalBetweenSpeechTurnAnnouncePolicy, 10 },
            {DefaultsKeys.AlwaysLogToFile, true},
            {DefaultsKeys.DoNavMonLogging, true},
            {DefaultsKeys.DoGpsLogging, false},
            {DefaultsKeys.EnabledAnnouncements, true},
            {DefaultsKeys.EnableAA, true},
            {DefaultsKeys.FakeJobId, ""},
            {DefaultsKeys.ScreenLockMinBattery, 20},
            {DefaultsKeys.ScreenLockStationaryTime, 600},
            {DefaultsKeys.TestTimerFrequency, 0},
            {DefaultsKeys.FeedbackLogFileSizeInBytes, 0 },
            {DefaultsKeys.SendLogsMaxSizeBytes, 512 * 1024},
            {DefaultsKeys.EnableSpeedControl, true},
            {DefaultsKeys.EnableRouteStartTime, false}, // Whether or not to offset the Route startTime from default.
            {DefaultsKeys.RouteStartTimeUtc, DateTime.UtcNow}, // To specify the Routes startTime value.
            {DefaultsKeys.PoiSearchTimeoutSeconds, 30}, // Timout period for Poi Searches in seconds.

            // Favourites settings
            {DefaultsKeys.MaxNumRecentPlaces, 100},
            {DefaultsKeys.MaxNumFavourites, 100},
            {DefaultsKeys.MaxNumRecentRoutes, 50},
            {DefaultsKeys.AllowDataDownloadOverCellular, false},

            //HOS
            {DefaultsKeys.HosExpireTime, 180},
            {DefaultsKeys.HosRetrieveInterval, 20},

            //LiveTraffic
            {DefaultsKeys.LiveTrafficForceDisable, true},
            {DefaultsKeys.LiveTrafficAppId, String.Empty},
            {DefaultsKeys.LiveTrafficAppCode, String.Empty},
            {DefaultsKeys.LiveTrafficBaseUrl, @"http://127.0.0.1:5080/traffic/flow.xml"},

            {DefaultsKeys.MixpanelToken, Constants.Constants.GetMixPanelToken()},
            {DefaultsKeys.MixpanelUrl, "http://api.mixpanel.com/"},

            // Route Status Reporting
            { DefaultsKeys.EnableRouteStatusReporting, false},
            { DefaultsKeys.ShouldUseAlternateNavMonUrl, false},
            { DefaultsKeys.AlternateNavMonUrl, "http://localhost"},
            { DefaultsKeys.AlternateNavMonAuthToken, ""},
            { DefaultsKeys.ShouldUseAlternateGlympseApiUrl, false},
            { DefaultsKeys.AlternateGlympseApiUrl, ""},
            { DefaultsKeys.RouteStatusEtaUpdateInterval, 30},
            { DefaultsKeys.RouteStatusPositionsUpdateInterval, 10},
            { DefaultsKeys.RouteStatusPositionsUpdateTarget, PositionsUpdateTarget.Platform},

            // Offboarding Integration
            { DefaultsKeys.ShouldEnableOffboard, false },
            { DefaultsKeys.ShouldDisplayOffboardRouteIndicator, false},
            { DefaultsKeys.DisableOnboardRoutingWhenOffboardEnabled, false},

            // Memory Usage
            { DefaultsKeys.IsMemoryUsageWatcherEnabled, false},

            // Map Update
            { DefaultsKeys.ShouldFilterUnnecessaryMapUpdate, true },

            // User Satisfaction Surveys
						{ DefaultsKeys.ShouldEnableWebUserSatisfactionSurvey, true },
            { DefaultsKeys.OffboardJVs, true },
            { DefaultsKeys.MinDaysSinceLastSolicitedSurvey, 14.0 },
            { DefaultsKeys.MinHoursSinceLastInstallationForSolicitedSurvey, 3.0 * 24.0 },
            { DefaultsKeys.MaxCountPromptOfSolicitedSurvey, 3 },
            { DefaultsKeys.CountUnsolicitedSurveyRequested, 0 },
            { DefaultsKeys.CountPromptOfSolicitedSurvey, 0 },
            { DefaultsKeys.MinCountRoutesGeneratedForSolicitedSurvey, 3 },
            { DefaultsKeys.DateLastSolicitedSurvey, DateTime.MaxValue },
            { DefaultsKeys.CountRoutesGenerated, 0},

            //navigram
            { DefaultsKeys.NavigramBannerRotationDurationInSec, 10 }, // in seconds

            // Feature Suggestion
            { DefaultsKeys.NavUnits, NavUnits.Automatic },

            { DefaultsKeys.ShouldShowFeatureSuggestionsOnLogin, true },
            { DefaultsKeys.ShouldShowFeatureSuggestionsOnUpdate, false },
            { DefaultsKeys.LastCheckedAppVersionForDidYouKnowPrompt, "1.0" },
            { DefaultsKeys.IsNewLogin, true },
            { DefaultsKeys.IsDidYouKnowEnabled, true },
            { DefaultsKeys.NavUnitsSelectedFromDidYouKnow, false },

            { DefaultsKeys.ShouldSupressFeedbackSentToast, false},
            { DefaultsKeys.IsWhatsNewAlertDisplayedAlready, false },
            { DefaultsKeys.VehicleSettingsPageSelectedFromDidYouKnow, false },
            { DefaultsKeys.RoutingSettingsPageSelectedFromDidYouKnow, false },
            { DefaultsKeys.SearchingForLocationsSelectedFromDidYouKnow, false },

            { DefaultsKeys.ShouldUseCustomTDEServer, false },

            // Flag to check if we have received the vehicle settings from the integrated app (Junction/Genius).
            { DefaultsKeys.RecievedVehicleSettingsFromIntegratedApp, false },

            // PointOfInterest MarkerCategory
            { DefaultsKeys.LastTimeFetchMarkerCategory, DateTime.MinValue },
            { DefaultsKeys.MinFetchMarkerCategoryDurationMinutes, 6/*hours*/*60 },

            // Unsolicited Survey
            { DefaultsKeys.UnsolicitedSurveyLimit, 2 },
            { DefaultsKeys.DateLastUnsolicitedSurvey, DateTime.MaxValue },

            { DefaultsKeys.IsTripDataUsageReportEnabled, false },
            { DefaultsKeys.IsScheduledDataUsageReportEnabled, false },
            { DefaultsKeys.ScheduledDataUsageReportIntervalMins, 60 },
            { DefaultsKeys.TimeThresholdReportNoGPS, 5*60 }
        };

        /// <summary>
        /// Returns the stored default only when the key exists and the boxed value is exactly of a
        /// type assignable to T. Otherwise it logs and falls back: an empty string for string, and
        /// default(T) for anything else. A null key makes ContainsKey throw ArgumentNullException,
        /// unlike the two lookup helpers below.
        /// </summary>
        public static T Get<T>(string key)
        {
            // The is test does not convert numbers. BelbemexTimeoutLicenseAlerts is stored as int
            // 30, so Get<int> returns 30 but Get<double> fails this test and returns 0.0.
            // Likewise, MinTimeSpanInSecondsAutoSyncRouteSetting holds int 14400, not a double.
            if (_defaults.ContainsKey(key) && _defaults[key] is T)
            {
                // This unboxing cast cannot fail, because the is check above already passed.
                return (T) _defaults[key];
            }

            // The same "not found" message is logged whether the key is absent or present with a
            // different value type.
            Logger.Log("Default for key '" + key + "' not found");

            // String callers get an empty string rather than null, so they can use the result
            // without a null check.
            if (typeof (T) == typeof (string))
            {
                // The cast goes through object because the compiler will not convert string to an
                // unconstrained T directly.
                return (T) (object) string.Empty;
            }

            // For other types this is the zero value: 0, false, DateTime.MinValue, an enum's zero
            // member, or null for reference types.
            return default(T);
        }

        /// <summary>
        /// Dictionary lookups here are case-sensitive, because the dictionary uses the default
        /// string comparer. This method scans every entry with an ordinal ignore-case comparison
        /// and returns the stored key's exact spelling, or None. For example, a lowercased form of
        /// a key maps back to the casing used in Keys.
        /// </summary>
        public static Option<string> GetCaseCorrectKey(string keyCaseInsensitive)
        {
            // Starts as None, which is returned for null, empty or unmatched input.
            Option<string> correctKey = None;

            // The guard skips the scan for null or empty input.
            if (!string.IsNullOrEmpty(keyCaseInsensitive))
            {
                // This is a linear pass over all entries, because the dictionary offers no
                // case-insensitive lookup.
                foreach (var defaultPair in _defaults)
                    if (string.Equals(keyCaseInsensitive, defaultPair.Key, StringComparison.OrdinalIgnoreCase))
                    {
                        // The string key converts implicitly to Some(key).
                        correctKey = defaultPair.Key;
                        // The scan stops at the first match in enumeration order.
                        break;
                    }
            }
            // The result is None or Some, never null, so callers branch on the Option.
            return correctKey;
        }

        /// <summary>
        /// Reports the runtime type of a stored default, as fixed by its literal. For example,
        /// PathServicePort gives Int32, MapTilt gives Double, TokenExpiryInHours (30 * 24.0) gives
        /// Double, and VehicleType gives the enum type. The lookup is case-sensitive;
        /// GetCaseCorrectKey can normalise a key first.
        /// </summary>
        public static Type GetValueTypeForKey(string key)
        {
            // Null, empty and unknown keys all yield null instead of throwing.
            return !string.IsNullOrEmpty(key) && _defaults.ContainsKey(key) ? _defaults[key].GetType() : null;
        }
    }
}
