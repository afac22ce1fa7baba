/*
 * Shows the user's active alerts, one at a time, or a "none" message when there are none. The
 * constructor builds an AlertsViewModel as the binding context, binds the page's
 * MarkAlertsReadCommand and both views' visibility to it, then lays them out in a RelativeLayout
 * that becomes the base page's content. Appearing and disappearing each run the mark-read command.
 * The back button pops the page and then clears all alerts from the view model's monitor.
 */
using System;
using Zennetia.Navigation.Alerts;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    public class AlertsPage : BasePage
    {
        #region Constructors

        /// <summary>
        /// Bindable so the command can come from the view model through SetBinding rather than
        /// being assigned.
        /// </summary>
        public static readonly BindableProperty MarkAlertsReadCommandProperty =
            BindableProperty.Create(nameof(MarkAlertsReadCommand), typeof(Command), typeof(AlertsPage));

        /// <summary>
        /// Created only if alerts exist when the page is built; otherwise it stays null and Layout
        /// never adds it.
        /// </summary>
        private readonly AlertBoxView _alertBox;
        private readonly Label _noAlertsLabel;
        private readonly double _padding = UISizeManager.ScaledY(16);
        private readonly IInvoker _threadInvoker;
        private AlertsViewModel _alertsViewModel;
        private RelativeLayout _relativeLayout;

        public Command MarkAlertsReadCommand
        {
            get => (Command) GetValue(MarkAlertsReadCommandProperty);
            set => SetValue(MarkAlertsReadCommandProperty, value);
        }

        /// <summary>
        /// The base constructor calls CreateNavigationBar before this body runs, so the back-button
        /// delegate must not rely on fields assigned here until it is tapped.
        /// </summary>
        public AlertsPage(IInvoker threadInvoker) : base("settings/menu/alerts")
        {
            _threadInvoker = threadInvoker;
            _relativeLayout = new RelativeLayout();
            _alertsViewModel = new AlertsViewModel();
            BindingContext = _alertsViewModel;

            this.SetBinding(MarkAlertsReadCommandProperty, AlertsViewModel.MarkAlertsReadCommandPropertyName);

            _noAlertsLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = ColorPalette.CurrentPalette.DarkText
            };
            // The label and the alert box (below) bind visibility to the same ActiveAlerts path
            // through the same converter type; only the converter parameter differs, true here and
            // false there.
            _noAlertsLabel.SetBinding(IsVisibleProperty, new Binding(
                AlertsViewModel.ActiveAlertsPropertyName, BindingMode.OneWay, new IEnumerableToIsEmptyConverter(), true));
            _noAlertsLabel.BindText("alerts/page/none");


            if (_alertsViewModel.AlertMonitor.ActiveAlerts.Count > 0)
            {
                // The box starts on the first active alert; later changes arrive through the
                // TwoWay SelectedAlert binding, which also writes the box's alert back to the view
                // model.
                _alertBox = new AlertBoxView(_alertsViewModel.AlertMonitor.ActiveAlerts[0], _threadInvoker);
                _alertBox.SetBinding(AlertBoxView.SourceAlertProperty, AlertsViewModel.SelectedAlertPropertyName,
                    BindingMode.TwoWay);
                _alertBox.SetBinding(IsVisibleProperty, new Binding(
                    AlertsViewModel.ActiveAlertsPropertyName, BindingMode.OneWay, new IEnumerableToIsEmptyConverter(), false));
            }

            Layout();
            SetContent(_relativeLayout);
        }

        #endregion

        #region Methods

        protected override void OnAppearing()
        {
            // Runs before the base call, which repaints colors. With no command bound, the null
            // check makes this a no-op.
            MarkAlertsReadCommand?.Execute(null);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Runs again on leaving, so alerts that arrive while the page is open are also marked
            // read.
            MarkAlertsReadCommand?.Execute(null);
            base.OnDisappearing();
        }

        protected override NavigationBar CreateNavigationBar()
        {
            var navigationBar = new NavigationBar("settings/menu/alerts", BadgeButton.BackArrow, delegate
            {
                // The page is popped first and all alert types are removed afterwards.
                App.PopPage();
                RemoveAlert();
            }) {BackButton = {AutomationId = "Alerts.ButtonBack"}};
            navigationBar.Title.AutomationId = "Alerts.Title";
            return navigationBar;
        }

        /// <summary>
        /// Replaces the base handler, which the base constructor wires to SizeChanged. Unlike the
        /// base, it applies only the bottom safe-area inset, with no left or right padding.
        /// </summary>
        protected override void OnSizeChanged(object sender, EventArgs e)
        {
            var pad = UIHelper.SafeAreaInsets;

            _content.Padding = new Thickness(0, 0, 0, pad.Bottom);


            _deviceStatusBarBackground.HeightRequest = UIHelper.StatusBarHeight;
        }

        private void Layout()
        {
            ClearChildren();

            // Message saying no alerts
            _relativeLayout.Children.Add(_noAlertsLabel,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(parent => parent.Width),
                Constraint.RelativeToParent(parent => parent.Height));

            // We only display one alert to the user at a time
            if (_alertsViewModel.AlertMonitor.ActiveAlerts.Count > 0)
            {
                // Portrait on a small screen leaves a ScaledXY(20) margin on each side. Otherwise
                // a page 400 wide gives 260 in portrait (0.65) and 200 in landscape (0.5).
                double GetWidth()
                {
                    if (UIHelper.IsPortrait && UISizeManager.IsSmallScreen)
                    {
                        return Width - 2
                                     * UISizeManager.ScaledXY(20);
                    }

                    return Width * (UIHelper.IsPortrait ? 0.65 : 0.5);
                }

                // The lambdas read the page's Width, not the parent's. With width 260 on a 400
                // page the box starts at x = (400 - 260) / 2 = 70, centred, ScaledXY(20) from the
                // top and ScaledXY(150) tall.
                _relativeLayout.Children.Add(_alertBox,
                    Constraint.RelativeToParent(parent => (Width - GetWidth()) / 2),
                    Constraint.Constant(UISizeManager.ScaledXY(20)),
                    Constraint.RelativeToParent(parent => GetWidth()),
                    Constraint.RelativeToParent(parent => UISizeManager.ScaledXY(150)));
            }

            SetContent(_relativeLayout);
        }

        private void ClearChildren()
        {
            if (_relativeLayout.Children.Count > 0)
            {
                // Removing from the last index down keeps the remaining indices valid as the
                // collection shrinks.
                for (var i = _relativeLayout.Children.Count - 1; i >= 0; i--)
                {
                    _relativeLayout.Children.RemoveAt(i);
                }
            }
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);

            // The label color is reapplied here because the constructor only read the palette that
            // was current at build time.
            BackgroundColor = palette.LightBackground;
            _noAlertsLabel.TextColor = palette.DarkText;

            _navigationBar.UpdateColors(palette);
        }

        private void RemoveAlert()
        {
            // Guarded because the back-button delegate exists from base construction onward.
            if (_alertsViewModel != null && _alertsViewModel.AlertMonitor != null)
            {
                _alertsViewModel.AlertMonitor.RemoveAlerts(TypeOfAlert.AllAlerts);
            }
        }

        #endregion
    }
}
