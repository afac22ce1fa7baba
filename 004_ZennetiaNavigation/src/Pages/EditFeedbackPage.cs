using Xamarin.Forms;
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels.Feedback;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation.Pages
{
    /// <summary>A marked location's feedback: its address and date; the driver sends it, deletes it, or cancels.</summary>
    public class EditFeedbackPage : BasePage
    {
        public EditFeedbackPage(EditFeedbackPageViewModel viewModel) : base("/pages/feedback/marked_location")
        {
            BindingContext = viewModel;
            this.BindText("/pages/feedback/marked_location");

            var address = new Label { AutomationId = "EditFeedback.Address" };
            // The address is bound as formatted text, so the view model can style parts of it.
            address.SetBinding(Label.FormattedTextProperty, nameof(EditFeedbackPageViewModel.FormattedAddress));

            var send = new Button { AutomationId = "EditFeedback.Send" };
            send.BindText("word/pascal/submit");
            send.SetBinding(Button.CommandProperty, nameof(EditFeedbackPageViewModel.SendFeedbackCommand));

            var delete = new Button { AutomationId = "EditFeedback.Delete" };
            delete.BindText("word/pascal/delete");
            delete.SetBinding(Button.CommandProperty, nameof(EditFeedbackPageViewModel.DeleteFeedbackCommand));

            var cancel = new Button { AutomationId = "EditFeedback.Cancel" };
            cancel.BindText("word/pascal/cancel");
            cancel.SetBinding(Button.CommandProperty, nameof(EditFeedbackPageViewModel.CancelEditCommand));

            SetContent(new StackLayout { Padding = new Thickness(UISizeManager.ScaledX(16)), Children = { address, send, delete, cancel } });
        }

        /// <summary>
        /// The back arrow runs CancelEditCommand, looked up when pressed. Back therefore does the
        /// same as Cancel and respects its CanExecute.
        /// </summary>
        protected override NavigationBar CreateNavigationBar() =>
            new NavigationBar("/pages/feedback/marked_location", BadgeButton.BackArrow, ActionCommandBindingHelper.GenerateAction(this, nameof(EditFeedbackPageViewModel.CancelEditCommand)));

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            BackgroundColor = palette.NonMapBackground;
        }
    }
}
