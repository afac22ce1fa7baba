/*
 * Converts between latitude/longitude and pixel positions on a rotatable Mercator map. The center,
 * longitude extent and pixel size are fixed at construction. The constructor fills a shared
 * MapQuery in stages. It first projects the center with zero offsets and no rotation. It then
 * stores the offsets and rotation that put that center mid-map, and reads back the corners to
 * record the visible bounds, pixel sizes and edge points in the same query. Forward conversion
 * goes to GBInterop with that query. The reverse runs here: undo perspective and rotation, add the
 * offsets, divide by the radius, apply the inverse Mercator formula and wrap into ±180/±90.
 */
using System;
using System.Drawing;

#pragma warning disable 1591
namespace Zennetia.GeoBase
{
	public class Mercator : ProjectionBase
	{
		/// <summary>
		/// Degrees taken straight from the inverse projection before Wrap, so Lon can pass ±180
		/// when the view crosses the antimeridian or spans more than one world.
		/// </summary>
		private struct UnWrappedLatLon
		{
			public double Lat;
			public double Lon;
		}

		private const double LatBound = 90.0;
		private const double LonBound = 180.0;

		/// <summary>
		/// False while the constructor runs and true afterwards; LatLontoXY copies it into the
		/// query only for the length of each interop call.
		/// </summary>
		private readonly bool _retryNegatives;
		/// <summary>
		/// Pixels per radian; pixel offsets are divided by it to get angles.
		/// </summary>
		private readonly double _radius;
		/// <summary>
		/// Pixel offsets that put the requested center at the middle of the map; set in the
		/// constructor and added back in every XY-to-lat/lon conversion.
		/// </summary>
		private readonly int _easting;
		private readonly int _northing;
		private const double MAX_RADIUS = 6.8e8;

		public override double PixelSizeMeters { get { return m_psm; } }
		public override double PixelSizeMetersEquatorial { get { return m_psmeq; } }
		public override Size Size { get { return m_MapSize; } }

