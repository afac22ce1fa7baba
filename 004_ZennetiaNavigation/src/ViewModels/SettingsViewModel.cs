using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Core.Gps;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.ViewModels
{
    /// <summary>
    /// The settings pages' model: every setting a panel shows, read from and written to the
    /// preference service, so a change is kept at once and is there after a restart. The
    /// developer panels' settings come from DeveloperSettings.
    /// </summary>
    public class SettingsViewModel : DeveloperSettings
    {
        readonly ITranslator _translator;
        readonly HashSet<LoadType> _loadInfo;

        /// <summary>Raised with the model after one of its settings changed.</summary>
        public event Action<SettingsViewModel> OnSettingChanged;

        /// <summary>
        /// Listeners are handed the whole model, not the setting's name, so they re-read whatever
        /// they need.
        /// </summary>
        public SettingsViewModel(IEventBus eventBus, IPreferenceService preferenceService, ITranslator translator)
            : base(eventBus, preferenceService)
        {
            _translator = translator;
            // The load set is parsed only here. A later change to the stored string made outside
            // this model is never seen by LoadInfo.
            _loadInfo = ParseLoadInfo(preferenceService.LoadInfo);
        }

        public IPreferenceService PreferenceService => _preferenceService;

        protected override void Changed(string propertyName)
        {
            base.Changed(propertyName);
            OnSettingChanged?.Invoke(this);
        }

        // General
        public LocaleType LocaleType
        {
            get => _preferenceService.LocaleType;
            set
            {
                // The preference is stored and the translator switched before Changed runs, so
                // handlers already see text in the new language.
                _preferenceService.LocaleType = value;
                _translator.Locale = value;
                Locale = value;
                Changed(nameof(LocaleType));
            }
        }

        public NightMode NightMode { get => _preferenceService.NightMode; set { _preferenceService.NightMode = value; Changed(nameof(NightMode)); } }

        public NavUnits NavUnitSystem { get => _preferenceService.NavUnits; set { _preferenceService.NavUnits = value; Changed(nameof(NavUnitSystem)); } }

        // Route
        public bool AllowDriverChangeRoutingSettings { get => _preferenceService.AllowDriverChangeRoutingSettings; set { _preferenceService.AllowDriverChangeRoutingSettings = value; Changed(nameof(AllowDriverChangeRoutingSettings)); } }
        public bool RouteAvoidUTurns { get => _preferenceService.RouteAvoidUTurns; set { _preferenceService.RouteAvoidUTurns = value; Changed(nameof(RouteAvoidUTurns)); } }
        public bool RouteUseTollRoads { get => _preferenceService.RouteUseTollRoads; set { _preferenceService.RouteUseTollRoads = value; Changed(nameof(RouteUseTollRoads)); } }
        public bool RouteSameSideRouting { get => _preferenceService.RouteSameSideRouting; set { _preferenceService.RouteSameSideRouting = value; Changed(nameof(RouteSameSideRouting)); } }
        public bool RouteAvoidFerries { get => _preferenceService.RouteAvoidFerries; set { _preferenceService.RouteAvoidFerries = value; Changed(nameof(RouteAvoidFerries)); } }
        public bool RouteUseHistoricTraffic { get => _preferenceService.RouteUseHistoricTrafficData; set { _preferenceService.RouteUseHistoricTrafficData = value; Changed(nameof(RouteUseHistoricTraffic)); } }
        public bool RouteUseLiveTraffic { get => _preferenceService.RouteUseLiveTrafficData; set { _preferenceService.RouteUseLiveTrafficData = value; Changed(nameof(RouteUseLiveTraffic)); } }

        // Vehicle: dimensions in metres, weight in kilograms
        public VehicleType VehicleType { get => _preferenceService.VehicleType; set { _preferenceService.VehicleType = value; Changed(nameof(VehicleType)); } }
        public DimensionUnits DimensionUnits { get => _preferenceService.DimensionUnits; set { _preferenceService.DimensionUnits = value; Changed(nameof(DimensionUnits)); } }
        public WeightUnits WeightUnits { get => _preferenceService.WeightUnits; set { _preferenceService.WeightUnits = value; Changed(nameof(WeightUnits)); } }
        public double VehicleLength { get => _preferenceService.VehicleLength; set { _preferenceService.VehicleLength = value; Changed(nameof(VehicleLength)); } }
        public double VehicleWidth { get => _preferenceService.VehicleWidth; set { _preferenceService.VehicleWidth = value; Changed(nameof(VehicleWidth)); } }
        public double VehicleHeight { get => _preferenceService.VehicleHeight; set { _preferenceService.VehicleHeight = value; Changed(nameof(VehicleHeight)); } }
        public double VehicleWeight { get => _preferenceService.VehicleWeight; set { _preferenceService.VehicleWeight = value; Changed(nameof(VehicleWeight)); } }

        /// <summary>The loads carried, kept as their names separated by commas ("None": no load).</summary>
        public HashSet<LoadType> LoadInfo => _loadInfo;

        /// <summary>
        /// Adds or removes a load. None stands alone: choosing it clears the others, choosing
        /// another removes it, and removing the last load leaves None.
        /// </summary>
        public void OnSelectLoadType(LoadType loadType, bool isSelected)
        {
            // Worked through: {None} plus A gives {A}; removing A leaves an empty set, so None
            // comes back; choosing None when {A, B} are set gives {None}. The set is never left
            // empty.
            if (!isSelected)
                _loadInfo.Remove(loadType);
            else if (loadType == LoadType.None)
                _loadInfo.Clear();
            else
                _loadInfo.Remove(LoadType.None);
            // Only the chosen load, or None on an emptied set, is added. A deselect that leaves
            // other loads adds nothing.
            if (isSelected || _loadInfo.Count == 0)
                _loadInfo.Add(isSelected ? loadType : LoadType.None);
            // The whole set is written back on every change as names joined by commas.
            // ParseLoadInfo reads that form back.
            _preferenceService.LoadInfo = string.Join(",", _loadInfo);
            Changed(nameof(LoadInfo));
        }

        static HashSet<LoadType> ParseLoadInfo(string loadInfo)
        {
            var loads = new HashSet<LoadType>();
            // A null string counts as empty. Names are trimmed, unknown ones are skipped and
            // duplicates collapse, so " None , None" gives {None}.
            foreach (var name in (loadInfo ?? string.Empty).Split(','))
                if (Enum.TryParse(name.Trim(), out LoadType load))
                    loads.Add(load);
            // Empty or wholly unreadable input stands for no load, matching the rule
            // OnSelectLoadType keeps.
            if (loads.Count == 0)
                loads.Add(LoadType.None);
            return loads;
        }

        // Hours of service
        public bool IsDummyHosEnabled { get => _preferenceService.IsDummyHosEnabled; set { _preferenceService.IsDummyHosEnabled = value; Changed(nameof(IsDummyHosEnabled)); } }
        public int HosExpireTime { get => Get<int>(Keys.HosExpireTime); set => Set(Keys.HosExpireTime, value); }

        // Location
        public GpsFeederType GpsFeeder { get => _preferenceService.GpsFeeder; set { _preferenceService.GpsFeeder = value; Changed(nameof(GpsFeeder)); Changed(nameof(GpsFeederFriendlyName)); } }
        public string GpsFeederFriendlyName => GpsFeeder.GetDescription(true);
        public bool GpsPlanningModeEnabled { get => Get<bool>(Keys.GpsPlanningModeEnabled); set => Set(Keys.GpsPlanningModeEnabled, value); }
        /// <summary>Where the vehicle is taken to stand while planning.</summary>
        public string GpsLocation { get => _preferenceService.SimulatedLocation; set { _preferenceService.SimulatedLocation = value; Changed(nameof(GpsLocation)); } }
        public bool GpsOorTestModeEnabled { get => Get<bool>(Keys.GpsOorTestModeEnabled); set => Set(Keys.GpsOorTestModeEnabled, value); }
        public string GpsFeedIpAddress { get => Get<string>(Keys.GpsFeedIpAddress); set => Set(Keys.GpsFeedIpAddress, value); }
        public int GpsFeedPortNumber { get => Get<int>(Keys.GpsFeedPortNumber); set => Set(Keys.GpsFeedPortNumber, value); }
        public string GpsFeedFilename { get => _preferenceService.GpsFeedFilename; set { _preferenceService.GpsFeedFilename = value; Changed(nameof(GpsFeedFilename)); } }
        public int KalmanFilteredGpsUpdateFrequency { get => _preferenceService.KalmanFilteredGpsUpdateFrequency; set { _preferenceService.KalmanFilteredGpsUpdateFrequency = value; Changed(nameof(KalmanFilteredGpsUpdateFrequency)); } }

        // Alerts and map data
        public bool OffboardAlertsEnabled { get => _preferenceService.OffboardAlertsEnabled; set { _preferenceService.OffboardAlertsEnabled = value; Changed(nameof(OffboardAlertsEnabled)); } }
        public int AlertServerPollingInterval { get => _preferenceService.AlertServerPollingInterval; set { _preferenceService.AlertServerPollingInterval = value; Changed(nameof(AlertServerPollingInterval)); } }
        public bool AllowDataDownloadOverCellular { get => Get<bool>(Keys.AllowDataDownloadOverCellular); set => Set(Keys.AllowDataDownloadOverCellular, value); }
        public bool DataDownloadViaBackgroundService { get => Get<bool>(Keys.DataDownloadViaBackgroundService); set => Set(Keys.DataDownloadViaBackgroundService, value); }
        public bool DisplayDataManifestPage { get => Get<bool>(Keys.DisplayDataManifestPage); set => Set(Keys.DisplayDataManifestPage, value); }
        public string AwsDataManifestPath { get => Get<string>(Keys.AwsDataManifestPath); set => Set(Keys.AwsDataManifestPath, value); }
    }
}
