// Stand-in for FFImageLoading.Svg.Forms, which no registry serves. The app imports its
// namespace; its SVG image view is a plain Xamarin.Forms Image here (no SVG decoding).
namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : Xamarin.Forms.Image
    {
    }
}
