using System;
using System.Drawing;
using System.Collections;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Zennetia.GeoBase.Concurrency;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Internationalization;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A collection of Direction objects detailing navigation
	/// instructions to complete a vehicle based route.
	/// </summary>
	/// <remarks> 
	/// <para>
	/// Applications can display an ordered list of Directions.
	/// Displaying the Description properties of the Direction
	/// object can generate human readable directions to help navigate
	/// the route through a vehicles movement.
	/// </para>
	/// <para> 
	/// When a Direction object is Selected it may also change how it will be
	/// rendered to differentiate it from non-selected directions.
	/// </para>
	/// </remarks>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class Directions : IList<Direction>, IList
	{
		private int selIndex = -1;
		private int wp_count = 0;

		internal DirectionsGenerator Generator { get; private set; }
		/// <summary>
		/// Gets and sets the index of the currently selected Direction.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When a Direction is Slected, depending on the Directions object
		/// that it was rendered on, it can change appearance to emphasise its
		/// seledted state.
		/// </para>
		/// <para>
		/// A value of <c>-1</c> denotes that no Direction is selected.
		/// </para>
		/// </remarks>
		/// <exception cref="IndexOutOfRangeException">Setting the selected index greater than the count of Directions or less than -1 will throw this exception.</exception>
		public int SelectedIndex
		{
			get { return (selIndex); }
			set
			{
				// -1 is allowed and means no selection. The valid range is -1 to Count - 1.
				if (value >= Count || value < -1)
					throw new IndexOutOfRangeException();
				selIndex = value;
			}
		}

		/// <summary>
		/// Gets and sets the Direction object that is currently selected.
		/// </summary>
		/// <remarks>
		/// <para>
		/// When a Direction is Slected, depending on the Directions object
		/// that it was rendered on, it can change appearance to emphasise its
		/// seledted state.
		/// </para>
		/// <para>
		/// A value of <c>null</c> denotes that no Direction is selected.
		/// </para>
		/// </remarks>
		/// <exception cref="Zennetia.GeoBase.Exceptions.ValueNotFoundException">Trying to select a Direction that isn't in this Directions object throws this Exception.</exception>
		public Direction Selected
		{
			get { return (selIndex == -1 ? null : (Direction)this[selIndex]); }
			set
			{
				if (value != null && IndexOf(value) == -1)
					throw new ValueNotFoundException("The specified Direction wasn't found in these Directions");
				// A null value gives IndexOf -1, which clears the selection.
				selIndex = IndexOf(value);
			}
		}

		internal static double AngleBetween(System.Drawing.Point pa, System.Drawing.Point p, System.Drawing.Point pb)
		{
			double dax = pa.X - p.X;
			double day = pa.Y - p.Y;

			double dbx = pb.X - p.X;
			double dby = pb.Y - p.Y;
			double dot = dax * dbx + day * dby;
			double magA = Math.Sqrt(dax * dax + day * day);
			double magB = Math.Sqrt(dbx * dbx + dby * dby);

			// The result is the angle at p in degrees, from 0 to 180. If pa or pb is the same
			// point as p, a magnitude is zero and the result is NaN.
			double cosT = dot / magA / magB;
			double theta = Math.Acos(cosT);
			return (theta * 180 / Math.PI);
		}

		[Serialize]
		protected LatLon[] points_cache
		{
			get
			{
				lock (this)
				{
					populatePointsCache();
					return _pointsCache;
				}
			}
			set
			{
				// Replacing the points also drops the simplification markers and the array they
				// were built from, so buildReductionArray will recompute them against the new
				// points.
				lock (this)
				{
					_pointsCache = value;
					reductionMarkers = null;
					pointsArray = null;
				}
			}
		}

		[Serialize(StartAtVersion = "4.78.0.0")]
		protected uint[] point_to_point_time_cache
		{
			get
			{
				lock (this)
				{
					populatePointsCache();
					return _pointToPointTimeCache;
				}
			}
			set
			{
				lock (this)
				{
					_pointToPointTimeCache = value;
				}
			}
		}

		internal void SetPoints(LatLon[] points) { points_cache = points; }

		internal void populatePointsCache()
		{
			// Both caches are built together, and only when the point cache is null. Nulling
			// _pointsCache alone is enough to make the next read rebuild both.
			if (_pointsCache == null)
			{
				List<LatLon> pointsList = new List<LatLon>();
				List<uint> pointsTimeList = new List<uint>();
				LatLon lastPoint = LatLon.Empty;
				uint time = 0;
				// The point and time lists grow in step, one entry each, so the two arrays always
				// have the same length and share their indices.
				for (DirectionLink link = m_Start; link != null; link = link.Next)
				{
					uint link_total_time = link.Time;
					// Each link's Time is the cumulative time at its end, so only the difference
					// from the previous link's end time is spread evenly over this link's points.
					// Example: previous end 100, link end 160 with 4 points gives 15 per point, so
					// the points get 115, 130, 145, 160.
					double time_per_point = (link_total_time - time) / (double)link.Points.Length;
					uint pointsAdded = 1;
					foreach (LatLon pt in link.points)
					{
						// A point equal to the last one kept (ignoring height) is dropped, which
						// removes the joint shared by consecutive links. pointsAdded still counts
						// it, so the timing of the later points stays on the link's even spacing.
						if (!lastPoint.EqualsNoZ(pt))
						{
							pointsList.Add(pt);
							lastPoint = pt;
							pointsTimeList.Add((uint)(time_per_point * pointsAdded) + time);
						}
						pointsAdded++;
					}
					// Records the index of this link's last kept point in the flattened array. Leg
					// distances and tag lookups depend on it, so it has to be set after every
					// point of the link has been added.
					link.m_To.LocationIndex = pointsList.Count - 1;
					time = link_total_time;
				}
				_pointsCache = pointsList.ToArray();
				_pointToPointTimeCache = pointsTimeList.ToArray();
			}
		}

		internal ulong[] LinkIds { get; set; }
		internal string[] FunctionalClasses { get; set; }

		/// <summary>
		/// Returns all the Points in this route.
		/// </summary>
		/// <remarks>
		/// This array of points represent the path that the route takes.
		/// </remarks>
		public LatLon[] Points
		{
			get
			{
				lock (this)
				{
					if (points_cache == null) return null;
					LatLon[] rv = new LatLon[points_cache.Length];
					points_cache.CopyTo(rv, 0);
					return rv;
				}
			}
		}

		/// <summary>
		/// Returns an array of durations for getting from the start to each vertex of the Points array.
		/// </summary>
		public uint[] PointToPointTime
		{
			get
			{
				lock (this)
				{
					if (point_to_point_time_cache == null) return null;
					uint[] rv = new uint[point_to_point_time_cache.Length];
					point_to_point_time_cache.CopyTo(rv, 0);
					return rv;
				}
			}
		}

		#region STUFF_FOR_OPTIMIZATION
		private void markSimplificationLevels(int from, int to)
		{
			if (to - from <= 0) return;
			int maxI = -1;
			// A point between from and to may never get a level higher than the lower of the two
			// endpoint levels. from - 1 and to are the endpoints of the span, which is why
			// recursion starts at 1 and count - 1.
			int maxLim = Math.Min(reductionMarkers[from - 1], reductionMarkers[to]);

			LatLon p0 = pointsArray[from - 1];
			LatLon p1 = pointsArray[to];

			// calculate estimated distance squared from up to 50 points in between the two endpoints and find to max dist.
			// if max dist is too great discard all points, otherwise we try to lower the max limit dist.
			double distSqr = MathUtil.GetEstimatedDistSqr(p0, p1);
			int curRed;
			// If the endpoints are farther apart than the limit (estimated distance squared above
			// 4e8), the points in between are not measured. The midpoint is split at the highest
			// level allowed, so long spans keep getting divided.
			if (distSqr > MAX_REDUCTION_DIST_SQR)
			{
				maxI = (from + to) / 2;
				curRed = maxLim;
			}
			else
			{
				double maxD = -1;
				int nChecked = Math.Min(50, to - from);

				// The step is chosen so at most 50 samples fall between from and to - 1. Example:
				// from 1, to 201 gives a step of about 3.98.
				double step = (to - 0.9999 - from) / nChecked;
				for (double i = from; i < to; i += step)
				{
					int ii = (int)i;
					LatLon p = pointsArray[ii];
					double dSqr = MathUtil.EstimatedDistPointLineSqr(p, p0, p1);
					if (maxD < dSqr)
					{
						maxD = dSqr;
						maxI = ii;
					}

					// no need to check the last point since we already know the distance to that and it must be > maxD
					if (ii >= to - 1) break;
				}
				maxD = Math.Sqrt(maxD);
				curRed = maxLim;
				// Walks down from the allowed level to the first one whose threshold the largest
				// deviation exceeds. If even the lowest threshold is not exceeded, curRed ends at
				// -1.
				for (; curRed >= 0; curRed--)
				{
					if (maxD / 1 > levelDist[curRed]) break;
				}
			}

			// The point that deviates most takes this level, then each side is handled
			// recursively, the same way the Douglas-Peucker split works.
			reductionMarkers[maxI] = curRed;
			markSimplificationLevels(from, maxI);
			markSimplificationLevels(maxI + 1, to);
		}

		private void initSimplificationLevels()
		{
			int count = pointsArray.Length;
			reductionMarkers = new int[count];
			// Both endpoints get the top level so they are always kept. Interior points start at
			// -1, meaning no level assigned yet.
			reductionMarkers[0] = levelDist.Length - 1;
			reductionMarkers[count - 1] = levelDist.Length - 1;
			for (int i = 1; i < count - 1; i++)
				reductionMarkers[i] = -1;

			markSimplificationLevels(1, count - 1);

			int max = -1;
			for (int i = 1; i < count - 1; i++)
			{
				if (max < reductionMarkers[i])
					max = reductionMarkers[i];
			}
		}

		private static int getLevel(double psm)
		{
			int level = 0;
			// Returns the highest level whose next threshold psm still exceeds, with the result
			// kept within 0..NUM_LEVELS - 1.
			while (level < NUM_LEVELS - 1 && psm > levelDist[level + 1])
				level++;
			return level;
		}

		internal void buildReductionArray()
		{
			lock (this)
			{
				if (reductionMarkers != null) return;
				pointsArray = this.points_cache;
				initSimplificationLevels();
			}
		}

		private int getOutCode(LatLon p, Rectangle rect)
		{
			int ret = 0;
			if (p._y >= rect.y2) ret |= OUT_BOTTOM;
			else if (p._y < rect.y1) ret |= OUT_TOP;

			// When x1 is greater than x2, the rectangle wraps across the uint longitude range, so
			// a point counts as outside only when it lies in the gap between x2 and x1. It is then
			// sent to whichever edge is nearer.
			if (rect.x1 > rect.x2)
			{
				if (p._x >= rect.x2 && p._x <= rect.x1)
				{
					// Each bound is halved before adding so the sum cannot overflow uint.
					uint middle = rect.x1 / 2 + rect.x2 / 2;
					if (p._x < middle) ret |= OUT_RIGHT;
					else ret |= OUT_LEFT;
				}
			}
			else
			{
				if ((p._x <= rect.x1 || p._x >= rect.x2))
				{
					const uint max = 2147483520u;
					uint middle = rect.x1 / 2 + rect.x2 / 2;

					// The side is decided by which half-circle, measured from the rectangle's
					// middle, the point is in. The threshold is added or subtracted according to
					// the middle's value so the uint arithmetic stays in range.
					if (middle < max)
					{
						uint second = middle + max;
						if (p._x > middle && p._x < second)
							ret |= OUT_RIGHT;
						else
							ret |= OUT_LEFT;
					}
					else
					{
						uint second = middle - max;
						if (p._x >= second && p._x <= middle)
							ret |= OUT_LEFT;
						else
							ret |= OUT_RIGHT;
					}
				}
			}

			return ret;
		}

		private int[] reductionMarkers;
		private LatLon[] pointsArray;
		private LatLon[] _pointsCache;
		private uint[] _pointToPointTimeCache;
		private const double MAX_REDUCTION_DIST_SQR = 4e8;

		private const double simplificationFactor = 1.0;
		private const int NUM_LEVELS = 64;
		private const int OUT_LEFT = 1;
		private const int OUT_RIGHT = 2;
		private const int OUT_TOP = 4;
		private const int OUT_BOTTOM = 8;
		const int renderAlpha = 161;
		/// <summary>
		/// Each threshold is about 1.21 times the one before it. There are 64 entries, which
		/// matches NUM_LEVELS.
		/// </summary>
		private static double[] levelDist = new double[]{
			0.25,
			0.30,
			0.37,
			0.44,
			0.54,
			0.65,
			0.78,
			0.95,
			1.15,
			1.39,
			1.68,
			2.04,
			2.46,
			2.98,
			3.61,
			4.36,
			5.28,
			6.39,
			7.73,
			9.35,
			11.31,
			13.69,
			16.57,
			20.04,
			24.25,
			29.35,
			35.51,
			42.97,
			51.99,
			62.91,
			76.12,
			92.11,
			111.45,
			134.85,
			163.17,
			197.44,
			238.9,
			289.07,
			349.77,
			423.22,
			512.1,
			619.64,
			749.77,
			907.22,
			1097.73,
			1328.26,
			1607.19,
			1944.7,
			2353.09,
			2847.23,
			3445.15,
			4168.64,
			5044.05,
			6103.3,
			7384.99,
			8935.84,
			10812.37,
			13082.96,
			15830.39,
			19154.77,
			23177.27,
			28044.49,
			33933.84,
			41059.94
		};
		#endregion

		private IntersectionAppearance _startAppearance;
		private IntersectionAppearance _finalAppearance;
		private bool remote;
		// This variable is serializable in 3.7.0.100 because it was marked as serializable in error in a previous version of Zennetia.GeoBase. It has no purpose.
		[Serialize(StartAtVersion = "3.7.0.100")]
		private UnitSystem? units;
		private MessagesBundle _messagesBundle;
		[Serialize]
		public ArrayList directs = new ArrayList();
		internal ConstraintLinks[][] legToLegViolations;
		[Serialize]
		internal ConstraintLinks[] m_Violations;
		internal ConstraintLinks[] m_allViolations;

		/// <summary>
		/// Introduced in 4.26.0, represents any stop indices and discarded acccess paths from that stop. This structure is for diagnostic purposes only, hence its being inaccessible outside of the SDK.
		/// </summary>
		[Serialize(StartAtVersion = "4.26.0.0")]
		[OptionalMember]
		internal StopIdxAndDiscardedAccessPathIdxs[] _discardedAPs;

		private List<double> m_legDistances = new List<double>();
		private List<TimeSpan> m_legTimes = new List<TimeSpan>();

		/// <summary>
		/// You can thank 3.8.0.0 for the addition of LegDistances, LegTimes for MyRoutes
		/// </summary>
		[Serialize(StartAtVersion = "3.8.0.0")]
		private double[] LegDistances
		{
			get { return m_legDistances.ToArray(); }
			set
			{
				if (m_legDistances != null)
					m_legDistances.Clear();
				// The incoming array is copied into a new list, so later changes to the array have
				// no effect here.
				m_legDistances = new List<double>(value);
			}
		}

		[Serialize(StartAtVersion = "3.8.0.0")]
		private TimeSpan[] LegTimes
		{
			get { return m_legTimes.ToArray(); }
			set
			{
				if (m_legTimes != null)
					m_legTimes.Clear();
				m_legTimes = new List<TimeSpan>(value);
			}
		}

		internal void UpdateTimesAndDistances(int legIndex, TimeSpan time, double dist, DistanceUnit du)
		{
			if (m_legDistances == null)
				m_legDistances = new List<double>();
			if (m_legTimes == null)
				m_legTimes = new List<TimeSpan>();
			// Insert shifts later legs along, so legIndex must be between 0 and the current leg
			// count. The distance is kept in radians and converted only when it is read.
			m_legTimes.Insert(legIndex, time);
			double rad = MathUtil.ConvertUnits(dist, du, DistanceUnit.RADIANS); // Convert units to standard, radians;
			m_legDistances.Insert(legIndex, rad);
			totalTime += time;
			totalDistance += rad;
		}

		internal void ClearTimesAndDistances()
		{
			m_legTimes.Clear();
			m_legDistances.Clear();
			totalTime = TimeSpan.Zero;
			totalDistance = 0d;
		}

		[Obsolete("No longer supported. Included for backwards compatibility only.")]
		[Serialize(StartAtVersion = "3.8.0.3", StopAtVersion = "4.0.0.0")]
		[Unobfuscated]
		internal Hashtable EtaHints { get; set; }

		[Serialize]
		private double totalDistance;

		[Serialize]
		private TimeSpan totalTime;

		private DirectionLink _m_Start;
		internal DirectionLink m_Start
		{
			get { return _m_Start; }
			set
			{
				_m_Start = value;
				serializedDirectionLinks.Clear();
				if (value != null)
					serializedDirectionLinks.Add(new List<DirectionLink> { value });
				else
					serializedDirectionLinks.Add(new List<DirectionLink>());

				// This runs even when value is null, so setting m_Start to null throws here. That
				// happens after the link lists have already been reset.
				_routingNetwork = value.RoutingNetwork;
				_iRouting = value.SourceLink.Other.routing;
			}
		}

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		Network _routingNetwork;

		internal Network RoutingNetwork
		{
			get { return _routingNetwork; }
		}

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		IRouting _iRouting;

		List<List<DirectionLink>> serializedDirectionLinks;

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		[OptionalMember]
		internal DirectionLink[] SerializedDirectionLinks
		{
			get
			{
				List<DirectionLink> _allDirLinks = new List<DirectionLink>();
				foreach (List<DirectionLink> leg in serializedDirectionLinks)
					_allDirLinks.AddRange(leg);
				return _allDirLinks.ToArray();
			}
			set
			{
				DirectionLink pre = null;
				for (int i = 0; i < value.Length; i++)
				{
					if (pre != null)
					{
						// Rebuilds the Next and Prev chain that is not serialized. All loaded
						// links go into a single leg, and an empty array throws at value[0].
						pre.Next = value[i];
						value[i].Prev = pre;
					}
					pre = value[i];
				}
				m_Start = value[0];
				serializedDirectionLinks = new List<List<DirectionLink>> { new List<DirectionLink>(value) };
			}
		}

		internal void ClearLastLegDirLinks()
		{
			serializedDirectionLinks.RemoveAt(serializedDirectionLinks.Count - 1);
		}

		internal void AddLegForDirLinks()
		{
			// A new leg list is only opened when the last one already has links, so calling this
			// repeatedly does not pile up empty legs.
			if (serializedDirectionLinks.Count == 0 || serializedDirectionLinks[serializedDirectionLinks.Count - 1].Count != 0)
				serializedDirectionLinks.Add(new List<DirectionLink>());
		}

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		[OptionalMember]
		internal IntersectionDescription[] SerializedIntersectionDescription
		{
			get
			{
				List<IntersectionDescription> interdescs = new List<IntersectionDescription>();
				for (IntersectionDescription interdesc = GetFirstMovement().Dir.inter; interdesc != null; interdesc = interdesc.next)
					interdescs.Add(interdesc);
				return interdescs.ToArray();
			}
			set
			{
				IntersectionDescription pre = null;
				for (int i = 0; i < value.Length; i++)
				{
					if (pre != null)
					{
						pre.m_next = value[i];
						value[i].m_last = pre;
					}
					pre = value[i];
				}
				strongRefInterDescs = new List<Set<IntersectionDescription>>{new Set<IntersectionDescription>(value)};
			}
		}

		List<Set<IntersectionDescription>> strongRefInterDescs;

		internal IntersectionDescription CreateIntersectionDescriptionForDirections(IntersectionDescription last, IntersectionAppearance underlying)
		{
			IntersectionDescription intetdesc = new IntersectionDescription(last, underlying);

			if (strongRefInterDescs.Count == 0)
				strongRefInterDescs.Add(new Set<IntersectionDescription>());

			//this list is used to keep a strong reference to all the interdescs in the CURRENT DIRECTIONS OBJECT
			strongRefInterDescs[strongRefInterDescs.Count - 1].Add(intetdesc);

			return intetdesc;
		}

		internal void RemoveReferencesToIntersectionDescriptionsForLastKnownRun()
		{
			if (strongRefInterDescs.Count > 0)
				strongRefInterDescs.RemoveAt(strongRefInterDescs.Count - 1);
		}

		public Movement GetFirstMovement()
		{
			for (int i = 0; i < directs.Count; i++)
			{
				Movement move = directs[i] as Movement;
				if (move != null)
					return move;
			}
			return null;
		}

		internal bool IsComplete
		{
			get { return directs.Count > 0 && directs[directs.Count - 1] is ArrivalMovement; }
		}

		DirectionLink _m_current;
		internal DirectionLink m_Current
		{
			get { return _m_current; }
			set
			{
				_m_current = value;

				if (value != null)
				{
					// Keeps the last leg's link list in route order. The current link and its
					// successor are added unless they were already among the last two entries, so
					// each link is recorded once.
					List<DirectionLink> dirLinks = serializedDirectionLinks[serializedDirectionLinks.Count - 1];

					DirectionLink lastLink = dirLinks.Count > 0 ? dirLinks[dirLinks.Count - 1] : null;
					DirectionLink preLastLink = dirLinks.Count > 1 ? dirLinks[dirLinks.Count - 2] : null;

					if (!ReferenceEquals(lastLink, value) && !ReferenceEquals(preLastLink, value))
						dirLinks.Add(value);

					DirectionLink nextLink = value.Next;
					if (nextLink != null && !ReferenceEquals(lastLink, nextLink))
						dirLinks.Add(nextLink);
				}
			}
		}

		internal void AddWaypoint(RouteStop at, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interAppNext)
		{
			wp_count++;
			WayPointLink newWp = new WayPointLink(at, interApp, interAppNext, addr);
			if (m_Current != null)
			{
				m_Current.Next = newWp;
				newWp.Prev = m_Current;
				m_Current = newWp;
			}
			else
				m_Start = m_Current = newWp;
		}

		internal void AddLink(LatLon[] points, AddressEx addr, IntersectionAppearance interApp, IntersectionAppearance interApp1, Intersection.Link link)
		{
			wp_count++;
			if (m_Current == null)
			{
				m_Current = new DirectionLink(points, addr, interApp, interApp1, link);
				m_Start = m_Current;
			}
			else
				m_Current = m_Current.AddLink(points, addr, interApp, interApp1, link);
		}

		internal void AddLink(DirectionLink link)
		{
			if (m_Current == null)
				m_Start = m_Current = link;
			else
			{
				wp_count++;
				m_Current = m_Current.AddLink(link);
			}
		}

		List<DrivingEvent> _strongRefDrivingEvents = new List<DrivingEvent>();

		internal void ClearStrongRefEvents()
		{
			_strongRefDrivingEvents.Clear();
		}

		internal void AddEventStrongRef(DrivingEvent drivingEvent)
		{
			_strongRefDrivingEvents.Add(drivingEvent);
		}

		/// <summary>
		/// Generates a new directions with standard configuration.
		/// </summary>
		public Directions()
			: this(null)
		{
		}

		/// <summary>
		/// Generates a new Directions object calculating human readable errors, warnings
		/// and tags using a specific messages bundle.
		/// </summary>
		public Directions(MessagesBundle messagesBundle)
		{
			_messagesBundle = messagesBundle;

			m_legDistances = new List<double>();
			m_legTimes = new List<TimeSpan>();

			serializedDirectionLinks = new List<List<DirectionLink>>{new List<DirectionLink>()};
			strongRefInterDescs = new List<Set<IntersectionDescription>>();
		}

		/// <summary>
		/// A new directions used for GeoStream with standard configuration.
		/// </summary>
		public Directions(bool isRemote) : this(null)
		{
			Remote = isRemote;
		}

		/// <summary>
		/// When AsyncDirections are requested, this property is used to store whether the
		/// directions are optimal or whether a more perfect route is comming.
		/// </summary>
		internal bool Optimised { get; set; }

		internal DirectionsGenerator BeginGenerator(IRouting routing, TimeSpan startTimeOffset)
		{
			directs = new ArrayList();
			return Generator = new DirectionsGenerator(routing, m_Start, directs, this, startTimeOffset, DirectionsCompletionRequest.Full);
		}

		private int _nextStopIndex;
		private RouteStopFull[] _stops;

		internal bool CheckIsNextStop(Intersection stop)
		{
			// With no stop list, every stop counts as the next one. Otherwise only the stop at
			// _nextStopIndex matches, and a match moves the index forward.
			if (_stops == null) return true;
			if (stop.LocationWithOverlay == _stops[_nextStopIndex].theStop.Location)
			{
				_nextStopIndex++;
				return true;
			}
			return false;
		}

		internal bool Optimise(IRouting routing, TimeSpan startTimeOffset, RouteProgress rp, DirectionLink startLink, string progressString, IAsyncDirectionsHandler handler, int startLegIndex, RouteStopFull[] stops, DirectionsCompletionRequest dcr, CancellationToken cancelToken)
		{
			cancelToken = cancelToken ?? new CancellationToken();
			strongRefInterDescs.Add(new Set<IntersectionDescription>());

			_stops = stops;
			// The stop at startLegIndex has already been reached, so matching starts with the stop
			// after it.
			_nextStopIndex = startLegIndex + 1;

			AsyncDirectionsEventArgs args = null;
			if (handler != null)
			{
				args = new AsyncDirectionsEventArgs { Directions = this, UncommittedIndex = directs.Count };
				ClearPointsCache();
			}

			// The points are rebuilt before generation, so location indices on the links match the
			// current chain.
			ClearPointsCache();
			populatePointsCache();

			Generator = new DirectionsGenerator(routing, startLink ?? m_Start, directs, this, startTimeOffset, dcr);
			if (wp_count == 0)
				for (DirectionLink link = m_Start; link != null; link = link.Next)
					wp_count++;
			try
			{
				// denom sets how often progress is reported: every tenth of the links, or for
				// fewer than 10 links every 10 / wp_count steps. A wp_count of 0 is treated as 1,
				// and with 10 to 19 links denom is 1.
				int denom = wp_count / 10;
				if (wp_count < 10) denom = 10 / Math.Max(wp_count, 1);
				int j = 0;
				int lastCount = directs.Count;
				while (Generator.DescribeNext())
				{
					j++;
					if (rp != null && j % denom == 0)
						rp(routing.ProgressOffset + routing.SegmentWeight * (j / (double)wp_count), progressString);
					if (cancelToken.IsCancellationRequested)
						throw new RouteCanceledException();
					if (handler != null)
					{
						// The handler is only told when new directions were added since the last
						// notification. UncommittedIndex stays at the count from when generation
						// started.
						if (lastCount != directs.Count)
						{
							handler.OnDirectionsAppended(args);
							if (args.IsAborted)
								throw new DirectionsCalculationAbortedException();
							lastCount = directs.Count;
						}
					}
				}

				bool rv = Generator.HandleIllegalRoute();
				Optimised = true;
				return rv;
			}
			finally
			{
				// This runs even after cancellation or an abort, so the driving events held for
				// this run are always released.
				ClearStrongRefEvents();
			}
		}

		internal void Append(TimeSpan timeOnSite, Directions directions)
		{
			for (DirectionLink link = directions.m_Start; link != null; link = link.Next)
			{
				wp_count++;
				if (m_Current != null)
				{
					m_Current.Next = link;
					link.Prev = m_Current; // No need for general validity since it is completed afterwards
					m_Current = link;
				}
				else
					m_Start = m_Current = link;
			}
			if (m_Violations == null)
				m_Violations = directions.m_Violations;
			else if (directions.m_Violations != null)
			{
				List<ConstraintLinks> cl = new List<ConstraintLinks>(m_Violations);
				cl.AddRange(directions.m_Violations);
				m_Violations = cl.ToArray();
			}
			if (_discardedAPs == null)
				_discardedAPs = directions._discardedAPs;
			else if (directions._discardedAPs != null)
			{
				var allDiscardedAPs = new List<StopIdxAndDiscardedAccessPathIdxs>(_discardedAPs);
				allDiscardedAPs.AddRange(directions._discardedAPs);
				_discardedAPs = allDiscardedAPs.ToArray();
			}

			if (directions.directs != null && directions.directs.Count > 0)
			{
				// The appended route's first movement is a departure, so its time is set to the
				// time spent at the stop between the two routes.
				if (directs.Count > 0 && directions.directs[0] is Movement && ((Movement)directions.directs[0]).Dir is DepartureMovementEvent)
				{
					DepartureMovementEvent prevDex = (DepartureMovementEvent)((Movement)directions.directs[0]).Dir;
					prevDex.Time = timeOnSite.TotalSeconds;
				}
				foreach (Direction d in directions.directs)
				{
					// Each appended direction is moved over to this object through a weak
					// back-reference.
					d.Dir.weakDirsRef = new WeakReference(this);
					directs.Add(d);
				}
			}
			lock (this)
			{
				// The link chain has changed, so the flattened points have to be rebuilt. Times
				// and distances are added to the totals instead of being recomputed.
				points_cache = null;
			}
			totalDistance += directions.totalDistance;
			totalTime = totalTime.Add(directions.totalTime);
			// The combined route is optimised only when both parts are. The generator is dropped
			// because it was built for the previous chain.
			Optimised = Optimised && directions.Optimised;
			Generator = null;
		}

		#region IList<Direction> Members

		public bool IsReadOnly
		{
			get { return true; }
		}

		public object this[int index]
		{
			get { return directs[index]; }
			set { throw new NotSupportedException(); }
		}

		public void RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		#endregion

		internal void RemoveTimePenaltyViolations()
		{
			List<ConstraintLinks> notTimerV = new List<ConstraintLinks>();
			foreach (var v in m_Violations)
				if (v.TimePenalty == TimeSpan.Zero) notTimerV.Add(v);

			m_Violations = notTimerV.ToArray();
		}

		public void Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		public int AddTag(int tagPointIndex, object tagObject)
		{
			// An index equal to Length is accepted by this check, but reading points_cache[i] past
			// the end would still throw.
			if (tagPointIndex < 0 || tagPointIndex > points_cache.Length)
				throw new ArgumentOutOfRangeException("tagPointIndex for Directions.Add method");

			int moveIndex = FindMovementAheadOfPoint(tagPointIndex);
			DistanceMeter dm = new DistanceMeter();
			// The tag's distance runs from the tag point up to the point where the movement's
			// intersection is located.
			int moveEndIndex = ((Movement)directs[moveIndex]).Dir.inter.LocationIndex;
			for (int i = tagPointIndex; i <= moveEndIndex; i++)
				dm.Add(points_cache[i]);

			MovementTag mt = new MovementTag(tagObject, dm.Distance(DistanceUnit.RADIANS));
			((Movement)directs[moveIndex]).AddTag(mt);

			return moveIndex;
		}

		private int FindMovementAheadOfPoint(int pointIndex)
		{
			int moveIndex = -1;
			// Finds the first movement whose intersection index is at or after the point, which is
			// the manoeuvre that comes next.
			for (int i = 0; i < directs.Count && moveIndex < 0; i++)
				if (directs[i] is Movement && ((Movement)directs[i]).Dir.inter.LocationIndex >= pointIndex)
					moveIndex = i;
			if (moveIndex < 0)
				throw new ArgumentOutOfRangeException("No Movement found after tag point");
			return moveIndex;
		}

		public void Remove(object value)
		{
			throw new NotSupportedException();
		}

		public bool Contains(object value)
		{
			return directs.Contains(value);
		}

		public void Clear()
		{
			if (_iRouting != null) _iRouting = null;
			throw new NotSupportedException();
		}

		public int IndexOf(object value)
		{
			return directs.IndexOf(value);
		}

		public int Add(object value)
		{
			throw new NotSupportedException();
		}

		public bool IsFixedSize
		{
			get { return true; }
		}

		public int IndexOf(Direction value)
		{
			return directs.IndexOf(value);
		} Direction IList<Direction>.this[int index]
		{
			get { return (Direction)directs[index]; }
			set { throw new NotSupportedException(); }
		}

		public void Insert(int index, Direction value)
		{
			throw new NotSupportedException();
		}

		public void Add(Direction item)
		{
			throw new NotSupportedException();
		}

		public bool Contains(Direction value)
		{
			return directs.Contains(value);
		}

		public void CopyTo(Direction[] array, int arrayIndex)
		{
			directs.CopyTo(array, arrayIndex);
		}

		public bool Remove(Direction value)
		{
			throw new NotSupportedException();
		}

		System.Collections.Generic.IEnumerator<Direction> IEnumerable<Direction>.GetEnumerator()
		{
			return ArrayUtils.Cast<Direction>(directs).GetEnumerator();
		}

		public bool IsSynchronized
		{
			get { return directs.IsSynchronized; }
		} public int Count
		{
			get { return directs.Count; }
		}

		public void CopyTo(Array array, int index)
		{
			directs.CopyTo(array, index);
		}

		public object SyncRoot
		{
			get { return directs.SyncRoot; }
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return directs.GetEnumerator();
		}

		public void Serialize(System.IO.Stream outputStream)
		{
			ObjectSerializer.Serialize(outputStream, this);
		}

		public static Directions Deserialize(System.IO.Stream inputStream)
		{
			return ObjectSerializer.Deserialize<Directions>(inputStream);
		}

		internal void ClearPointsCache()
		{
			points_cache = null;
			point_to_point_time_cache = null;
		}

		internal IntersectionAppearance StartAppearance
		{
			get { return _startAppearance; }
			set { _startAppearance = value; }
		}

		internal IntersectionAppearance FinalAppearance 
		{
			get { return _finalAppearance; }
			set { _finalAppearance = value; }
		}

		public bool Remote
		{
			get { return remote; }
			internal set { remote = value; }
		}

		public UnitSystem? Units
		{
			internal get { return units; }
			set
			{
				if (Remote)
					throw new NotSupportedException("When in GeoStream mode cannot set Units once route has been generated.");
				units = value;
			}
		}

		public UnitSystem UnitsEffectiveValue
		{
			get { return Units ?? Settings.Units; }
		}

		public MessagesBundle MessagesBundle
		{
			internal get { return _messagesBundle; }
			set { _messagesBundle = value; }
		}

		internal MessagesBundle MessagesBundleEffectiveValue
		{
			get { return MessagesBundle ?? Settings.MessagesBundle; }
		}

		internal void SetCulture(string culture)
		{
			var ci = CultureInfo.GetCultureInfo(culture);
			MessagesBundle = new DirectoryMessagesBundle(Settings.GetLangsPath(), "lang.xml", ci, false);
		}

		public ConstraintLinks[] Violations
		{
			get { return m_Violations; }
		}

		/// <summary>
		/// Introduced in 4.26.0, contains optional information about the access paths discarded for any given stop in the directions. Exposed here for in-field diagnostics only.
		/// </summary>
		public StopIdxAndDiscardedAccessPathIdxs[] DiscardedAccessPaths
		{
			get { return _discardedAPs; }
		}

		/// <summary>
		/// Derscribes a stop and the indeces of discarded APs that would represent a path with error to visit that stop. Introduced in 4.26.0
		/// </summary>
		[JSONSerializable]
		public class StopIdxAndDiscardedAccessPathIdxs
		{
			[Serialize]
			public int StopIdx;
			[Serialize]
			public AccessPathFailure[] DiscardedApproachIdxAndReasons;
			[Serialize]
			public AccessPathFailure[] DiscardedDepartureIdxAndReasons;
		}

		/// <summary>
		/// Returns the index of the path in the AP list of the stop as well as the reason. Introduced in 4.26.0
		/// </summary>
		[JSONSerializable]
		public struct AccessPathFailure
		{
			[Serialize]
			public int PathIdx;
			[Serialize]
			public global::Zennetia.GeoBase.Internal.GBError Reason;
			[Serialize]
			public string Message;
		}

		public void ZoomTo(IMap aMap)
		{
			ZoomTo(aMap, 30);
		}

		public void ZoomTo(IMap aMap, int buffer)
		{
			BoundingBox bb = new BoundingBox();
			lock (this)
			{
				var length = points_cache.Length;
				for (int i = 0; i < length; i++)
					bb.Add(points_cache[i]);
			}
			aMap.Heading = 0;
			aMap.ZoomToBoundingBox(bb, buffer);
		}

		public double GetTotalDistance(DistanceUnit du)
		{
			// The distance is measured again from the points whenever directions exist or the
			// stored total is zero. Otherwise the serialized total is used as it is.
			if (directs.Count != 0 || totalDistance == 0)
			{
				DistanceMeter dm = new DistanceMeter();
				lock (this)
				{
					var length = points_cache.Length;
					for (int i = 0; i < length; i++)
						dm.Add(points_cache[i]);
				}
				totalDistance = dm.Distance(DistanceUnit.RADIANS);
			}
			return MathUtil.DistToUnits(totalDistance, du);
		}

		public TimeSpan GetTotalTime()
		{
			if (directs.Count == 0)
				return totalTime;

			TimeSpan res = new TimeSpan(0);
			int localDistTimeCounter = 0;
			// Only arrivals count, and each one consumes one entry of the stored leg times in
			// order.
			foreach (Direction dir in this)
				if (dir.IsArrival)
				{
					// what is in DirectionLink.Time gets lost when serializing because the directions object is created directly ontop of the DirectionLinks and then the time in the DirectionLinks is given a BS value.
					if (dir.Dir != null && dir.Dir.LastLink != null)
						res += TimeSpan.FromMilliseconds(dir.Dir.LastLink.Time * 10);
					else
						res += m_legTimes[localDistTimeCounter];
					localDistTimeCounter++;
				}
			return res;
		}

		public double[] GetStopToStopDistances(DistanceUnit units)
		{
			List<double> leg = new List<double>();
			if (directs.Count == 0)
			{
				for (int i = 0; i < m_legDistances.Count; i++)
					leg.Add(MathUtil.DistToUnits(m_legDistances[i], units));
			}
			else
			{
				int startI = 0;
				int localDistTimeCounter = 0;

				bool calculateMessedUpDistances = false; // because of the number of variables, due to sim transit and other skulder bias calcs messing with our calc of distances we might want to force calculate 
				populatePointsCache();
				foreach (Direction dir in this)
				{
					if (dir.IsArrival)
					{
						// A leg is measured from the points between its start and its arrival
						// point. The shared boundary point counts for both legs.
						if (!calculateMessedUpDistances && dir.Dir != null && dir.Dir.LastLink != null && dir.Dir.LastLink.m_To != null && dir.Dir.LastLink.m_To.LocationIndex > startI)
						{
							int pointIndex = dir.Dir.LastLink.m_To.LocationIndex;
							LatLon[] points = new LatLon[pointIndex - startI + 1];
							Array.Copy(points_cache, startI, points, 0, pointIndex - startI + 1);
							DistanceMeter disMtr = new DistanceMeter();
							disMtr.AddPoints(points);
							leg.Add(disMtr.Distance(units));
							startI = pointIndex;
						}
						else
						{
							leg.Add(MathUtil.DistToUnits(m_legDistances[localDistTimeCounter], units));
							// Once one leg had to use its stored distance, every later leg does
							// too, because startI can no longer be trusted.
							calculateMessedUpDistances = true;
						}
						localDistTimeCounter++;
					}
				}
			}

			return leg.ToArray();
		}

		public TimeSpan[] GetStopToStopTimes()
		{
			List<TimeSpan> leg = new List<TimeSpan>();
			if (directs.Count == 0)
				leg = m_legTimes;
			else
			{
				int localDistTimeCounter = 0;
				foreach (Direction dir in this)
				{
					if (dir.IsArrival)
					{
						if (dir.Dir != null && dir.Dir.LastLink != null)
							leg.Add(TimeSpan.FromMilliseconds(dir.Dir.LastLink.Time * 10));
						else
							leg.Add(m_legTimes[localDistTimeCounter]);
						localDistTimeCounter++;
					}
				}
			}

			return leg.ToArray();
		}

		public DirectionLink[] GetDirectionLinks()
		{
			List<DirectionLink> directionLinks = new List<DirectionLink>();

			DirectionLink link = m_Start;
			while (link != null)
			{
				// Links with id 0 lose their SourceLink. Waypoint links are left out of the result
				// but are still walked past.
				if (link.LinkId == 0)
					link.SourceLink = null;

				if (!(link is WayPointLink))
					directionLinks.Add(link);

				link = link.Next;
			}
			return directionLinks.ToArray();
		}
	}
}
