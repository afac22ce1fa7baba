/*
 * Declares a popup that offers a titled piece of text for sharing.
 */
namespace Zennetia.Navigation.UI.Helpers
{
    public interface IShareTextPopup
    {
        void DisplayPopupToShare(string title, string text);
    }
}
