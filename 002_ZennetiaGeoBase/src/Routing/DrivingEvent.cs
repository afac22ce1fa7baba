/*
 * Holds one driving maneuver on a route: its location, heading, distance, time, notes and the run
 * of DirectionLink objects from FirstLink to LastLink. Neighbouring events and the owning
 * Directions are held through weak references, so their getters return null once the target has
 * been collected. Several serialized properties compute their value from live links or
 * intersections when those exist, and otherwise return a field filled through their setter.
 * Geometry flows from the links into renderPoints via ExtractPoints, then into a flattened,
 * deduplicated points_cache that Points reads, while ZoomTo works from renderPoints.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Util;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Collections;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The DrivingEvent class contains the driving event as well as the path to the event.
	/// </summary>
	[Unobfuscated, JSONSerializable, Preserve(AllMembers = true)]
	public abstract class DrivingEvent
	{
		/// <summary>
		/// Caps the section-link walks: at most five links from FirstLink backwards and at most
		/// five from LastLink forwards.
		/// </summary>
		public const int NumTrailingLinks = 5;

		private WeakReference _weakPrevRef;

		public virtual DrivingEvent prev
		{
			get
			{
				// Null both when prev was never assigned and when the referenced event has been
				// collected.
				return _weakPrevRef == null || !_weakPrevRef.IsAlive ? null : (DrivingEvent)_weakPrevRef.Target;
			}

			set
			{
				_weakPrevRef = new WeakReference(value);
			}
		}

		private WeakReference _weak_nextRef;

		public virtual DrivingEvent next
		{
			get
			{
				return _next;
			}

			set
			{
				// Also sets value.prev, so the two events point at each other; both references are
				// weak, so the chain alone does not keep events alive.
				_next = value;
				value.prev = this;
			}
		}

		private DrivingEvent _next
		{
			get
			{
				return _weak_nextRef == null || !_weak_nextRef.IsAlive ? null : (DrivingEvent)_weak_nextRef.Target;
			}

			set
			{
				_weak_nextRef = new WeakReference(value);
			}
		}

		[Serialize] public double distance;

		[Serialize] public double heading;

		[Serialize] public LatLon location;

		[Serialize] protected ArrayList notes;

		internal WeakReference weakDirsRef;

		[Serialize(StartAtVersion = "4.78.0.0")]
		public double RampExitTurnAngle
		{
			get
			{
				// Follows the intersection chain from inter through next and returns the turn
				// angle of the first ramp-exit intersection; the stored angle is used only when
				// there is no such intersection.
				if (inter != null)
				{
					for (var i = inter; i != null; i = i.next)
					{
						if (i.Type == IntersectionType.int_RampExit)
						{
							return i.TurnAngle;
						}
					}
				}

				return _rampExitTurnAngle;
			}

			set
			{
				_rampExitTurnAngle = value;
			}
		}

		[Serialize(StartAtVersion = "4.78.0.0")]
		public StreetNameDetails FirstLinkStreetNameDetails
		{
			get
			{
				// The live link's details win; the stored value is returned only when FirstLink is
				// null.
				if (FirstLink != null)
				{
					return FirstLink.DetailedStreetName;
				}

				return _firstLinkStreetNameDetails;
			}

			set
			{
				_firstLinkStreetNameDetails = value;
			}
		}

		[Serialize(StartAtVersion = "4.78.0.0")]
		public StreetNameDetails LastLinkStreetNameDetails
		{
			get
			{
				if (LastLink != null)
				{
					return LastLink.DetailedStreetName;
				}

				return _lastLinkStreetNameDetails;
			}

			set
			{
				_lastLinkStreetNameDetails = value;
			}
		}

		[Serialize(StartAtVersion = "4.78.0.0")]
		public string NavMovementStreetName
		{
			get
			{
				// With no assigned name, it is computed on each read from the last link's details.
				// Example: highway "I-5" and primary name "Main St" give "I-5 / Main St", or just
				// "I-5" if the two match ignoring case; if the first and last link names differ,
				// the first name is non-empty and the link before LastLink is named "ramp", the
				// result is "ramp to I-5 / Main St". Without a highway name it is the empty
				// string.
				if (_navMovementStreetName == null)
				{
					string street = string.Empty;

					if (LastLinkStreetNameDetails.HighwayNames.Length > 0 && !string.IsNullOrEmpty(LastLinkStreetNameDetails.HighwayNames[0]))
					{
						var highway = LastLinkStreetNameDetails.HighwayNames[0];
						var secondaryName = LastLinkStreetNameDetails.PrimaryName;

						Function<string, string, string> makeRoadName = (hwyName, primaryName)
							=> string.Equals(hwyName, primaryName, StringComparison.OrdinalIgnoreCase)
								? hwyName
								: hwyName + " / " + primaryName;

						if (string.Equals(FirstLink.Name, LastLink.Name, StringComparison.OrdinalIgnoreCase) ||
							string.IsNullOrEmpty(FirstLink.Name))
						{
							street = makeRoadName(highway, secondaryName);
							
						}
						else if (string.Equals(LastLink.Prev.Name, "ramp", StringComparison.OrdinalIgnoreCase))
						{
							street = LastLink.Prev.Name + " to " + makeRoadName(highway, secondaryName);
						}
						else
						{
							street = makeRoadName(highway, secondaryName);
						}
					}

					return street;
				}

				return _navMovementStreetName;
			}

			set
			{
				_navMovementStreetName = value;
			}
		}

		[Serialize(StartAtVersion = "4.79.0.0")]
		public RouteSectionLink[] DrivingEventRouteSectionLinks
		{
			get
			{
				// Example with route links A B C F D E L G, where F is FirstLink and L is
				// LastLink: the first walk adds F C B A, reversal gives A B C F, the middle walk
				// adds D E, and the last walk adds L G, yielding A B C F D E L G.
				if (_drivingEventRouteSectionLinks == null && FirstLink != null)
				{
					var link = FirstLink;

					var result = new List<RouteSectionLink>();
					while (link != null && result.Count < NumTrailingLinks)
					{
						result.Add(new RouteSectionLink(link.LinkId, link.m_From.LocationIndex));

						link = link.Prev;
					}

					// The backward walk collected links in reverse, so this restores route order
					// before the middle links are appended.
					result.Reverse();

					// The links up to FirstLink are already collected, so the middle walk starts
					// just after FirstLink.
					link = FirstLink == LastLink ? null : FirstLink.Next;

					while (link != null && link != LastLink)
					{
						result.Add(new RouteSectionLink(link.LinkId, link.m_From.LocationIndex));

						link = link.Next;
					}

					// The trailing walk starts at LastLink itself, so it adds LastLink plus up to
					// four following links.
					var count = 0;
					link = LastLink;
					while (link != null && count < NumTrailingLinks)
					{
						result.Add(new RouteSectionLink(link.LinkId, link.m_From.LocationIndex));
						link = link.Next;
						count++;
					}

					return result.ToArray();
				}
				return _drivingEventRouteSectionLinks;
			}

			set
			{
				_drivingEventRouteSectionLinks = value;
			}
		}

		[Serialize]
		internal Directions directions
		{
			get
			{
				// Null when never assigned or when the Directions object has been collected.
				if (weakDirsRef == null || !weakDirsRef.IsAlive)
				{
					return null;
				}

				return weakDirsRef.Target as Directions;
			}

			set
			{
				weakDirsRef = new WeakReference(value);
			}
		}

		internal UnitSystem Units
		{
			get
			{
				// Refreshes the cached units from a live Directions; otherwise the last value seen
				// is kept, first set in the constructor.
				var dirs = directions;
				if (dirs != null)
				{
					_units = dirs.UnitsEffectiveValue;
				}
				return _units;
			}
		}

		internal MessagesBundle MessagesBundle
		{
			get
			{
				var dirs = directions;
				if (dirs != null)
				{
					_messagesBundle = dirs.MessagesBundleEffectiveValue;
				}
				return _messagesBundle;
			}
		}


		[Serialize]
		public double Time;

		[Serialize, OptionalMember]
		internal double Duration;

		[Serialize]
		private string _t_street;

		[Serialize]
		public string last_street;

		protected string _englishDirections;

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		internal IntersectionDescription inter;

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		public DirectionLink FirstLink;

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		public DirectionLink LastLink;

		[Serialize] private LatLon[] points_cache;

		protected LatLon[][] _renderPoints;

		[Serialize(StartAtVersion = "4.78.0.0")]
		public int directionPointIndex = -1;

		private double _rampExitTurnAngle;
		private StreetNameDetails _firstLinkStreetNameDetails;
		private StreetNameDetails _lastLinkStreetNameDetails;
		private string _navMovementStreetName;

		private RouteSectionLink[] _drivingEventRouteSectionLinks;

		[Serialize]
		internal Direction m_Direction;

		private UnitSystem _units;
		private MessagesBundle _messagesBundle;

		internal void AddNote(DrivingNoteEvent note)
		{
			if (notes == null)
			{
				notes = new ArrayList();
			}

			// The note takes this event's distance, and a name-change note also moves last_street
			// to the new street name.
			note.CreateNote();

			notes.Add(note);
			note.distance = distance;
			if ((note is NameChangeNoteEvent))
			{
				this.last_street = note.TargetStreet;
			}
		}

		[Serialize(SerializeAs = "_englishDirections")]
		protected string TextDirections
		{
			get
			{
				return GetTextDirections();
			}
			set
			{
				_englishDirections = value;
			}
		}

		public string GetTextDirections()
		{
			// Without a bundle, stored English text is preferred, such as text restored through
			// TextDirections; otherwise m_Direction formats the text.
			if (this.MessagesBundle == null)
			{
				return _englishDirections ?? m_Direction.GetTextDirections();
			}
			return m_Direction.GetTextDirections();
		}

		public ArrayList GetNotes()
		{
			// Created on demand so callers always get a list and anything they add stays attached
			// to this event.
			if (notes == null)
			{
				notes = new ArrayList();
			}

			return notes;
		}

		public string GetDistanceString()
		{
			return GetDistanceString(this.distance);
		}

		public string GetDistanceString(double dist)
		{
			return string.Empty;
		}

		public string TargetStreet
		{
			get
			{
				return _t_street;
			}

			set
			{
				// Assigning the target street also resets last_street; a later name-change note
				// passed to AddNote can overwrite it again.
				_t_street = value;
				last_street = value;
			}
		}

		internal DrivingEvent(IntersectionDescription intr, Directions directions)
		{
			// intr.loc is read before any null check, so intr must not be null.
			// directionPointIndex stays -1 unless the intersection has an appearance.
			inter = intr;
			location = intr.loc;
			if(inter != null && inter.IntersectionAppearance != null)
				directionPointIndex = inter.LocationIndex;
			weakDirsRef = new WeakReference(directions);
			if (directions != null)
			{
				_units = directions.UnitsEffectiveValue;
				_messagesBundle = directions.MessagesBundleEffectiveValue;
				// The event is registered with its Directions, which this object itself holds only
				// weakly.
				directions.AddEventStrongRef(this);
			}
			else
			{
				// With no Directions, units and messages come from the global Settings.
				_units = Settings.Units;
				_messagesBundle = Settings.MessagesBundle;
			}
			this.FirstLink = intr.inbound;
			this.LastLink = intr.outbound;
		}

		public IntersectionDescription IntersectionDescription
		{
			get { return inter; }
		}
		/// <summary>
		/// The points of this event. This includes all the points between the beginining of <see cref="FirstLink"/> to <see cref="LastLink"/>.
		/// </summary>
		public virtual LatLon[] Points
		{
			get
			{
				// A clone is returned so callers cannot change the cached array.
				PopulatePointsCache();
				return (LatLon[]) points_cache.Clone();
			}
		}

		private void PopulatePointsCache()
		{
			if (points_cache == null)
			{
				ExtractPoints();

				int totalPoints = 0;
				// An override of ExtractPoints may leave no render points; the event's location is
				// then the only point.
				if (renderPoints == null)
				{
					points_cache = new LatLon[] {location};
					return;
				}
				for (int i = 0; i < renderPoints.Length; ++i)
				{
					totalPoints += renderPoints[i].Length;
				}

				var pointsArray = points_cache = new LatLon[totalPoints];
				totalPoints = 0;
				for (int i = 0; i < renderPoints.Length; ++i)
				{
					for (int j = 0; j < renderPoints[i].Length; ++j)
					{
						bool addPoint = true;
						var pnt = renderPoints[i][j];
						// A point equal in both coordinates to the last kept one is dropped, so a
						// shared endpoint between consecutive links appears once. Example: links
						// [P1,P2] and [P2,P3] give P1,P2,P3 instead of four points.
						if (totalPoints > 0 &&
							pnt._x == pointsArray[totalPoints-1]._x &&
							pnt._y == pointsArray[totalPoints-1]._y)
						{
							addPoint = false;
						}

						if(addPoint)
							pointsArray[totalPoints++] = pnt;
					}
				}
				// The array was sized for every point, so it is trimmed when duplicates were
				// dropped.
				if (totalPoints != pointsArray.Length)
				{
					points_cache = new LatLon[totalPoints];
					Array.Copy(pointsArray, 0, points_cache, 0, totalPoints);
				}
			}
		}

		public virtual void ZoomTo(IMap aMap, bool force)
		{
			ExtractPoints();

			// Below zoom 20, or when forced, the map fits a box spanning the first point of the
			// first link and the last point of the last link; otherwise the map is only recentred
			// when the starting point is off screen.
			if (aMap.Zoom < 20 | force)
			{
				if (renderPoints != null && renderPoints.Length > 0)
				{
					var b_box = new BoundingBox(new[]
					                            {
						                            renderPoints[0][0],
						                            renderPoints[renderPoints.Length - 1][
							                            renderPoints[renderPoints.Length - 1].Length - 1]
					                            });
					// The box grows by its own x extent, leaving margin around the two corner
					// points.
					b_box.Inflate(b_box.P2.x - b_box.P1.x);
					aMap.ZoomToBoundingBox(b_box, 10);
				}
			}
			else if (renderPoints.Length > 0 && !aMap.Contains(renderPoints[0][0]))
			{
				aMap.Center = renderPoints[0][0];
			}
		}

		[Serialize]
		protected LatLon[][] renderPoints
		{
			get
			{
				ExtractPoints();
				return _renderPoints;
			}

			set
			{
				_renderPoints = value;
			}
		}


		protected virtual void ExtractPoints()
		{
			// The result is cached; once set, including through deserialization, the links are not
			// read again.
			if (_renderPoints != null)
				return;
			var pointsList = new ArrayList();
			// Covers FirstLink through LastLink inclusive, or to the end of the chain when
			// LastLink is null; each link's points are copied so the arrays here are separate from
			// the link arrays.
			for (DirectionLink dl = FirstLink; dl != null && (LastLink == null || dl != LastLink.Next); dl = dl.Next)
			{
				var lpoints = new LatLon[dl.points.Length];
				dl.points.CopyTo(lpoints, 0);
				pointsList.Add(lpoints);
			}
			renderPoints = new LatLon[pointsList.Count][];
			pointsList.CopyTo(renderPoints);
		}

		protected DrivingEvent()
		{
		}

		internal DistanceValue Distance
		{
			get
			{
				// Pairs the raw distance with the units currently in effect.
				return new DistanceValue(distance, Units);
			}
		}
	}
}
