using System;
using Zennetia.GeoBase.Internationalization;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Navigation
{
	/// <summary>
	/// An upcoming direction as guidance sees it: the direction, what kind of manoeuvre it is and
	/// how far and how long it is away.
	/// </summary>
	public class NavigationEvent
	{
		readonly MessagesBundle _bundle;
		bool _classified;
		DirectionType _directionType;
		TurnDirection _turnDirection;
		DirectionQualifier _directionQualifier;

		/// <summary>The event of a direction of a route; its distance and time are the direction's own.</summary>
		public NavigationEvent(Direction dir, MessagesBundle bundle)
		{
			Dir = dir;
			_bundle = bundle;
			if (dir != null)
			{
				Distance = dir.Dir.distance;
				Time = dir.Time;
				DirectionPointIndex = dir.Dir.directionPointIndex;
			}
		}

		/// <summary>A turn with no direction behind it (a bend in the route's points).</summary>
		public NavigationEvent(TurnDirection turnDirection, DirectionType directionType, int directionPointIndex, MessagesBundle bundle)
		{
			_bundle = bundle;
			_turnDirection = turnDirection;
			_directionType = directionType;
			_directionQualifier = DirectionQualifier.None;
			_classified = true;
			DirectionPointIndex = directionPointIndex;
		}

		public Direction Dir { get; private set; }

		/// <summary>The distance to the event, in radians.</summary>
		public double Distance { get; set; }

		/// <summary>The travel time to the event.</summary>
		public TimeSpan Time { get; set; }

		/// <summary>The index of the event's point in the route's points.</summary>
		public int DirectionPointIndex { get; set; }

		public GpsQuality GpsQuality { get; set; }

		/// <summary>Set once the event's note has been announced.</summary>
		public bool IsNoteAnnounced { get; set; }

		/// <summary>How the app wants street names shown; null for the default.</summary>
		public Func<DisplayNameMode> DisplayNameFunc { get; set; }

		public double GetDistance(DistanceUnit units)
		{
			return MathUtil.DistToUnits(Distance, units);
		}

		public DirectionType DirectionType
		{
			get { Classify(); return _directionType; }
		}

		public TurnDirection TurnDirection
		{
			get { Classify(); return _turnDirection; }
		}

		public DirectionQualifier DirectionQualifier
		{
			get { Classify(); return _directionQualifier; }
		}

		/// <summary>The number of the turn (the second left...); 0 when it is not counted.</summary>
		public int Number
		{
			get
			{
				var movement = Dir as Movement;
				return movement == null ? 0 : movement.TurnNumber;
			}
		}

		public Country Country
		{
			get
			{
				var movement = Dir as Movement;
				return movement == null ? Country.Unknown : movement.Country;
			}
		}

		public string TargetStreet
		{
			get { return Dir == null ? null : Dir.Dir.TargetStreet; }
		}

		public string PrimaryTargetStreet
		{
			get
			{
				var movement = Dir as Movement;
				return movement == null ? TargetStreet : movement.FullPrimaryTargetStreet;
			}
		}

		/// <summary>Works out the kind of manoeuvre, its side and its qualifier from the direction.</summary>
		void Classify()
		{
			if (_classified)
				return;
			throw new NotImplementedException("issue 8");
		}
	}
}
