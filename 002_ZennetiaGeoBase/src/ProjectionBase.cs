/*
 * Holds the state shared by map projections: the MapQuery, map size, rotation and pixel sizes,
 * while subclasses supply the conversions. The pixel-size helpers measure distances between points
 * produced by those conversions, so a subclass may call them only once its conversions work.
 * AdjustForTwoPointFiveD also records its perspective settings in the query.
 */
using System;
using System.Drawing;

namespace Zennetia.GeoBase
{
	public abstract class ProjectionBase : IProject
	{
		protected MapQuery m_Query;
		protected Size m_MapSize;
		protected const double _perspAng = Math.PI / 4;
		protected const double _shift = 0.25;
		protected const int c_IncrementalDistance = 10;

		protected double m_psm;

		protected double m_psmeq;
		protected double m_Rotation;

		public abstract void LatLontoXY(out int x, out int y, bool forReal, LatLon point);
		public abstract void LatLontoXY(out int x, out int y, LatLon point);
		public abstract void LatLonToXY(out int x, out int y, double lat, double lon);
		public abstract void LatLonToXY(out int x, out int y, bool forReal, double lat, double lon);
		public abstract LatLon XYtoLatLon(int x, int y);
		public abstract void XYtoLatLon(int x, int y, out double lat, out double lon);
		public abstract Size Size { get; }

		public abstract MapQuery GetQuery();
		public abstract double PixelSizeMeters { get; }
		public abstract double PixelSizeMetersEquatorial { get; }


		/// <summary>
		/// Metres per pixel along the middle row, from the left edge to the center: width 800 gives
		/// the distance divided by 400.
		/// </summary>
		protected void CalculatePSM()
		{
			LatLon start = XYtoLatLon(0, Size.Height / 2);
			LatLon end = XYtoLatLon(Size.Width / 2, Size.Height / 2);

			m_psm = start.DistanceTo(end, DistanceUnit.METERS) / (Size.Width / 2);
		}

		/// <summary>
		/// Projects 0,0 to pixels, steps ten pixels right and converts back, giving metres per
		/// pixel at that point.
		/// </summary>
		protected void CalculatePSMEQ()
		{
			int x, y;

			LatLon startPoint = new LatLon(0, 0);
			LatLontoXY(out x, out y, startPoint);
			LatLon endPoint = XYtoLatLon(x + c_IncrementalDistance, y);

			m_psmeq = endPoint.DistanceTo(startPoint, DistanceUnit.METERS) / c_IncrementalDistance;
		}

		protected void AdjustForTwoPointFiveD(ref double rx, ref double ry)
		{
			m_Query.perspectiveAngle = _perspAng;
			m_Query.perspectiveShift = _shift;

			double pc = Math.Cos(m_Query.perspectiveAngle);
			double ps = Math.Sin(m_Query.perspectiveAngle);
			// With ry = 0 the scale r is 1 + tan(π/4)·0.25 = 1.25, and the final ry is
			// 0.25·Height·(√2 − 1), about 0.104·Height.
			double r = -m_MapSize.Height * (pc + ps * m_Query.perspectiveShift);

			r /= -m_MapSize.Height * pc + ry * ps;
			ry = ry * r;
			rx = rx * r;

			ry = ry + m_Query.perspectiveShift * m_MapSize.Height;
			ry = ry / pc;
			ry = ry - m_Query.perspectiveShift * m_MapSize.Height;
		}

		public double Heading { get { return m_Rotation; } }
	}
}
