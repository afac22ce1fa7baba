/*
 * Shows one labelled field for the POI search timeout in seconds, bound through the path from
 * BindingPropertyName and using a numeric keyboard. Init builds the field group, and the
 * constructor wraps it in an outer stack with zero padding and spacing set as Content.
 */
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedPOISearchSettings : SettingsPanel
{
    #region Construction

    public UnshippedPOISearchSettings(SettingsViewModel settings)
        : base(settings)
    {
        var panel = new StackLayout
        {
            Padding = 0.0,
            Spacing = 0.0
        };
        panel.Children.Add(Init());
        Content = panel;
    }

    #endregion

    #region Methods

    private StackLayout Init()
    {
        // No converter is passed here, so typed text reaches the timeout property through whatever
        // conversion BuildCustomInputBox and the binding apply.
        var poiSearchTimeoutPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("POI search timeout in seconds"),
                BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.PoiSearchTimeoutSeconds)),
                    Keyboard.Numeric)
            }
        };
        var panel = new StackLayout();
        panel.Children.Add(poiSearchTimeoutPanel);
        return panel;
    }

    #endregion
}