		public Mercator(double centerLat, double centerLon, double relExtLat, double relExtLon, Size _mapSize, double rot, MapPerspective persp)
		{
			_retryNegatives = false;
			m_Query.retryNegatives = 0;
			// Brings rot into [0, 2π) for the quadrant tests below: -π/2 becomes 3π/2, and 5π/2
			// becomes π/2.
			rot %= 2 * Math.PI;
			if (rot < 0) rot += 2 * Math.PI;
			if (relExtLon >= LonBound) relExtLon = LonBound;
			m_MapSize = _mapSize;
			// relExtLon is the longitude from center to side edge: with Width 360 and relExtLon
			// 180 there is one pixel per degree, which ToDegrees turns into about 57.3 pixels per
			// radian.
			_radius = MathUtil.ToDegrees(m_MapSize.Width / (2.0 * relExtLon));
			if (_radius > MAX_RADIUS) {
				throw new ArgumentOutOfRangeException("Cannot create map with this size and zoom. Try zooming out further or making a smaller map");
			}
			// Offsets and rotation start at zero so the center projection below gives the raw,
			// unrotated position.
			_easting = _northing = 0;
			m_Rotation = rot;
			m_Query.projected = 0; // false
			m_Query.mapSize._x = (uint)m_MapSize.Width;
			m_Query.mapSize._y = (uint)m_MapSize.Height;
			m_Query.rel_proj_x = LatLon.from_real(relExtLon);
			m_Query.rel_proj_y = LatLon.from_real(relExtLat);
			m_Query.radius = _radius;
			m_Query.rotation = 0;
			m_Query.cr = 1.0;
			m_Query.sr = 0.0;
			m_Query.easting = _easting;
			m_Query.northing = _northing;
			m_Query.bigR = _radius == 0 ? 0 : (int) (1e7 / m_Query.radius);

            // Relies on the zero offsets and rotation set above; the real rotation, cos and sin
            // are stored only afterwards, so this result is unrotated.
            LatLonToXY(out _easting, out _northing, centerLat, centerLon);

			// Shifts so the center lands on pixel (Width/2, Height/2); the y term is mirrored
			// because pixel rows grow downward while northing grows upward.
			_easting -= m_MapSize.Width / 2;
			_northing = m_MapSize.Height / 2 - _northing;
			m_Query.easting = _easting;
			m_Query.northing = _northing;
			m_Query.rotation = m_Rotation;
			m_Query.cr = Math.Cos(m_Rotation);
			m_Query.sr = Math.Sin(m_Rotation);
			m_Query.perspective = persp;

			// Corners are read unwrapped, so longitudes across the antimeridian keep increasing
			// instead of jumping back by 360.
			UnWrappedLatLon upperLeftLatLon = XYtoUnwrappedLatLon(0, 0);
			UnWrappedLatLon lowerRightLatLon = XYtoUnwrappedLatLon(Size.Width - 1, Size.Height - 1);
			UnWrappedLatLon upperRightLatLon = XYtoUnwrappedLatLon(Size.Width - 1, 0);
			UnWrappedLatLon lowerLeftLatLon = XYtoUnwrappedLatLon(0, Size.Height - 1);
            
			UnWrappedLatLon left, right, top, bottom;
			// Rotation changes which corners form each outer edge, so every quarter turn compares
			// a different pair per side; on a tie each helper returns its second argument.
			if (m_Query.rotation < (Math.PI / 2))
			{
				// 0 <= rotation < 90
				left = LeftMost(lowerLeftLatLon, upperLeftLatLon);
				top = TopMost(upperLeftLatLon, lowerLeftLatLon);

				right = RightMost(upperRightLatLon, lowerRightLatLon);
				bottom = BottomMost(lowerRightLatLon, upperRightLatLon);
			}
			else if (m_Query.rotation < (Math.PI))
			{
				// 90 <= rotation < 180
				left = LeftMost(lowerRightLatLon, upperRightLatLon);
				bottom = BottomMost(lowerRightLatLon, upperRightLatLon);

				right = RightMost(upperLeftLatLon, lowerLeftLatLon);
				top = TopMost(upperLeftLatLon, lowerLeftLatLon);
			}
			else if (m_Query.rotation < (Math.PI + Math.PI/2))
			{
				// 180 <= rotation < 270
				left = LeftMost(lowerRightLatLon, upperRightLatLon);
				top = TopMost(lowerRightLatLon, upperRightLatLon);

				right = RightMost(lowerLeftLatLon, upperLeftLatLon);
				bottom = BottomMost(lowerLeftLatLon, upperLeftLatLon);
			}
			else
			{
				// 270 <= rotation < 360
				left = LeftMost(lowerLeftLatLon, upperLeftLatLon);
				bottom = BottomMost(lowerLeftLatLon, upperLeftLatLon);

				right = RightMost(lowerRightLatLon, upperRightLatLon);
				top = TopMost(lowerRightLatLon, upperRightLatLon);
			}

			//unwrapped longitudes
			double lon1 = left.Lon;
			double lon2 = right.Lon;

            // Handle special case string at +/- 180, otherwise both corners fall within the same lon bounds and the difference is 0.
            if (Math.Abs(lon1 - lon2) > 360) 
            {
                lon1 = -LonBound;
                lon2 = LonBound;
            }

			m_Query.query.lon1 = lon1;
			m_Query.query.lon2 = lon2;

            // This is a lot easier, no LatLonToXY calls required!
            m_Query.query.lat1 = bottom.Lat;
			m_Query.query.lat2 = top.Lat;

			Wrap(ref bottom.Lat, ref lon1);
			Wrap(ref top.Lat, ref lon2);

			// Both pixel-size helpers call back into the conversions, so they must run after
			// offsets, rotation and perspective are in the query.
			CalculatePSM();
			CalculatePSMEQ();
			m_Query.psm = m_psm;

			m_Query.context = IntPtr.Zero;
			// From here on every LatLontoXY call passes retryNegatives as 1 to the interop layer.
			_retryNegatives = true;

			// Edge points use Width and Height, one past the last pixel index used for the bounds
			// above.
			LatLon l = XYtoLatLon(0, 0);
			LatLon r = XYtoLatLon(m_MapSize.Width, 0);

			LatLon topRight = r;
			LatLon topLeft = l;

			LatLon bottomRight = XYtoLatLon(m_MapSize.Width, m_MapSize.Height);
			LatLon bottomLeft = XYtoLatLon(0, m_MapSize.Height);

			LatLon topCenter = XYtoLatLon(m_MapSize.Width / 2, 0);
			LatLon bottomCenter = XYtoLatLon(m_MapSize.Width / 2, m_MapSize.Height);
			LatLon leftCenter = XYtoLatLon(0, m_MapSize.Height / 2);
			LatLon rightCenter = XYtoLatLon(m_MapSize.Width, m_MapSize.Height / 2);

			m_Query.topleft = topLeft;
			m_Query.topright = topRight;
			m_Query.bottomleft = bottomLeft;
			m_Query.bottomright = bottomRight;
			m_Query.topcenter = topCenter;
			m_Query.bottomcenter = bottomCenter;
			m_Query.leftcenter = leftCenter;
			m_Query.rightcenter = rightCenter;
			m_Query.center = new LatLon(centerLat, centerLon);
		}


