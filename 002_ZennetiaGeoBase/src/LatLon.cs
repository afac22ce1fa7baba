using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// A point in fixed point, laid out as the native code reads it: _x holds the longitude and _y
	/// the latitude, each as (degrees + 180) * UnitsPerDegree, so -180 is 0 and +180 is
	/// 0xFFFFFF00. Raw values therefore sort like degrees, and the antimeridian is the only seam.
	/// The four low bits of _x carry the Z level and the four low bits of _y the overlay number
	/// of a repeated route stop; a coordinate set from degrees is rounded to a multiple of 16, so
	/// those bits start clear. The default value, Empty, has latitude -180 and is not valid.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct LatLon : IEquatable<LatLon>
	{
		public uint _x;
		public uint _y;

		/// <summary>Raw units per degree; 360 degrees are 0xFFFFFF00 units.</summary>
		internal const double UnitsPerDegree = 11930464.0;

		/// <summary>The low bits that hold the Z level (in _x) or the overlay (in _y).</summary>
		internal const uint LowBits = 0xF;

		const uint FullCircle = 0xFFFFFF00u;

		public static readonly LatLon Empty = new LatLon();

		/// <summary>Spacing of the grids GetNearbyPointsOnGrid snaps to, in metres.</summary>
		public enum NearbyPointsGridDensity
		{
			Density120m = 120,
			Density500m = 500
		}

		public LatLon(double lat, double lon)
		{
			_x = from_real(lon);
			_y = from_real(lat);
		}

		public LatLon(double lat, double lon, uint zLevel)
			: this(lat, lon)
		{
			ZLevel = zLevel;
		}

		public LatLon(LatLon other)
		{
			_x = other._x;
			_y = other._y;
		}

		/// <summary>The inverse of AsInt64: _y in the high half, _x in the low half.</summary>
		public LatLon(ulong packed)
		{
			_x = (uint)packed;
			_y = (uint)(packed >> 32);
		}

		/// <summary>
		/// Parses "lat,lon" or "lat,lon,z" as written by ToString and ToStringWithZ, with the
		/// invariant culture; spaces around the numbers are allowed. Other text throws
		/// FormatException.
		/// </summary>
		public LatLon(string text)
		{
			if (text == null)
				throw new FormatException("A LatLon needs text of the form \"lat,lon\".");
			var parts = text.Split(',');
			if (parts.Length < 2 || parts.Length > 3)
				throw new FormatException("Cannot read \"" + text + "\" as \"lat,lon[,z]\".");
			_x = from_real(double.Parse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
			_y = from_real(double.Parse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture));
			if (parts.Length == 3)
				ZLevel = uint.Parse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		/// <summary>Reads the "Location" attribute that RouteStop.GetXml writes.</summary>
		public LatLon(XmlNode node)
			: this(node.Attributes["Location"].Value)
		{
		}

		public static LatLon FromXY(uint x, uint y)
		{
			LatLon result;
			result._x = x;
			result._y = y;
			return result;
		}

		/// <summary>Degrees to raw units, rounded to a multiple of 16 and kept within a uint.</summary>
		public static uint from_real(double degrees)
		{
			double raw = Math.Round((degrees + 180.0) * UnitsPerDegree / 16.0) * 16.0;
			if (!(raw > 0))
				return 0;
			if (raw > uint.MaxValue - LowBits)
				return uint.MaxValue - LowBits;
			return (uint)raw;
		}

		/// <summary>Raw units to degrees.</summary>
		public static double to_real(uint raw)
		{
			return raw / UnitsPerDegree - 180.0;
		}

		public double Lat
		{
			get { return to_real(_y & ~LowBits); }
			set { _y = from_real(value) | (_y & LowBits); }
		}

		public double Lon
		{
			get { return to_real(_x & ~LowBits); }
			set { _x = from_real(value) | (_x & LowBits); }
		}

		/// <summary>The longitude, as the x of a plane.</summary>
		public double x
		{
			get { return Lon; }
			set { Lon = value; }
		}

		/// <summary>The latitude, as the y of a plane.</summary>
		public double y
		{
			get { return Lat; }
			set { Lat = value; }
		}

		/// <summary>
		/// The latitude as written to JSON: rounded to 7 decimals, which still reads back to the
		/// same raw value, since one raw step of 16 units is about 1.3e-6 degrees.
		/// </summary>
		public double SerializeLat
		{
			get { return Math.Round(Lat, 7); }
		}

		public double SerializeLon
		{
			get { return Math.Round(Lon, 7); }
		}

		public uint ZLevel
		{
			get { return _x & LowBits; }
			set { _x = (_x & ~LowBits) | (value & LowBits); }
		}

		public bool HasZ
		{
			get { return ZLevel != 0; }
		}

		public LatLon WithNoZLevel
		{
			get { return FromXY(_x & ~LowBits, _y); }
		}

		public LatLon WithNoOverlay
		{
			get { return FromXY(_x, _y & ~LowBits); }
		}

		/// <summary>Latitude within [-90, 90]; longitude within [-180, 180].</summary>
		public bool IsValid
		{
			get
			{
				uint lat = _y & ~LowBits;
				return lat >= (uint)(90 * UnitsPerDegree) && lat <= (uint)(270 * UnitsPerDegree)
					&& (_x & ~LowBits) <= FullCircle;
			}
		}

		/// <summary>The struct's bytes as one 64-bit value: _y in the high half, _x in the low half.</summary>
		public ulong AsInt64
		{
			get { return ((ulong)_y << 32) | _x; }
		}

		/// <summary>"lon lat", the coordinate pair of a WKT geometry.</summary>
		public string WKT
		{
			get { return string.Format(CultureInfo.InvariantCulture, "{0} {1}", Lon, Lat); }
		}

		/// <summary>"lon lat z".</summary>
		public string WKTWithZ
		{
			get { return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", Lon, Lat, ZLevel); }
		}

		/// <summary>Great-circle distance in the given unit.</summary>
		public double DistanceTo(LatLon other, DistanceUnit unit)
		{
			return MathUtil.DistToUnits(DistanceTo(other), unit);
		}

		/// <summary>Great-circle distance in radians.</summary>
		public double DistanceTo(LatLon other)
		{
			double lat1 = MathUtil.ToRadians(Lat), lat2 = MathUtil.ToRadians(other.Lat);
			double sinLat = Math.Sin((lat2 - lat1) / 2);
			double sinLon = Math.Sin(MathUtil.ToRadians(other.Lon - Lon) / 2);
			double h = sinLat * sinLat + Math.Cos(lat1) * Math.Cos(lat2) * sinLon * sinLon;
			return 2 * Math.Asin(Math.Sqrt(Math.Min(1.0, h)));
		}

		public static double DistanceBetween(LatLon a, LatLon b, DistanceUnit unit)
		{
			return a.DistanceTo(b, unit);
		}

		/// <summary>Flat-earth distance, scaled by the cosine of the mean latitude; close for short spans.</summary>
		public double QuickDistanceTo(LatLon other, DistanceUnit unit)
		{
			return MathUtil.ConvertUnits(Math.Sqrt(MathUtil.GetEstimatedDegreesSqr(this, other)), DistanceUnit.DEGREES, unit);
		}

		/// <summary>
		/// The nodes of a grid of the given spacing around this point: the corner of the cell that
		/// holds it and the eight around that, without Z. Two points closer than one spacing always
		/// share nodes.
		/// </summary>
		public LatLon[] GetNearbyPointsOnGrid(NearbyPointsGridDensity density)
		{
			uint step = (uint)Math.Round(MathUtil.ConvertUnits((double)density, DistanceUnit.METERS, DistanceUnit.DEGREES) * UnitsPerDegree / 16.0) * 16;
			long cellX = (_x & ~LowBits) / step, cellY = (_y & ~LowBits) / step;
			var result = new LatLon[9];
			int i = 0;
			for (long dy = -1; dy <= 1; dy++)
				for (long dx = -1; dx <= 1; dx++)
					result[i++] = FromXY((uint)Math.Max(0, (cellX + dx) * step), (uint)Math.Max(0, (cellY + dy) * step));
			return result;
		}

		public bool EqualsNoZ(LatLon other)
		{
			return (_x & ~LowBits) == (other._x & ~LowBits) && _y == other._y;
		}

		public bool EqualsNoOverlay(LatLon other)
		{
			return _x == other._x && (_y & ~LowBits) == (other._y & ~LowBits);
		}

		public bool Equals(LatLon other)
		{
			return _x == other._x && _y == other._y;
		}

		public override bool Equals(object obj)
		{
			return obj is LatLon && Equals((LatLon)obj);
		}

		public override int GetHashCode()
		{
			return (int)(_x ^ ((_y << 16) | (_y >> 16)));
		}

		public static bool operator ==(LatLon a, LatLon b)
		{
			return a._x == b._x && a._y == b._y;
		}

		public static bool operator !=(LatLon a, LatLon b)
		{
			return !(a == b);
		}

		/// <summary>"lat,lon" in the invariant culture.</summary>
		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Lat, Lon);
		}

		/// <summary>"lat,lon,z", which the string constructor reads back.</summary>
		public string ToStringWithZ()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Lat, Lon, ZLevel);
		}
	}
}
