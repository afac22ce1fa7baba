/*
 * Page factory that also hands out the settings page.
 */
using Zennetia.Navigation.Pages;

namespace Zennetia.Navigation.PageFactories
{
    public interface ISettingsPageFactory: IPageFactory
    {
        SettingsPage SettingsPage();
    }
}
