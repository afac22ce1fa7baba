/*
 * Settings panel with one button that clears the offboard map data cache by running the view
 * model's ClearMapTileCache command through a data binding.
 */
using Acr.UserDialogs;
using Zennetia.Navigation.Analytics;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Logging;
using Zennetia.Navigation.Utilities;
using Zennetia.Navigation.ViewModels;
using Xamarin.Forms;

namespace Zennetia.Navigation.Settings
{
    public class UnshippedClearOffboardCacheSettings : SettingsPanel
    {
        public UnshippedClearOffboardCacheSettings(SettingsViewModel settings) : base(settings)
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
            var contentStack = new StackLayout()
            {
                Children =
                {
                    CreateClearOffboardMapDataCacheButton(),
                }
            };

            return contentStack;
        }

        private View CreateClearOffboardMapDataCacheButton()
        {
            var button = new Button()
            {
                FontSize = UISizeManager.GetFontSize(UISizeManager.FontSizeIds.ContentRow),
                TextColor = Colors.ColorPalette.CurrentPalette.TextButtonForeground,
                Text = "Clear Offboard Map Data Cache",
            };
            // nameof yields only the member name "ClearMapTileCache", so the path is resolved at
            // runtime against the button's inherited BindingContext, not against _settings itself.
            // If that context has no such command, the binding fails and no command is set.
            button.SetBinding(Button.CommandProperty, nameof(_settings.ClearMapTileCache));
            return button;
        }
    }
}
