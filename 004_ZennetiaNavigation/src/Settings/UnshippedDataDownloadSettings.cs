/*
 * Builds a settings panel holding a single button whose command is bound to the view model's data
 * download test command. The constructor wraps the stack returned by Init in an outer stack with
 * zero padding and spacing, then sets that outer stack as the panel's Content. Init must therefore
 * finish building its controls before Content is assigned.
 */
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedDataDownloadSettings : SettingsPanel
{
    #region Construction

    public UnshippedDataDownloadSettings(SettingsViewModel settings)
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
        var panel = new StackLayout();
        panel.Children.Add(CreateRunDataDownloadTestButton());
        return panel;
    }

    private View CreateRunDataDownloadTestButton()
    {
        var runDataDownloadTestButton = new Button
        {
            FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
            TextColor = ColorPalette.CurrentPalette.TextButtonForeground,
            Text = "Run Data Download Test"
        };
        // The binding path is the bare name RunDataDownloadTest and no source is given, so the
        // command resolves against whatever BindingContext the button inherits.
        runDataDownloadTestButton.SetBinding(Button.CommandProperty, nameof(_settings.RunDataDownloadTest));
        return runDataDownloadTestButton;
    }

    #endregion
}
