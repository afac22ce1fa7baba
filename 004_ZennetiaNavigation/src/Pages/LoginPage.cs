using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// The sign-in page: username and password, the login button (enabled once both are typed),
    /// the last error, and the server address when it is not a production one.
    /// </summary>
    public class LoginPage : ContentPage
    {
        readonly LoginViewModel _viewModel;

        public LoginPage(LoginViewModel viewModel)
        {
            _viewModel = viewModel;
            BindingContext = viewModel;
            this.BindText("/pages/login/title");
            // The background follows CurrentPalette, so the page changes colour when the palette
            // does.
            SetBinding(BackgroundColorProperty, new Binding($"{nameof(LoginViewModel.CurrentPalette)}.{nameof(IColorScheme.LoginBackground)}"));

            var username = UIHelper.BuildLabeledTextEntryView("login/username", nameof(LoginViewModel.Username), "Login.Username");
            var password = UIHelper.BuildPasswordTextEntryView("login/password", nameof(LoginViewModel.Password), "Login.Password");

            // The command has no CanExecute, so the button's enabled state comes only from
            // IsLoginPossible.
            var loginButton = new Button { AutomationId = "Login.Login", Command = new Command(_viewModel.Login) };
            loginButton.BindText("login/login");
            loginButton.SetBinding(IsEnabledProperty, nameof(LoginViewModel.IsLoginPossible));
            // Both colours are recomputed whenever LoginButtonStateFactors changes. The value must
            // be a string, or the cast throws.
            loginButton.SetBinding(Button.BackgroundColorProperty, new Binding(nameof(LoginViewModel.LoginButtonStateFactors),
                converter: new GenericFunctionConverter(f => _viewModel.GetButtonBackColor((string)f))));
            loginButton.SetBinding(Button.TextColorProperty, new Binding(nameof(LoginViewModel.LoginButtonStateFactors),
                converter: new GenericFunctionConverter(f => _viewModel.GetButtonTextColor((string)f))));

            var statusTitle = new Label { FontAttributes = FontAttributes.Bold };
            statusTitle.SetBinding(Label.TextProperty, nameof(LoginViewModel.StatusTitle));
            var status = new Label();
            status.SetBinding(Label.TextProperty, nameof(LoginViewModel.Status));

            var busy = new Label();
            busy.SetBinding(Label.TextProperty, nameof(LoginViewModel.LoadingMessage));
            busy.SetBinding(IsVisibleProperty, nameof(LoginViewModel.IsBusy));

            var server = new Label();
            server.SetBinding(Label.TextProperty, nameof(LoginViewModel.TdeUrl));
            // The server address shows only when the view model allows it.
            server.SetBinding(IsVisibleProperty, nameof(LoginViewModel.TdeUrlVisible));

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(UISizeManager.ScaledX(24)),
                    Spacing = UISizeManager.ScaledY(12),
                    Children = { username, password, loginButton, statusTitle, status, busy, server }
                }
            };
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is disposed on every disappearance, including when another page is
            // pushed over this one.
            _viewModel.Dispose();
        }
    }
}
