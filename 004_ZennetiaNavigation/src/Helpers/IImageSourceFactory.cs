/*
 * Maps a string id to a Xamarin.Forms ImageSource.
 */
using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    public interface IImageSourceFactory
    {
        ImageSource GetImageSource(string id);
    }
}
