using Zennetia.Navigation.Colors;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>A view over a view model that can be let go of it.</summary>
    public class BaseContentView : ContentView
    {
        public IColorScheme CurrentPalette => ColorPalette.CurrentPalette;

        /// <summary>The view stops following its view model.</summary>
        public virtual void RemoveBinding()
        {
            BindingContext = null;
        }
    }
}
