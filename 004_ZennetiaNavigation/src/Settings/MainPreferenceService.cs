/*
 * Exposes the app's persisted settings as typed properties, each getter and setter handing a fixed
 * string key straight to the shared Preferences store, while defaults and key metadata come from
 * Defaults. A few members add logic on top of plain storage. CustomerId can be overridden by an
 * alternate customer id, and LoginRegion is derived from the prefix of the external login token.
 * RouteStartTimeUtc normalises to UTC, and NavUnits and DistanceUnits keep each other in step. The
 * reset methods write the Defaults value back for fixed groups of keys, so a key literal changed
 * in a property must also change in every reset list that names it. Changes reported by the store
 * are re-raised as OnPreferencesChangedEvent with this instance as sender.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanguageExt;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Annotations;
using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Constants;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.Interaction;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Login;
using Zennetia.Navigation.RouteReporting;
using Zennetia.Navigation.TDE.Nav;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;

using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Implements both IPreferenceService and ILoggingPreferences over one store, so anything
    /// written through one interface is visible through the other; the only field is the event, so
    /// no setting is cached and every property read goes back to Preferences.
    /// </summary>
    public class MainPreferenceService : IPreferenceService, ILoggingPreferences
    {
        /// <summary>
        /// The lambda captures this, so the store's event holds a reference to this instance;
        /// creating several instances adds one subscription each, and each of them re-raises the
        /// same key to its own listeners.
        /// </summary>
        public MainPreferenceService()
        {
            // The raw key is wrapped in PreferenceChangedEventArgs with no filtering, so listeners
            // receive every key the store reports, including keys this class has no property for.
            Preferences.OnPreferencesChanged += (key) => RaiseOnPreferencesChangedEvent(new PreferenceChangedEventArgs(key));
        }

        public event EventHandler<PreferenceChangedEventArgs> OnPreferencesChangedEvent;

        /// <summary>
        /// Protected and virtual so a subclass can intercept or replace how change notifications
        /// reach listeners; it is the only place in this class that raises the event.
        /// </summary>
        protected virtual void RaiseOnPreferencesChangedEvent(PreferenceChangedEventArgs e)
        {
            // The delegate is copied to a local first, so a listener unsubscribing on another
            // thread between the null check and the call cannot lead to invoking a null delegate;
            // with no subscribers nothing happens.
            EventHandler<PreferenceChangedEventArgs> handler = OnPreferencesChangedEvent;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// The Option comes straight from Defaults, so callers must handle None; the key is not
        /// looked up in Preferences here.
        /// </summary>
        public Option<string> GetCaseCorrectKey(string key) => Defaults.GetCaseCorrectKey(key);

        /// <summary>
        /// The type comes from Defaults and Preferences is not consulted, so the answer does not
        /// depend on any value having been written under the key.
        /// </summary>
        public Type GetValueTypeForKey(string key)
        {
            return Defaults.GetValueTypeForKey(key);
        }

        /// <summary>
        /// T is inferred from the argument, so Set(key, 5) stores an int and Set(key, 5.0) a double
        /// under the same key; the reset helpers below also write through this method.
        /// </summary>
        public void Set<T>(string key, T value)
        {
            Preferences.Set(key, value);
        }

        /// <summary>
        /// T has to match the type that was written for the key; any conversion or failure on
        /// mismatch is up to Preferences, not this method.
        /// </summary>
        public T Get<T>(string key)
        {
            return Preferences.Get<T>(key);
        }

        /// <summary>
        /// Deletes the stored entry, whereas SetToDefault writes the default value back under the
        /// key.
        /// </summary>
        public void Remove(string key)
        {
            Preferences.Remove(key);
        }

        /// <summary>
        /// The type argument picks which typed default Defaults returns, so each reset call uses
        /// the same type as the property for that key, e.g. int for DriverId, double for
        /// vehicleWidth and NightMode for nightmode.
        /// </summary>
        public void SetToDefault<T>(string key)
        {
            var settingsDefault = Defaults.Get<T>(key);
            Set(key, settingsDefault);
        }

        /// <summary>
        /// Whole-store reset delegated to Preferences; unlike ResetDriverDetails it does not call
        /// TDE.DriverTags.StoreTags or assign the modification flags itself.
        /// </summary>
        public void ResetDefaults()
        {
            Preferences.ResetDefaults();
        }

        /// <summary>
        /// Clears login identity, tokens, driver profile fields and the driver's display and
        /// announcement preferences, then the modification bookkeeping and driver tags. Vehicle
        /// measurements and routing options are left alone; ResetVehicleSettingsToLocalDefaults and
        /// ResetRoutingSettingsToLocalDefaults handle those.
        /// </summary>
        public void ResetDriverDetails()
        {
            // This first block holds the credentials. LoginRegion is computed from
            // ExternalLoginToken on every read, so after this reset it follows whatever default
            // this restores for the token.
            SetToDefault<string>("com.zennetia.navglobal.settings.UsernameInput");
            SetToDefault<string>("com.zennetia.navglobal.settings.CustomerName");
            SetToDefault<string>("com.zennetia.navglobal.settings.ExternalLoginToken");
            SetToDefault<string>("com.zennetia.navglobal.settings.ExternalLoginTokenType");
            SetToDefault<string>("com.zennetia.navglobal.settings.ExternalLoginDeviceType");
            SetToDefault<string>("com.zennetia.navglobal.settings.LoginToken");
            // TokenExpiry is the key behind the TokenExpiration property; TokenExpiryInHours has a
            // separate key and is not reset here.
            SetToDefault<string>("com.zennetia.navglobal.settings.TokenExpiry");
            // The sync timestamp gets DateTimeHelper.Epoch instead of its Defaults entry, so
            // DriverSettingsSyncTimestamp reads back DateTimeHelper.Epoch after this call.
            Set("com.zennetia.navglobal.settings.DriverSettingsSyncTstamp", DateTimeHelper.Epoch);

            // Only the stored key is reset. If ShouldUseAlternateNavMonUrl is on and
            // AlternateNavMonCustomerId is non-blank, the CustomerId property keeps returning that
            // alternate id afterwards.
            SetToDefault<string>("com.zennetia.navglobal.settings.CustomerId");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverFirstName");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverSurname");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverUsername");
            // DriverId is reset as an int to match its int property; the other profile keys in
            // this block are strings.
            SetToDefault<int>("com.zennetia.navglobal.settings.DriverId");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverMobilePhone");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverNickname");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverRuleType");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverUnitId");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverImagePath");
            SetToDefault<string>("com.zennetia.navglobal.settings.DriverEmail");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AnnounceSpeedAlerts");
            SetToDefault<bool>("com.zennetia.navglobal.settings.VerbalSpeedAlerts");
            SetToDefault<NightMode>("com.zennetia.navglobal.settings.nightmode");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AutoZoom");
            // The two AutoZoomRule keys are reset here but not in
            // ResetDriverSettingsToLocalDefaults, so a settings-only reset keeps their current
            // values.
            SetToDefault<double>("com.zennetianavglobal.settings.AutoZoomRuleDistanceThresholdForShowManeuver");
            SetToDefault<string>("com.zennetianavglobal.settings.AutoZoomRuleZoomLevelOnSpeed");
            SetToDefault<bool>("com.zennetia.navglobal.settings.EnableLastMileSatelliteMapView");
            SetToDefault<int>("com.zennetia.navglobal.settings.LastMileSatelliteViewThresholdInMeters");
            SetToDefault<ExternalNavEntryPoint>("com.zennetia.navglobal.settings.ExternalNavEntryPoint");
            SetToDefault<LocaleType>("com.zennetia.navglobal.settings.LocaleType");
            SetToDefault<bool>("com.zennetia.navglobal.settings.ShouldShowFeatureSuggestionsOnLogin");
            SetToDefault<bool>("com.zennetia.navglobal.settings.EnhancedTurnNotifs");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AudibleTurnNotifs");
            SetToDefault<AudibleTurnAlertVolume>("com.zennetia.navglobal.settings.AudibleTurnNotifs.AudibleTurnNotifsVolume");
            // NavUnits goes through Set, not through the NavUnits property setter, so the linked
            // distance-units key is not re-synced by this call.
            SetToDefault<NavUnits>("com.zennetia.navglobal.settings.NavUnits");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AlwaysShowCurrentSpeedAndLimit");
            SetToDefault<string>("com.zennetia.navglobal.settings.DistanceToTurnAnnouncePolicy");
            SetToDefault<string>("com.zennetia.navglobal.settings.TimeToTurnAnnouncePolicy");
            SetToDefault<int>("com.zennetia.navglobal.settings.MinIntervalBetweenSpeechTurnAnnouncePolicy");

            // Both timestamps become DateTime.MinValue, so any later modification time compares as
            // later than them.
            WasRoutingSettingsModified = false;
            WasVehicleSettingsModified = false;
            LastTimeRoutingSettingsModified = DateTime.MinValue;
            LastTimeVehicleSettingsModified = DateTime.MinValue;

            // IsDeveloper consults TDE.DriverTags, so the tag-based half of that check can change
            // once an empty tag list is stored. The DriverTagsString key is not written by this
            // method.
            TDE.DriverTags.StoreTags(new string[0]);
        }

        /// <summary>
        /// Resets the driver-adjustable display, locale, announcement and map options while leaving
        /// identity, tokens and profile fields alone, unlike ResetDriverDetails. It also leaves the
        /// two AutoZoomRule keys and the modification flags unchanged.
        /// </summary>
        public void ResetDriverSettingsToLocalDefaults()
        {
            SetToDefault<LocaleType>("com.zennetia.navglobal.settings.LocaleType");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AutoZoom");
            SetToDefault<bool>("com.zennetia.navglobal.settings.ShouldShowFeatureSuggestionsOnLogin");
            SetToDefault<bool>("com.zennetia.navglobal.settings.EnhancedTurnNotifs");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AudibleTurnNotifs");
            SetToDefault<AudibleTurnAlertVolume>("com.zennetia.navglobal.settings.AudibleTurnNotifs.AudibleTurnNotifsVolume");
            SetToDefault<NavUnits>("com.zennetia.navglobal.settings.NavUnits");
            // AccountType is read from the store as it stands, and none of the reset methods here
            // reset it. Only Fleet accounts get their email reset; every other account type keeps
            // its stored email.
            if (AccountType == AuthServices.Platform.Fleet)
                SetToDefault<string>("com.zennetia.navglobal.settings.DriverEmail");

            // Driver Profile Settings
            SetToDefault<bool>("com.zennetia.navglobal.settings.AnnounceSpeedAlerts");
            SetToDefault<bool>("com.zennetia.navglobal.settings.VerbalSpeedAlerts");
            SetToDefault<bool>("com.zennetia.navglobal.settings.AlwaysShowCurrentSpeedAndLimit");
            SetToDefault<NightMode>("com.zennetia.navglobal.settings.nightmode");
            SetToDefault<int>("com.zennetia.navglobal.settings.LastMileSatelliteViewThresholdInMeters");
            SetToDefault<bool>("com.zennetia.navglobal.settings.EnableLastMileSatelliteMapView");
            SetToDefault<ExternalNavEntryPoint>("com.zennetia.navglobal.settings.ExternalNavEntryPoint");
            SetToDefault<string>("com.zennetia.navglobal.settings.DistanceToTurnAnnouncePolicy");
            SetToDefault<string>("com.zennetia.navglobal.settings.TimeToTurnAnnouncePolicy");
            SetToDefault<int>("com.zennetia.navglobal.settings.MinIntervalBetweenSpeechTurnAnnouncePolicy");
        }

        /// <summary>
        /// Resets dimension and weight units, the four vehicle measurements and VehicleType, then
        /// blanks SettingsVehicleId. SettingsVehicleName and VehicleSettingsUpdatedDateTime keep
        /// their values, while ClearVehicleIdentity clears all three.
        /// </summary>
        public void ResetVehicleSettingsToLocalDefaults()
        {
            SetToDefault<DimensionUnits>("com.zennetia.navglobal.settings.DimensionUnits");
            SetToDefault<double>("com.zennetia.navglobal.settings.vehicleWidth");
            SetToDefault<double>("com.zennetia.navglobal.settings.vehicleLength");
            SetToDefault<double>("com.zennetia.navglobal.settings.vehicleHeight");
            SetToDefault<WeightUnits>("com.zennetia.navglobal.settings.WeightUnits");
            SetToDefault<double>("com.zennetia.navglobal.settings.vehicleWeight");
            SetToDefault<VehicleType>("com.zennetia.navglobal.settings.VehicleType");
            // string.Empty is written directly instead of a Defaults entry, so any default
            // Defaults holds for this key is not applied here.
            SettingsVehicleId = string.Empty;
        }

        /// <summary>
        /// Restores the route-option flags read by RouteUseTollRoads through
        /// RouteUseLiveTrafficData, plus LiveTrafficForceDisable. WasRoutingSettingsModified and
        /// LastTimeRoutingSettingsModified are left untouched.
        /// </summary>
        public void ResetRoutingSettingsToLocalDefaults()
        {
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeUseTollRoads");
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeSameSideRouting");
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeAvoidUTurns");
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeAvoidFerries");
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeUseHistoricTrafficData");
            SetToDefault<bool>("com.zennetia.navglobal.settings.routeUseLiveTrafficData");
            // LiveTrafficForceDisable has its own key, separate from routeUseLiveTrafficData, so
            // both are listed to reset both values.
            SetToDefault<bool>("com.zennetia.navglobal.settings.LiveTrafficForceDisable");
        }

        //App Installation Settings

        public DateTime InstallationDateTime
        {
            // The DateTime is stored and returned as given, with no change to its Kind, unlike
            // RouteStartTimeUtc.
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.InstallationDateTime"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.InstallationDateTime", value); }
        }

        public string LastVersionNumber
        {
            // Stored and returned as a plain string; this class does no version parsing or
            // comparison.
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LastVersionNumber"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LastVersionNumber", value); }
        }

        // Login Settings
        public AuthServices.Platform AccountType
        {
            // The Fleet check in ResetDriverSettingsToLocalDefaults reads this value, and no reset
            // method in this class changes it.
            get { return Preferences.Get<AuthServices.Platform>("com.zennetia.navglobal.AccountType"); }
            set { Preferences.Set("com.zennetia.navglobal.AccountType", value); }
        }

        public string AccountName
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.AccountName"); }
            set { Preferences.Set("com.zennetia.navglobal.AccountName", value); }
        }

        /// <summary>
        /// The key leaves out the InSeconds part of the property name. The stored key decides
        /// persistence, so renaming the property does not move existing data.
        /// </summary>
        public int MinTimeSpanInSecondsAutoSyncRouteSetting
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.MinTimeSpanAutoSyncRouteSetting"); }
            set { Preferences.Set("com.zennetia.navglobal.MinTimeSpanAutoSyncRouteSetting", value); }
        }

        // Vehicle Settings

        public DateTime LastTimeVehicleSettingsModified
        {
            // ResetDriverDetails sets this to DateTime.MinValue and WasVehicleSettingsModified to
            // false together.
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.LastTimeVehicleSettingsModified"); }
            set { Preferences.Set("com.zennetia.navglobal.LastTimeVehicleSettingsModified", value); }
        }

        public bool WasVehicleSettingsModified
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.WasVehicleSettingsModified"); }
            set { Preferences.Set("com.zennetia.navglobal.WasVehicleSettingsModified", value); }
        }

        /// <summary>
        /// Paired with WasRoutingSettingsModified; ResetDriverDetails sets this to
        /// DateTime.MinValue at the same time it clears that flag.
        /// </summary>
        public DateTime LastTimeRoutingSettingsModified
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.LastTimeRoutingSettingsModified"); }
            set { Preferences.Set("com.zennetia.navglobal.LastTimeRoutingSettingsModified", value); }
        }

        /// <summary>
        /// Reads and writes its own "WasRoutingSettingsModified" key, kept apart from
        /// WasVehicleSettingsModified.
        /// </summary>
        public bool WasRoutingSettingsModified
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.WasRoutingSettingsModified"); }
            set { Preferences.Set("com.zennetia.navglobal.WasRoutingSettingsModified", value); }
        }

        /// <summary>
        /// The property is named AllowDriverChangeRoutingSettings but stores under
        /// AllowDriverOverrideRoutingSettings; code using the raw key must use the key text, not
        /// the property name.
        /// </summary>
        public bool AllowDriverChangeRoutingSettings
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.AllowDriverOverrideRoutingSettings"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AllowDriverOverrideRoutingSettings", value); }
        }

        /// <summary>
        /// Writes through the public properties, so the vehicle id and name become empty strings
        /// and the update time becomes DateTime.MinValue under their own keys.
        /// </summary>
        private void ClearVehicleIdentity()
        {
            SettingsVehicleId = "";
            SettingsVehicleName = "";
            VehicleSettingsUpdatedDateTime = DateTime.MinValue;
        }

        /// <summary>
        /// Shares the AutoZoom key that both driver reset methods restore, so either reset changes
        /// what this returns.
        /// </summary>
        public bool IsAutoZoomEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.AutoZoom"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AutoZoom", value); }
        }

        public bool IsTelemetryForMapEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.IsTelemetryForMapEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.IsTelemetryForMapEnabled", value); }
        }

        /// <summary>
        /// ResetDriverDetails resets this same key literal with the same prefix form, so a change
        /// to one literal must be mirrored in the other or the reset stops reaching this value.
        /// </summary>
        public double AutoZoomRuleDistanceThresholdForShowManeuver
        {
            get { return Preferences.Get<double>("com.zennetianavglobal.settings.AutoZoomRuleDistanceThresholdForShowManeuver"); }
            set { Preferences.Set("com.zennetianavglobal.settings.AutoZoomRuleDistanceThresholdForShowManeuver", value); }
        }

        /// <summary>
        /// Stored as a string; any parsing into zoom rules happens in code that reads it, not here.
        /// </summary>
        public string AutoZoomRuleZoomLevelOnSpeed
        {
            get { return Preferences.Get<string>("com.zennetianavglobal.settings.AutoZoomRuleZoomLevelOnSpeed"); }
            set { Preferences.Set("com.zennetianavglobal.settings.AutoZoomRuleZoomLevelOnSpeed", value); }
        }

        /// <summary>
        /// Both announce policies are strings that both driver reset methods restore; this class
        /// stores them without checking their format.
        /// </summary>
        public string DistanceToTurnAnnouncePolicy
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DistanceToTurnAnnouncePolicy"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DistanceToTurnAnnouncePolicy", value); }
        }

        public string TimeToTurnAnnouncePolicy
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.TimeToTurnAnnouncePolicy"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TimeToTurnAnnouncePolicy", value); }
        }

        /// <summary>
        /// There is no range check, so zero or negative intervals are stored as given; both driver
        /// reset methods restore this key.
        /// </summary>
        public int MinIntervalBetweenSpeechTurnAnnouncePolicy
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.MinIntervalBetweenSpeechTurnAnnouncePolicy"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinIntervalBetweenSpeechTurnAnnouncePolicy", value); }
        }

        public NightMode NightMode
        {
            get { return Preferences.Get<NightMode>("com.zennetia.navglobal.settings.nightmode"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.nightmode", value); }
        }
        
        /// <summary>
        /// This flag and the other SelectedFromDidYouKnow flags (LoadInfo, LocaleType, NavUnits and
        /// the page flags) are plain booleans that none of the reset methods here restore.
        /// </summary>
        public bool NightModeSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.NightModeSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.NightModeSelectedFromDidYouKnow", value); }
        }

        /// <summary>
        /// Named IsAuthorizedUser but stored under the NavGEEnabled key; other readers of the store
        /// see it under that key.
        /// </summary>
        public bool IsAuthorizedUser
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.NavGEEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.NavGEEnabled", value); }
        }

        /// <summary>
        /// Returns true when either check passes. Because || short-circuits, the file is probed
        /// only when the tag flag is false, and then the probe happens on every call.
        /// </summary>
        public bool IsDeveloper()
        {
            return Zennetia.Navigation.TDE.DriverTags.IsDeveloper || File.Exists(Path.Combine(Platform.ResourcePath(), "developer.txt"));
        }

        /// <summary>
        /// The Belbemex-prefixed group stores license state persisted as given; only
        /// ResetBelbemexsLicenseStatus writes several of these keys together.
        /// </summary>
        public string BelbemexCustomerId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.BelbemexCustomerId"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexCustomerId", value); }
        }

        public string BelbemexDriverId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.BelbemexDriverId"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexDriverId", value); }
        }

        public double BelbemexLicenseCheckInterval
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.BelbemexLicenseCheckInterval"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexLicenseCheckInterval", value); }
        }

        /// <summary>
        /// The property name and the key differ (BelbemexGracePeriod); the value is a double, so
        /// fractional values survive a round trip.
        /// </summary>
        public double BelbemexGracePeriodToUseNavHours
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.BelbemexGracePeriod"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexGracePeriod", value); }
        }

        public bool BelbemexDeviceIsActive
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.BelbemexDeviceIsActive"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexDeviceIsActive", value); }
        }

        public bool BelbemexNavIsEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.BelbemexNavIsEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexNavIsEnabled", value); }
        }

        public DateTime BelbemexTimeDeviceDeactivated
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.BelbemexTimeDeviceDeactivated"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexTimeDeviceDeactivated", value); }
        }

        public DateTime BelbemexTimeNavDisabled
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.BelbemexTimeNavDisabled"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexTimeNavDisabled", value); }
        }

        public int BelbemexTimeoutLicenseAlerts
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.BelbemexTimeoutLicenseAlerts"); }
            set { Preferences.Set("com.zennetia.navglobal.BelbemexTimeoutLicenseAlerts", value); }
        }

        /// <summary>
        /// Makes four separate store writes in this order: both flags to true, then both timestamps
        /// to DateTime.MaxValue. They do not form one atomic update.
        /// </summary>
        public void ResetBelbemexsLicenseStatus()
        {
            BelbemexDeviceIsActive = true;
            BelbemexNavIsEnabled = true;
            // DateTime.MaxValue is later than any real time, so a comparison such as now >=
            // BelbemexTimeDeviceDeactivated stays false after the reset.
            BelbemexTimeDeviceDeactivated = DateTime.MaxValue;
            BelbemexTimeNavDisabled = DateTime.MaxValue;
        }

        public string CustomerId
        {
            get
            {
                // The alternate id wins only when the flag is on and the id is not null, empty or
                // whitespace. For example, flag true with alternate "  " falls back to the stored
                // id.
                if (ShouldUseAlternateNavMonUrl && !string.IsNullOrWhiteSpace(AlternateNavMonCustomerId))
                {
                    return AlternateNavMonCustomerId;
                }
                return Preferences.Get<string>("com.zennetia.navglobal.settings.CustomerId");
            }
            // The setter always writes the stored key. After CustomerId = "x" with the override
            // active, the getter still returns the alternate id, not "x".
            set { Preferences.Set("com.zennetia.navglobal.settings.CustomerId", value); }
        }

        public int DriverId
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.DriverId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverId", value); }
        }

        /// <summary>
        /// Derived and not stored: it has no setter and is recomputed from ExternalLoginToken on
        /// every read.
        /// </summary>
        public Region LoginRegion
        {
            get
            {
                // A null, empty or whitespace token gives US, the fallback region.
                if (string.IsNullOrWhiteSpace(ExternalLoginToken))
                    return Region.US;
                // Takes the first three characters. A non-blank token shorter than three
                // characters makes Substring throw ArgumentOutOfRangeException instead of
                // returning a region.
                var regionId = ExternalLoginToken.Substring(0, 3);
                // The string == comparison is ordinal and case-sensitive. "EU-123" gives EU, while
                // "eu-123" or "EUR1" (prefix "EUR") gives US.
                if (regionId == "EU-")
                    return Region.EU;
                return Region.US;
            }
        }

        /// <summary>
        /// Named LoginUsername but stored under UsernameInput, the first key ResetDriverDetails
        /// clears.
        /// </summary>
        public string LoginUsername
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.UsernameInput"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.UsernameInput", value); }
        }

        /// <summary>
        /// Built on each read from two stored strings joined by a colon. CustomerName "c1" and
        /// DriverUsername "d7" give "c1:d7", and a null part concatenates as empty, giving ":d7".
        /// </summary>
        public string DriverFullUsername => CustomerName + ":" + DriverUsername;

        public string CustomerName
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.CustomerName"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.CustomerName", value); }
        }

        /// <summary>
        /// ResetDriverDetails always resets this key, while ResetDriverSettingsToLocalDefaults
        /// resets it only for Fleet accounts.
        /// </summary>
        public string DriverEmail
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverEmail"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverEmail", value); }
        }

        public string DriverUsername
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverUsername"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverUsername", value); }
        }

        public string DriverFirstName
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverFirstName"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverFirstName", value); }
        }

        public string DriverSurname
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverSurname"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverSurname", value); }
        }

        public string DriverNickname
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverNickname"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverNickname", value); }
        }

        public string DriverUnitId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverUnitId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverUnitId", value); }
        }

        public string DriverRuleType
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverRuleType"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverRuleType", value); }
        }

        // Feedback
        public int FeedbackLogFileSizeInBytes
        {
            // Both log size settings are ints, so no stored limit can exceed int.MaxValue.
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.FeedbackLogFileSizeInBytes"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.FeedbackLogFileSizeInBytes", value); }
        }

        /// <summary>
        /// The property is SendLogsMaxSizeBytes while the key is SendLogsSizeBytes; the key is what
        /// persists.
        /// </summary>
        public int SendLogsMaxSizeBytes
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.SendLogsSizeBytes"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.SendLogsSizeBytes", value); }
        }

        public bool IsTTSInstructionPreviewEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.TTSInstructionPreviewIsEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.TTSInstructionPreviewIsEnabled", value); }
        }

        public double LongRouteSegementThresholdInMeters
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.LongRouteSegementThresholdInMeters"); }
            set { Preferences.Set("com.zennetia.navglobal.LongRouteSegementThresholdInMeters", value); }
        }

        public bool IsDummyHosEnabled
        {
            // Boolean is the same type as bool, so this reads values written as bool.
            get { return Preferences.Get<Boolean>("com.zennetia.navglobal.settings.IsDummyHosEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsDummyHosEnabled", value); }
        }

        public bool IsDummyBelbemexHosEnabled
        {
            // Its key sits under a different prefix from IsDummyHosEnabled, and the two flags are
            // fully independent values.
            get { return Preferences.Get<Boolean>("com.zennetia.navigatoion.settings.IsDummyBelbemexHosEnabled"); }
            set { Preferences.Set("com.zennetia.navigatoion.settings.IsDummyBelbemexHosEnabled", value); }
        }

        /// <summary>
        /// Reads the caller's key verbatim as a bool with no prefix added, so callers must pass the
        /// full stored key.
        /// </summary>
        public bool IsLogEnabled(string logKey)
        {
            return Preferences.Get<bool>(logKey);
        }

        // GPS
        public bool IsGpsPlanningModeEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.GpsPlanningModeEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GpsPlanningModeEnabled", value); }
        }

        public bool IsGpsOorTestModeEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.GpsOorTestModeEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GpsOorTestModeEnabled", value); }
        }

        /// <summary>
        /// The feed address, port and filename below are stored independently of this choice;
        /// nothing here checks that the ones matching the selected feeder are set.
        /// </summary>
        public GpsFeederType GpsFeeder
        {
            get { return Preferences.Get<GpsFeederType>("com.zennetia.navglobal.settings.Gps.Feeder"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.Gps.Feeder", value); }
        }

        public string GpsFeedIpAddress
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.Gps.FeedIpAddress"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.Gps.FeedIpAddress", value); }
        }

        /// <summary>
        /// Stored as an int with no range check, so values outside the usual port range are stored
        /// as given.
        /// </summary>
        public int GpsFeedPortNumber
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.Gps.FeedPortNumber"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.Gps.FeedPortNumber", value); }
        }

        public string GpsFeedFilename
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.GpsFeedFilename"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GpsFeedFilename", value); }
        }

        public int TimeThresholdReportNoGPS
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.TimeThresholdReportNoGPS"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TimeThresholdReportNoGPS", value); }
        }

        /// <summary>
        /// Uses the short Heading key; the double is written as given, with no wrapping into a
        /// 0–360 range here.
        /// </summary>
        public double LastValidHeading
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.Heading"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.Heading", value); }
        }

        /// <summary>
        /// The getter reads an int, and the setter stores the value as an int.
        /// </summary>
        public int LocationPersistenceThresholdKM
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.locationPersistenceThresholdKM"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.locationPersistenceThresholdKM", value); }
        }

        /// <summary>
        /// The location is kept as a string, and its format is set by the code that writes and
        /// parses it.
        /// </summary>
        public string LastStoredLocation
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.Location"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.Location", value); }
        }

        public int KalmanFilteredGpsUpdateFrequency
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.KalmanFilteredGpsUpdateFrequency"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.KalmanFilteredGpsUpdateFrequency", value); }
        }

        public string SimulatedLocation
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.SimulatedLocation"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.SimulatedLocation", value); }
        }

        public string LoadInfo
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LoadInfo"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LoadInfo", value); }
        }

        public bool LoadInfoSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.LoadInfoSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LoadInfoSelectedFromDidYouKnow", value); }
        }

        public string MixpanelToken
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.MixpanelToken"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MixpanelToken", value); }
        }

        public string MixpanelUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.MixpanelUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MixpanelUrl", value); }
        }

        /// <summary>
        /// Both driver reset methods restore LocaleType, but not the
        /// LocaleTypeSelectedFromDidYouKnow flag next to it.
        /// </summary>
        public LocaleType LocaleType
        {
            get { return Preferences.Get<LocaleType>("com.zennetia.navglobal.settings.LocaleType"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LocaleType", value); }
        }

        public bool LocaleTypeSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.LocaleTypeSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LocaleTypeSelectedFromDidYouKnow", value); }
        }

        public MotionLockLevel MotionLockLevel
        {
            get { return Preferences.Get<MotionLockLevel>("com.zennetia.navglobal.settings.MotionLockLevel"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MotionLockLevel", value); }
        }

        public bool MotionLockAutoTest
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.MotionLockAutoTest"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MotionLockAutoTest", value); }
        }

        // Routing
        public bool RouteUseTollRoads
        {
            // ResetRoutingSettingsToLocalDefaults restores the route flags in this group together;
            // IsMuted sits among them but is not part of that reset.
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeUseTollRoads"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeUseTollRoads", value); }
        }

        public bool IsMuted
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsMuted"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsMuted", value); }
        }

        public bool RouteSameSideRouting
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeSameSideRouting"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeSameSideRouting", value); }
        }

        public bool RouteAvoidFerries
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeAvoidFerries"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeAvoidFerries", value); }
        }

        public bool RouteAvoidUTurns
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeAvoidUTurns"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeAvoidUTurns", value); }
        }

        public bool RouteUseHistoricTrafficData
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeUseHistoricTrafficData"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeUseHistoricTrafficData", value); }
        }

        public bool EnableRouteStartTime
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnableRouteStartTime"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnableRouteStartTime", value); }
        }

        /// <summary>
        /// Unlike the other DateTime properties, this one normalises on both write and read, so
        /// callers always get a Utc-kind value.
        /// </summary>
        public DateTime RouteStartTimeUtc
        {
            // SpecifyKind only relabels the value as Utc and does not shift the clock; the
            // conversion itself happens in the setter.
            get { return DateTime.SpecifyKind(Preferences.Get<DateTime>("com.zennetia.navglobal.settings.RouteStartTimeUtc"), DateTimeKind.Utc); }
            // ToUniversalTime converts Local and Unspecified values using the machine's time zone
            // and leaves Utc values unchanged. For example, 10:00 Local at UTC+2 is stored as
            // 08:00 and read back as 08:00 Utc.
            set { Preferences.Set("com.zennetia.navglobal.settings.RouteStartTimeUtc", value.ToUniversalTime()); }
        }

        public bool RouteUseLiveTrafficData
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.routeUseLiveTrafficData"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeUseLiveTrafficData", value); }
        }

        public bool LiveTrafficForceDisable
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.LiveTrafficForceDisable"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LiveTrafficForceDisable", value); }
        }
        public string LiveTrafficAppId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LiveTrafficAppId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LiveTrafficAppId", value); }
        }

        public string LiveTrafficAppCode
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LiveTrafficAppCode"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LiveTrafficAppCode", value); }
        }

        public string LiveTrafficUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LiveTrafficBaseUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LiveTrafficBaseUrl", value); }
        }

        /// <summary>
        /// This setter and the NavUnits setter call each other. Their equality checks end the
        /// exchange after at most one nested round.
        /// </summary>
        public UnitSystem DistanceUnits
        {
            get { return Preferences.Get<UnitSystem>("com.zennetia.navglobal.settings.Units"); }
            set
            {
                // Returning early on an unchanged value is what stops the recursion when NavUnits
                // calls back into this setter with the value just stored.
                if (value == DistanceUnits)
                    return;
                Preferences.Set("com.zennetia.navglobal.settings.Units", value);
                // When NavUnits is Automatic, the distance unit changes on its own and NavUnits
                // stays Automatic.
                if (NavUnits == NavUnits.Automatic)
                    return;
                // Only Metric and ImperialFeet map to a NavUnits value; any other UnitSystem value
                // leaves NavUnits as it was. Trace: with NavUnits Miles and Units ImperialFeet,
                // setting Metric stores Metric, then sets NavUnits to Kilometers. Its setter sets
                // DistanceUnits = Metric, finds it equal and returns.
                switch (value)
                {
                    case UnitSystem.Metric:
                        NavUnits = NavUnits.Kilometers;
                        break;
                    case UnitSystem.ImperialFeet:
                        NavUnits = NavUnits.Miles;
                        break;
                }
            }
        }

        /// <summary>
        /// Dimension and weight units are stored separately from distance units and are not linked
        /// to NavUnits.
        /// </summary>
        public DimensionUnits DimensionUnits
        {
            get { return Preferences.Get<DimensionUnits>("com.zennetia.navglobal.settings.DimensionUnits"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DimensionUnits", value); }
        }

        public WeightUnits WeightUnits
        {
            get { return Preferences.Get<WeightUnits>("com.zennetia.navglobal.settings.WeightUnits"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.WeightUnits", value); }
        }

        /// <summary>
        /// The four vehicle measurements are plain doubles that ResetVehicleSettingsToLocalDefaults
        /// restores; they are stored without a unit, separately from DimensionUnits and
        /// WeightUnits.
        /// </summary>
        public double VehicleLength
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.vehicleLength"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.vehicleLength", value); }
        }

        public double VehicleHeight
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.vehicleHeight"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.vehicleHeight", value); }
        }

        public VehicleType VehicleType
        {
            get { return Preferences.Get<VehicleType>("com.zennetia.navglobal.settings.VehicleType"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.VehicleType", value); }
        }

        public double VehicleWidth
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.vehicleWidth"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.vehicleWidth", value); }
        }

        public double VehicleWeight
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.vehicleWeight"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.vehicleWeight", value); }
        }

        /// <summary>
        /// Writes id and job id under two separate keys, with the same key literals that
        /// ResumeDestinationId and ResumeDestinationJobId read. Because jobId defaults to empty,
        /// SaveDestination(42) stores id 42 and clears any earlier job id.
        /// </summary>
        public void SaveDestination(int navSiteId, string jobId = "")
        {
            Preferences.Set("com.zennetia.navglobal.settings.ResumeDestinationID", navSiteId);
            Preferences.Set("com.zennetia.navglobal.settings.ResumeDestionationJobId", jobId);
        }

        /// <summary>
        /// Stores -1 as the id and, through the default argument, an empty job id, so readers of
        /// ResumeDestinationId see -1 rather than a missing key.
        /// </summary>
        public void ClearDestination()
        {
            SaveDestination(-1);
        }
        /// <summary>
        /// Read-only; the only writes in this class come from SaveDestination and ClearDestination.
        /// </summary>
        public int ResumeDestinationId
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.ResumeDestinationID"); }
        }

        public string ResumeDestinationJobId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.ResumeDestionationJobId"); }
        }

        public bool EnableRouteStatusReporting
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnableRouteStatusReporting"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnableRouteStatusReporting", value); }
        }

        /// <summary>
        /// This flag gates both AlternateNavMonUrlOpt and the CustomerId override.
        /// </summary>
        public bool ShouldUseAlternateNavMonUrl
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldUseAlternateNavMonUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldUseAlternateNavMonUrl", value); }
        }

        public string AlternateNavMonAuthToken
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal..AlternateNavMonAuthToken"); }
            set { Preferences.Set("com.zennetia.navglobal..AlternateNavMonAuthToken", value); }
        }

        /// <summary>
        /// CustomerId reads this id only when ShouldUseAlternateNavMonUrl is true and the id is
        /// non-blank.
        /// </summary>
        public string AlternateNavMonCustomerId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.AlternateNavMonCustomerId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AlternateNavMonCustomerId", value); }
        }

        public string AlternateNavMonUrl
        {
            // Each read passes the stored text through AppendIfMissing("/") while the setter
            // stores the value unchanged, so what is read back can differ from what was written.
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.AlternateNavMonUrl").AppendIfMissing("/"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AlternateNavMonUrl", value); }
        }

        /// <summary>
        /// Gives Some only when the flag is on. The URL is not checked for emptiness, so with the
        /// flag on the result is Some of whatever AppendIfMissing returns for the stored text.
        /// </summary>
        public Option<string> AlternateNavMonUrlOpt() => ShouldUseAlternateNavMonUrl ? Some(AlternateNavMonUrl) : None;

        public bool EnhancedTurnNotifs
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnhancedTurnNotifs"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnhancedTurnNotifs", value); }
        }

        public bool AlwaysShowCurrentSpeedAndLimit
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.AlwaysShowCurrentSpeedAndLimit"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AlwaysShowCurrentSpeedAndLimit", value); }
        }

        public bool AudibleTurnNotifs
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.AudibleTurnNotifs"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AudibleTurnNotifs", value); }
        }

        public AudibleTurnAlertVolume AudibleTurnNotifsVolume
        {
            get { return Preferences.Get<AudibleTurnAlertVolume>("com.zennetia.navglobal.settings.AudibleTurnNotifs.AudibleTurnNotifsVolume"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AudibleTurnNotifs.AudibleTurnNotifsVolume", value); }
        }

        public bool ShouldSendStandardRouteFeedback
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldSendStandardRouteFeedback"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldSendStandardRouteFeedback", value); }
        }

        /// <summary>
        /// Lists the developer settings that have no regular settings page. Each entry gives a
        /// short key, the value type, an optional label, an optional description and a settings
        /// location path. These short keys do not carry the full "com.zennetia..." prefix used by
        /// the properties.
        /// </summary>
        public IEnumerable<(string key, Type type, Option<string> label, Option<string> description, string settingsLocation)> UnshippedSettings()
        {
            // Entries are yielded lazily in this fixed order, and each enumeration builds the
            // tuples again. None of the eight has a label, and three have no description, so for
            // those only the key and location path are available as display text.
            yield return ("ShouldEnableOffboard", typeof(bool), None, Some("Enable Offboard"), "Settings.DeveloperSettings.EnableOffboard");
            yield return ("RestrictedRegions", typeof(string), None, Some("Regions restrictions (names of regions separated by semi-colon)"), "Settings.DeveloperSettings.RegionRestrictions");
            yield return ("RoutingRemoteTimeoutSeconds", typeof(string), None, Some("Minimum wait time before use onboard route (seconds)"), "Settings.DeveloperSettings.RoutingRemoteTimeout");
            yield return ("DisableOnboardRoutingWhenOffboardEnabled", typeof(bool), None, None, "Settings.DeveloperSettings.DisableOnboardRoutingWhenOffboardEnabled");
            yield return ("ShouldDisplayOffboardRouteIndicator", typeof(bool), None, Some("Display offboard routing indicator"), "Settings.DeveloperSettings.ShouldDisplayOffboardRouteIndicator");
            yield return ("DriverSettingsMinimumSyncIntervalSeconds", typeof(double), None, None, "Settings.DeveloperSettings.DriverSettingsMinimumSyncInterval");
            yield return ("FakeJobId", typeof(string), None, None, "Settings.DeveloperSettings.FakeJobId");
            yield return ("OffboardJVs", typeof(bool), None, Some("Enable Offboard JVs"), "Settings.DeveloperSettings.EnableOffboardJV");
        }
        
        /// <summary>
        /// Stored as a double, so fractional seconds are kept; UnshippedSettings lists this key
        /// among its developer entries.
        /// </summary>
        public double DriverSettingsMinimumSyncIntervalSeconds
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.DriverSettingsMinimumSyncIntervalSeconds"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverSettingsMinimumSyncIntervalSeconds", value); }
        }

        public int RouteStatusEtaUpdateInterval
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.RouteStatusEtaUpdateInterval"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RouteStatusEtaUpdateInterval", value); }
        }

        public int RouteStatusPositionsUpdateInterval
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.RouteStatusPositionsUpdateInterval"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RouteStatusPositionsUpdateInterval", value); }
        }

        public int RoutingRemoteTimeoutSeconds
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.RoutingRemoteTimeoutSeconds"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RoutingRemoteTimeoutSeconds", value); }
        }

        public string GeoStreamServerInfo
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.GeoStreamServerInfo"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GeoStreamServerInfo", value); }
        }

        public string GeoStreamAuthToken
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.GeostreamAuthToken"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GeostreamAuthToken", value); }
        }

        /// <summary>
        /// GeoStreamTileUrl and GeoStreamTilesUrl both use the GeoStreamTilesUrl key, so they are
        /// two names for one stored value and writing either changes both.
        /// </summary>
        public string GeoStreamTileUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.GeoStreamTilesUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GeoStreamTilesUrl", value); }
        }

        public bool EnableLastMileSatelliteMapView
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnableLastMileSatelliteMapView"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnableLastMileSatelliteMapView", value); }
        }

        public int LastMileSatelliteViewThresholdInMeters
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.LastMileSatelliteViewThresholdInMeters"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LastMileSatelliteViewThresholdInMeters", value); }
        }

        public bool IsMapTrafficLayerEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.IsMapTrafficLayerEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.IsMapTrafficLayerEnabled", value); }
        }
        public bool IsSmartTrafficMgrEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.IsSmartTrafficMgrEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.IsSmartTrafficMgrEnabled", value); }
        }

        public string PathServiceUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.PathServiceUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PathServiceUrl", value); }
        }

        public string AwsS3DataPathUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.AwsS3DataPathUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AwsS3DataPathUrl", value); }
        }

        public int PathServicePort
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.PathServicePort"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PathServicePort", value); }
        }

        public bool UsePathService
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.UsePathService"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.UsePathService", value); }
        }

        public int PathServiceTimeoutMs
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.PathServiceTimeout"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PathServiceTimeout", value); }
        }

        public bool PathServiceAllowFallback
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.PathServiceAllowFallback"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PathServiceAllowFallback", value); }
        }

        public bool PathServiceAllowDetour
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.PathServiceAllowDetour"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PathServiceAllowDetour", value); }
        }

        public bool EnableSimulateGeoStreamServerUpdated
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnableSimulateGeoStreamServerUpdated"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnableSimulateGeoStreamServerUpdated", value); }
        }

        public int MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinTimeSpanInMilliSecondsRefreshGeoStreamServerInfo", value); }
        }

        /* Backend platforms configuration */
        public string NaviGoClientId => Agents.NaviGoClientId;
        /// <summary>
        /// Like NaviGoClientId, these are read from Agents on every access and are not stored, so
        /// they have no setters and store resets do not touch them.
        /// </summary>
        public string NaviGoUserAgent => Agents.UserAgent;
        public string NaviGoConfiguration => Agents.NaviGoConfiguration;

        /* Offboard distance alerts, i.e., crow flies (straight line) distance alerts with fixed distance */
        public bool OffboardAlertsEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.OffboardAlertsEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.OffboardAlertsEnabled", value); }
        }

        /// <summary>
        /// An alias for ShouldEnableOffboard: both read and write the same key, so this is not a
        /// separate setting.
        /// </summary>
        public bool WillUseOffboardMap
        {
            get { return ShouldEnableOffboard; }
            set { ShouldEnableOffboard = value; }
        }

        public string FakeJobId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.FakeJobId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.FakeJobId", value); }
        }

        public bool ShouldUseAlternateGlympseApiUrl
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldUseAlternateGlympseApiUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldUseAlternateGlympseApiUrl", value); }
        }

        public string AlternateGlympseApiUrl
        {
            // Like AlternateNavMonUrl, the read passes the stored text through
            // AppendIfMissing("/") while the setter stores it unchanged.
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.AlternateGlympseApiUrl").AppendIfMissing("/"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AlternateGlympseApiUrl", value); }
        }

        public PositionsUpdateTarget RouteStatusPositionsUpdateTarget
        {
            get { return Preferences.Get<PositionsUpdateTarget>("com.zennetia.navglobal.settings.RouteStatusPositionsUpdateTarget"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RouteStatusPositionsUpdateTarget", value); }
        }

        /// <summary>
        /// Gives Some only when ShouldUseAlternateGlympseApiUrl is on; the URL content is not
        /// checked.
        /// </summary>
        public Option<string> AlternateGlympseApiUrlOpt() => ShouldUseAlternateGlympseApiUrl ? Some(AlternateGlympseApiUrl) : None;
        
        public bool ShouldEnableOffboard
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldEnableOffboard"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldEnableOffboard", value); }
        }

        public bool ShouldDisplayOffboardRouteIndicator
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldDisplayOffboardRouteIndicator"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldDisplayOffboardRouteIndicator", value); }
        }
        
        public bool DisableOnboardRoutingWhenOffboardEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.DisableOnboardRoutingWhenOffboardEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DisableOnboardRoutingWhenOffboardEnabled", value); }
        }

        /// <summary>
        /// ResetDriverDetails resets LoginToken and TokenExpiration; TokenExpiryInHours below is a
        /// separate double key that no reset method here touches.
        /// </summary>
        public string LoginToken
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LoginToken"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LoginToken", value); }
        }

        public string TokenExpiration
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.TokenExpiry"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TokenExpiry", value); }
        }

        public double TokenExpiryInHours
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.TokenExpiryInHours"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TokenExpiryInHours", value);  }
        }

        /// <summary>
        /// LoginRegion reads the first three characters of this token on every access, so writing a
        /// new token changes the reported region immediately.
        /// </summary>
        public string ExternalLoginToken
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.ExternalLoginToken"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ExternalLoginToken", value); }
        }

        /// <summary>
        /// Stored as the enum's name text rather than as an enum value, so the stored form stays a
        /// string.
        /// </summary>
        public ExternalTokenType ExternalLoginTokenType
        {
            get
            {
                ExternalTokenType externalTokenType = ExternalTokenType.None;
                // TryParse assigns the out variable whether or not parsing succeeds, and its
                // boolean result is ignored here. A null or unrecognised string leaves the enum's
                // zero value. This overload is case-sensitive and also accepts numeric text such
                // as "1".
                Enum.TryParse(Preferences.Get<string>("com.zennetia.navglobal.settings.ExternalLoginTokenType"), out externalTokenType);
                return externalTokenType;
            }
            // ToString gives the member name, e.g. None becomes "None", which the getter parses
            // back to the same member.
            set { Preferences.Set("com.zennetia.navglobal.settings.ExternalLoginTokenType", value.ToString()); }
        }

        public string ExternalLoginDeviceType
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.ExternalLoginDeviceType"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ExternalLoginDeviceType", value); }
        }

        public bool IsMemoryUsageWatcherEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsMemoryUsageWatcherEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsMemoryUsageWatcherEnabled", value); }
        }

        public bool ShouldFilterUnnecessaryMapUpdate
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldFilterUnnecessaryMapUpdate"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldFilterUnnecessaryMapUpdate", value); }
        }
        // Vehicle Settings
        public string SettingsVehicleId
        {
            // The vehicle identity trio (id, name, update time) uses three keys.
            // ResetVehicleSettingsToLocalDefaults blanks only the id, while ClearVehicleIdentity
            // clears all three.
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.settingsVehicleId"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.settingsVehicleId", value); }
        }

        public DateTime VehicleSettingsUpdatedDateTime
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.vehicleSettingsUpdatedDateTime"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.vehicleSettingsUpdatedDateTime", value); }
        }

        public string SettingsVehicleName
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.settingsVehicleName"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.settingsVehicleName", value); }
        }

        public int GpsOorTestModeMinCrowFliesKms
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.GpsOorTestModeMinCrowFliesKms"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GpsOorTestModeMinCrowFliesKms", value); }
        }

        public bool ShouldEnableWebUserSatisfactionSurvey
        {
            get { return Preferences.Get<bool>("com.zennetia.navgloba.settings.ShouldEnableWebUserSatisfactionSurvey"); }
            set { Preferences.Set("com.zennetia.navgloba.settings.ShouldEnableWebUserSatisfactionSurvey", value); }
        }

        /// <summary>
        /// Holds the raw tag string under its own key; ResetDriverDetails stores tags through
        /// TDE.DriverTags.StoreTags and does not write this key.
        /// </summary>
        public string DriverTagsString
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.DriverTags"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverTags", value); }
        }

        public bool OffboardJVs
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.OffboardJVs"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.OffboardJVs", value); }
        }

        public int TestTimerFrequency
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.TestTimerFrequency"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TestTimerFrequency", value); }
        }

        /// <summary>
        /// The solicited-survey thresholds and counters are stored independently; nothing here
        /// increments the counters or compares them with their limits.
        /// </summary>
        public double MinDaysSinceLastSolicitedSurvey
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.MinDaysSinceLastSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinDaysSinceLastSolicitedSurvey", value); }
        }

        public double MinHoursSinceLastInstallationForSolicitedSurvey
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.MinHoursSinceLastInstallationForSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinHoursSinceLastInstallationForSolicitedSurvey", value); }
        }

        public int MaxCountPromptOfSolicitedSurvey
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.MaxCountPromptOfSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MaxCountPromptOfSolicitedSurvey", value); }
        }

        public int CountPromptOfSolicitedSurvey
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.CountPromptOfSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.CountPromptOfSolicitedSurvey", value); }
        }

        public int MinCountRoutesGeneratedForSolicitedSurvey
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.MinCountRoutesGeneratedForSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinCountRoutesGeneratedForSolicitedSurvey", value); }
        }

        /// <summary>
        /// A plain stored counter, so incrementing it takes two store calls: a read followed by a
        /// write.
        /// </summary>
        public int CountRoutesGenerated
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.CountRoutesGenerated"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.CountRoutesGenerated", value); }
        }

        public DateTime DateLastSolicitedSurvey
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.DateLastSolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DateLastSolicitedSurvey", value); }
        }

        public int UnsolicitedSurveyLimit
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.UnsolicitedSurveyLimit"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.UnsolicitedSurveyLimit", value); }
        }

        public int NavigramBannerRotationDurationInSec
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.NavigramBannerRotationDuration"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.NavigramBannerRotationDuration", value); }
        }

        public bool IsSpeedControlEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.EnableSpeedControl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.EnableSpeedControl", value); }
        }

        public int PoiSearchTimeoutSeconds
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.PoiSearchTimeoutSeconds"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.PoiSearchTimeoutSeconds", value); }
        }

        public bool IsFleetLevelDataManifestEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsFleetLevelDataManifestEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsFleetLevelDataManifestEnabled", value); }
        }

        public int RoadEditExpiryMinutes
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.RoadEditExpiryMinutes"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RoadEditExpiryMinutes", value); }
        }

        public bool ShouldShowFeatureSuggestionsOnLogin
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldShowFeatureSuggestionsOnLogin"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldShowFeatureSuggestionsOnLogin", value); }
        }

        public string LastCheckedAppVersionForDidYouKnowPrompt
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.LastCheckedAppVersionForDidYouKnowPrompt"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LastCheckedAppVersionForDidYouKnowPrompt", value); }
        }

        public bool IsNewLogin
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsNewLogin"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsNewLogin", value); }
        }

        public bool IsDidYouKnowEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsDidYouKnowEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsDidYouKnowEnabled", value); }
        }

        public bool AnnounceSpeedAlerts
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.AnnounceSpeedAlerts"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AnnounceSpeedAlerts", value); }
        }

        public bool VerbalSpeedAlerts
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.VerbalSpeedAlerts"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.VerbalSpeedAlerts", value); }
        }

        /// <summary>
        /// Named LandingPageForExternalApps but stored under ExternalNavEntryPoint, which both
        /// driver reset methods restore.
        /// </summary>
        public ExternalNavEntryPoint LandingPageForExternalApps
        {
            get { return Preferences.Get<ExternalNavEntryPoint>("com.zennetia.navglobal.settings.ExternalNavEntryPoint"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ExternalNavEntryPoint", value); }
        }

        /// <summary>
        /// This setter and the DistanceUnits setter update each other; resets that go through Set
        /// bypass this linkage.
        /// </summary>
        public NavUnits NavUnits
        {
            get { return Preferences.Get<NavUnits>("com.zennetia.navglobal.settings.NavUnits"); }
            set
            {
                // Returning early on an unchanged value also ends the call back from
                // DistanceUnits, so the pair cannot loop.
                if (value == NavUnits)
                    return;
                Preferences.Set("com.zennetia.navglobal.settings.NavUnits", value);
                // Kilometers and Miles push the matching UnitSystem into DistanceUnits, while
                // Automatic and any other value leave DistanceUnits alone. For example, setting
                // Miles while DistanceUnits is Metric stores Miles and sets DistanceUnits to
                // ImperialFeet. That setter then assigns Miles back here and returns on the
                // equality check.
                switch (value)
                {
                    case NavUnits.Kilometers:
                        DistanceUnits = UnitSystem.Metric;
                        break;
                    case NavUnits.Miles:
                        DistanceUnits = UnitSystem.ImperialFeet;
                        break;
                }
            }
        }

        public bool NavUnitsSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.NavUnitsSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.NavUnitsSelectedFromDidYouKnow", value); }
        }

        public bool ShouldSupressFeedbackSentToast
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.ShouldSupressFeedbackSentToast"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ShouldSupressFeedbackSentToast", value);  }
        }

        public bool IsWhatsNewAlertDisplayedAlready
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsWhatsNewAlertDisplayed"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsWhatsNewAlertDisplayed", value); }
        }

        public bool VehicleSettingsPageSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.VehicleSettingsPageSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.VehicleSettingsPageSelectedFromDidYouKnow", value); }
        }

        public bool RoutingSettingsPageSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.RoutingSettingsPageSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RoutingSettingsPageSelectedFromDidYouKnow", value); }
        }

        public bool SearchingForLocationsSelectedFromDidYouKnow
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.SearchingForLocationsSelectedFromDidYouKnow"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.SearchingForLocationsSelectedFromDidYouKnow", value); }
        }

        // Feedback
        public DateTime DateLastUnsolicitedSurvey
        {
            // The unsolicited-survey date and count sit apart from the solicited-survey keys, and
            // nothing in this class compares them with UnsolicitedSurveyLimit.
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.DateLastUnsolicitedSurvey"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DateLastUnsolicitedSurvey", value); }
        }

        public int CountUnsolicitedSurveyRequested
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.CountUnsolicitedSurveyRequested"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.CountUnsolicitedSurveyRequested", value); }
        }

        /// <summary>
        /// ResetDriverDetails writes DateTimeHelper.Epoch into this same key.
        /// </summary>
        public DateTime DriverSettingsSyncTimestamp
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.DriverSettingsSyncTstamp"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DriverSettingsSyncTstamp", value); }
        }

        /// <summary>
        /// Second property over the GeoStreamTilesUrl key, so it always matches GeoStreamTileUrl.
        /// </summary>
        public string GeoStreamTilesUrl
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.GeoStreamTilesUrl"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.GeoStreamTilesUrl", value); }
        }

        public int AlertServerPollingInterval
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.AlertServerPollingInterval"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.AlertServerPollingInterval", value); }
        }

        public double RouteOorThreshold
        {
            get { return Preferences.Get<double>("com.zennetia.navglobal.settings.routeOorThreshold"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.routeOorThreshold", value); }
        }

        /// <summary>
        /// This flag and TdeServer are stored independently, and nothing in this class checks the
        /// flag before TdeServer is returned.
        /// </summary>
        public bool ShouldUseCustomTDEServer
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.shouldUseCustomTDEServer"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.shouldUseCustomTDEServer", value); }
        }

        public string TdeServer
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.settings.TdeServer"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.TdeServer", value); }
        }

        public MapPerspectiveType MapPerspectiveType
        {
            get { return Preferences.Get<MapPerspectiveType>("com.zennetia.navglobal.settings.MapPerspective"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MapPerspective", value); }
        }

        public DirectionTravelType DirectionTravelType
        {
            get { return Preferences.Get<DirectionTravelType>("com.zennetia.navglobal.settings.DirectionTravel"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.DirectionTravel", value); }
        }

        public bool RecievedVehicleSettingsFromIntegratedApp
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.RecievedVehicleSettingsFromIntegratedApp"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.RecievedVehicleSettingsFromIntegratedApp", value); }
        }

        public DateTime LastTimeFetchMarkerCategory
        {
            get { return Preferences.Get<DateTime>("com.zennetia.navglobal.settings.LastTimeFetchMarkerCategory"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.LastTimeFetchMarkerCategory", value); }
        }

        public int MinFetchMarkerCategoryDurationMinutes
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.MinFetchMarkerCategoryDurationMinutes"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.MinFetchMarkerCategoryDurationMinutes", value); }
        }
        
        /// <summary>
        /// The key sits under the shorter prefix without settings. UnshippedSettings describes the
        /// value as region names separated by semicolons, but this class stores the string without
        /// splitting it.
        /// </summary>
        public string RestrictedRegions
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.RestrictedRegions"); }
            set { Preferences.Set("com.zennetia.navglobal.RestrictedRegions", value); }
        }

        public string DeviceId
        {
            get { return Preferences.Get<string>("com.zennetia.navglobal.DeviceId"); }
            set { Preferences.Set("com.zennetia.navglobal.DeviceId", value); }
        }
        public bool IsTripDataUsageReportEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsTripDataUsageReportEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsTripDataUsageReportEnabled", value); }
        }
        public bool IsScheduledDataUsageReportEnabled
        {
            get { return Preferences.Get<bool>("com.zennetia.navglobal.settings.IsScheduledDataUsageReportEnabled"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.IsScheduledDataUsageReportEnabled", value); }
        }

        /// <summary>
        /// Stored as an int with no range check, so zero or negative intervals are kept as given.
        /// </summary>
        public int ScheduledDataUsageReportIntervalMins
        {
            get { return Preferences.Get<int>("com.zennetia.navglobal.settings.ScheduledDataUsageReportIntervalMins"); }
            set { Preferences.Set("com.zennetia.navglobal.settings.ScheduledDataUsageReportIntervalMins", value); }
        }

    }
}