		/// <summary>
		/// 1.36e9 is twice MAX_RADIUS, so passing the result as relExtLon with the same width makes
		/// the constructor's radius come out at about MAX_RADIUS, the limit it checks.
		/// </summary>
		public static double GetMinRelExtLonForWidth(int width)
		{
			return MathUtil.ToDegrees(width / 1.36e9);
		}

		#region Projection Interface

		public override MapQuery GetQuery()
		{
			return m_Query;
		}

		private UnWrappedLatLon LeftMost(UnWrappedLatLon a, UnWrappedLatLon b)
		{
			return a.Lon < b.Lon ? a : b;
		}

		private UnWrappedLatLon RightMost(UnWrappedLatLon a, UnWrappedLatLon b)
		{
			return a.Lon > b.Lon ? a : b;
		}

		private UnWrappedLatLon BottomMost(UnWrappedLatLon a, UnWrappedLatLon b)
		{
			return a.Lat < b.Lat ? a : b;
		}

		private UnWrappedLatLon TopMost(UnWrappedLatLon a, UnWrappedLatLon b)
		{
			return a.Lat > b.Lat ? a : b;
		}

		private UnWrappedLatLon XYtoUnwrappedLatLon(int x, int y)
		{
			double lat, lon;
			XYToLatLonUnwrappedRadians(x, y, out lat, out lon);
			return new UnWrappedLatLon
			{
				Lat = MathUtil.ToDegrees(lat),
				Lon = MathUtil.ToDegrees(lon),
			};
		}

		/// <summary>
		/// This method currently does nothing, as the map is its own projection already.
		/// </summary>
		public LatLon Project(LatLon p)
		{
			return p;
		}

		/// <summary>
		/// This method currently does nothing, as the map is its own projection already.
		/// </summary>
		public void Project(LatLon input, ref LatLon output)
		{
			output.Lat = input.Lat;
			output.Lon = input.Lon;
		}

		/// <summary>
		/// This method currently does nothing, as the map is its own projection already.
		/// </summary>
		public LatLon UnProject(LatLon p)
		{
			return p;
		}

		#endregion

		#region Geocoding Interface

		public override void LatLontoXY(out int x, out int y, bool forReal, LatLon loc)
		{
			// The flag is set just for this interop call and put back to 0 right after it.
			m_Query.retryNegatives = _retryNegatives ? 1 : 0;

			PointF xy;
			GBInterop.LatLontoXY(out xy, loc._y, loc._x, forReal, ref m_Query);

			m_Query.retryNegatives = 0;

			// Adds 0.5 before the int cast: for non-negative values 12.5 becomes 13 and 12.4
			// becomes 12.
			x = (int)(xy.X + 0.5);
			y = (int)(xy.Y + 0.5);
		}

