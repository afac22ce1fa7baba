/*
 * An Android Button that shows a different text color while pressed. SetDefaultTextColor stores
 * the normal color and derives the pressed color from it. DrawableStateChanged swaps between the
 * two.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Widget;

namespace Zennetia.Navigation.Renderers.Android
{
    public class NativeAndroidButton : Button
    {
        private Color _unPressedTextColor;
        private Color _pressedColor;

        public NativeAndroidButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// Limits value to the range min to max. For example, Clamp(0, 255, -70) gives 0 and
        /// Clamp(0, 255, 300) gives 255.
        /// </summary>
        private static int Clamp(int min, int max, int value)
        {
            var result = value;
            result = System.Math.Min(max, value);
            result = System.Math.Max(min, result);
            return result;
        }

        public void SetDefaultTextColor(Color color)
        {
            _unPressedTextColor = color;
            // Dark colors get 100 added to each channel and light colors get 100 subtracted. For
            // example, a channel of 200 darkens to 100 and a channel of 30 clamps to 0. Alpha is
            // only clamped.
            var drker = color.GetBrightness() < 0.5 ? 100 : -100;;
            _pressedColor =  new Color(Clamp(0, 255,color.R + drker), Clamp(0, 255,color.G + drker), Clamp(0, 255, color.B + drker), 
                                                                                                                      Clamp(0, 255, color.A));
        }
        
        /// <summary>
        /// Runs whenever the press state changes, so the text color follows the finger down and up.
        /// </summary>
        protected override void DrawableStateChanged()
        {
            base.DrawableStateChanged();
            if (Pressed)
            {
                SetTextColor(_pressedColor);
                return;
            }
            SetTextColor(_unPressedTextColor);
        }
    }
}
