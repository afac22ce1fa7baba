/*
 * Renders every BasePage and calls its OnPageLoaded each time the native page view is attached to
 * a window.
 */
using Android.Content;
using Zennetia.Navigation.Pages;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(BasePage),
    typeof(global::Zennetia.Navigation.Renderers.Android.ContentPageRenderer))]
namespace Zennetia.Navigation.Renderers.Android
{
    public class ContentPageRenderer : PageRenderer
    {
        public ContentPageRenderer()
        {

        }
        public ContentPageRenderer(Context context) : base(context)
        {
        }
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();
            (Element as BasePage)?.OnPageLoaded();
        }
    }
}
