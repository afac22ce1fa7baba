using System.Runtime.InteropServices;

namespace Zennetia.GeoBase.OpenGL
{
	/// <summary>
	/// A colour as the renderer takes it: four floats from 0 to 1, in the order red, green, blue,
	/// alpha.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Color
	{
		public float R;
		public float G;
		public float B;
		public float A;

		public Color(float r, float g, float b, float a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>From 0xRRGGBBAA, one byte a channel: 0x0AC46FFF is opaque green.</summary>
		public Color(uint rgba)
			: this(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f)
		{
		}
	}
}
