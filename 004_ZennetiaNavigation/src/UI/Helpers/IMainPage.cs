/*
 * Declares one operation that returns the main page to its default page.
 */
namespace Zennetia.Navigation.UI.Helpers
{
    public interface IMainPage
    {
        void GoToDefaultPage();
    }
}
