/*
 * Draws the MenuHeaderBackground box as usual, then paints two faint overlapping circles at fixed
 * pixel positions on top of it.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Zennetia.Navigation.Views;
using Xamarin.Forms.Platform.Android;

[assembly: Xamarin.Forms.ExportRenderer(typeof(MenuHeaderBackground),
    typeof(global::Zennetia.Navigation.Renderers.Android.MenuHeaderRenderer))]

namespace Zennetia.Navigation.Renderers.Android
{
    public class MenuHeaderRenderer : BoxRenderer
    {
        public MenuHeaderRenderer(Context context) : base(context)
        {
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            SetLayerType(LayerType.Software, null);
            // Despite the variable name, Color(0, 0, 0, 20) is black at alpha 20 out of 255.
            var whiteTranslucent = new global::Android.Graphics.Color(0, 0, 0, 20);
            var paint = new Paint {Color = whiteTranslucent};
            // Positions and radii are raw pixels and are not scaled by display density.
            canvas.DrawCircle(0, 300, 200, paint);
            canvas.DrawCircle(360, 300, 350, paint);
        }
    }
}
