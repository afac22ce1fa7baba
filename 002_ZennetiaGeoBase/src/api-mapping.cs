/*
 * Declares the map interfaces. IMap controls a map's view: centre, size, heading, zoom and its
 * limits, perspective and labels. It also converts between pixels and coordinates and reports
 * pixel sizes and scales. IProject is a narrower, read-only view used for projecting points, and
 * it exposes the current MapQuery.
 */
using System.Drawing;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase {
	/// <summary>
	/// 地图对象的接口。
	/// </summary>
	public interface IMap {
		MapPerspective Perspective { get; set; }
		bool Busy { get; }
		void CancelAsync();
		/// <summary>
		/// The pixel results come back through the out parameters; XYtoLatLon does the reverse
		/// conversion.
		/// </summary>
		void LatLontoXY(out int x, out int y, LatLon loc);
		LatLon XYtoLatLon(int x, int y);
		BoundingBox XYtoBoundingBox(int x1, int y1, int x2, int y2);
		BoundingBox GetBoundingBox();
		double Heading { get; set; }
		bool RenderLabels { get; set; }
		LatLon Center { get; set; }
		Size Size { get; set; }
		bool Projected { get; set; }
		bool Contains(LatLon aPoint);
		/// <summary>
		/// One overload takes the buffer as an int, the other as a MapBuffer.
		/// </summary>
		void ZoomToBoundingBox(BoundingBox abox, int buffer);
		void ZoomToBoundingBox(BoundingBox abox, MapBuffer buffer);
		double Zoom { get; set; }
		double PixelSizeMiles { get; }
		double PixelSizeMeters { get; }
		int DisplayScale { get; }
		double MapScale { get; }
		double MinZoom { get; set; }
		double MaxZoom { get; set; }
	}

	/// <summary>
	/// 用于地图投射的接口。
	/// </summary>
	public interface IProject {
		void LatLontoXY(out int x, out int y, bool forReal, LatLon point);
		void LatLontoXY(out int x, out int y, LatLon point);
		LatLon XYtoLatLon(int x, int y);
		/// <summary>
		/// Gives the same conversion as the overload above, but as two doubles instead of a LatLon.
		/// </summary>
		void XYtoLatLon(int x, int y, out double lat, out double lon);

		Size Size { get; }
		double Heading { get; }
		/// <summary>
		/// MapQuery is a struct, so each call returns a copy; changing it does not change the
		/// projection.
		/// </summary>
		MapQuery GetQuery();

		double PixelSizeMeters { get; }
		double PixelSizeMetersEquatorial { get; }
	}
}
