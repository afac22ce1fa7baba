/*
 * Declares a dialog that is shown and can be confirmed or cancelled.
 */
namespace Zennetia.Navigation.Views
{
    public interface IUserDialog
    {
        void Show();

        void Confirm();

        void Cancel();
    }
}
