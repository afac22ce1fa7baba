/*
 * Settings panel with a single switch that turns the fleet level data manifest on or off, bound to
 * the view model's IsFleetLevelDataManifestEnabled property.
 */
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedDataManifestSettings : SettingsPanel
    {
        public UnshippedDataManifestSettings(Zennetia.Navigation.ViewModels.SettingsViewModel settings) : base(settings)
        {
            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private StackLayout Init()
        {
            // The binding path comes from _settings.BindingPropertyName applied to the property
            // name, not the bare name. The empty string and true are passed straight through to
            // SwitchPanel.
            var enableFleetLevelDataManifestBinarySwitch =
                new SwitchPanel(_settings, "Enable Fleet Level Data Manifest", _settings.BindingPropertyName(nameof(_settings.IsFleetLevelDataManifestEnabled)),
                            "", true);

            var contentStack = new StackLayout()
            {
                Children =
                {
                    enableFleetLevelDataManifestBinarySwitch,
                }
            };

            return contentStack;
        }
    }
}
