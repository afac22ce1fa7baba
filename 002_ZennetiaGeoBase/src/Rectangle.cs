using System.Runtime.InteropServices;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A box in raw LatLon units, laid out as two LatLons (x1, y1 the south-west corner, x2, y2
	/// the north-east one) for the native code. lat1..lon2 read and write the same corners in
	/// degrees.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct Rectangle
	{
		public uint x1;
		public uint y1;
		public uint x2;
		public uint y2;

		public double lat1
		{
			get { return LatLon.to_real(y1); }
			set { y1 = LatLon.from_real(value); }
		}

		public double lon1
		{
			get { return LatLon.to_real(x1); }
			set { x1 = LatLon.from_real(value); }
		}

		public double lat2
		{
			get { return LatLon.to_real(y2); }
			set { y2 = LatLon.from_real(value); }
		}

		public double lon2
		{
			get { return LatLon.to_real(x2); }
			set { x2 = LatLon.from_real(value); }
		}
	}
}
