using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>A button drawn by the app's own button renderer, as plain buttons are.</summary>
    public class StarButton : Button
    {
    }
}
