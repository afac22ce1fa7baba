/*
 * Factory that builds a Xamarin.Forms page each time Create is called.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.PageFactories
{
    public interface IPageFactory
    {
        Page Create();
    }
}
