/*
 * Edits the vehicle's dimensions, weight, type and load, writing through SettingsViewModel
 * bindings and reading from the preference service. A NavVehicleSpec snapshot taken at
 * construction is compared with a new one in OnClose to flag whether vehicle settings changed. The
 * panel registers with the event bus when built and unregisters on close; RefreshServerSettings
 * resets local defaults and sends a sync request with a 30-second timeout, and either the reply or
 * the timeout, if it matches the pending request, refreshes the view model and retakes the
 * snapshot on the main thread. Dimension entries are split into feet and inches or shown as single
 * numbers depending on the unit setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using LanguageExt;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Locale;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.UI.Converters;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using static Zennetia.Navigation.Views.Rule;
using static LanguageExt.Prelude;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace Zennetia.Navigation.Settings
{
    internal partial class VehicleSettings : SettingsPanel
    {
        readonly IPreferenceService _preferenceService;
        readonly IPlatform _platform;
        readonly ITranslator _translator;
        /// <summary>
        /// Its ConvertBack turns typed weight text into the value stored on the view model when the
        /// weight entry loses focus.
        /// </summary>
        RoundedWeightConverter _roundedWeightConverter;
        /// <summary>
        /// Binding put back on the weight entry's Text when it loses focus.
        /// </summary>
        Binding _bindingForEditVehicleWeightUnFocus;

        const string _wUnits = "settings/vehicle/weight_units";
        const string _dUnits = "settings/vehicle/dimension_units";
        
        /// <summary>
        /// Host containers for the dimension entries; CreateDimensionEditEntries replaces their
        /// Content on each call.
        /// </summary>
        ContentView  _vehicleWidthPanel;
        ContentView  _vehicleLengthPanel;
        ContentView  _vehicleHeightPanel;

        NumericEditEntry _editVehicleLength;
        NumericEditEntry _editVehicleWidth;
        NumericEditEntry _editVehicleHeight;
        NumericEditEntry _editVehicleWeight;
        SettingSingleSelector<VehicleType> _vehicleType;
        SettingSelector _loadType;
        SettingSingleSelector<DimensionUnits> _dimensionUnits;
        SettingSingleSelector<WeightUnits> _weightUnits;
        WarningMessage _warningMessage;
        SimpleButton _buttonResetDefaults;
        readonly IEventBus _eventBus;
        readonly IInvoker _mainThreadInvoker;
        /// <summary>
        /// Copied to IsEnabled of each dimension entry when the entries are created.
        /// </summary>
        bool _allowDriverOverride;
        /// <summary>
        /// Baseline compared against the current preferences in OnClose; retaken after every
        /// completed sync.
        /// </summary>
        NavVehicleSpec _oldNavVehicleSpec;
        /// <summary>
        /// Holds the outstanding sync request, or None when none is pending; reply and timeout
        /// handlers act only when the incoming message matches it.
        /// </summary>
        Option<RequestInfo> _requestSyncSettings = None;

        public VehicleSettings(
            IPreferenceService preferenceService,
            ITranslator        translator,
            SettingsViewModel  settings,
            IPlatform          platform,
            IEventBus          eventBus,
            IInvoker           invoker
        )
            : base(settings)
        {
            _preferenceService = preferenceService;
            _platform = platform;
            _translator = translator;

            _eventBus = eventBus;
            _mainThreadInvoker = invoker;
            // Snapshot is taken before the UI exists, so any edit made while the panel is open
            // shows up as a difference in OnClose.
            _oldNavVehicleSpec = new NavVehicleSpec(_preferenceService);

            Content = BuildUI();
            // Registration lets Handle and Process receive sync replies and timeouts; it is undone
            // in OnClose.
            _eventBus.Register(this);
        }

        public override void OnClose()
        {
            // Clearing the pending request first means a reply or timeout arriving after close no
            // longer matches anything.
            _requestSyncSettings = None;

            var newVehicleSpec = new NavVehicleSpec(_preferenceService);
            // Only sets the flag to true here; it is cleared to false only after a sync completes.
            if (!newVehicleSpec.Equals(_oldNavVehicleSpec))
            {
                _preferenceService.WasVehicleSettingsModified = true;
            }

            _eventBus?.Unregister(this);

            base.OnClose();
        }

        void CreateDimensionEditEntries(bool firstCall = true)
        {
            // In feet mode each dimension gets a two-part entry; the whole-feet and
            // remaining-inches converters of one dimension share one state object built from the
            // current meter value.
            if (_settings.DimensionUnits == DimensionUnits.ft)
            {
                var meterLengthState = new MetersToFeetAndInchesConverterState(_settings.VehicleLength);
                _editVehicleLength = TwoPartNumericEditEntry.Create(
                    "settings/vehicle/vehicle_length",
                    new Binding(nameof(_settings.VehicleLength), BindingMode.Default, new MetersToWholeFeetConverter(meterLengthState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    new Binding(nameof(_settings.VehicleLength), BindingMode.Default, new MetersToRemainingInchesConverter(meterLengthState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new ToInchUnitConverter(_translator)),
                    "Settings.VehicleSettings.VehicleLength",
                    "Settings.VehicleSettings.VehicleLengthUnit");

                var meterWidthState = new MetersToFeetAndInchesConverterState(_settings.VehicleWidth);

                _editVehicleWidth = TwoPartNumericEditEntry.Create("settings/vehicle/vehicle_width",
                    new Binding(nameof(_settings.VehicleWidth), BindingMode.Default, new MetersToWholeFeetConverter(meterWidthState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    new Binding(nameof(_settings.VehicleWidth), BindingMode.Default, new MetersToRemainingInchesConverter(meterWidthState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new ToInchUnitConverter(_translator)),
                    "Settings.VehicleSettings.VehicleWidth",
                    "Settings.VehicleSettings.VehicleWidthUnit");

                var meterHeightState = new MetersToFeetAndInchesConverterState(_settings.VehicleHeight);
                _editVehicleHeight = TwoPartNumericEditEntry.Create("settings/vehicle/vehicle_height",
                    new Binding(nameof(_settings.VehicleHeight), BindingMode.Default, new MetersToWholeFeetConverter(meterHeightState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    new Binding(nameof(_settings.VehicleHeight), BindingMode.Default, new MetersToRemainingInchesConverter(meterHeightState), null),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new ToInchUnitConverter(_translator)),
                    "Settings.VehicleSettings.VehicleHeight",
                    "Settings.VehicleSettings.VehicleHeightUnit");
            }
            else
            {
                // Otherwise each dimension is one numeric entry whose DimensionConverter receives
                // the preference service as its converter parameter.
                _editVehicleLength = NumericEditEntry.Create("settings/vehicle/vehicle_length",
                    new Binding(nameof(_settings.VehicleLength), BindingMode.Default, new DimensionConverter(), _preferenceService),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    "Settings.VehicleSettings.VehicleLength");

                _editVehicleWidth = NumericEditEntry.Create("settings/vehicle/vehicle_width",
                    new Binding(nameof(_settings.VehicleWidth), BindingMode.Default, new DimensionConverter(), _preferenceService),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    "Settings.VehicleSettings.VehicleWidth");

                _editVehicleHeight = NumericEditEntry.Create("settings/vehicle/vehicle_height",
                    new Binding(nameof(_settings.VehicleHeight), BindingMode.Default, new DimensionConverter(), _preferenceService),
                    new Binding(nameof(_settings.DimensionUnits), BindingMode.Default, new DimensionUnitConverter(_translator), _settings),
                    "Settings.VehicleSettings.VehicleHeight");
            }

            // Uses the override flag's value at the time of this call, so entries built later
            // follow whatever it holds then.
            _editVehicleLength.IsEnabled = _allowDriverOverride;
            _editVehicleWidth.IsEnabled = _allowDriverOverride;
            _editVehicleHeight.IsEnabled = _allowDriverOverride;
            // Assigning Content drops any entries built by an earlier call.
            _vehicleLengthPanel.Content = _editVehicleLength;
            _vehicleWidthPanel.Content = _editVehicleWidth;
            _vehicleHeightPanel.Content = _editVehicleHeight;
        }

        Rule NewThinRule(double paddingRuler) => new Rule(RuleOrientation.Horizontal, 1, Color.Gray, paddingRuler);
        /// <summary>
        /// Same line as the thin rule but with scaled paddings: for a padding of 10 it passes 21
        /// and 23 instead of 10.
        /// </summary>
        Rule NewSectionRule(double paddingRuler) => new Rule(RuleOrientation.Horizontal, 1, Color.Gray, paddingRuler * 2.1, paddingRuler * 2.3);

        /// <summary>
        /// The reset button stays disabled until UpdateUI re-enables it from
        /// AllowDriverChangeRoutingSettings; local defaults are applied before the forced sync, and
        /// the returned request is stored so only its reply or timeout is acted on.
        /// </summary>
        public void RefreshServerSettings()
        {
            Logger.Log("Refreshing server settings...");
            _buttonResetDefaults.IsEnabled = false;
            _preferenceService.ResetVehicleSettingsToLocalDefaults();
            var requestSyncSettings = new SyncDriverSettingRequest(SyncDriverSettingRequest.SettingsType.ForceSyncVehicleSettings);
            _requestSyncSettings = _eventBus.Request(requestSyncSettings, TimeSpan.FromSeconds(30), this);
        }

        [Handle(LogEvents = true)]
        public void Handle(SyncDriverSettingsReply reply)
        {
            // Work is moved to the main thread because it updates the view model and a UI control;
            // AreWeInterested runs the callback only for a reply to the stored request.
            _mainThreadInvoker.Run(() =>
                EventBus.AreWeInterested(_requestSyncSettings, reply, (_) =>
                {
                    _requestSyncSettings = None;
                    UpdateUI(_preferenceService);
                    _preferenceService.WasVehicleSettingsModified = false;
                    _oldNavVehicleSpec = new NavVehicleSpec(_preferenceService);
                }));
        }

        [Handle(LogEvents = true)]
        public void Process(RequestTimeout reply)
        {
            _mainThreadInvoker.Run(() =>
                EventBus.AreWeInterested(_requestSyncSettings, reply, (_) =>
                {
                    _requestSyncSettings = None;
                    UpdateUI(_preferenceService);
                    _preferenceService.WasVehicleSettingsModified = false;
                    _oldNavVehicleSpec = new NavVehicleSpec(_preferenceService);
                }));
        }

        /// <summary>
        /// Copies the preference values into the view model, which the bound controls then display;
        /// the reset button is enabled only when the driver may change routing settings.
        /// </summary>
        void UpdateUI(IPreferenceService preferenceService)
        {
            _buttonResetDefaults.IsEnabled = preferenceService.AllowDriverChangeRoutingSettings;
            _settings.VehicleType = preferenceService.VehicleType;

            _settings.NavUnitSystem = preferenceService.NavUnits;
            _settings.DimensionUnits = preferenceService.DimensionUnits;
            _settings.VehicleWidth = preferenceService.VehicleWidth;
            _settings.VehicleLength = preferenceService.VehicleLength;
            _settings.VehicleHeight = preferenceService.VehicleHeight;
            _settings.VehicleWeight = preferenceService.VehicleWeight;
            _settings.WeightUnits = preferenceService.WeightUnits;
        }

        /// <summary>
        /// Each toggle in the selector updates the view model's load list and rewrites the load
        /// field as the translated descriptions joined by ", ", so two selected loads show as
        /// "first, second".
        /// </summary>
        public void VehicleLoadInfo()
        {
            var translationPath = "Settings.LoadType.";
            var multiSelectorPage =
                MultiSelectorPage<LoadType>.CreateSelector(_settings, "settings/vehicle/load_type", _settings.LoadInfo,
                    (vehicleLoadType, isSelected) =>
                    {
                        _settings.OnSelectLoadType(vehicleLoadType, isSelected);

                        _loadType.BindValue(string.Join(", ",
                            _settings.LoadInfo.Select(s => EnumHelper.TranslateDescription(s, _translator))));
                    }, translationPath
                );

            App.PushPage(multiSelectorPage);
        }

        /// <summary>
        /// The ?. calls skip any control that has not been created yet.
        /// </summary>
        public override void UpdateColors()
        {
            base.UpdateColors();
            _vehicleType?.UpdateColor();
            _dimensionUnits?.UpdateColor();
            _editVehicleLength?.UpdateColor();
            _editVehicleWidth?.UpdateColor();
            _editVehicleHeight?.UpdateColor();
            _weightUnits?.UpdateColor();
            _editVehicleWeight?.UpdateColor();
        }

        /// <summary>
        /// While the entry has focus its Text is unbound, so typing is not pushed through the
        /// rounding converter into the view model on each keystroke, nor a converted value written
        /// back into the box.
        /// </summary>
        void OnEditVehicleWeightFocus()
        {
            _editVehicleWeight.Entry.RemoveBinding(Entry.TextProperty);
        }

        void OnEditVehicleWeightUnfocus()
        {
            // The raw, unconverted text is read, converted back with the preference service as
            // parameter and the current culture, and cast to double, so ConvertBack must return a
            // double.
            var newValue = _editVehicleWeight.Entry.GetValue(Entry.TextProperty);
            // we need the unconverted version of text here
            _settings.VehicleWeight = (double) _roundedWeightConverter.ConvertBack(newValue, newValue.GetType(), _preferenceService, System.Globalization.CultureInfo.CurrentCulture);
            // Restoring the binding makes the entry show the newly stored weight again in its
            // converted, rounded form.
            _editVehicleWeight.Entry.SetBinding(Entry.TextProperty, _bindingForEditVehicleWeightUnFocus);
        }
    }
}
