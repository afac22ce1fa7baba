/*
 * Settings panel for satisfaction survey rules. A switch enables the survey. A bold Solicited
 * Survey heading is followed by four numeric limits: minimum days since the last survey, minimum
 * completed routes, minimum hours since install or update, and maximum prompts. An Unsolicited
 * Survey heading is followed by a per-day limit, and a button at the bottom restores default
 * values. Each input binds to the view model by property path, and the reset button takes the view
 * model's ResetSatisfactionSurvey command through a binding.
 */
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedSolicitedSurveySettings : SettingsPanel
    {
        public UnshippedSolicitedSurveySettings(SettingsViewModel settings) : base(settings)
        {
            var contentStack = new StackLayout()
            {
                Padding = 0,
                Spacing = 0,
                Children =
                {
                    Init(),
                }
            };

            Content = contentStack;
        }

        private StackLayout Init()
        {
            var solicitedSurveyTitleLabel = new Label()
            {
                Text = "Solicited Survey",
                FontAttributes = FontAttributes.Bold,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Large)
            };

            var unSolicitedSurveyTitleLabel = new Label()
            {
                Text = "Unsolicited Survey",
                FontAttributes = FontAttributes.Bold,
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Large),
                Padding = new Thickness(0, 10, 0, 0)
            };

            // The switch gets the bare property name ShouldEnableWebUserSatisfactionSurvey as its
            // binding path, plus a dotted identifier string and true as further arguments.
            var enableSatisfactionSurveyBinarySwitchPanel =
                new SwitchPanel(_settings,
                    "Enable Satisfaction Survey",
                    nameof(_settings.ShouldEnableWebUserSatisfactionSurvey),
                    "Settings.DeveloperSettings.SolicitedSurvey.EnableSolicitedSurvey",
                    true
                );

            var findResetToDefaultValuesButton = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Reset to Default Values",
            };

            // nameof gives the plain string "ResetSatisfactionSurvey", which is resolved against
            // the button's inherited BindingContext. The button is placed last in the stack, below
            // both survey sections.
            findResetToDefaultValuesButton.SetBinding(Button.CommandProperty, nameof(_settings.ResetSatisfactionSurvey));

            var minDaysLabel = BuildLabel("Minimum days since last survey:");
            // Each input uses the string overload with a binding path, a numeric keyboard and a
            // dotted identifier string.
            var minDaysInput = BuildCustomInputBox("MinDaysSinceLastSolicitedSurvey", Keyboard.Numeric, "Settings.DeveloperSettings.SolicitedSurvey.MinimumDaysSinceLastSurvey");

            var minNumberOfNavFuncLabel = BuildLabel("Minimum number of route completed:");
            var minNumberOfRouteCompleteInputFunc = BuildCustomInputBox("MinCountRouteCompletedForSatisfactionSurveryAfterNav", Keyboard.Numeric, "Settings.DeveloperSettings.SolicitedSurvey.MinimumNumberOfRouteCompleted");

            var minHoursSinceFreshInstall = BuildLabel("Minimum hours wait since fresh installation or update:");
            var minHoursSinceFreshInstallInput = BuildCustomInputBox("MinHoursSinceLastInstallationForSolicitedSurvey", Keyboard.Numeric, "Settings.DeveloperSettings.SolicitedSurvey.MinHoursSinceLastInstallationForSolicitedSurvey");

            var maximumSolicitedPromptsLabel = BuildLabel("Maximum survey prompts:");
            var maximumSolicitedPromptsInput = BuildCustomInputBox("MaxCountPromptOfSolicitedSurvey", Keyboard.Numeric, "Settings.DeveloperSettings.SolicitedSurvey.MaxCountPromptOfSolicitedSurvey");

            var maximumUnsolicitedSurveyLabel = BuildLabel("Maximum number of Unsolicited Satisfaction Survey per day:");
            // This limit is counted per day, unlike the solicited limits above it.
            var maximumUnsolicitedSurveyInput = BuildCustomInputBox("UnsolicitedSurveyLimit", Keyboard.Numeric, "Settings.DeveloperSettings.SolicitedSurvey.UnsolicitedSurveyLimit");

            // Children are laid out top to bottom in the listed order, so each section heading
            // must stay directly above its inputs. Padding of 15 above and below sets the panel
            // apart from its neighbours.
            var contentStack = new StackLayout()
            {
                Children =
                {
                    enableSatisfactionSurveyBinarySwitchPanel,
                    solicitedSurveyTitleLabel,
                    minDaysLabel,
                    minDaysInput,
                    minNumberOfNavFuncLabel,
                    minNumberOfRouteCompleteInputFunc,
                    minHoursSinceFreshInstall,
                    minHoursSinceFreshInstallInput,
                    maximumSolicitedPromptsLabel,
                    maximumSolicitedPromptsInput,
                    unSolicitedSurveyTitleLabel,
                    maximumUnsolicitedSurveyLabel,
                    maximumUnsolicitedSurveyInput,
                    findResetToDefaultValuesButton
                },
                Padding = new Thickness(0, 15, 0, 15)
            };

            return contentStack;
        }
    }
}
