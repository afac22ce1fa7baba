/*
 * Shows one numeric text box, captioned as the marker-category refresh duration in minutes. It is
 * bound to SettingsViewModel.MinFetchMarkerCategoryDurationMinutes through the base panel's
 * binding path helper and carries an automation id for tests.
 */
using Xamarin.Forms;
using Zennetia.Navigation.ViewModels;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedCustomMarkerSearchSettings : SettingsPanel
    {
        public UnshippedCustomMarkerSearchSettings(SettingsViewModel settings) : base(settings)
        {
            Content = new StackLayout {
                Children = { Init() },
                Padding = 0,
                Spacing = 0
            };
        }

        private StackLayout Init()
        {
            var layout = new StackLayout {
                Children = {
                    BuildLabel("Marker categories refresh duration (minutes)"),
                    BuildCustomInputBox(
                        _settings.BindingPropertyName(nameof(SettingsViewModel.MinFetchMarkerCategoryDurationMinutes)),
                        Keyboard.Numeric,
                        "Settings.CustomMarkerCategories.RefreshInterval"
                    )
                }
            };

            return new StackLayout {
                Children = { layout }
            };
        }
    }
}
