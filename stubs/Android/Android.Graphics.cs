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
        /// <summary>
        /// The bounds are ignored in this stub; Android's Rect keeps them.
        /// </summary>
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

        /// <summary>
        /// Alpha and Color are independent here; on Android setting either changes the other's
        /// alpha.
        /// </summary>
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
            // Only a null manager fails here; Android also throws when the font asset does not
            // exist.
            if (mgr == null) throw new ArgumentNullException(nameof(mgr), "No assets to load " + path + " from.");
            return new Typeface(path);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Rect ClipBounds { get; private set; } = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Always true here; Android returns false when the resulting clip is empty.
        /// </summary>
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

namespace Android.Graphics
{
    /// <summary>Pixels in memory, ARGB ints a row at a time; written out as a PNG.</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] _colors;

        Bitmap(int[] colors, int width, int height)
        {
            _colors = colors;
            Width = width;
            Height = height;
        }

        public enum Config
        {
            Argb8888,
        }

        public enum CompressFormat
        {
            Png,
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateBitmap(int[] colors, int width, int height, Config config) =>
            new Bitmap((int[])colors.Clone(), width, height);

        /// <summary>Writes the pixels as an 8-bit RGBA PNG (quality does not apply to PNG).</summary>
        public bool Compress(CompressFormat format, int quality, System.IO.Stream stream)
        {
            var raw = new byte[Height * (Width * 4 + 1)];
            for (int y = 0, o = 0; y < Height; y++)
            {
                raw[o++] = 0;
                for (int x = 0; x < Width; x++)
                {
                    var argb = _colors[y * Width + x];
                    raw[o++] = (byte)(argb >> 16);
                    raw[o++] = (byte)(argb >> 8);
                    raw[o++] = (byte)argb;
                    raw[o++] = (byte)(argb >> 24);
                }
            }
            var header = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, Width);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), Height);
            header[8] = 8;
            header[9] = 6;
            var data = new System.IO.MemoryStream();
            using (var z = new System.IO.Compression.ZLibStream(data, System.IO.Compression.CompressionLevel.Optimal, true))
                z.Write(raw, 0, raw.Length);
            stream.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            WriteChunk(stream, "IHDR", header);
            WriteChunk(stream, "IDAT", data.ToArray());
            WriteChunk(stream, "IEND", new byte[0]);
            return true;
        }

        static void WriteChunk(System.IO.Stream stream, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 4];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            data.CopyTo(chunk, 4);
            var length = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(length, data.Length);
            stream.Write(length);
            stream.Write(chunk);
            var crc = new byte[4];
            System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(crc, Crc32(chunk));
            stream.Write(crc);
        }

        static uint Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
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
