/*
 * Lays out three editable settings: an auth token field, a tile URL field and a switch, each wired
 * to the view model by binding path. The constructor places the stack built by Init inside an
 * outer stack with zero padding and spacing and sets that as Content. Every path goes through
 * BindingPropertyName, so each control binds to whatever name that method returns for the given
 * property.
 */
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedGeostreamServerSettings : SettingsPanel
{
    #region Construction

    public UnshippedGeostreamServerSettings(SettingsViewModel settings)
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
        // Each label and input box pair gets its own stack, so the label sits directly above its
        // field.
        var geostreamAuthTokenPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Geostream Auth Token"),
                BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.GeoStreamAuthToken)),
                    Keyboard.Default)
            }
        };
        // This field uses Keyboard.Url and the token field uses Keyboard.Default, matching the
        // kind of text each expects.
        var geostreamTileUrlPanel = new StackLayout
        {
            Children =
            {
                BuildLabel("Geostream Tile Url"),
                BuildCustomInputBox(_settings.BindingPropertyName(nameof(_settings.GeoStreamTileUrl)), Keyboard.Url)
            }
        };
        var enableSimulateGeoStreamServerUpdated = new SwitchPanel(
            _settings,
            "Enable Simulate Geostream Server Updated",
            _settings.BindingPropertyName(nameof(_settings.EnableSimulateGeoStreamServerUpdated)));
        // Children are added in display order, from top to bottom of the vertical stack.
        var panel = new StackLayout();
        panel.Children.Add(geostreamAuthTokenPanel);
        panel.Children.Add(geostreamTileUrlPanel);
        panel.Children.Add(enableSimulateGeoStreamServerUpdated);
        return panel;
    }

    #endregion
}
