using Xamarin.Forms;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels.Feedback;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// General feedback: the driver writes what he wants to tell the fleet office and sends it,
    /// or cancels.
    /// </summary>
    public class CreateGeneralFeedbackPage : BasePage
    {
        readonly CreateGeneralFeedbackPageViewModel _viewModel;

        public CreateGeneralFeedbackPage(CreateGeneralFeedbackPageViewModel viewModel) : base("/pages/feedback/general_feedback")
        {
            _viewModel = viewModel;
            BindingContext = viewModel;
            this.BindText("/pages/feedback/general_feedback");

            // The hint is translated once, when the page is built.
            var comment = new Entry { AutomationId = "GeneralFeedback.Comment", Placeholder = Zennetia.Navigation.Platform.Translate("feedback/general/hint") };
            // The text is bound into the view model's Feedback object, not into a property of the
            // view model itself.
            comment.SetBinding(Entry.TextProperty, $"{nameof(CreateGeneralFeedbackPageViewModel.Feedback)}.{nameof(Feedback.FeedbackModel.Comment)}");

            var send = new Button { AutomationId = "GeneralFeedback.Send" };
            send.BindText("word/pascal/submit");
            send.SetBinding(Button.CommandProperty, nameof(CreateGeneralFeedbackPageViewModel.SendFeedbackCommand));

            var cancel = new Button { AutomationId = "GeneralFeedback.Cancel" };
            cancel.BindText("word/pascal/cancel");
            cancel.SetBinding(Button.CommandProperty, nameof(CreateGeneralFeedbackPageViewModel.CancelEditCommand));

            SetContent(new StackLayout { Padding = new Thickness(UISizeManager.ScaledX(16)), Children = { comment, send, cancel } });
        }

        protected override NavigationBar CreateNavigationBar()
        {
            // The back arrow only pops the page. It does not run CancelEditCommand.
            return new NavigationBar("/pages/feedback/general_feedback", BadgeButton.BackArrow, () => App.PopPage());
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            BackgroundColor = palette.NonMapBackground;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // OnDisappearing also fires when a page is pushed over this one. The view model is
            // disposed only once the feedback was sent, so an unsent comment survives that.
            if (_viewModel.WasSent) _viewModel.Dispose();
        }
    }
}
