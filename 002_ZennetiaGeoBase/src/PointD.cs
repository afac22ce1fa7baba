using System;
using System.Drawing;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{

	/// <summary>
	/// Double precision point class (General 2D point without units attached)
	/// </summary>
	internal class PointD
	{
		private double _x;
		private double _y;

		/// <summary>
		/// Default Constructor for a 0,0 point.
		/// </summary>
		public PointD()
		{
			_x = 0.0;
			_y = 0.0;
		}

		/// <summary>
		/// Constructor for converting from Point
		/// </summary>
		public PointD(Point point)
		{
			_x = point.X;
			_y = point.Y;
		}

		/// <summary>
		/// Constructor for specifying the X and Y coordinates.
		/// </summary>
		public PointD(double x, double y)
		{
			_x = x;
			_y = y;
		}

		/// <summary>
		/// X coordinate property
		/// </summary>
		public double X { get {return _x;} set { _x = value; } }

		/// <summary>
		/// Y coordinate property
		/// </summary>
		public double Y { get { return _y; } set { _y = value; } }

		/// <summary>
		/// Converts the PointD to a Point structure.
		/// </summary>
		public Point ToPoint()
		{
			// Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4. Values
			// outside the int range throw OverflowException.
			return new Point(Convert.ToInt32(_x), Convert.ToInt32(_y));
		}
	}
}
