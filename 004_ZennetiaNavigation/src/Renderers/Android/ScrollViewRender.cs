/*
 * Changes ScrollView drawing so that, when IsClippedToBounds is set, the canvas is clipped to its
 * current clip bounds before the base class draws.
 */
using Android.Content;
using Android.Graphics;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ScrollView = Xamarin.Forms.ScrollView;

[assembly: ExportRenderer(typeof(ScrollView), typeof(global::Zennetia.Navigation.Renderers.Android.ScrollViewRender))]

namespace Zennetia.Navigation.Renderers.Android
{
    public class ScrollViewRender : ScrollViewRenderer
    {
        public ScrollViewRender(Context context) : base(context)
        {
        }

        public override void Draw(Canvas canvas)
        {
            // Element can be null before an element is attached. Drawing then goes straight to the
            // base class.
            var scrollView = Element;
            if (scrollView != null && scrollView.IsClippedToBounds)
                canvas.ClipRect(canvas.ClipBounds);
            base.Draw(canvas);
        }
    }
}
