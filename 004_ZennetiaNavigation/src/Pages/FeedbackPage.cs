/*
 * Shows the feedback menu as a vertical stack of buttons: marked locations, general feedback, an
 * optional satisfaction survey and send logs. Each button is bound to a command on the view model
 * passed to the constructor. The survey button exists only when App.IsUsabillaSupported() returns
 * true, so each later use of it checks first. The constructor builds and colours the buttons.
 * OnAppearing then sets the marked-locations text and the enable bindings, logs readiness and
 * posts FBPageReady on the view model's event bus.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zennetia.Navigation.ViewModels.Feedback;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.ServiceDependencies;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.GeogossticsSDK;
using Zennetia.Navigation.Views;
using Zennetia.Navigation.Settings.Experiments;

namespace Zennetia.Navigation.Pages
{
    public class FeedbackPage : BasePage
    {
        #region Private fields

        private readonly Button _generalFeedbackButton;
        private readonly Button _markedLocationButton;
        private readonly Button _userSurveyButton;
        private readonly Button _sendLogsButton;
        private readonly FeedbackPageViewModel _feedbackPageViewModel;
        /// <summary>
        /// Taken from the view model once, at construction, and used to post FBPageReady each time
        /// the page appears.
        /// </summary>
        private IEventBus _eventBus;

        #endregion

        #region Constructors and destructors

        public FeedbackPage(FeedbackPageViewModel viewModel)
        {
            _feedbackPageViewModel = viewModel;
            // Set to the raw resource path; CreateNavigationBar passes the same path to the bar.
            Title = "/pages/feedback/feedback";
            _eventBus = viewModel.GetEventBus();

            // Gets no text here. SetMarkedLocationButtonProperties fills it in with the current
            // count each time the page appears.
            _markedLocationButton = new Button { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading) };
            _markedLocationButton.AutomationId = "Feedback.MarkedLocations";
            _generalFeedbackButton = new Button { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading) };
            UIHelper.BindText(_generalFeedbackButton, "/pages/feedback/general_feedback");
            _generalFeedbackButton.AutomationId = "Feedback.GeneralFeedback";
            _sendLogsButton = new Button { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading) };
            UIHelper.BindText(_sendLogsButton, "phrase/send_logs");
            _sendLogsButton.AutomationId = "Feedback.SendLogs";

            BindingContext = viewModel;

            _markedLocationButton.SetBinding(Button.CommandProperty, nameof(FeedbackPageViewModel.DisplayMarkedLocationsFeedbackPageCommand));
            _generalFeedbackButton.SetBinding(Button.CommandProperty, nameof(FeedbackPageViewModel.DisplayGeneralFeedbackPageCommand));
            _sendLogsButton.SetBinding(Button.CommandProperty, nameof(FeedbackPageViewModel.SendLogsCommand));

            var stackLayout = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                VerticalOptions = LayoutOptions.Start
            };
            stackLayout.Children.Add(_markedLocationButton);
            stackLayout.Children.Add(_generalFeedbackButton);

            // When unsupported, _userSurveyButton stays null and the stack holds three buttons
            // instead of four.
            if (App.IsUsabillaSupported())
            {
                _userSurveyButton = new Button { FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.Heading) };
                UIHelper.BindText(_userSurveyButton, "/pages/feedback/satisfaction_survey");
                _userSurveyButton.AutomationId = "Feedback.UserSurvey";

                // Visibility follows IsWebSurveyEnabled. Enablement is bound separately in
                // OnAppearing, to ShouldDisplaySatisfactionSurvey.
                _userSurveyButton.SetBinding(IsVisibleProperty, "IsWebSurveyEnabled");
                _userSurveyButton.SetBinding(Button.CommandProperty, nameof(FeedbackPageViewModel.DisplayUserSurveyCommand));

                stackLayout.Children.Add(_userSurveyButton);
            }

            stackLayout.Children.Add(_sendLogsButton);

            // Needs every button created first. It reads HasMarkedLocations and
            // ShouldDisplaySatisfactionSurvey once, so text colours reflect those values as they
            // stand at this call.
            UpdateColors(ColorPalette.CurrentPalette);
            SetContent(stackLayout, false);
        }

        #endregion

        #region Overriden Methods


        protected override void OnSizeChanged(object sender, EventArgs e)
        {
            Thickness safeAreaInsets = UIHelper.SafeAreaInsets;
            // Uses the larger side inset on both sides so the content stays centred: left 44 and
            // right 0 give 44 on each side.
            var side = Math.Max(safeAreaInsets.Left, safeAreaInsets.Right);
            _content.Padding = new Thickness(side, 0, side, safeAreaInsets.Bottom);
            _deviceStatusBarBackground.HeightRequest = UIHelper.StatusBarHeight;
        }

        /// <summary>
        /// The back arrow pops this page through App.PopPage.
        /// </summary>
        protected override NavigationBar CreateNavigationBar()
        {
            return new NavigationBar("/pages/feedback/feedback", BadgeButton.BackArrow, () => App.PopPage())
            {
                BackButton = {AutomationId = "Feedback.BackButton"}
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Run on every appearance, so the count label and the enable bindings are refreshed
            // each time the page is shown.
            SetMarkedLocationButtonProperties();
            SetSatisfactionSurveyButtonProperties();

            Logger.Log("Feedback page ready");
            // Announces on the view model's bus that the page has appeared, after both buttons
            // have been refreshed.
            _eventBus.Post(new FBPageReady());
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            BackgroundColor = palette.NonMapBackground;
            Content.BackgroundColor = Color.Transparent;
            // The marked-locations and survey buttons are coloured below, because their text
            // colour depends on view-model state.
            foreach (var button in new[] { _generalFeedbackButton, _sendLogsButton })
            {
                button.BackgroundColor = palette.NonMapButtonBackground;
                button.TextColor = palette.NonMapButtonForeground;
            }

            _markedLocationButton.BackgroundColor = palette.NonMapButtonBackground;
            // Uses the disabled foreground when there are no marked locations, matching the
            // IsEnabled binding set in OnAppearing.
            _markedLocationButton.TextColor = _feedbackPageViewModel.HasMarkedLocations ?
                palette.NonMapButtonForeground :
                palette.NonMapButtonForegroundDisabled;

            // Repeats the constructor's check, because _userSurveyButton is null when surveys are
            // unsupported.
            if (App.IsUsabillaSupported())
            {
                _userSurveyButton.BackgroundColor = palette.NonMapButtonBackground;
                _userSurveyButton.TextColor = _feedbackPageViewModel.ShouldDisplaySatisfactionSurvey ?
                    palette.NonMapButtonForeground :
                    palette.NonMapButtonForegroundDisabled;
            }
        }

        #endregion

        #region Private methods

        private void SetMarkedLocationButtonProperties()
        {
            // With a count of 3 the text is "3 " followed by the translated phrase. With no marked
            // locations, only the phrase is shown.
            _markedLocationButton.Text = _feedbackPageViewModel.HasMarkedLocations ?
                _feedbackPageViewModel.MarkedLocationCount + " " + _feedbackPageViewModel.Translator.Translate("phrase/marked_loc") :
                _feedbackPageViewModel.Translator.Translate("phrase/marked_loc");

            // Rebound on each appearance; the button stays disabled while HasMarkedLocations is
            // false.
            _markedLocationButton.SetBinding(IsEnabledProperty, nameof(FeedbackPageViewModel.HasMarkedLocations));
        }

        private void SetSatisfactionSurveyButtonProperties()
        {
            // Null when the constructor did not create the survey button.
            if (_userSurveyButton != null)
            {
                _userSurveyButton.SetBinding(IsEnabledProperty, nameof(FeedbackPageViewModel.ShouldDisplaySatisfactionSurvey));
            }
        }

        #endregion
    }
}
