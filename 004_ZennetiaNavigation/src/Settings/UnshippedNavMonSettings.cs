/*
 * Shows a switch for an alternate NavMon URL and three labelled text fields for the URL, the auth
 * token and the customer ID, all bound through BindingPropertyName. Init stacks the switch above
 * the three field groups in that order. The constructor wraps the stack in an outer stack with
 * zero padding and spacing and sets it as Content.
 */
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedNavMonSettings : SettingsPanel
{
    #region Construction

    public UnshippedNavMonSettings(SettingsViewModel settings)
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
            "Use Alternate Nav Mon Url",
            _settings.BindingPropertyName(nameof(_settings.ShouldUseAlternateNavMonUrl)));

        // This literal serves as both the property name passed to BindingPropertyName and the text
        // tested for the keyboard choice. Because it is a plain string rather than nameof, the
        // compiler does not catch a rename of the view model property.
        var panelName = "AlternateNavMonUrl";
        // Lowercasing the name gives alternatenavmonurl, which contains url, so the conditional
        // below always picks Keyboard.Url.
        var alternateNavMonUrlPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Alternate Nav Mon Url"),
                BuildCustomInputBox(_settings.BindingPropertyName(panelName),
                    panelName.ToLower().Contains("url")
                        ? Keyboard.Url
                        : Keyboard.Default)
            }
        };
        var alternateNavMonAuthTokenPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Alternate auth token"),
                BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.AlternateNavMonAuthToken)),
                    Keyboard.Default)
            }
        };
        var alternateNavMonCustomerIdPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Alternate Customer Id"),
                BuildCustomInputBox(
                    _settings.BindingPropertyName(nameof(_settings.AlternateNavMonCustomerId)),
                    Keyboard.Default)
            }
        };
        var panel = new StackLayout();
        panel.Children.Add(switchPanel);
        panel.Children.Add(alternateNavMonUrlPanel);
        panel.Children.Add(alternateNavMonAuthTokenPanel);
        panel.Children.Add(alternateNavMonCustomerIdPanel);
        return panel;
    }

    #endregion
}
