using FFImageLoading.Svg.Forms;
using Xamarin.Forms;

namespace Zennetia.Navigation.Views
{
    /// <summary>An image drawn from one of the app's SVG files.</summary>
    public class SvgView : SvgCachedImage
    {
        public SvgView(string fileName)
        {
            Source = ImageSource.FromFile(fileName);
        }
    }
}
