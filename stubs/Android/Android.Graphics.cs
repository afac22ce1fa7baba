// Plain stand-in for Android.Graphics of Mono.Android: colours, paints, rectangles, fonts and a
// canvas that draws nothing (nothing is drawn off a device).
using System;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color Black => new Color(0, 0, 0, 255);

        /// <summary>The HSB brightness, 0 to 1.</summary>
        public float GetBrightness() => Math.Max(R, Math.Max(G, B)) / 255f;

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
        public static bool operator ==(Color a, Color b) => a.Equals(b);
        public static bool operator !=(Color a, Color b) => !a.Equals(b);
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
        }
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke,
        }

        public Color Color { get; set; }

        public int Alpha { get; set; } = 255;

        public void SetStyle(Style style)
        {
        }
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>There are no font assets off a device.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (mgr == null) throw new ArgumentNullException(nameof(mgr), "No assets to load " + path + " from.");
            return new Typeface(path);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Rect ClipBounds { get; private set; } = new Rect(0, 0, 0, 0);

        public bool ClipRect(Rect rect)
        {
            ClipBounds = rect;
            return true;
        }

        public void DrawCircle(float cx, float cy, float radius, Paint paint)
        {
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public abstract void Draw(Canvas canvas);

        public abstract void SetAlpha(int alpha);

        public abstract void SetColorFilter(ColorFilter colorFilter);

        public abstract int Opacity { get; }
    }
}
