/*
 * Declares a message box with just two operations, show and close.
 */
namespace Zennetia.Navigation.Views
{
    public interface IMessageBox
    {
        void Show();
        void Close();
    }
}
