/*
 * Shows two logging switches and two size fields, all bound to view model properties. Init builds
 * the controls and adds them to one stack in display order, with each label placed before its
 * field. The constructor wraps that stack in an outer stack with zero padding and spacing and sets
 * it as Content.
 */
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings;

public class UnshippedLoggingSettings : SettingsPanel
{
    #region Construction

    public UnshippedLoggingSettings(SettingsViewModel settings)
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
        var alwaysLogPanel =
            new SwitchPanel(_settings, "Enable File Logging", nameof(_settings.AlwaysLogToFile));
        var doNavMonLoggingPanel =
            new SwitchPanel(_settings, "Enable NavMon Logging", nameof(_settings.DoNavMonLogging));
        var logFileSizePanel =
            BuildLabel("Feedback Log Size (kb)");
        // Both size entries bind through an IntConverter built with 1024, while their labels read
        // kb and the bound properties are named in bytes. Any change to the unit must keep the
        // label, the converter argument and the property consistent.
        var logFileSizeEntry =
            BuildCustomInputBox(
                new Binding(nameof(_settings.FeedbackLogFileSizeInBytes), BindingMode.Default,
                    new IntConverter(1024)), Keyboard.Numeric);
        var sendLogsMaxSizeBytesPanel =
            BuildLabel("Send Logs Size (kb)");
        var sendLogsMaxSizeBytesEntry =
            BuildCustomInputBox(
                new Binding(nameof(_settings.SendLogsMaxSizeBytes), BindingMode.Default,
                    new IntConverter(1024)), Keyboard.Numeric);
        var panel = new StackLayout();
        panel.Children.Add(alwaysLogPanel);
        panel.Children.Add(doNavMonLoggingPanel);
        panel.Children.Add(logFileSizePanel);
        panel.Children.Add(logFileSizeEntry);
        panel.Children.Add(sendLogsMaxSizeBytesPanel);
        panel.Children.Add(sendLogsMaxSizeBytesEntry);
        return panel;
    }

    #endregion
}
