using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>
    /// Developer panel for the data usage reports: per trip, and on a schedule (minutes). The
    /// monitors follow the switches when the panel closes (UnshippedSettings).
    /// </summary>
    public class UnshippedDataUsageSettings : SettingsPanel
    {
        public UnshippedDataUsageSettings(SettingsViewModel settings) : base(settings)
        {
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new SwitchPanel(settings, "Trip Data Usage Report", nameof(settings.IsTripDataUsageReportEnabled),
                        "Settings.DeveloperSettings.DataUsage.Trip"),
                    new SwitchPanel(settings, "Scheduled Data Usage Report", nameof(settings.IsScheduledDataUsageReportEnabled),
                        "Settings.DeveloperSettings.DataUsage.Scheduled"),
                    BuildLabel("Scheduled Report Interval (minutes)"),
                    BuildCustomInputBox(new Binding(nameof(settings.ScheduledDataUsageReportIntervalMins), BindingMode.TwoWay, new IntConverter()),
                        Keyboard.Numeric, "Settings.DeveloperSettings.DataUsage.Interval"),
                }
            };
        }
    }
}
