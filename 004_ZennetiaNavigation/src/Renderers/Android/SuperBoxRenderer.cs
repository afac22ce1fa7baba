/*
 * Renders SuperBoxView as a LinearLayout. On every element property change it sets a new
 * RoundedBoxDrawable as the background. This is needed because the drawable fixes size and colors
 * when it is built.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using Zennetia.Navigation.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(SuperBoxView), typeof(global::Zennetia.Navigation.Renderers.Android.SuperBoxRenderer))]

namespace Zennetia.Navigation.Renderers.Android
{
    public class SuperBoxRenderer : ViewRenderer<SuperBoxView, LinearLayout>
    {
        public SuperBoxRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Rebuilds the drawable on any property change, including Width and Height, so the box
            // tracks layout.
            var drawable = new RoundedBoxDrawable(Element);
            SetBackgroundDrawable(drawable);
            InvalidateDrawable(drawable);
            // Forces a redraw with the new background.
            Invalidate();
        }
    }
}
