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
		/// <summary>
		/// The kind of guidance the direction calls for: its type (turn, bear, sharp turn, exit,
		/// roundabout...), the side it goes to and whether it comes at the end of the street.
		/// </summary>
		void Classify()
		{
			if (_classified)
				return;
			_classified = true;
			_directionType = DirectionType.None;
			_turnDirection = TurnDirection.None;
			_directionQualifier = DirectionQualifier.None;
			var movement = Dir as Movement;
			if (movement == null)
				return;
			if (movement.IsDeparture)
			{
				_directionType = DirectionType.Departure;
				return;
			}
			var arrival = movement as ArrivalMovement;
			if (arrival != null)
			{
				_directionType = DirectionType.Destination;
				_turnDirection = arrival.Direction;
				return;
			}
			var turn = movement as TurnMovement;
			if (turn != null)
			{
				_turnDirection = turn.Direction;
				var degrees = Math.Abs(turn.MovementDegrees);
				if (turn.IsUTurn)
					_directionType = DirectionType.UTurn;
				else
					_directionType = degrees < BearDegrees ? DirectionType.Bear : degrees > SharpDegrees ? DirectionType.Sharp : DirectionType.Turn;
				if (turn.EndOfStreet && turn.IntersectionType == IntersectionType.int_T)
					_directionQualifier = DirectionQualifier.EndOfStreet;
				return;
			}
			var roundabout = movement as RoundAboutMovement;
			if (roundabout != null)
			{
				_directionType = DirectionType.RbExit;
				var side = roundabout.TurnDirection;
				_turnDirection = (side & RoundAboutTurnDirection.Left) != 0 && (side & RoundAboutTurnDirection.Right) == 0 ? TurnDirection.Left
					: (side & RoundAboutTurnDirection.Right) != 0 && (side & RoundAboutTurnDirection.Left) == 0 ? TurnDirection.Right
					: TurnDirection.None;
				return;
			}
			var split = movement as SplitMovement;
			if (split != null)
			{
				_directionType = DirectionType.GetInLane;
				_turnDirection = split.Direction;
				return;
			}
			if (movement is FerryMovement)
			{
				_directionType = movement.XmlDirectionId == "gb_leave_ferry" ? DirectionType.DisembarkFerry : DirectionType.TakeFerry;
				return;
			}
			if (movement is FSRampMovement)
				_directionType = DirectionType.FwExit;
			else if (movement is SFRampMovement)
				_directionType = DirectionType.FwEnter;
			else if (movement is FFRampMovement)
				_directionType = DirectionType.FwChange;
			else
				return;
			// A ramp leaves to the side its movement turns to.
			_turnDirection = movement.MovementDegrees < -BearDegrees ? TurnDirection.Left
				: movement.MovementDegrees > BearDegrees ? TurnDirection.Right : TurnDirection.None;
		}

		/// <summary>Below this many degrees a movement bears; above SharpDegrees it is sharp.</summary>
		const double BearDegrees = 45;
		const double SharpDegrees = 135;
	}
}
