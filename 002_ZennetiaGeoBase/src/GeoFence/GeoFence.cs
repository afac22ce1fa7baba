using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoFence
{
	/// <summary>
	/// Represents a Circle Geofence (like a circular radius)
	/// </summary>
	public class CircleFence : IGeoFence
	{
		public CircleFence()
		{
			GeoBaseLicense.CheckCanUseGeofences();
		}

		/// <summary>
		/// Center of this circle.
		/// </summary>
		public LatLon Center;

		/// <summary>
		/// The radius of the circle
		/// </summary>
		public double Radius;

		#region IGeoFence Members

		/// <summary>
		/// Calculates an approximate bounding box of the circle
		/// </summary>
		public BoundingBox BoundingBox
		{
			get
			{
				LatLon TR = new LatLon(this.Center);
				LatLon BL = new LatLon(this.Center);

				double latrad = 180*Radius/Math.PI;

				double mfactor = latrad/Math.Cos((Center.Lat*Math.PI)/180.0);

				TR.x += mfactor;
				TR.y += latrad;

				BL.x -= mfactor;
				BL.y -= latrad;

				if (BL.x < -179.999)
					BL.x = -179.999;

				if (TR.x > 180)
					TR.x = 180;

				return new BoundingBox(TR, BL);
			}
		}

		/// <summary>
		/// Tests to see if the circle contains the point given
		/// </summary>
		/// <param name="point">Point to test</param>
		/// <returns>True if it does, false if it doesn't</returns>
		public bool Contains(LatLon point)
		{
			double dist = point.DistanceTo(Center, DistanceUnit.RADIANS);
			return dist <= Radius;
		}

		#endregion

		/// <summary>
		/// Sets the radius in the given units
		/// </summary>
		/// <param name="radius"></param>
		/// <param name="units"></param>
		public void SetRadius(double radius, DistanceUnit units)
		{
			Radius = MathUtil.ConvertUnits(radius, units, DistanceUnit.RADIANS);
		}

		/// <summary>
		/// Gets the radius this circle has in the units requested
		/// </summary>
		/// <param name="units"></param>
		/// <returns></returns>
		public double GetRadius(DistanceUnit units)
		{
			return MathUtil.ConvertUnits(Radius, DistanceUnit.RADIANS, units);
		}
	}

    /////////////////////////////////

	/// <summary>
	/// Represents a Rectangle Geofence (like a N-S/W-E rectangle)
	/// </summary>
	public class RectangleFence : IGeoFence
	{
		public RectangleFence()
		{
			GeoBaseLicense.CheckCanUseGeofences();
		}

		/// <summary>
		/// The actual structure that holds the box
		/// </summary>
		public BoundingBox Box;

		#region IGeoFence Members

		/// <summary>
		/// Exactly the same BBox we hold
		/// </summary>
		public BoundingBox BoundingBox
		{
			get
			{
				//Copy the BBox, so the user can't edit ours
				return new BoundingBox(Box);
			}
		}

		/// <summary>
		/// Checks if the point is contained within our box
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public bool Contains(LatLon point)
		{
			return Box.Contains(point);
		}

		#endregion
	}

    /////////////////////////////////

	/// <summary>
	/// A collection of IGeoFence's 
	/// </summary>
	public class GeoFenceCollection : ArrayList, IGeoFence
	{
		public GeoFenceCollection()
		{
			GeoBaseLicense.CheckCanUseGeofences();
		}

		public void MembersUpdated()
		{
		}

		/// <summary>
		/// Makes sure the fences are all the right type before adding them to the
		/// collection
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override int Add(object value)
		{
			if (!(value is IGeoFence))
				throw new Exceptions.ObjectDoesNotDeriveCorrectInterfaceException(
					"Can only add classes that support IGeoFence");

			return base.Add(value);
		}

		/// <summary>
		/// Gets a list of all the fences that contain the specified point
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public IGeoFence[] LookUp(LatLon point)
		{
			ArrayList al = new ArrayList();

			foreach (IGeoFence fence in this)
			{
				if (fence.Contains(point))
					al.Add(fence);
			}

			IGeoFence[] results = new IGeoFence[al.Count];
			al.CopyTo(results);

			return results;
		}

		/// <summary>
		/// Returns all fences that are entirely within the given box
		/// </summary>
		/// <param name="box"></param>
		/// <returns></returns>
		public IGeoFence[] LookUp(BoundingBox box)
		{
			ArrayList al = new ArrayList();

			foreach (IGeoFence fence in this)
			{
				if (box.Intersects(fence.BoundingBox))
					al.Add(fence);
			}

			IGeoFence[] results = new IGeoFence[al.Count];
			al.CopyTo(results);

			return results;
		}

		#region IGeoFence Members

		/// <summary>
		/// Checks to see if the point falls in any of the fences we maintain
		/// </summary>
		/// <param name="point"></param>
		/// <returns></returns>
		public bool Contains(LatLon point)
		{
			foreach (IGeoFence fence in this)
			{
				if (fence.Contains(point))
					return true;
			}

			return false;
		}

		public BoundingBox BoundingBox
		{
			get
			{
				BoundingBox box = new BoundingBox();

				foreach (IGeoFence fence in this)
				{
					box.Add(fence.BoundingBox);
				}

				return box;
			}
		}

		#endregion
	}

    /////////////////////////////////

	[JSONSerializableAttribute]
	public class StreetLinkFence : IGeoFence
	{
		private FeatureInfo linkid;
		private uint linkno;

		public StreetLinkFence(LatLon PointOnLink) : this(GeoCoder.ReverseGeoCodeFull(PointOnLink))
		{}

		public StreetLinkFence(GeoCodeFull gcf) : this(gcf.StreetLink)
		{}

		//Defaults
		private int lane_width = 5;
		private int base_width = 10;

		public StreetLinkFence(StreetLink sl)
		{
			GeoBaseLicense.CheckCanUseGeofences();

			linkid = sl.linkid;
			linkno = sl.linkno;

			lane_cat = sl.Flags.LANE_CAT - 48;

			// Could just pass points into this fence's Points, but I would like it to recalculate when points are changed
			points = new LatLon[sl.Points.Length];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = sl.Points[i];
			}
		}

		private LatLon[] points;
		[Serialize]
		public LatLon[] Points
		{
			get { return points; }
		}

		private int lane_cat;

		internal bool Contains(FeatureInfo LinkId, int LinkNo)
		{
			return linkid == LinkId && linkno == LinkNo;
		}

		public int LaneWidth
		{
			get { return lane_width; }
			set { lane_width = value; }
		}

		public int BaseWidth
		{
			get { return base_width; }
			set { base_width = value; }
		}

		#region IGeoFence Members

		public bool Contains(LatLon point)
		{
			int s;
			MathUtil.Distance(points, out s, point);
			LatLon thisp = MathUtil.QuickClosestPointOnLine(point, points[s], points[s + 1]);

			DistanceMeter dm = new DistanceMeter(point, 0);
			dm.Add(thisp);

			double dist = dm.Distance(DistanceUnit.METERS);

			var maxWidthFromCenter = (base_width + lane_width*lane_cat);
			if (dist < maxWidthFromCenter)
			{
				return true;
			}

			return false;
		}


		public BoundingBox BoundingBox
		{
			get
			{
				BoundingBox bb = new BoundingBox();

				foreach (var pt in points)
				{
					bb.Add(pt);
				}

				return bb;
			}
		}

		#endregion
	}


	[Unobfuscated]
	[JSONSerializable]
	public class PolygonFence : IGeoFence, ISerializable, ICollection<LatLon>
	{
        [Serialize(SerializeAs = "points", StopAtVersion = "3.7.0.0")]		
		private List<LatLon> m_points;

        private ArrayList all_links = new ArrayList();

		private const int POINTS_PER_HALF_CIRCLE = 4;

		[Serialize]
		private BoundingBox boundingBox = new BoundingBox();

		public PolygonFence()
		{
			GeoBaseLicense.CheckCanUseGeofences();
			m_points = new List<LatLon>();
		}

        [Serialize(SerializeAs="points", StartAtVersion="3.7.0.0")]
        public LatLon[] Points
        {
            get { return m_points.ToArray(); }
	        set { m_points = new List<LatLon>(value); RecalculateBoundingBox(); }
        }

		public BoundingBox BoundingBox
		{
			get
			{
				if (boundingBox.IsValid)
					return new BoundingBox(boundingBox);

				return new BoundingBox();
			}
		}
		void BuildBoundingBox()
		{
            boundingBox = new BoundingBox();

			foreach (LatLon point in m_points)
			{
				boundingBox.Add(point);
			}
		}

		public void Clear()
		{
			m_points.Clear();
			boundingBox = new BoundingBox();
		}

        private void OnLink(IntPtr nul, Rectangle rect, ushort dist, ushort flags, FeatureInfo street, byte link_no, ulong link_id)
        {
            LocalStreetLink sl = LocalStreetLink.GetStreetLink(street, link_no);
            if (EntirelyContains(sl))
            {
                all_links.Add(sl);
            }
        }

		private static ArrayList inflateLine(LatLon p1, LatLon p2, double dist)
		{
			double theta = Math.Atan2(p2.y - p1.y, p2.x - p1.x) + Math.PI / 2;

			ArrayList points = new ArrayList();

			bool samepoint = p1.x == p2.x && p1.y == p2.y;

			for (int i = 0; i < 8; i++)
			{
				double thistheta = theta + ((Math.PI / 4) * i);

				double addX = dist * Math.Cos(thistheta);
				double addY = dist * Math.Sin(thistheta);

				if (samepoint)
				{
					LatLon temp = new LatLon(p1.y + addY, p1.x + addX);
					points.Add(temp);
				}
				else
				{
					if (i == 0)
					{
						LatLon temp = new LatLon(p2.y + addY, p2.x + addX);
						points.Add(temp);
					}

					if (i <= 4)
					{
						LatLon temp = new LatLon(p1.y + addY, p1.x + addX);
						points.Add(temp);
					}

					if (i >= 4)
					{
						LatLon temp = new LatLon(p2.y + addY, p2.x + addX);
						points.Add(temp);
					}
				}
			}

			points.Add(points[0]);

			return points;
		}

		bool EntirelyContains(StreetLink link)
		{
			foreach (LatLon pt in link.Points)
			{
				if (!Contains(pt))
					return false;
			}

			return true;
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			LatLon[] points = new LatLon[m_points.Count];
			m_points.CopyTo(points);

			info.AddValue("Points", points);
		}

		protected PolygonFence(SerializationInfo info, StreamingContext context)
		{
			GeoBaseLicense.CheckCanUseGeofences();

			LatLon[] points = (LatLon[]) info.GetValue("Points", typeof(LatLon[]));
			m_points = new List<LatLon>(points);

			RecalculateBoundingBox();
		}

		#endregion
		#region ICollection Members

		public void Add(LatLon point)
		{
			m_points.Add(point);

			if (boundingBox == null)
			{
				boundingBox = new BoundingBox();
			}

			boundingBox.Add(point);
		}

		public bool Contains(LatLon point)
		{
			if (!boundingBox.Contains(point))
			{
				return false;
			}

			int crossings = 0;
			int n = m_points.Count - 1;
			if (m_points == null || m_points.Count < 3)
				return false;

			LatLon p;
			LatLon p2 = m_points[0];

			for (int i = 0; i < n; i++)
			{
				p = p2;
				p2 = m_points[i + 1];

				double x1 = p.x, x2 = p2.x;
				double y1 = p.y, y2 = p2.y;

				// Vertex overlap - return false
				if (x1 == point.x && y1 == point.y)
					return false;

				if (((y1 <= point.y && y2 > point.y) ||
					 (y1 > point.y && y2 <= point.y)))
				{
					double x = (point.y - y1)/(y2 - y1);
					if (point.x < x1 + x*(x2 - x1))
					{
						crossings++;
					}
				}
			}

			p = p2;
			p2 = m_points[0];
			double x1l = p.x, x2l = p2.x;
			double y1l = p.y, y2l = p2.y;

			// Vertex overlap - return false
			if (x1l == point.x && y1l == point.y)
				return false;

			if (((y1l <= point.y && y2l > point.y) ||
				 (y1l > point.y && y2l <= point.y)))
			{
				double x = (point.y - y1l)/(y2l - y1l);
				if (point.x < x1l + x*(x2l - x1l))
				{
					crossings++;
				}
			}

			return ((crossings & 1) == 1);
		}

		#endregion
		#region IList Members

		public int IndexOf(LatLon value)
		{
			return m_points.IndexOf(value);
		}

		public void Insert(int index, LatLon value)
		{
			m_points.Insert(index, value);

			if (boundingBox == null)
			{
				boundingBox = new BoundingBox();
			}

			boundingBox.Add(value);
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(LatLon value)
		{
			return m_points.Remove(value);
		}

		public void RemoveAt(int index)
		{
			m_points.RemoveAt(index);
		}

		public object this[int index]
		{
			get { return m_points[index]; }
			set { m_points[index] = (LatLon) value; RecalculateBoundingBox(); }
		}

		#endregion

		#region ICollection Members

		public void CopyTo(LatLon[] array, int index)
		{
			m_points.CopyTo(array, index);
		}

		public int Count
		{
			get { return m_points.Count; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return m_points; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator<LatLon> GetEnumerator()
		{
            return m_points.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
            return this.GetEnumerator();
		}

		#endregion

        public void RecalculateBoundingBox()
        {
            boundingBox = new BoundingBox();

            for (int i = 0; i < m_points.Count; i++)
            {
                boundingBox.Add(m_points[i]);
            }
        }

	}
}
