/*
 * Builds a settings panel of fixed controls for UI tests: a scaled logo, a labelled username
 * entry, a password entry and a second labelled entry that is disabled. Each control carries a set
 * AutomationId that tests can look up. The constructor also creates a LoginViewModel from services
 * resolved out of the TinyIoC container and keeps it together with the preference service.
 */
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;
using TinyIoC;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UITestPage : SettingsPanel
    {
        readonly IPreferenceService _preferenceService;
        readonly LoginViewModel _loginViewModel;

        public UITestPage(SettingsViewModel settings, IPreferenceService preferenceService) : base(settings)
        {
            _preferenceService = preferenceService;
            // Apart from the preference service, these dependencies come from the global
            // container, so they must be registered before this page is built.
            _loginViewModel = new LoginViewModel(preferenceService, TinyIoCContainer.Current.Resolve<IInvoker>(),
            TinyIoCContainer.Current.Resolve<IPlatform>(), TinyIoCContainer.Current.Resolve<IEventBus>());

            Content = new StackLayout {
                Children = { BuildUI() },
                Padding = 10,
                Spacing = 0
            };
        }

        private StackLayout BuildUI()
        {
            // Both sizes pass through UISizeManager.ScaledXY, starting from 150 by 50 before
            // scaling.
            var logo = new SvgView("logo_dalradex_connect.svg") {
                AutomationId = "dalradex_logo",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = UISizeManager.ScaledXY(50),
                WidthRequest = UISizeManager.ScaledXY(150)
            };

            var labeledEntry1 = UIHelper.BuildLabeledTextEntryView(
                "login/username",
                "Username",
                "UITest.LabeledTextEntryView"
            );

            var passwordText= UIHelper.BuildPasswordTextEntryView(
                "login/password",
                "Password",
                "UITest.PasswordTextEntryView2"
            );

            var usernameEntry = UIHelper.BuildLabeledTextEntryView(
                "/pages/common/email_address",
                "Username",
                "UITest.LabelTextEntryView"
            );
            // Only this entry is disabled; the logo, the first labelled entry and the password
            // entry keep their default state.
            usernameEntry.IsEnabled = false;

            var stack = new StackLayout {
                Spacing = 20,
                Children = { logo, labeledEntry1, passwordText, usernameEntry }
            };

            return stack;
        }
    }
}
