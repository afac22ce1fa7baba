using Xamarin.Forms;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Comms;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;

namespace Zennetia.Navigation.Alerts
{
    /// <summary>One fleet alert in a box: its title, message and when it was sent.</summary>
    public class AlertBoxView : ContentView
    {
        /// <summary>
        /// Binding a new alert redraws the box.
        /// </summary>
        public static readonly BindableProperty SourceAlertProperty =
            BindableProperty.Create(nameof(SourceAlert), typeof(NavigoAlert), typeof(AlertBoxView), null,
                propertyChanged: (bindable, oldValue, newValue) => ((AlertBoxView)bindable).Show((NavigoAlert)newValue));

        readonly IInvoker _invoker;
        readonly Label _title = new Label { FontAttributes = FontAttributes.Bold, AutomationId = "Alerts.AlertTitle" };
        readonly Label _message = new Label { AutomationId = "Alerts.AlertMessage" };
        readonly Label _sent = new Label();

        public AlertBoxView(NavigoAlert alert, IInvoker invoker)
        {
            _invoker = invoker;
            Padding = new Thickness(UISizeManager.ScaledXY(12));
            BackgroundColor = ColorPalette.CurrentPalette.NonMapBackground;
            Content = new StackLayout { Children = { _title, _message, _sent } };
            // Setting null over the default null raises no change, so Show is called as well. A
            // non-null alert is drawn twice, with the same result.
            SourceAlert = alert;
            Show(alert);
        }

        public NavigoAlert SourceAlert
        {
            get => (NavigoAlert)GetValue(SourceAlertProperty);
            set => SetValue(SourceAlertProperty, value);
        }

        void Show(NavigoAlert alert)
        {
            // A null alert blanks every line.
            _title.Text = alert?.Title ?? string.Empty;
            _message.Text = alert?.Message ?? string.Empty;
            // Created is shown in local time, short date and time ("g") in the current culture. An
            // Unspecified kind is taken as UTC.
            _sent.Text = alert == null ? string.Empty : alert.Created.ToLocalTime().ToString("g");
        }
    }
}
