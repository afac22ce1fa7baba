/*
 * Builds a list of guidance options: switches, a selector that opens a picker page, and numeric
 * and text fields, each bound to a view model property. Init creates the controls and adds them to
 * one vertical stack in display order. The constructor wraps that stack in an outer stack with
 * zero padding and spacing and sets it as Content. Most paths here are plain nameof names passed
 * straight to SwitchPanel or to a Binding, not run through BindingPropertyName.
 */
using Zennetia.GeoBase.Navigation;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Pages;
using Zennetia.Navigation.UI.Converters;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedGuidanceSettings : SettingsPanel
{
    #region Construction

    public UnshippedGuidanceSettings(SettingsViewModel settings)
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
        var switchPanel = new SwitchPanel(_settings, "Play Announcements", nameof(_settings.AreAnnouncementsPlayed));

        // The selector receives the current friendly name to display and DisplayNameModeSelect as
        // the action to run when it is chosen.
        var displayNameModePanel =
            new SettingSelector("Display Name Mode", _settings.DisplayNameModeFriendlyName, _settings,
                DisplayNameModeSelect);
        var announceInstructionPreviewPanel = new SwitchPanel(_settings,
            "Play TTS instruction when tap a step in directions list.  (For Testing Only)",
            nameof(_settings.IsTTSInstructionPreviewEnabled));
        var longRouteSegementThresholdInMetersLabel =
            BuildLabel(
                "Long route segment threshold (meters)");
        // Only this entry gives its Binding a converter, DoubleConverter, between the text box and
        // the setting. The other three entries pass no converter.
        var longRouteSegementThresholdInMetersEntry = BuildCustomInputBox(
            new Binding(nameof(_settings.LongRouteSegementThresholdInMeters), BindingMode.Default,
                new DoubleConverter()), Keyboard.Numeric);
        var distanceToTurnAnnouncePolicyInMetersLabel =
            BuildLabel(
                "Distance to turn announce policy (meters)");
        // This entry and the time entry below use Keyboard.Text, while the long segment threshold
        // and minimum interval entries use Keyboard.Numeric.
        var distanceToTurnAnnouncePolicyInMetersEntry =
            BuildCustomInputBox(
                new Binding(nameof(_settings.DistanceToTurnAnnouncePolicyInMeters), BindingMode.Default),
                Keyboard.Text);
        var timeToTurnAnnouncePolicyInMetersLabel =
            BuildLabel("Time to turn announce policy (seconds)");
        var timeToTurnAnnouncePolicyInMetersEntry =
            BuildCustomInputBox(
                new Binding(nameof(_settings.TimeToTurnAnnouncePolicyInMeters), BindingMode.Default),
                Keyboard.Text);
        var minIntervalBetweenSpeechTurnAnnouncePolicyInSecondsLabel =
            BuildLabel(
                "Turn announce policy minimum interval time in between speech (seconds)");
        var minIntervalBetweenSpeechTurnAnnouncePolicyInSecondsEntry =
            BuildCustomInputBox(
                new Binding(nameof(_settings.MinIntervalBetweenSpeechTurnAnnouncePolicyInSeconds),
                    BindingMode.Default),
                Keyboard.Numeric);
        var panel = new StackLayout();
        panel.Children.Add(switchPanel);
        // The speed control switch is built in a helper because it needs an extra visibility
        // binding. It goes second, right after the announcements switch.
        panel.Children.Add(CreateEnableSpeedControlSwitch(_settings));
        panel.Children.Add(displayNameModePanel);
        panel.Children.Add(announceInstructionPreviewPanel);
        panel.Children.Add(longRouteSegementThresholdInMetersLabel);
        panel.Children.Add(longRouteSegementThresholdInMetersEntry);
        panel.Children.Add(distanceToTurnAnnouncePolicyInMetersLabel);
        panel.Children.Add(distanceToTurnAnnouncePolicyInMetersEntry);
        panel.Children.Add(timeToTurnAnnouncePolicyInMetersLabel);
        panel.Children.Add(timeToTurnAnnouncePolicyInMetersEntry);
        panel.Children.Add(minIntervalBetweenSpeechTurnAnnouncePolicyInSecondsLabel);
        panel.Children.Add(minIntervalBetweenSpeechTurnAnnouncePolicyInSecondsEntry);
        return panel;
    }

    /// <summary>
    /// Opens a selector page over DisplayNameMode, passing the title, the current mode and a
    /// callback. When the page hands back a choice, the callback writes it to DisplayNameMode on
    /// the view model.
    /// </summary>
    private void DisplayNameModeSelect()
    {
        App.PushPage(SelectorPage<DisplayNameMode>.CreateSelector(_settings, "Display Name Mode",
            _settings.DisplayNameMode, dnm => { _settings.DisplayNameMode = dnm; }));
    }

    /// <summary>
    /// Builds the switch with an extra string argument for SwitchPanel, then binds IsVisible to
    /// IsEnableSpeedControlVisible, so the row's visibility follows that property instead of being
    /// fixed.
    /// </summary>
    private SwitchPanel CreateEnableSpeedControlSwitch(SettingsViewModel settings)
    {
        var enableSpeedControlSwitch = new SwitchPanel(
            settings,
            "Enable Speed Control",
            nameof(settings.IsSpeedControlEnabled),
            "Settings.DeveloperSettings.EnableSpeedControl");
        enableSpeedControlSwitch.SetBinding(IsVisibleProperty, nameof(settings.IsEnableSpeedControlVisible));
        return enableSpeedControlSwitch;
    }

    #endregion
}
