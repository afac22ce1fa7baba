/*
 * Widens the rectangle in place so it also encloses every given point, testing each point's _x and
 * _y against its edges.
 */
namespace Zennetia.GeoBase
{
	internal class GeoBaseUtil
	{
		public static void CalcBoundingBox(ref Rectangle rect, LatLon[] points)
		{
			foreach (LatLon pt in points)
			{
				if (pt._x < rect.x1) rect.x1 = pt._x;
				if (pt._x > rect.x2) rect.x2 = pt._x;
				if (pt._y < rect.y1) rect.y1 = pt._y;
				if (pt._y > rect.y2) rect.y2 = pt._y;
			}
		}
	}
}
