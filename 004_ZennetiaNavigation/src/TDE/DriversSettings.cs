/*
 * Holds a driver's navigation settings and copies them into a preference service. Most settings
 * are Option-backed: a setter records a value, and a getter returns that value when present or the
 * matching stored preference when absent, so a setting never assigned reads as what is already
 * stored. The JSON constructor tries three readings in turn: an array of three bodies merged into
 * one object, the whole payload as one object, and finally an error response, throwing if none
 * produces settings. Persist methods then write groups of properties into the preference service,
 * and PersistAllSettings runs every group. The preference service must be stored, through Init,
 * before any property is read or set.
 */
using System;
using System.Collections.Generic;
using LanguageExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.RouteReporting;
using GeoBaseNav = Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Types;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Util;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.TDE
{
	/// <summary>
	/// The JsonProperty attributes give the Json.NET names, many of which differ from the C# names,
	/// such as routingAllowUTurns for AllowUTurns and hereApiAppCode for LiveTrafficAppCode. With
	/// DefaultValueHandling.Ignore, a property whose value is its type's default (null, 0 or false)
	/// is left out when serialized.
	/// </summary>
	public class DriversSettings : JsonDataType, IDriversSettings
	{
		/// <summary>
		/// Nearly every getter reads this, and the Persist methods write through it. It is null
		/// until Init runs, so Init has to come before any property is used.
		/// </summary>
		private IPreferenceService _prefService;

		/// <summary>
		/// Both constructors call this first. It stores the preference service and sets the NavType
		/// values that IsNavEnabled accepts, which must happen before parsing because setters such
		/// as NavNightMode, and every fallback getter, reach the preference service.
		/// </summary>
		private void Init(IPreferenceService prefsService)
		{
			_prefService = prefsService;

			NavEnablingTypes = new List<NavType>
			{
				NavType.AllEditions,
				NavType.GlobalEdition
			};
		}

		/// <summary>
		/// The GpsTracking setter turns this on and nothing turns it off. Json.NET finds
		/// ShouldSerializeGpsTracking by its naming convention, so GpsTracking is serialized only
		/// after something has assigned it, even if the assigned value was false.
		/// </summary>
		private bool _shouldSerializeGpsTracking;
		public bool ShouldSerializeGpsTracking() { return _shouldSerializeGpsTracking; }

		public List<NavType> NavEnablingTypes { get; set; }

		/// <summary>
		/// Public and assignable, so another ITdeServer source can be put in its place. The default
		/// lambda reads CommsLayer.Instance.Tde again on each call instead of capturing it once.
		/// </summary>
		public static Func<ITdeServer> TdeServerFactory = () => CommsLayer.Instance.Tde;

		private bool _gpsTracking;
		public bool GpsTracking
		{
			get => _gpsTracking;
			set
			{
				_gpsTracking = value;
				_shouldSerializeGpsTracking = true;
			}
		}

		public string ApplicationLanguage { get; set; }
		public string VehicleName { get; set; }

		/// <summary>
		/// Most properties below follow this pattern. The Option field stays None until the setter
		/// runs, and the getter passes it with the preference value to PropertyOrCurrentValue. That
		/// preference value is read on every get, even when the field holds a value. For example,
		/// with no geostreamAuthToken assigned, GeostreamAuthToken returns
		/// _prefService.GeoStreamAuthToken, and PersistAllOtherSettings then writes that same value
		/// back unchanged.
		/// </summary>
		private Option<string> _geostreamAuthToken;
		[JsonProperty("geostreamAuthToken", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string GeostreamAuthToken
		{
			get { return PropertyOrCurrentValue(_geostreamAuthToken, _prefService.GeoStreamAuthToken); }
			set { _geostreamAuthToken = value; }
		}

		private Option<string> _geostreamTilesUrl;
		[JsonProperty("navGeostreamTilesUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string GeostreamTilesUrl
		{
			get { return PropertyOrCurrentValue(_geostreamTilesUrl, _prefService.GeoStreamTileUrl); }
			set { _geostreamTilesUrl = value; }
		}

		[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
		public NavType NavType { get; set; }
		public bool HomeNav { get; set; }
		public bool HomeHOS { get; set; }

		private Option<string> _username;
		[JsonProperty("username", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Username
		{
			get { return PropertyOrCurrentValue(_username, _prefService.DriverUsername); }
			set { _username = value; }
		}

		private Option<string> _firstname;
		[JsonProperty("firstname", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Firstname
		{
			get { return PropertyOrCurrentValue(_firstname, _prefService.DriverFirstName); }
			set { _firstname = value; }
		}

		private Option<string> _surname;
		[JsonProperty("surname", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Surname
		{
			get { return PropertyOrCurrentValue(_surname, _prefService.DriverSurname); }
			set { _surname = value; }
		}

		private Option<string> _customerId;
		[JsonProperty("customerId", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string CustomerId
		{
			get { return PropertyOrCurrentValue(_customerId, _prefService.CustomerId); }
			set { _customerId = value; }
		}

		private Option<string> _nickname;
		[JsonProperty("nickname", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string Nickname
		{
			get { return PropertyOrCurrentValue(_nickname, _prefService.DriverNickname); }
			set { _nickname = value; }
		}

		/// <summary>
		/// A plain auto-property with no preference fallback. If nothing assigns it, it stays null,
		/// and PersistBaseSettings stores that null as DriverUnitId.
		/// </summary>
		[JsonProperty("unitId", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string UnitId { get; set; }

		/// <summary>
		/// Keeps the tags as one string rather than an array. The setter joins the array with
		/// DriverTags.ToTagString, and the getter splits this string, or the stored
		/// DriverTagsString, with DriverTags.GetTags. A read after a set therefore returns a new
		/// array rebuilt from the string form, not the assigned instance.
		/// </summary>
		public Option<string> _tags;
		[JsonProperty("tags", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string[] Tags
		{
			get { return DriverTags.GetTags(PropertyOrCurrentValue(_tags, _prefService.DriverTagsString)); }
			set { _tags = DriverTags.ToTagString(value); }
		}

		private Option<int> _id;
		[JsonProperty("id", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int Id
		{
			get { return PropertyOrCurrentValue(_id, _prefService.DriverId); }
			set { _id = value; }
		}

		private Option<string> _emailAddress;
		[JsonProperty("emailAddress", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string EmailAddress
		{
			get { return PropertyOrCurrentValue(_emailAddress, _prefService.DriverEmail); }
			set { _emailAddress = value; }
		}

		/// <summary>
		/// LocaleConverter handles the conversion of the navLanguage value for Json.NET. The getter
		/// falls back to the stored LocaleType like the other Option-backed properties.
		/// </summary>
		private Option<LocaleType> _localeType;
		[JsonProperty("navLanguage", DefaultValueHandling = DefaultValueHandling.Ignore)]
		[JsonConverter(typeof(LocaleConverter))]
		public LocaleType LocaleType
		{
			get { return PropertyOrCurrentValue(_localeType, _prefService.LocaleType); }
			set { _localeType = value; }
		}

		private Option<bool> _navAnnounceSpeedAlerts;
		[JsonProperty("navAnnounceSpeedAlerts", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool AnnounceSpeedAlerts
		{
			get { return PropertyOrCurrentValue(_navAnnounceSpeedAlerts, _prefService.AnnounceSpeedAlerts); }
			set { _navAnnounceSpeedAlerts = value; }
		}

		private Option<bool> _audibleTurnNotifications;
		[JsonProperty("audibleTurnNotifications", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool AudibleTurnNotifs
		{
			get { return PropertyOrCurrentValue(_audibleTurnNotifications, _prefService.AudibleTurnNotifs); }
			set { _audibleTurnNotifications = value; }
		}

		/// <summary>
		/// Declared as a private auto-property rather than a field, but it is used the same way as
		/// the Option fields around it.
		/// </summary>
		private Option<bool> _navOffboardAlertsEnabled { get; set; }
		[JsonProperty("navOffboardAlertsEnabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool OffboardAlertsEnabled
		{
			get { return PropertyOrCurrentValue(_navOffboardAlertsEnabled, _prefService.OffboardAlertsEnabled); }
			set { _navOffboardAlertsEnabled = value; }
		}

		private Option<bool> _navVerbalSpeedAlerts;
		[JsonProperty("navVerbalSpeedAlerts", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool VerbalSpeedAlerts
		{
			get { return PropertyOrCurrentValue(_navVerbalSpeedAlerts, _prefService.VerbalSpeedAlerts); }
			set { _navVerbalSpeedAlerts = value; }
		}

		private Option<bool> _navEnableAutoZoom;
		[JsonProperty("navEnableAutoZoom", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool EnableAutoZoom
		{
			get { return PropertyOrCurrentValue(_navEnableAutoZoom, _prefService.IsAutoZoomEnabled); }
			set { _navEnableAutoZoom = value; }
		}

		private Option<double> _navAutoZoomRuleDistanceThresholdForShowManeuver;
		[JsonProperty("navAutoZoomRuleDistanceThresholdForShowManeuver", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double AutoZoomRuleDistanceThresholdForShowManeuver
		{
			get { return PropertyOrCurrentValue(_navAutoZoomRuleDistanceThresholdForShowManeuver, _prefService.AutoZoomRuleDistanceThresholdForShowManeuver); }
			set { _navAutoZoomRuleDistanceThresholdForShowManeuver = value; }
		}

		private Option<string> _navAutoZoomRuleZoomLevelOnSpeed;
		[JsonProperty("navAutoZoomRuleZoomLevelOnSpeed", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string AutoZoomRuleZoomLevelOnSpeed
		{
			get { return PropertyOrCurrentValue(_navAutoZoomRuleZoomLevelOnSpeed, _prefService.AutoZoomRuleZoomLevelOnSpeed); }
			set { _navAutoZoomRuleZoomLevelOnSpeed = value; }
		}

		private Option<bool> _navEnableLastMileSatelliteMapView;
		[JsonProperty("navEnableLastMileSatelliteMapView", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool EnableLastMileSatelliteMapView
		{
			get { return PropertyOrCurrentValue(_navEnableLastMileSatelliteMapView, _prefService.EnableLastMileSatelliteMapView); }
			set { _navEnableLastMileSatelliteMapView = value; }
		}

		private Option<int> _navLastMileSatelliteViewThresholdInMeters;
		[JsonProperty("navLastMileSatelliteViewThresholdInMeters", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int LastMileSatelliteViewThresholdInMeters
		{
			get { return PropertyOrCurrentValue(_navLastMileSatelliteViewThresholdInMeters, _prefService.LastMileSatelliteViewThresholdInMeters); }
			set { _navLastMileSatelliteViewThresholdInMeters = value; }
		}

		private Option<double> _navBelbemexGracePeriodToUseNavHours;
		[JsonProperty("navBelbemexGracePeriodToUseNavHours", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double BelbemexGracePeriodToUseNavHours
		{
			get { return PropertyOrCurrentValue(_navBelbemexGracePeriodToUseNavHours, _prefService.BelbemexGracePeriodToUseNavHours); }
			set { _navBelbemexGracePeriodToUseNavHours = value; }
		}

		private Option<string> _navDistanceToTurnAnnouncePolicy;
		[JsonProperty("navDistanceToTurnAnnouncePolicy", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string DistanceToTurnAnnouncePolicy
		{
			get { return PropertyOrCurrentValue(_navDistanceToTurnAnnouncePolicy, _prefService.DistanceToTurnAnnouncePolicy); }
			set { _navDistanceToTurnAnnouncePolicy = value; }
		}

		private Option<string> _navTimeToTurnAnnouncePolicy;
		[JsonProperty("navTimeToTurnAnnouncePolicy", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TimeToTurnAnnouncePolicy
		{
			get { return PropertyOrCurrentValue(_navTimeToTurnAnnouncePolicy, _prefService.TimeToTurnAnnouncePolicy); }
			set { _navTimeToTurnAnnouncePolicy = value; }
		}

		private Option<int> _navMinIntervalBetweenSpeechTurnAnnouncePolicy;
		[JsonProperty("navMinIntervalBetweenSpeechTurnAnnouncePolicy", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int MinIntervalBetweenTurnAnnouncePolicy
		{
			get { return PropertyOrCurrentValue(_navMinIntervalBetweenSpeechTurnAnnouncePolicy, _prefService.MinIntervalBetweenSpeechTurnAnnouncePolicy); }
			set { _navMinIntervalBetweenSpeechTurnAnnouncePolicy = value; }
		}

		/// <summary>
		/// Keeps the raw string as received. The setter also resolves it into the NightMode
		/// property, which is what the Persist methods store.
		/// </summary>
		private string _navNIghtMode;

		public string NavNightMode
		{
			get => _navNIghtMode;
			set
			{
				_navNIghtMode = value;
				// The value is first looked up in NightModeMap, so On becomes Night and Off
				// becomes Day. The lookup is case-sensitive, and an unmapped string passes through
				// unchanged. The result is then parsed as a NightMode name while ignoring case. A
				// null or unparseable value takes the preference stored under the night-mode key
				// instead, so NightMode is reassigned every time this setter runs.
				var nightMode = PropertyAsEnumOrCurrentSetting<NightMode>(
					value != null && NightModeMap.ContainsKey(_navNIghtMode) ? NightModeMap[_navNIghtMode] : _navNIghtMode,
					"com.zennetia.navglobal.settings.nightmode");

				NightMode = nightMode;
			}
		}

		/// <summary>
		/// Has no Option and no preference fallback. It holds whatever NavNightMode last resolved,
		/// or the enum's default if NavNightMode was never assigned, and that value is what
		/// PersistGeneralSettings and ResetToDefaultSettings store.
		/// </summary>
		private NightMode _nightMode;

		public NightMode NightMode
		{
			get => _nightMode;
			set => _nightMode = value;
		}

		private Option<bool> _navAllowDriverOverride;
		[JsonProperty("navAllowDriverOverride", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool AllowDriverChangeRoutingSettings
		{
			get { return PropertyOrCurrentValue(_navAllowDriverOverride, _prefService.AllowDriverChangeRoutingSettings); }
			set { _navAllowDriverOverride = value; }
		}

		/// <summary>
		/// The wire value means allow, but the preference means avoid, so the fallback negates
		/// RouteAvoidUTurns. PersisteRoutingSettings negates the value again on the way out.
		/// </summary>
		private Option<bool> _routingAllowUTurns;
		[JsonProperty("routingAllowUTurns", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool AllowUTurns
		{
			get { return PropertyOrCurrentValue(_routingAllowUTurns, !_prefService.RouteAvoidUTurns); }
			set { _routingAllowUTurns = value; }
		}

		private Option<bool> _routingUseTollRoads;
		[JsonProperty("routingUseTollRoads", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool UseTollRoads
		{
			get { return PropertyOrCurrentValue(_routingUseTollRoads, _prefService.RouteUseTollRoads); }
			set { _routingUseTollRoads = value; }
		}

		private Option<bool> _routingSameSideRouting;
		[JsonProperty("routingSameSideRouting", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool SameSideRouting
		{
			get { return PropertyOrCurrentValue(_routingSameSideRouting, _prefService.RouteSameSideRouting); }
			set { _routingSameSideRouting = value; }
		}

		private Option<VehicleType> _routingVehicleType;
		[JsonProperty("routingVehicleType", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public VehicleType VehicleType
		{
			get
			{
				// The assigned vehicle type is returned only when the length, width and height
				// fields have all been set to positive values. Otherwise the type comes straight
				// from the preference, even if routingVehicleType was assigned.
				return _routingVehicleLengthCm.IsSome &&
						_routingVehicleWidthCm.IsSome &&
						_routingVehicleHeightCm.IsSome &&
						_routingVehicleWidthCm.IsSome
					? PropertyOrCurrentValue(_routingVehicleType, _prefService.VehicleType)
					: _prefService.VehicleType;
			}
			set { _routingVehicleType = value; }
		}

		private Option<double> _routingVehicleLengthCm;
		[JsonProperty("routingVehicleLengthCm", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double VehicleLengthCm
		{
			get
			{
				// The preference is held in metres, and this property is in centimetres, so the
				// fallback multiplies by 100: a stored 12.5 m reads as 1250 cm.
				return PropertyOrCurrentValue(_routingVehicleLengthCm, _prefService.VehicleLength * 100);
			}
			set
			{
				// Only positive values are kept. Zero or a negative number leaves the field as it
				// was, so the getter goes on returning the earlier value or the preference.
				if (value > 0)
				{
					_routingVehicleLengthCm = value;
				}
			}
		}

		private Option<double> _routingVehicleWidthCm;
		[JsonProperty("routingVehicleWidthCm", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double VehicleWidthCm
		{
			get
			{
				// Uses the same metre-to-centimetre fallback and positive-only setter as
				// VehicleLengthCm.
				return PropertyOrCurrentValue(_routingVehicleWidthCm, _prefService.VehicleWidth * 100);
			}
			set
			{
				if (value > 0)
				{
					_routingVehicleWidthCm = value;
				}
			}
		}

		private Option<double> _routingVehicleHeightCm;
		[JsonProperty("routingVehicleHeightCm", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double VehicleHeightCm
		{
			get
			{
				return PropertyOrCurrentValue(_routingVehicleHeightCm, _prefService.VehicleHeight * 100);
			}
			set
			{
				if (value > 0)
				{
					_routingVehicleHeightCm = value;
				}
			}
		}

		private Option<double> _routingGrossVehicleWeightKg;
		[JsonProperty("routingGrossVehicleWeightKg", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double GrossVehicleWeightKg
		{
			get
			{
				// No unit conversion is applied in either direction: PersistVehicleSettings writes
				// this value to VehicleWeight as it is. The setter again ignores values that are
				// not positive.
				return PropertyOrCurrentValue(_routingGrossVehicleWeightKg, _prefService.VehicleWeight);
			}
			set
			{
				if (value > 0)
				{
					_routingGrossVehicleWeightKg = value;
				}
			}
		}

		private Option<GeoBaseNav.UnitSystem> _routingDistanceUnits;
		[JsonProperty("routingDistanceUnits", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public GeoBaseNav.UnitSystem DistanceUnits
		{
			get { return PropertyOrCurrentValue(_routingDistanceUnits, _prefService.DistanceUnits); }
			set { _routingDistanceUnits = value; }
		}

		private Option<WeightUnits> _routingWeightUnits;
		[JsonProperty("routingWeightUnits", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public WeightUnits WeightUnits
		{
			get { return PropertyOrCurrentValue(_routingWeightUnits, _prefService.WeightUnits); }
			set { _routingWeightUnits = value; }
		}

		private Option<MotionLockLevel> _navMotionLockLevel;
		[JsonProperty("navMotionLockLevel", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public MotionLockLevel MotionLockLevel
		{
			get { return PropertyOrCurrentValue(_navMotionLockLevel, _prefService.MotionLockLevel); }
			set { _navMotionLockLevel = value; }
		}

		private Option<int> _navFeedbackLogMaxSizeBytes;
		[JsonProperty("navFeedbackLogMaxSizeBytes", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int FeedbackLogMaxSizeBytes
		{
			get { return PropertyOrCurrentValue(_navFeedbackLogMaxSizeBytes, _prefService.FeedbackLogFileSizeInBytes); }
			set { _navFeedbackLogMaxSizeBytes = value; }
		}

		private Option<int> _navSendLogsMaxSizeBytes;
		[JsonProperty("navSendLogsMaxSizeBytes", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int SendLogsMaxSizeBytes
		{
			get { return PropertyOrCurrentValue(_navSendLogsMaxSizeBytes, _prefService.SendLogsMaxSizeBytes); }
			set { _navSendLogsMaxSizeBytes = value; }
		}

		private Option<int> _navAlertPollingIntervalSeconds;
		[JsonProperty("navAlertPollingIntervalSeconds", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int AlertPollingIntervalSeconds
		{
			get { return PropertyOrCurrentValue(_navAlertPollingIntervalSeconds, _prefService.AlertServerPollingInterval); }
			set { _navAlertPollingIntervalSeconds = value; }
		}

		private Option<double> _navDriverSettingsMinimumSyncIntervalSeconds;
		[JsonProperty("navDriverSettingsMinimumSyncIntervalSeconds", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double DriverSettingsMinimumSyncIntervalSeconds
		{
			get { return PropertyOrCurrentValue(_navDriverSettingsMinimumSyncIntervalSeconds, _prefService.DriverSettingsMinimumSyncIntervalSeconds); }
			set { _navDriverSettingsMinimumSyncIntervalSeconds = value; }
		}

		private Option<bool> _navForceDisableLiveTraffic;
		[JsonProperty("navForceDisableLiveTraffic", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool LiveTrafficForceDisable
		{
			get { return PropertyOrCurrentValue(_navForceDisableLiveTraffic, _prefService.LiveTrafficForceDisable); }
			set { _navForceDisableLiveTraffic = value; }
		}

		private Option<bool> _navEnableLiveTraffic;
		[JsonProperty("navEnableLiveTraffic", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool EnableLiveTraffic
		{
			get { return PropertyOrCurrentValue(_navEnableLiveTraffic, _prefService.RouteUseLiveTrafficData); }
			set { _navEnableLiveTraffic = value; }
		}

		private Option<string> _hereApiAppCode;
		[JsonProperty("hereApiAppCode", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string LiveTrafficAppCode
		{
			get { return PropertyOrCurrentValue(_hereApiAppCode, _prefService.LiveTrafficAppCode); }
			set { _hereApiAppCode = value; }
		}

		private Option<string> _hereApiAppId;
		[JsonProperty("hereApiAppId", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string LiveTrafficAppId
		{
			get { return PropertyOrCurrentValue(_hereApiAppId, _prefService.LiveTrafficAppId); }
			set { _hereApiAppId = value; }
		}

		private Option<string> _hereApiBaseUrl;
		[JsonProperty("hereApiBaseUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string LiveTrafficBaseUrl
		{
			get { return PropertyOrCurrentValue(_hereApiBaseUrl, _prefService.LiveTrafficUrl); }
			set { _hereApiBaseUrl = value; }
		}

		private Option<string> _navMixpanelToken;
		[JsonProperty("navMixpanelToken", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string MixpanelToken
		{
			get { return PropertyOrCurrentValue(_navMixpanelToken, _prefService.MixpanelToken); }
			set { _navMixpanelToken = value; }
		}

		private Option<string> _navMixpanelUrl;
		[JsonProperty("navMixpanelUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string MixpanelUrl
		{
			get { return PropertyOrCurrentValue(_navMixpanelUrl, _prefService.MixpanelUrl); }
			set { _navMixpanelUrl = value; }
		}

		private Option<ExternalNavEntryPoint> _navLandingPage;
		[JsonProperty("navLandingPage", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public ExternalNavEntryPoint LandingPage
		{
			get { return PropertyOrCurrentValue(_navLandingPage, _prefService.LandingPageForExternalApps); }
			set { _navLandingPage = value; }
		}

		private Option<int> _navRouteStatusEtaUpdateInterval;
		[JsonProperty("navRouteStatusEtaUpdateInterval", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int RouteStatusEtaUpdateInterval
		{
			get { return PropertyOrCurrentValue(_navRouteStatusEtaUpdateInterval, _prefService.RouteStatusEtaUpdateInterval); }
			set { _navRouteStatusEtaUpdateInterval = value; }
		}

		private Option<int> _navRouteStatusPositionsUpdateInterval;
		[JsonProperty("navRouteStatusPositionsUpdateInterval", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int RouteStatusPositionsUpdateInterval
		{
			get { return PropertyOrCurrentValue(_navRouteStatusPositionsUpdateInterval, _prefService.RouteStatusPositionsUpdateInterval); }
			set { _navRouteStatusPositionsUpdateInterval = value; }
		}

		private Option<PositionsUpdateTarget> _navRouteStatusPositionsUpdateTarget;
		[JsonProperty("navRouteStatusPositionsUpdateTarget", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public PositionsUpdateTarget RouteStatusPositionsUpdateTarget
		{
			get { return PropertyOrCurrentValue(_navRouteStatusPositionsUpdateTarget, _prefService.RouteStatusPositionsUpdateTarget); }
			set { _navRouteStatusPositionsUpdateTarget = value; }
		}

		private Option<bool> _navShouldEnableOffboard;
		[JsonProperty("navShouldEnableOffboard", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool ShouldEnableOffboard
		{
			get { return PropertyOrCurrentValue(_navShouldEnableOffboard, _prefService.ShouldEnableOffboard); }
			set { _navShouldEnableOffboard = value; }
		}

		private Option<bool> _navShouldEnableFleetLevelManifest;
		[JsonProperty("navShouldEnableFleetLevelManifest", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool IsFleetLevelManifestEnabled
		{
			get { return PropertyOrCurrentValue(_navShouldEnableFleetLevelManifest, _prefService.IsFleetLevelDataManifestEnabled); }
			set { _navShouldEnableFleetLevelManifest = value; }
		}

		private Option<bool> _navIsMapTrafficLayerEnabled;
		[JsonProperty("navIsMapTrafficLayerEnabled", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool IsMapTrafficLayerEnabled
		{
			get { return PropertyOrCurrentValue(_navIsMapTrafficLayerEnabled, _prefService.IsMapTrafficLayerEnabled); }
			set { _navIsMapTrafficLayerEnabled = value; }
		}

		private Option<bool> _navShouldEnableWebUserSatisfactionSurvey;
		[JsonProperty("navShouldEnableWebUserSatisfactionSurvey", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool ShouldEnableWebUserSatisfactionSurvey
		{
			get { return PropertyOrCurrentValue(_navShouldEnableWebUserSatisfactionSurvey, _prefService.ShouldEnableWebUserSatisfactionSurvey); }
			set { _navShouldEnableWebUserSatisfactionSurvey = value; }
		}

		private Option<bool> _routingAllowFerries;
		[JsonProperty(PropertyName = "routingAllowFerries", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool RoutingAllowFerries
		{
			// Uses the same inversion as AllowUTurns: the wire value means allow, and the
			// RouteAvoidFerries preference means avoid.
			get { return PropertyOrCurrentValue(_routingAllowFerries, !_prefService.RouteAvoidFerries); }
			set { _routingAllowFerries = value; }
		}

		private string _mobileApiUri;
		[JsonProperty("mobileApiUri", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string TdeServer
		{
			get
			{
				string mobileApiUri = null;

				try
				{
					// Cuts the URI down to its scheme and authority, meaning host and any port,
					// and drops the path, query and fragment. A null or unparseable value makes
					// the Uri constructor throw. The exception is logged and mobileApiUri stays
					// null, so the call below returns the preference stored under the TdeServer
					// key.
					mobileApiUri = new Uri(_mobileApiUri).GetLeftPart(UriPartial.Authority);
				}
				catch (Exception ex)
				{
					Logger.Log($@"Exception getting API URL from remote settings: {ex}");
				}

				return PropertyOrCurrentValue<string>(mobileApiUri, "com.zennetia.navglobal.settings.TdeServer");
			}
			set { _mobileApiUri = value; }
		}

		private Option<bool> _navOffboardJVs;
		[JsonProperty("navOffboardJVs", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool OffboardJVs
		{
			get { return PropertyOrCurrentValue(_navOffboardJVs, _prefService.OffboardJVs); }
			set { _navOffboardJVs = value; }
		}

		public DriversSettings(string json, IPreferenceService prefsService)
		{
			// Logs only the payload's length, not its content.
			Logger.Log($"Driver Setting JSON received ({json?.Length ?? 0} chars)");

			Init(prefsService);

			// First tries the three-body array form, then the payload as a single object. Only
			// when both fail is it read as an error response. A recognised error becomes the
			// exception message; for example, errorCode 401 with errorText Unauthorized gives
			// Error 401: Unauthorized. Any other failure raises the generic message. Each failed
			// attempt has already logged its own exception.
			if (!ParseAsDriverAndUserAndSettings(json) && !ParseAsDriverOrUserOrSettings(json))
			{
				if (ParseAsError(json, out var errorMessage))
				{
					throw new Exception(errorMessage);
				}

				throw new Exception("Could not load driver information.");

			}
		}

		private Option<bool> _navShouldSendStandardRouteFeedback;
		[JsonProperty("navShouldSendStandardRouteFeedback", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool ShouldSendStandardRouteFeedback
		{
			get { return PropertyOrCurrentValue(_navShouldSendStandardRouteFeedback, _prefService.ShouldSendStandardRouteFeedback); }
			set { _navShouldSendStandardRouteFeedback = value; }
		}

		private Option<bool> _ShouldShowFeatureSuggestionsOnLogin;
		[JsonProperty("shouldShowFeatureSuggestionsOnLogin", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool ShowFeatureSuggestionsOnLogin
		{
			get { return PropertyOrCurrentValue(_ShouldShowFeatureSuggestionsOnLogin, _prefService.ShouldShowFeatureSuggestionsOnLogin); }
			set { _ShouldShowFeatureSuggestionsOnLogin = value; }
		}

		private Option<bool> _navUsePathService;
		[JsonProperty("navUsePathService", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool UsePathService
		{
			get { return PropertyOrCurrentValue(_navUsePathService, _prefService.UsePathService); }
			set { _navUsePathService = value; }
		}

		private Option<string> _navPathServiceUrl;
		[JsonProperty("navPathServiceUrl", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public string PathServiceUrl
		{
			get { return PropertyOrCurrentValue(_navPathServiceUrl, _prefService.PathServiceUrl); }
			set { _navPathServiceUrl = value; }
		}

		private Option<int> _navPathServicePort;
		[JsonProperty("navPathServicePort", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int PathServicePort
		{
			get { return PropertyOrCurrentValue(_navPathServicePort, _prefService.PathServicePort); }
			set { _navPathServicePort = value; }
		}

		private Option<int> _navPathServiceTimeout;
		[JsonProperty("navPathServiceTimeout", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public int PathServiceTimeoutMs
		{
			get { return PropertyOrCurrentValue(_navPathServiceTimeout, _prefService.PathServiceTimeoutMs); }
			set { _navPathServiceTimeout = value; }
		}

		private Option<bool> _navPathServiceAllowFallback;
		[JsonProperty("navPathServiceAllowFallback", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool PathServiceAllowFallback
		{
			get { return PropertyOrCurrentValue(_navPathServiceAllowFallback, _prefService.PathServiceAllowFallback); }
			set { _navPathServiceAllowFallback = value; }
		}

		private Option<bool> _navPathServiceAllowDetour;
		[JsonProperty("navPathServiceAllowDetour", DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool PathServiceAllowDetour
		{
			get { return PropertyOrCurrentValue(_navPathServiceAllowDetour, _prefService.PathServiceAllowDetour); }
			set { _navPathServiceAllowDetour = value; }
		}

		/// <summary>
		/// Every Option-backed getter reports the stored preference until its setter is called, so
		/// this instance can be assigned piece by piece and then persisted.
		/// </summary>
		public DriversSettings(IPreferenceService prefsService)
		{
			Init(prefsService);
		}

		/// <summary>
		/// True only when NavType is AllEditions or GlobalEdition, the list set in Init, and
		/// HomeNav is also true. PersistBaseSettings stores the result as IsAuthorizedUser.
		/// </summary>
		public bool IsNavEnabled()
		{
			return NavEnablingTypes.Contains(NavType) && HomeNav;
		}

		/// <summary>
		/// Expects a JSON array of at least three elements, each with a body: driver info, then the
		/// settings collection, then meta information. The body may be a JSON string or an object,
		/// because ToString gives text that JObject.Parse can read either way. A missing element, a
		/// missing body or a parse error lands in the catch, which returns false.
		/// </summary>
		private bool ParseAsDriverAndUserAndSettings(string json)
		{
			try
			{
				var array = JArray.Parse(json);
				var driverInfo = JObject.Parse(array[0].SelectToken("body").ToString());
				var settingsCollection = JObject.Parse(array[1].SelectToken("body").ToString());
				var metaInformation = JObject.Parse(array[2].SelectToken("body").ToString());

				// settingsCollection is changed in place and becomes the result. Driver info is
				// merged over it first and meta information last, so on a name clash a non-null
				// scalar from the later source replaces the earlier one.
				var combinedContent = settingsCollection;
				combinedContent.Merge(driverInfo);
				combinedContent.Merge(metaInformation);

				InitFromJson(combinedContent.ToString());
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
				return false;
			}

			return true;
		}

		private bool ParseAsDriverOrUserOrSettings(string json)
		{
			try
			{
				// Treats the whole payload as one object. Any exception from InitFromJson is
				// logged and returns false, so the constructor can move on to the error reading.
				InitFromJson(json);
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
				return false;
			}

			return true;
		}

		/// <summary>
		/// Reads an error response: an array whose first body is a string containing an object with
		/// an errorInfo array. Only the first errorInfo entry is used, and it counts only when both
		/// errorCode and errorText are non-empty.
		/// </summary>
		private bool ParseAsError(string json, out string errorMessage)
		{
			errorMessage = string.Empty;
			try
			{
				var array = JArray.Parse(json);
				// The cast needs body to be a JSON string. An object body makes the cast throw,
				// and the catch turns that into false.
				var errorBody = JObject.Parse((string)array[0].SelectToken("body"));
				var errorText = (string)errorBody.SelectToken("errorInfo[0].errorText");
				var errorCode = (string)errorBody.SelectToken("errorInfo[0].errorCode");

				if (string.IsNullOrEmpty(errorCode) || string.IsNullOrEmpty(errorText))
				{
					return false;
				}

				errorMessage = $@"Error {errorCode}: {errorText}";
			}
			catch (Exception ex)
			{
				Logger.Log(ex.ToString());
				return false;
			}

			return true;
		}


		/// <summary>
		/// The raw-string overload, used by TdeServer. A null value falls back to the preference
		/// under settingsKey without any log, because LogInvalidValue skips null. A value that
		/// Convert.ChangeType cannot turn into T logs the exception message, then the value, and
		/// falls back the same way.
		/// </summary>
		private T PropertyOrCurrentValue<T>(string backingValue, string settingsKey)
		{
			if (backingValue == null)
			{
				return LogInvalidValueAndReturnCurrentSetting<T>(backingValue, settingsKey);
			}

			try
			{
				return (T)Convert.ChangeType(backingValue, typeof(T));
			}
			catch (Exception ex)
			{
				Logger.Log(ex.Message ?? "");
				return LogInvalidValueAndReturnCurrentSetting<T>(backingValue, settingsKey);
			}
		}

		/// <summary>
		/// Returns the backing value when it is Some, and currentValue otherwise. Because
		/// currentValue is an argument, the preference read behind it has already happened before
		/// this runs, whether or not it ends up being used.
		/// </summary>
		private T PropertyOrCurrentValue<T>(Option<T> backingValue, T currentValue)
		{
			var result = currentValue;
			backingValue.IfSome(x => result = x);
			return result;
		}

		private TEnum PropertyAsEnumOrCurrentSetting<TEnum>(string backingValue, string settingsKey)
			where TEnum : struct
		{
			// Matches enum names while ignoring case. Enum.TryParse also accepts a numeric string.
			// A null or unmatched value falls through to the preference under settingsKey.
			if (Enum.TryParse(backingValue, true, out TEnum result))
			{
				return result;
			}

			return LogInvalidValueAndReturnCurrentSetting<TEnum>(backingValue, settingsKey);
		}

		/// <summary>
		/// Accepts whatever bool.TryParse accepts, such as true or False. Any other text is logged
		/// and replaced by the negation of the stored routeAvoidUTurns preference, the same
		/// inversion the AllowUTurns getter uses.
		/// </summary>
		public bool ParseAllowUTurn(string value)
		{
			bool result;

			if (Boolean.TryParse(value, out result))
			{
				return result;
			}
			else
			{
				LogInvalidValue(value, $@"AllowUTurns (Opposite of {"com.zennetia.navglobal.settings.routeAvoidUTurns"})");
				return !_prefService.Get<bool>("com.zennetia.navglobal.settings.routeAvoidUTurns");
			}
		}

		/// <summary>
		/// The shared fallback for the string and enum paths: log the rejected value, then read the
		/// preference by its string key through Get&lt;T&gt;.
		/// </summary>
		private T LogInvalidValueAndReturnCurrentSetting<T>(string value, string key)
		{
			LogInvalidValue(value, key);
			return _prefService.Get<T>(key);
		}

		private void LogInvalidValue(string value, string key)
		{
			// Null and empty values are not logged, so a setting that was simply not supplied
			// falls back without a message, while a bad non-empty value is reported together with
			// its key.
			if (!String.IsNullOrEmpty(value))
			{
				Logger.Log("'" + value + "' not a valid value for " + key + ".  Leaving as set");
			}
		}

		private bool JsonIsArray(string json)
		{
			// Checks only the first and last characters of the string as given, so leading or
			// trailing whitespace makes it return false.
			if (json.StartsWith("[") && json.EndsWith("]"))
			{
				return true;
			}

			return false;
		}

		public void PersistBaseSettings()
		{
			// Stores the authorisation flag and the driver's identity fields, then runs
			// PersistAllOtherSettings. Calling this method alone therefore also stamps the sync
			// time and writes that whole group.
			_prefService.IsAuthorizedUser = IsNavEnabled();
			_prefService.CustomerId = CustomerId;
			_prefService.DriverFirstName = Firstname;
			_prefService.DriverSurname = Surname;
			_prefService.DriverId = Id;
			_prefService.DriverNickname = Nickname;
			// Tags are stored through DriverTags, not through the preference service directly. The
			// array passed here is rebuilt by the Tags getter from the string form.
			DriverTags.StoreTags(Tags);
			_prefService.DriverUnitId = UnitId;
			_prefService.DriverUsername = Username;
			_prefService.AllowDriverChangeRoutingSettings = AllowDriverChangeRoutingSettings;

			PersistAllOtherSettings();
		}

		public void PersistAllSettings()
		{
			// Runs every group in turn: base (which already includes PersistAllOtherSettings),
			// then general, vehicle and routing.
			PersistBaseSettings();
			PersistGeneralSettings();
			PersistVehicleSettings();
			PersisteRoutingSettings();
		}

		/// <summary>
		/// Copies the traffic, reporting, logging, path-service and feature-flag settings. For any
		/// Option-backed property left unset, the getter returns the very preference being written,
		/// so that line leaves the preference as it was.
		/// </summary>
		private void PersistAllOtherSettings()
		{
			// Records the moment of this call in UTC, not the moment the JSON arrived.
			_prefService.DriverSettingsSyncTimestamp = DateTime.UtcNow;
			_prefService.LiveTrafficForceDisable = LiveTrafficForceDisable;
			_prefService.LiveTrafficAppId = LiveTrafficAppId;
			_prefService.LiveTrafficAppCode = LiveTrafficAppCode;
			_prefService.LiveTrafficUrl = LiveTrafficBaseUrl;
			_prefService.RouteStatusEtaUpdateInterval = RouteStatusEtaUpdateInterval;
			_prefService.RouteStatusPositionsUpdateInterval = RouteStatusPositionsUpdateInterval;
			_prefService.RouteStatusPositionsUpdateTarget = RouteStatusPositionsUpdateTarget;
			_prefService.GeoStreamAuthToken = GeostreamAuthToken;
			_prefService.GeoStreamTilesUrl = GeostreamTilesUrl;
			_prefService.MixpanelToken = MixpanelToken;
			_prefService.MixpanelUrl = MixpanelUrl;
			_prefService.TdeServer = TdeServer;
			_prefService.FeedbackLogFileSizeInBytes = FeedbackLogMaxSizeBytes;
			_prefService.SendLogsMaxSizeBytes = SendLogsMaxSizeBytes;
			_prefService.AlertServerPollingInterval = AlertPollingIntervalSeconds;
			_prefService.OffboardAlertsEnabled = OffboardAlertsEnabled;
			_prefService.ShouldEnableOffboard = ShouldEnableOffboard;
			_prefService.MotionLockLevel = MotionLockLevel;
			_prefService.ShouldEnableWebUserSatisfactionSurvey = ShouldEnableWebUserSatisfactionSurvey;
			_prefService.OffboardJVs = OffboardJVs;
			_prefService.ShouldSendStandardRouteFeedback = ShouldSendStandardRouteFeedback;
			_prefService.IsFleetLevelDataManifestEnabled = IsFleetLevelManifestEnabled;
			_prefService.IsMapTrafficLayerEnabled = IsMapTrafficLayerEnabled;
			_prefService.UsePathService = UsePathService;
			_prefService.PathServiceAllowDetour = PathServiceAllowDetour;
			_prefService.PathServiceAllowFallback = PathServiceAllowFallback;
			_prefService.PathServicePort = PathServicePort;
			_prefService.PathServiceTimeoutMs = PathServiceTimeoutMs;
			_prefService.PathServiceUrl = PathServiceUrl;
		}

		/// <summary>
		/// Writes a subset of what PersistGeneralSettings writes, taken from the current property
		/// values. Unlike that method, it stores the email address without checking the account
		/// type.
		/// </summary>
		public void ResetToDefaultSettings()
		{
			_prefService.DriverEmail = EmailAddress;
			_prefService.AnnounceSpeedAlerts = AnnounceSpeedAlerts;
			_prefService.NightMode = NightMode;
			_prefService.IsAutoZoomEnabled = EnableAutoZoom;
			_prefService.AutoZoomRuleDistanceThresholdForShowManeuver = AutoZoomRuleDistanceThresholdForShowManeuver;
			_prefService.AutoZoomRuleZoomLevelOnSpeed = AutoZoomRuleZoomLevelOnSpeed;
			_prefService.EnableLastMileSatelliteMapView = EnableLastMileSatelliteMapView;
			_prefService.LastMileSatelliteViewThresholdInMeters = LastMileSatelliteViewThresholdInMeters;
			_prefService.LandingPageForExternalApps = LandingPage;
		}

		public void PersistVehicleSettings()
		{
			_prefService.VehicleType = VehicleType;
			// Converts the centimetre properties back to metres with UnitsNet, undoing the ×100 in
			// their getters: 1250 cm is stored as 12.5 m.
			_prefService.VehicleLength = UnitsNet.Length.FromCentimeters(VehicleLengthCm).Meters;
			_prefService.VehicleWidth = UnitsNet.Length.FromCentimeters(VehicleWidthCm).Meters;
			_prefService.VehicleHeight = UnitsNet.Length.FromCentimeters(VehicleHeightCm).Meters;
			_prefService.VehicleWeight = GrossVehicleWeightKg;
			// VehicleName is a plain property with no preference fallback, so it stores null if
			// nothing assigned it.
			_prefService.SettingsVehicleName = VehicleName;
		}

		public void PersisteRoutingSettings()
		{
			_prefService.RouteUseTollRoads = UseTollRoads;
			_prefService.RouteSameSideRouting = SameSideRouting;
			// Same-side routing forces U-turn avoidance whatever AllowUTurns says. AllowUTurns
			// true with SameSideRouting true stores RouteAvoidUTurns as true, so a later instance
			// with no routingAllowUTurns reads AllowUTurns as false.
			_prefService.RouteAvoidUTurns = !AllowUTurns || SameSideRouting;
			_prefService.RouteAvoidFerries = !RoutingAllowFerries;
			_prefService.RouteUseLiveTrafficData = EnableLiveTraffic;
			_prefService.LiveTrafficForceDisable = LiveTrafficForceDisable;
		}

		public void PersistGeneralSettings()
		{
			_prefService.LocaleType = LocaleType;
			_prefService.IsAutoZoomEnabled = EnableAutoZoom;
			_prefService.AutoZoomRuleDistanceThresholdForShowManeuver = AutoZoomRuleDistanceThresholdForShowManeuver;
			_prefService.AutoZoomRuleZoomLevelOnSpeed = AutoZoomRuleZoomLevelOnSpeed;
			_prefService.ShouldShowFeatureSuggestionsOnLogin = ShowFeatureSuggestionsOnLogin;
			_prefService.AnnounceSpeedAlerts = AnnounceSpeedAlerts;
			_prefService.VerbalSpeedAlerts = VerbalSpeedAlerts;
			_prefService.DistanceUnits = DistanceUnits;

			// The email address is written here only for fleet accounts.
			if (_prefService.AccountType == AuthServices.Platform.Fleet)
			{
				_prefService.DriverEmail = EmailAddress;
			}

			_prefService.NightMode = NightMode;
			_prefService.EnableLastMileSatelliteMapView = EnableLastMileSatelliteMapView;
			_prefService.LastMileSatelliteViewThresholdInMeters = LastMileSatelliteViewThresholdInMeters;
			_prefService.LandingPageForExternalApps = LandingPage;
		}

		/// <summary>
		/// Turns the server's night-mode words into NightMode names before enum parsing. Keys are
		/// compared with the default, case-sensitive string comparer, and Auto maps to itself.
		/// </summary>
		static readonly Dictionary<string, string> NightModeMap = new Dictionary<string, string>()
		{
			{"Off", "Day"},
			{"On", "Night"},
			{"Auto", "Auto"},
		};
	}
}
