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
            _menu = new MainMenu(viewModel, _preferences, _translator);
            _menu.Layout();
            _menu.Refresh();
            _menuPage.Content = _menu;
        }

        partial void MarkActiveMenuEntry(string title) => _menu?.SetActiveButton(title);
    }
}
