using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// Geodesy on a sphere whose circumference is 21600 nautical miles (one minute of arc is one
	/// nautical mile, about 40000 km round), headings in degrees clockwise from north, unit
	/// conversion and edit distance.
	/// Distances without a unit are in radians of arc. A speed unit is a distance unit in its low
	/// 16 bits plus a time unit above them (0x10000 per second, 0x40000 per hour), as SpeedUnit
	/// packs them.
	/// </summary>
	public static class MathUtil
	{
		/// <summary>Metres in one radian of arc.</summary>
		internal const double MetersPerRadian = 1852.0 * 60.0 * 180.0 / Math.PI;

		const int PerSecond = 0x10000;
		const int PerHour = 0x40000;

		[Flags]
		public enum EditDistanceOptions
		{
			None = 0,
			/// <summary>Damerau-Levenshtein: a swap of two neighbours counts as one edit.</summary>
			AllowTranspositions = 1,
			RequireFirstCharacterMatch = 2,
			/// <summary>Digits may not be edited: "12 Main" and "13 Main" do not match.</summary>
			RequireEqualDigits = 4,
			RequireDigitMatches = RequireEqualDigits,
			IgnorePunctuation = 8,
			/// <summary>Favours candidates whose start matches the query.</summary>
			BonusStartsMatch = 16
		}

		[Flags]
		public enum IncrementalEditDistanceOptions
		{
			None = 0,
			RequireExactMatch = 1,
			Levenshtein = 2
		}

		#region Angles and headings

		public static double ToRadians(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}

		public static double ToDegrees(double radians)
		{
			return radians * 180.0 / Math.PI;
		}

		/// <summary>Folds a heading into [0, 360): -90 gives 270, 725 gives 5.</summary>
		public static double NormalizeHeading(double heading)
		{
			heading %= 360.0;
			if (heading < 0)
				heading += 360.0;
			return heading;
		}

		/// <summary>Initial great-circle bearing from a to b in degrees, in [0, 360); 0 is north, 90 east.</summary>
		public static double GetHeading(LatLon from, LatLon to)
		{
			double lat1 = ToRadians(from.Lat), lat2 = ToRadians(to.Lat);
			double dLon = ToRadians(to.Lon - from.Lon);
			double y = Math.Sin(dLon) * Math.Cos(lat2);
			double x = Math.Cos(lat1) * Math.Sin(lat2) - Math.Sin(lat1) * Math.Cos(lat2) * Math.Cos(dLon);
			return NormalizeHeading(ToDegrees(Math.Atan2(y, x)));
		}

		/// <summary>
		/// The turn from heading h1 to heading h2 in degrees, in (-180, 180]: positive turns right
		/// (clockwise), negative left. HeadingDiff(350, 10) is 20.
		/// </summary>
		public static double HeadingDiff(double h1, double h2)
		{
			double diff = NormalizeHeading(h2 - h1);
			return diff > 180.0 ? diff - 360.0 : diff;
		}

		#endregion

		#region Units

		static double MetersPer(int distanceUnit)
		{
			switch ((DistanceUnit)distanceUnit)
			{
				case DistanceUnit.FEET: return 0.3048;
				case DistanceUnit.YARDS: return 0.9144;
				case DistanceUnit.MILES: return 1609.344;
				case DistanceUnit.METERS: return 1.0;
				case DistanceUnit.KILOMETERS: return 1000.0;
				case DistanceUnit.NAUTICAL_MILES: return 1852.0;
				case DistanceUnit.RADIANS: return MetersPerRadian;
				case DistanceUnit.DEGREES: return MetersPerRadian * Math.PI / 180.0;
				case DistanceUnit.CENTIMETERS: return 0.01;
				case DistanceUnit.INCHES: return 0.0254;
				case DistanceUnit.DECAMETERS: return 10.0;
				default: throw new ArgumentException("Unknown distance unit " + distanceUnit);
			}
		}

		static double SecondsPer(int timeUnit)
		{
			switch (timeUnit)
			{
				case PerSecond: return 1.0;
				case PerHour: return 3600.0;
				default: throw new ArgumentException("Unknown time unit " + timeUnit);
			}
		}

		/// <summary>
		/// Converts between two distance units, or between two speed units, given as their packed
		/// values (see the class remarks). A distance and a speed cannot be mixed.
		/// </summary>
		public static double ConvertUnits(double value, int fromUnit, int toUnit)
		{
			if (fromUnit == toUnit)
				return value;
			int fromTime = fromUnit & ~0xFFFF, toTime = toUnit & ~0xFFFF;
			if ((fromTime == 0) != (toTime == 0))
				throw new ArgumentException("Cannot convert between a distance and a speed");
			double result = value * MetersPer(fromUnit & 0xFFFF) / MetersPer(toUnit & 0xFFFF);
			if (fromTime != 0)
				result = result * SecondsPer(toTime) / SecondsPer(fromTime);
			return result;
		}

		public static double ConvertUnits(double value, DistanceUnit fromUnit, DistanceUnit toUnit)
		{
			return ConvertUnits(value, (int)fromUnit, (int)toUnit);
		}

		public static double ConvertUnits(double value, SpeedUnit fromUnit, SpeedUnit toUnit)
		{
			return ConvertUnits(value, (int)fromUnit, (int)toUnit);
		}

		/// <summary>Any enum that numbers its members as DistanceUnit or SpeedUnit do.</summary>
		public static double ConvertUnits(double value, Enum fromUnit, Enum toUnit)
		{
			return ConvertUnits(value, Convert.ToInt32(fromUnit), Convert.ToInt32(toUnit));
		}

		public static double DistToUnits(double radians, DistanceUnit unit)
		{
			return ConvertUnits(radians, DistanceUnit.RADIANS, unit);
		}

		public static double UnitsToRadians(double value, DistanceUnit unit)
		{
			return ConvertUnits(value, unit, DistanceUnit.RADIANS);
		}

		/// <summary>A speed in radians per second.</summary>
		public static double UnitsToRadians(double speed, SpeedUnit unit)
		{
			return ConvertUnits(speed, unit, SpeedUnit.RadiansPerSecond);
		}

		/// <summary>A speed given in radians per second, in the unit asked for.</summary>
		public static double SpeedToUnits(double radiansPerSecond, SpeedUnit unit)
		{
			return ConvertUnits(radiansPerSecond, SpeedUnit.RadiansPerSecond, unit);
		}

		#endregion

		#region Distances and points

		/// <summary>Square of the flat-earth distance in degrees of arc, longitude scaled by the cosine of the mean latitude.</summary>
		internal static double GetEstimatedDegreesSqr(LatLon a, LatLon b)
		{
			double dx = LonDelta(a.Lon, b.Lon) * Math.Cos(ToRadians((a.Lat + b.Lat) / 2));
			double dy = b.Lat - a.Lat;
			return dx * dx + dy * dy;
		}

		/// <summary>Square of the flat-earth distance between two points, in square metres.</summary>
		public static double GetEstimatedDistSqr(LatLon a, LatLon b)
		{
			double metersPerDegree = MetersPer((int)DistanceUnit.DEGREES);
			return GetEstimatedDegreesSqr(a, b) * metersPerDegree * metersPerDegree;
		}

		/// <summary>b - a in degrees of longitude, taken the short way round.</summary>
		static double LonDelta(double a, double b)
		{
			double d = b - a;
			if (d > 180) d -= 360;
			else if (d < -180) d += 360;
			return d;
		}

		/// <summary>
		/// Projects p onto the line through a and b in a plane scaled for the latitude of a.
		/// t is 0 at a and 1 at b (unclamped); false when a and b are the same point.
		/// </summary>
		static bool Project(LatLon p, LatLon a, LatLon b, out double t, out double cos)
		{
			cos = Math.Cos(ToRadians(a.Lat));
			double bx = LonDelta(a.Lon, b.Lon) * cos, by = b.Lat - a.Lat;
			double px = LonDelta(a.Lon, p.Lon) * cos, py = p.Lat - a.Lat;
			double len = bx * bx + by * by;
			if (len == 0)
			{
				t = 0;
				return false;
			}
			t = (px * bx + py * by) / len;
			return true;
		}

		public static bool GetPointLineFactor(LatLon p, LatLon a, LatLon b, out double factor)
		{
			double cos;
			return Project(p, a, b, out factor, out cos);
		}

		/// <summary>Point between a (factor 0) and b (factor 1), linear in latitude and longitude.</summary>
		public static LatLon Interpolate(LatLon a, LatLon b, double factor)
		{
			return new LatLon(a.Lat + (b.Lat - a.Lat) * factor, a.Lon + LonDelta(a.Lon, b.Lon) * factor);
		}

		/// <summary>The point of segment a-b nearest to p.</summary>
		public static LatLon QuickClosestPointOnLine(LatLon p, LatLon a, LatLon b)
		{
			double t, cos;
			Project(p, a, b, out t, out cos);
			return Interpolate(a, b, Clamp(t, 0.0, 1.0));
		}

		public static LatLon ClosestPoint(LatLon p, LatLon a, LatLon b)
		{
			return QuickClosestPointOnLine(p, a, b);
		}

		/// <summary>Great-circle distance from p to the nearest point of segment a-b.</summary>
		public static double DistanceFromPointToLine(LatLon p, LatLon a, LatLon b, DistanceUnit unit)
		{
			return p.DistanceTo(QuickClosestPointOnLine(p, a, b), unit);
		}

		/// <summary>
		/// Flat-earth distance from p to segment a-b; fraction is where p projects on the line,
		/// 0 at a and 1 at b, below 0 or above 1 when it falls outside the segment.
		/// </summary>
		public static double QuickDistanceFromPointToLine(LatLon p, LatLon a, LatLon b, DistanceUnit unit, out double fraction)
		{
			double cos;
			Project(p, a, b, out fraction, out cos);
			var closest = Interpolate(a, b, Clamp(fraction, 0.0, 1.0));
			return ConvertUnits(Math.Sqrt(GetEstimatedDegreesSqr(p, closest)), DistanceUnit.DEGREES, unit);
		}

		/// <summary>Square of the flat-earth distance from p to segment a-b, in square metres.</summary>
		public static double EstimatedDistPointLineSqr(LatLon p, LatLon a, LatLon b)
		{
			return GetEstimatedDistSqr(p, QuickClosestPointOnLine(p, a, b));
		}

		/// <summary>
		/// Distance in radians from p to the nearest segment of the line; segment is the index of
		/// that segment's first point (0 for fewer than two points).
		/// </summary>
		public static double Distance(IList<LatLon> points, out int segment, LatLon p)
		{
			segment = 0;
			if (points.Count == 1)
				return p.DistanceTo(points[0]);
			double best = double.MaxValue;
			for (int i = 0; i + 1 < points.Count; i++)
			{
				double d = DistanceFromPointToLine(p, points[i], points[i + 1], DistanceUnit.RADIANS);
				if (d < best)
				{
					best = d;
					segment = i;
				}
			}
			return best;
		}

		public static LatLon QuickClosestPointOnLineString(LatLon p, IList<LatLon> points, out int segment)
		{
			segment = 0;
			if (points.Count == 1)
				return points[0];
			LatLon best = LatLon.Empty;
			double bestDist = double.MaxValue;
			for (int i = 0; i + 1 < points.Count; i++)
			{
				var closest = QuickClosestPointOnLine(p, points[i], points[i + 1]);
				double d = GetEstimatedDegreesSqr(p, closest);
				if (d < bestDist)
				{
					bestDist = d;
					best = closest;
					segment = i;
				}
			}
			return best;
		}

		/// <summary>The point reached from start going distance along the great circle of the given heading; a negative distance goes backwards.</summary>
		public static LatLon MoveAhead(LatLon start, double heading, double distance, DistanceUnit unit)
		{
			double d = UnitsToRadians(distance, unit);
			double h = ToRadians(heading);
			double lat1 = ToRadians(start.Lat), lon1 = ToRadians(start.Lon);
			double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(h));
			double lon2 = lon1 + Math.Atan2(Math.Sin(h) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
			double lon = ToDegrees(lon2);
			if (lon > 180) lon -= 360;
			else if (lon < -180) lon += 360;
			return new LatLon(ToDegrees(lat2), lon);
		}

		/// <summary>True when p lies left of the direction from a to b.</summary>
		public static bool LeftOrRight(LatLon p, LatLon a, LatLon b)
		{
			double bx = LonDelta(a.Lon, b.Lon), by = b.Lat - a.Lat;
			double px = LonDelta(a.Lon, p.Lon), py = p.Lat - a.Lat;
			return bx * py - by * px > 0;
		}

		/// <summary>Raw coordinates without the Z and overlay bits.</summary>
		static long RawX(LatLon p) { return p._x & ~LatLon.LowBits; }
		static long RawY(LatLon p) { return p._y & ~LatLon.LowBits; }

		/// <summary>Sign of the turn a-b-c in raw units, computed exactly.</summary>
		static int Orientation(LatLon a, LatLon b, LatLon c)
		{
			Int128 cross = (Int128)(RawX(b) - RawX(a)) * (RawY(c) - RawY(a)) - (Int128)(RawY(b) - RawY(a)) * (RawX(c) - RawX(a));
			return cross > 0 ? 1 : cross < 0 ? -1 : 0;
		}

		static bool WithinBox(LatLon p, LatLon a, LatLon b)
		{
			return RawX(p) >= Math.Min(RawX(a), RawX(b)) && RawX(p) <= Math.Max(RawX(a), RawX(b))
				&& RawY(p) >= Math.Min(RawY(a), RawY(b)) && RawY(p) <= Math.Max(RawY(a), RawY(b));
		}

		/// <summary>True when p lies exactly on segment a-b, ends included.</summary>
		public static bool PointTouchesLine(LatLon p, LatLon a, LatLon b)
		{
			return Orientation(a, b, p) == 0 && WithinBox(p, a, b);
		}

		static bool SegmentsTouch(LatLon a, LatLon b, LatLon c, LatLon d)
		{
			int o1 = Orientation(a, b, c), o2 = Orientation(a, b, d);
			int o3 = Orientation(c, d, a), o4 = Orientation(c, d, b);
			if (o1 != o2 && o3 != o4)
				return true;
			return (o1 == 0 && WithinBox(c, a, b)) || (o2 == 0 && WithinBox(d, a, b))
				|| (o3 == 0 && WithinBox(a, c, d)) || (o4 == 0 && WithinBox(b, c, d));
		}

		/// <summary>True when any segment of one line crosses or touches any segment of the other.</summary>
		public static bool LinesTouch(LatLon[] line1, LatLon[] line2)
		{
			for (int i = 0; i + 1 < line1.Length; i++)
				for (int j = 0; j + 1 < line2.Length; j++)
					if (SegmentsTouch(line1[i], line1[i + 1], line2[j], line2[j + 1]))
						return true;
			return false;
		}

		/// <summary>True when segment a-b has a point inside or on the edge of the box.</summary>
		public static bool BoundingBoxTouchesLine(BoundingBox box, LatLon a, LatLon b)
		{
			LatLon p1 = box.P1, p2 = box.P2;
			if (WithinBox(a, p1, p2) || WithinBox(b, p1, p2))
				return true;
			LatLon tl = LatLon.FromXY(p1._x, p2._y), br = LatLon.FromXY(p2._x, p1._y);
			return SegmentsTouch(a, b, p1, tl) || SegmentsTouch(a, b, tl, p2)
				|| SegmentsTouch(a, b, p2, br) || SegmentsTouch(a, b, br, p1);
		}

		/// <summary>
		/// A closeness score in (0, 1]: 1 at the same place, falling with distance as
		/// (1 + km)^-dissipation, so a larger dissipation factor favours nearby places more.
		/// 0 when either point is missing.
		/// </summary>
		public static double GetDistanceDissipationScore(LatLon a, LatLon b, double dissipationFactor = 0.2)
		{
			if (!a.IsValid || !b.IsValid)
				return 0;
			return Math.Pow(1.0 + a.DistanceTo(b, DistanceUnit.KILOMETERS), -dissipationFactor);
		}

		#endregion

		#region Numbers and strings

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static double Clamp(double value, double min, double max)
		{
			return value < min ? min : value > max ? max : value;
		}

		/// <summary>RoundToIncrement(23, 5) is 25.</summary>
		public static double RoundToIncrement(double value, double increment)
		{
			return Math.Round(value / increment) * increment;
		}

		/// <summary>RoundToSignificantFigures(1.2345, 2) is 1.2.</summary>
		public static double RoundToSignificantFigures(double value, int figures)
		{
			if (value == 0 || double.IsNaN(value) || double.IsInfinity(value))
				return value;
			double scale = Math.Pow(10, Math.Floor(Math.Log10(Math.Abs(value))) + 1 - figures);
			return Math.Round(value / scale) * scale;
		}

		/// <summary>Levenshtein distance: the fewest single-character inserts, deletes and changes that turn one string into the other.</summary>
		public static int EditDistance(string a, string b)
		{
			return StringSimilarityUtil.EditDistance(a, b, EditDistanceOptions.None);
		}

		#endregion
	}
}
