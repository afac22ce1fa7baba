using Xamarin.Forms;

namespace Zennetia.Navigation.Colors
{
    public static class ThemeHelper
    {
        /// <summary>A colour from 0xRRGGBBAA.</summary>
        public static Color FromHex(uint rgba)
        {
            return Color.FromRgba((int)(rgba >> 24) & 0xFF, (int)(rgba >> 16) & 0xFF, (int)(rgba >> 8) & 0xFF, (int)rgba & 0xFF);
        }

        /// <summary>The colour at t (0..1) on the way from start to end.</summary>
        public static Color Interpolate(Color start, Color end, double t)
        {
            return new Color(start.R + (end.R - start.R) * t,
                             start.G + (end.G - start.G) * t,
                             start.B + (end.B - start.B) * t,
                             start.A + (end.A - start.A) * t);
        }
    }
}
