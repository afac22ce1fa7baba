using Xamarin.Forms;

namespace Zennetia.Navigation.Helpers
{
    /// <summary>The app's images by resource name (the turn icons).</summary>
    public class ImageSourceFactory : IImageSourceFactory
    {
        public ImageSource GetImageSource(string id) => ImageSource.FromResource(id, typeof(ImageSourceFactory).Assembly);
    }
}
