/*
 * Declares the handler signature for a favourite change, passing the affected NavSite.
 */
using Zennetia.Navigation.Guidance;

namespace Zennetia.Navigation.Views
{
    public delegate void FavouriteChangedHandler(
        NavSite site
    );
}
