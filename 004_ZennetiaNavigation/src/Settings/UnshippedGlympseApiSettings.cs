/*
 * Shows a switch and a text field for an alternate API URL, both bound to the view model through
 * paths from BindingPropertyName. Init stacks the switch above the labelled field. The constructor
 * wraps that stack in an outer stack with zero padding and spacing and sets it as Content.
 */
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedGlympseApiSettings : SettingsPanel
{
    #region Construction

    public UnshippedGlympseApiSettings(SettingsViewModel settings)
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
        var switchPanel = new SwitchPanel(
            _settings,
            "Use Alternate Glymplse Api Url",
            _settings.BindingPropertyName(nameof(_settings.ShouldUseAlternateGlympseApiUrl)));

        // Nothing here binds this group's visibility or enabled state to the switch, so the URL
        // field stays visible and editable whatever the switch shows.
        var alternateGlympseApiUrlPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Alternate Glymplse Api Url"),
                BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.AlternateGlympseApiUrl)),
                    Keyboard.Url)
            }
        };
        var panel = new StackLayout();
        panel.Children.Add(switchPanel);
        panel.Children.Add(alternateGlympseApiUrlPanel);
        return panel;
    }

    #endregion
}
