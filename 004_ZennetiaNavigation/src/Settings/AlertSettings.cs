using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    /// <summary>Developer panel for fleet alerts: whether they are fetched, and how often (seconds).</summary>
    internal class AlertSettings : SettingsPanel
    {
        public AlertSettings(SettingsViewModel settings) : base(settings)
        {
            // The polling interval is an int in seconds; IntConverter turns the numeric entry's
            // text into it and back in the two-way binding.
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    new SwitchPanel(settings, "settings/alerts/enabled", nameof(settings.OffboardAlertsEnabled),
                        "Settings.AlertSettings.Enabled"),
                    BuildLabel("settings/alerts/polling_interval"),
                    BuildInputBox(new Binding(nameof(settings.AlertServerPollingInterval), BindingMode.TwoWay, new IntConverter()),
                        Keyboard.Numeric, "Settings.AlertSettings.PollingInterval"),
                }
            };
        }
    }
}
