using Zennetia.Navigation.AuthServices;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Util;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    /// <summary>
    /// Shown when a username is known at more than one server location: one button per location;
    /// a tap signs in again at that location, with this page as the requester.
    /// </summary>
    public class LoginRegionPage : ContentPage
    {
        public LoginRegionPage(LoginViewModel loginViewModel, IEventBus eventBus, IInvoker mainThreadInvoker, UserDiscoveryResult discovery)
        {
            BindingContext = loginViewModel;
            this.BindText("login/choose_region");
            var list = new StackLayout();
            foreach (var region in discovery.Locations)
            {
                var button = new Button { Text = Zennetia.Navigation.Platform.Translate("login/region/" + region), AutomationId = "LoginRegion." + region };
                button.Clicked += (sender, args) =>
                {
                    eventBus.Post(new AuthRequest(loginViewModel.Username, loginViewModel.Password, this) { Region = region });
                    mainThreadInvoker.Run(() => App.PopPage());
                };
                list.Children.Add(button);
            }
            Content = new ScrollView { Content = list };
        }
    }
}
