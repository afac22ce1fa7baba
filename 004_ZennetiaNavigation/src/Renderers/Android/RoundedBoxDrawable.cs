/*
 * Paints a rounded rectangle from a snapshot of a view's size, corner radius and colors, with an
 * optional drop shadow underneath. One of three constructors takes the snapshot, from a
 * SuperBoxView, a Button or a BadgeButton. Sizes are multiplied by display density once, at
 * construction, so a new drawable is needed whenever the view changes. Draw paints the shadow
 * first and then the fill over it.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Zennetia.Navigation.Helpers;
using Zennetia.Navigation.Views;
using Xamarin.Forms.Platform.Android;
using View = Xamarin.Forms.View;

namespace Zennetia.Navigation.Renderers.Android
{
    public class RoundedBoxDrawable : Drawable
    {
        private readonly global::Android.Graphics.Color _color;
        private readonly float _width;
        private readonly float _height;
        private readonly float _borderRadius;
        private readonly float _borderWidth;
        private readonly global::Android.Graphics.Color _borderColor;
        private bool _shadow;

        public RoundedBoxDrawable(SuperBoxView view) 
        {
            _width = (float)(view.Width * UIHelper.DisplayDensity);
            _height = (float)(view.Height * UIHelper.DisplayDensity);
            _borderRadius = (float)(view.BorderRadius * UIHelper.DisplayDensity);
            _borderWidth = (float)(view.BorderWidth * UIHelper.DisplayDensity);
            _color = view.Color.ToAndroid();
            // For SuperBoxView, Color is the fill and BackgroundColor is used as the border color.
            _borderColor = view.BackgroundColor.ToAndroid();
            // A shadow is drawn only when one is requested and the fill is visible.
            _shadow = view.HasShadow && view.Color != Xamarin.Forms.Color.Transparent;
        }

        /// <summary>
        /// This constructor never sets _shadow, so buttons get no shadow.
        /// </summary>
        public RoundedBoxDrawable(Xamarin.Forms.Button view)
        {
            _width = (float)(view.Width * UIHelper.DisplayDensity);
            _height = (float)(view.Height * UIHelper.DisplayDensity);
            _borderRadius = (float)(view.CornerRadius * UIHelper.DisplayDensity);
            _borderWidth = (float)(view.BorderWidth * UIHelper.DisplayDensity);
            _color = view.BackgroundColor.ToAndroid();
            _borderColor = view.BorderColor.ToAndroid();
        }

        public RoundedBoxDrawable(BadgeButton view)
        {
            _width = (float)(view.Width * UIHelper.DisplayDensity);
            _height = (float)(view.Height * UIHelper.DisplayDensity);
            // Badges use a fixed corner radius of 2 units, for example 6 px at density 3.
            _borderRadius = (float)(2 * UIHelper.DisplayDensity);
            _borderWidth = 0;
            _color = view.BackgroundColor.ToAndroid();
            _borderColor = global::Android.Graphics.Color.Transparent;
            _shadow = view.HasShadow && view.BackgroundColor != Xamarin.Forms.Color.Transparent;
        }

        public override void Draw(Canvas canvas)
        {
            var rect = new RectF(0, 0,
                _width,
                _height);
			
            // The shadow is the same size as the box, shifted 10 px right and down. A 100 x 40 px
            // box gets a shadow from (10,10) to (110,50).
            int padding = 10;
            var shadowRect = new RectF(padding, padding,
                _width + padding,
                _height + padding);

            if (_shadow)
            {
                // Black at alpha 50 out of 255. It is painted before the fill so the fill covers
                // its overlap.
                canvas.DrawRoundRect(shadowRect, _borderRadius, _borderRadius,
                    new Paint{Color = global::Android.Graphics.Color.Black, Alpha = 50});
            }

            // A transparent fill is skipped, leaving only the shadow if there is one.
            if (_color != global::Android.Graphics.Color.Transparent)
            {
                var paint = new Paint {
                    Color = _color
                };
                canvas.DrawRoundRect(rect, _borderRadius, _borderRadius, paint);
            }
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter cf)
        {
        }

        public override int Opacity => 255;
    }
}
