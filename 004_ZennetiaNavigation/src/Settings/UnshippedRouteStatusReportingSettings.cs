/*
 * Builds a settings panel for route status reporting with an on/off switch, two numeric entry
 * boxes for the ETA and position update intervals in seconds, and a selector for where position
 * updates go. The constructor stores the preference service before building the content, because
 * the layout reads the current update target from it. Tapping the selector runs
 * RouteStatusPositionUpdatesTarget, which pushes a page listing the PositionsUpdateTarget values
 * and writes the chosen one straight back to the preference service.
 */
namespace Zennetia.Navigation.Settings
{
	using Pages;
	using RouteReporting;
    using ViewModels;
    using Xamarin.Forms;
	using Zennetia.Navigation.Views;

	public class UnshippedRouteStatusReportingSettings : SettingsPanel
    {
        /// <summary>
        /// Read while the layout is built and again inside the selector callback, so it must be set
        /// before Init runs.
        /// </summary>
        private IPreferenceService _preferenceService;
        public UnshippedRouteStatusReportingSettings(SettingsViewModel settings, IPreferenceService preferenceService)
            : base(settings)
        {
            // Must come before Content is assigned: Init dereferences _preferenceService, and with
            // the field still null building the selector would throw a NullReferenceException.
            _preferenceService = preferenceService;
            Content = new StackLayout
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };
        }

        /// <summary>
        /// Creates each control and adds it to one vertical stack; the order of the Add calls below
        /// is the order they appear on screen.
        /// </summary>
        private StackLayout Init()
        {
            SwitchPanel enableRouteStatusReporting = new SwitchPanel(_settings, "Enable Route Status Reporting:",
                "EnableRouteStatusReporting", "");

            LabelEx routeStatusEtaUpdateIntervalLabel =
                BuildLabel("Route Status Eta Update Interval (seconds):");
            TextEntry routeStatusEtaUpdateIntervalValueInput = BuildCustomInputBox("RouteStatusEtaUpdateInterval",
                Keyboard.Numeric);

            LabelEx routeStatusPositionsUpdateIntervalLabel =
                BuildLabel("Route Status Positions Update Interval (seconds):");
            TextEntry routeStatusPositionsUpdateIntervalValueInput =
                BuildCustomInputBox("RouteStatusPositionsUpdateInterval", Keyboard.Numeric);

            // The selector's text is the enum name of the stored target, taken once when the panel
            // is built; its label warns that a new target only takes effect after a restart.
            SettingSelector routeStatusPositionsUpdateTarget =
                    new SettingSelector("Position Updates Target (Requires restart)",
                        _preferenceService.RouteStatusPositionsUpdateTarget.ToString(), _settings,
                        RouteStatusPositionUpdatesTarget);

            StackLayout layout = new StackLayout();
            layout.Children.Add(enableRouteStatusReporting);
            layout.Children.Add(routeStatusEtaUpdateIntervalLabel);
            layout.Children.Add(routeStatusEtaUpdateIntervalValueInput);
            layout.Children.Add(routeStatusPositionsUpdateIntervalLabel);
            layout.Children.Add(routeStatusPositionsUpdateIntervalValueInput);
            layout.Children.Add(routeStatusPositionsUpdateTarget);

            return layout;
        }

        /// <summary>
        /// Action handed to the selector at construction; it passes the stored value as the page's
        /// current choice, and the lambda saves whichever value the user picks.
        /// </summary>
        private void RouteStatusPositionUpdatesTarget()
        {
            App.PushPage(SelectorPage<PositionsUpdateTarget>.CreateSelector(_settings, "Position Updates Target",
                _preferenceService.RouteStatusPositionsUpdateTarget, (selected) =>
                {
                    _preferenceService.RouteStatusPositionsUpdateTarget = selected;
                }));
        }
    }
}
