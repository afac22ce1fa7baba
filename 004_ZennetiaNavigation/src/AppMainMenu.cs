using Zennetia.Navigation.ViewModels;
using Zennetia.Navigation.Views;

namespace Zennetia.Navigation
{
    /// <summary>
    /// The drawer of the main page: the MainMenu over the menu view model. Built with MainMenu.cs.
    /// </summary>
    public partial class App
    {
        MainMenu _menu;

        partial void BuildMenu(MainMenuViewModel viewModel)
        {
            InitMapData();
            _menu = new MainMenu(viewModel, _preferences, _translator);
            _menu.Layout();
            _menu.Refresh();
            _menuPage.Content = _menu;
            // Each time the drawer opens it shows the entry list and whether the integrated app is there.
            _menuPage.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(Parent) && _menuPage.Parent is Xamarin.Forms.FlyoutPage shell)
                    shell.IsPresentedChanged += (s, e) => { if (shell.IsPresented) _menu.Refresh(); };
            };
        }

        partial void MarkActiveMenuEntry(string title) => _menu?.SetActiveButton(title);
    }
}
