/*
 * Builds a settings screen that puts a SettingsPanel in a padded StackLayout, wrapped in a
 * clipping ScrollView unless scrolling is turned off. The page's background is bound to the view
 * model's palette. The back button notifies the panel before navigating back. Palette updates pass
 * to the base page, then the view model, then the panel.
 */
using Zennetia.Navigation.Colors;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Settings;
using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;

using Xamarin.Forms;

namespace Zennetia.Navigation.Pages
{
    class SectionPage : BasePage
    {
        private BaseViewModel _viewModel;
        private SettingsPanel _settingsPanel;

        public SectionPage(BaseViewModel viewModel, string title, SettingsPanel content, bool isScrollable = true) : base(title, false)
        {
            // The view model must be the binding context so the CurrentPalette.LightBackground
            // path set below resolves against it.
            BindingContext = viewModel;
            _viewModel = viewModel;
            _settingsPanel = content;

            this.SetBinding(VisualElement.BackgroundColorProperty, "CurrentPalette.LightBackground");
            this.BindText(title);

            var stackLayout = new StackLayout
            {
                Padding = UISizeManager.GetContentMarginOfSettingsScreen(),
                Spacing = UISizeManager.ScaledX(10)
            };
            stackLayout.Children.Add(_settingsPanel);

            if (isScrollable)
            {
                var scrollView = new ScrollView
                {
                    IsClippedToBounds = true, Content = stackLayout
                };
                SetContent(scrollView);
            }
            else
            {
                SetContent(stackLayout);
            }
        }

        protected override NavigationBar CreateNavigationBar()
        {
            return new NavigationBar(Title, BadgeButton.BackArrow, () =>
            {
                // The panel is told it is closing before navigation leaves this page.
                _settingsPanel.OnClose();
                App.NavigateBack();
            })
            {
                BackButton = {AutomationId = "Settings.SettingsPageBackButton"}
            };
        }

        public override void UpdateColors(IColorScheme palette)
        {
            base.UpdateColors(palette);
            // Assigning the palette here feeds the background binding set in the constructor.
            _viewModel.CurrentPalette = palette;
            _settingsPanel.UpdateColors();
        }
    }
}
