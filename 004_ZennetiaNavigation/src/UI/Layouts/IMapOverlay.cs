/*
 * Declares an overlay that reports the available map bounds as a rectangle.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.UI.Layouts
{
    public interface IMapOverlay
    {
        Rectangle GetAvailableMapBounds();
    }
}
