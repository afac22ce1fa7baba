/*
 * Declares a BoxView subclass that adds nothing beyond an empty constructor.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    public class MenuHeaderBackground : BoxView
    {
        public MenuHeaderBackground()
        {
        }
    }
}
