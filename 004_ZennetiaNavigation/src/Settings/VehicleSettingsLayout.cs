using System.Linq;
using Zennetia.GeoBase.Routing;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Types;
using Zennetia.Navigation.UI.Converters;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// The vehicle panel's layout: vehicle type and load, the dimensions in the chosen unit, the
    /// weight in the chosen unit, and the button that takes the values from the back office again.
    /// The values can be changed only while the back office lets the driver change them.
    /// </summary>
    internal partial class VehicleSettings
    {
        /// <summary>The vehicle types the back office can assign (see GetServerVehicleSettingsReply).</summary>
        static readonly VehicleType[] VehicleTypes =
        {
            VehicleType.Auto, VehicleType.StraightTruck, VehicleType.TractorSemiTrailer, VehicleType.StandardDouble,
            VehicleType.IntermediateDouble, VehicleType.LongDouble, VehicleType.Triple,
        };

        /// <summary>
        /// The override permission is read once. Each control's Active or IsEnabled comes from this
        /// snapshot, and a later change is not reflected until the layout is built again.
        /// </summary>
        View BuildUI()
        {
            _allowDriverOverride = _settings.AllowDriverChangeRoutingSettings;
            var paddingRuler = UISizeManager.ScaledY(4);

            _warningMessage = new WarningMessage { Margin = 5, AutomationId = "Settings.VehicleSettings.WarningMessage" };
            UIHelper.BindText(_warningMessage, "phrase/admin_disabled_settings");
            // The warning is shown exactly when editing is locked.
            _warningMessage.IsVisible = !_allowDriverOverride;

            // Only the types in VehicleTypes are offered, even if the enum has more.
            _vehicleType = new SettingSingleSelector<VehicleType>("settings/vehicle/vehicle_type", _settings,
                nameof(_settings.VehicleType), VehicleTypes, "Settings.VehicleSettings.VehicleType") { Active = _allowDriverOverride };

            _loadType = new SettingSelector("settings/vehicle/load_type", _settings, VehicleLoadInfo, "Settings.VehicleSettings.LoadType")
            {
                Active = _allowDriverOverride
            };
            // The loads appear as their translated descriptions joined by ", ". Two loads give "A,
            // B", and an empty LoadInfo gives an empty string. The value is set once, here.
            _loadType.BindValue(string.Join(", ", _settings.LoadInfo.Select(s => EnumHelper.TranslateDescription(s, _translator))));

            _dimensionUnits = new SettingSingleSelector<DimensionUnits>(_dUnits, _settings, nameof(_settings.DimensionUnits),
                null, "Settings.VehicleSettings.DimensionUnits") { Active = _allowDriverOverride };
            // Feet are edited in two parts, metres in one: a new unit needs new fields.
            _dimensionUnits.ValueChanged += (oldUnit, newUnit) => CreateDimensionEditEntries(false);

            // These stay in the stack below as fixed holders. This lets a change of unit replace
            // the fields inside them without rebuilding the layout.
            _vehicleLengthPanel = new ContentView();
            _vehicleWidthPanel = new ContentView();
            _vehicleHeightPanel = new ContentView();
            // Fills the holders for the unit chosen at build time.
            CreateDimensionEditEntries();

            _weightUnits = new SettingSingleSelector<WeightUnits>(_wUnits, _settings, nameof(_settings.WeightUnits),
                null, "Settings.VehicleSettings.WeightUnits") { Active = _allowDriverOverride };
            // The weight field shows the stored kilograms in the unit: a new unit shows it anew.
            _weightUnits.ValueChanged += (oldUnit, newUnit) => _settings.OnPropertyChanged(nameof(_settings.VehicleWeight));

            _roundedWeightConverter = new RoundedWeightConverter();
            // Kept as a field so the focus and unfocus handlers can reach this binding and its
            // converter.
            _bindingForEditVehicleWeightUnFocus = new Binding(nameof(_settings.VehicleWeight), BindingMode.TwoWay, _roundedWeightConverter, _preferenceService);
            _editVehicleWeight = NumericEditEntry.Create("settings/vehicle/vehicle_weight", _bindingForEditVehicleWeightUnFocus,
                new Binding(nameof(_settings.WeightUnits), BindingMode.OneWay,
                    new GenericFunctionConverter(unit => _translator.Translate(EnumHelper.GetDescription(unit, true)))),
                "Settings.VehicleSettings.VehicleWeight");
            // Disabling the row also disables its field and dims its colours (NumericEditEntry).
            _editVehicleWeight.IsEnabled = _allowDriverOverride;
            _editVehicleWeight.Entry.Focused += (sender, e) => OnEditVehicleWeightFocus();
            _editVehicleWeight.Entry.Unfocused += (sender, e) => OnEditVehicleWeightUnfocus();

            _buttonResetDefaults = new SimpleButton { AutomationId = "Settings.VehicleSettings.ButtonResetToDefaultSettings" };
            UIHelper.BindText(_buttonResetDefaults, "settings/driver/refresh_server");
            _buttonResetDefaults.SetBinding(SimpleButton.TextColorProperty, "CurrentPalette.White");
            // Disabled text is white as well, so a locked button keeps legible text.
            _buttonResetDefaults.SetBinding(SimpleButton.DisabledTextColorProperty, "CurrentPalette.White");
            _buttonResetDefaults.Tapped += RefreshServerSettings;
            _buttonResetDefaults.IsEnabled = _allowDriverOverride;
            // Called after IsEnabled is set, so the colours match the state chosen above.
            _buttonResetDefaults.UpdateColor();

            // The order of the children is the order on screen. Each unit selector sits directly
            // above the values it governs.
            return new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    _warningMessage,
                    _vehicleType,
                    NewThinRule(paddingRuler),
                    _loadType,
                    NewSectionRule(paddingRuler),
                    _dimensionUnits,
                    NewThinRule(paddingRuler),
                    _vehicleLengthPanel,
                    _vehicleWidthPanel,
                    _vehicleHeightPanel,
                    NewSectionRule(paddingRuler),
                    _weightUnits,
                    NewThinRule(paddingRuler),
                    _editVehicleWeight,
                    new StackLayout { HorizontalOptions = LayoutOptions.Center, Padding = UISizeManager.ScaledXY(5), Children = { _buttonResetDefaults } },
                }
            };
        }
    }
}