		public override void LatLonToXY(out int x, out int y, bool forReal, double lat, double lon)
		{
            LatLontoXY(out x, out y, forReal, new LatLon(lat, lon));
		}

        /// <summary>
        /// Overloads without forReal pass true.
        /// </summary>
        public override void LatLontoXY(out int x, out int y, LatLon loc)
        {
            LatLontoXY(out x, out y, true, loc);
        }

        public override void LatLonToXY(out int x, out int y, double lat, double lon)
        {
            LatLonToXY(out x, out y, true, lat, lon);
        }

		public override LatLon XYtoLatLon(int x, int y)
		{
			double lat, lon;
			XYtoLatLon(x, y, out lat, out lon);
			return new LatLon(lat, lon);
		}

		public override void XYtoLatLon(int x, int y, out double lat, out double lon)
		{
			UnWrappedLatLon p = XYtoUnwrappedLatLon(x, y);
			lat = p.Lat;
			lon = p.Lon;
			// Only this returned value is wrapped; the constructor's bounds come from the
			// unwrapped form.
			Wrap(ref lat, ref lon);
		}

		#endregion

		/// <summary>
		/// Throws on infinite input but lets NaN through, which is what a zero radius yields.
		/// Longitude moves by whole turns into [-180, 180]: 190 becomes -170 and -540 becomes -180.
		/// Latitude is clamped to [-90, 90].
		/// </summary>
		private static void Wrap(ref double lat, ref double lon)
		{
			if (double.IsInfinity(lat) || double.IsInfinity(lon))
				throw new ArgumentOutOfRangeException("lat and lon must be rational");

			if (!double.IsNaN(lon))
			{
				while (lon > Mercator.LonBound)
					lon -= 360.0;

				while (lon < -(Mercator.LonBound))
					lon += 360.0;
			}

			if (!double.IsNaN(lat))
			{
				if (lat <= -Mercator.LatBound)
					lat = -Mercator.LatBound;

				if (lat >= Mercator.LatBound)
					lat = Mercator.LatBound;
			}
		}

		private void XYToLatLonUnwrappedRadians(int x, int y, out double lat, out double lon)
		{
			// Coordinates are taken relative to the map center with y pointing up.
			double origoX = m_MapSize.Width * 0.5;
			double origoY = m_MapSize.Height * 0.5;

			double rx = x - origoX;
			double ry = origoY - y;

			// Perspective is undone before the rotation is.
			if (m_Query.perspective == MapPerspective.TwoPointFiveD)
				AdjustForTwoPointFiveD(ref rx, ref ry);

			// Rotates the point back by the map rotation and returns to pixel space, truncating to
			// int, so reverse results snap to whole pixels.
			double cosr = Math.Cos(-m_Rotation);
			double sinr = Math.Sin(-m_Rotation);

			double rxcosr = rx * cosr;
			double rysinr = ry * sinr;
			double rxsinr = rx * sinr;
			double rycosr = ry * cosr;
			x = (int)(rxcosr - rysinr + origoX);
			y = (int)(origoY - (rxsinr + rycosr));

			// Adding the center offsets gives Mercator coordinates in pixels; dividing by the
			// radius below turns them into radians.
			lat = origoY - y + _northing;
			lon = x - origoX + _easting;

			lon = _radius == 0 ? double.NaN : lon / _radius;
			lat = _radius == 0 ? double.NaN : lat / _radius;

			// Inverse Mercator for latitude, atan(sinh(y)): y = 0 gives 0 and y = 1 about 0.866
			// rad; longitude needs only the division.
			lat = Math.Atan((Math.Exp(lat) - Math.Exp(-lat)) / 2);
		}
	}
}
