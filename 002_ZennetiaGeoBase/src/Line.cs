using System;
using System.Text;
using Zennetia.GeoBase.Geometry;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	public partial class Line : GISObject, IMapFeature
	{
		[Serialize]
		internal string m_name = null;
		[Serialize]
		public int Flags = 0;

		#region Constructors
		public Line() : this(new LineString[0])
		{
		}

		public Line(params LineString[] lines)
		{
			Geometries = lines;
		}

		#endregion

		#region Columns

		/// <summary>
		/// Gets the name of this line.
		/// </summary>
		public string Name
		{
			get
			{
				// Without an explicit name, falls back to the "name" attribute column, which may
				// be null.
				if (m_name == null)
					return (string)this["name"];
				else
					return m_name;
			}
		}

		/// <summary>
		/// Gets the type of this line.
		/// </summary>
		public LineType Type
		{
			// The whole Flags value is reinterpreted as LineType.
			get { return (LineType)Flags; }
		}

		[Serialize(StartAtVersion = "3.7.0.0")]
		public LineString[] Geometries
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the raw data points of the first line segment. This is obsolete use Geometries instead
		/// </summary>
		[
		Obsolete("Use Geometries"),
		Serialize(StopAtVersion = "3.7.0.0")
		]
		public LatLon[] Points
		{
			// Reads only the first geometry; later ones are ignored.
			get { return (Geometries != null && Geometries.Length > 0) ? Geometries[0].Points : null; }
			set
			{
				// Replaces all geometries with a single line built from the points.
				Geometries = new LineString[] { new LineString(value) };
			}
		}

		/// <summary>
		/// Gets the raw data points of the first line segment. This is obsolete use Geometries instead
		/// </summary>
		[Obsolete("Use Geometries")]
		public LineString Geometry
		{
			get
			{
				if (Geometries != null && Geometries.Length > 0)
					return Geometries[0];
				return null;
			}
			set
			{
				Geometries = new LineString[] { value };
			}
		}

		#endregion

		#region Feature Members

		/// <summary>
		/// Distance to a point.
		/// </summary>
		/// <param name="location">Location.</param>
		/// <param name="units">The units.</param>
		/// <returns><c>Double.PositiveInfinity</c> if there are no geometries to calculate to.</returns>
		public override double DistanceTo(LatLon location, DistanceUnit units)
		{
			// No geometries means nothing to measure to, so infinity is returned.
			if (Geometries == null)
				return Double.PositiveInfinity;
			// Seeded with MaxValue so the first line's distance always wins the Math.Min.
			double dist = double.MaxValue;
			foreach (LineString line in Geometries)
			{
				// Each LineString measures in degrees; conversion to the requested unit happens
				// once after the minimum is found.
				dist = Math.Min(dist, line.DistanceTo(location));
			}
			return MathUtil.ConvertUnits(dist, DistanceUnit.DEGREES, units);
		}

		public override FeatureType FeatureType
		{
			get { return FeatureType.Line; }
		}

		#endregion

		public override string WKT
		{
			get
			{
				if (Geometries == null)
					return string.Empty;
				// A single geometry is written as its own LINESTRING text rather than wrapped in
				// MULTILINESTRING.
				if (Geometries.Length == 1)
					return Geometries[0].WKT;
				var sb = new StringBuilder();
				sb.Append("MULTILINESTRING(");
				string seperator = "";
				foreach (LineString line in Geometries)
				{
					// The separator is empty before the first part and a comma after it, so no
					// trailing comma is written.
					sb.Append(seperator);
					// Bare WKT leaves out the type keyword so each part fits inside the
					// MULTILINESTRING parentheses.
					line.GetBareWKT(sb);
					seperator = ",";
				}
				sb.Append(")");
				return sb.ToString();
			}
		}
	}
}
