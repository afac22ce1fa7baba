using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Turns the direction links of a route, one intersection at a time, into the driving events
	/// and directions of a Directions object.
	/// </summary>
	internal class DirectionsGenerator
	{
		/// <summary>A link leaving an intersection and the heading it leaves at.</summary>
		internal class IntersectionLink
		{
			public StreetLink StreetLink;
			public double Heading;
		}

		readonly IRouting _routing;
		readonly DirectionLink _start;
		readonly ArrayList _directs;
		readonly Directions _directions;
		readonly TimeSpan _startTimeOffset;
		readonly DirectionsCompletionRequest _completion;
		readonly DirectionStateInfo _info;

		DirectionState _state;
		DrivingEvent _drivingEvent;
		DrivingEvent _lastSeen;
		IntersectionDescription _lastDesc;
		IntersectionDescription _lastMovementDesc;
		MovementEvent _lastMovement;
		bool _done;

		internal DirectionsGenerator(IRouting routing, DirectionLink start, ArrayList directs, Directions directions,
			TimeSpan startTimeOffset, DirectionsCompletionRequest completion)
		{
			_routing = routing;
			_start = start;
			_directs = directs;
			_directions = directions;
			_startTimeOffset = startTimeOffset;
			_completion = completion;
			_info = new DirectionStateInfo(routing.Strategy);
			// The state machine starts here; each DescribeNext replaces _state with whatever
			// Consume returns.
			_state = new StartState(_info);
		}

		/// <summary>Where the route starts and ends, when the generator is given them.</summary>
		internal IntersectionAppearance StartAppearance { get; set; }

		internal IntersectionAppearance FinalAppearance { get; set; }

		/// <summary>The first intersection described.</summary>
		internal IntersectionDescription FirstDesc { get; private set; }

		/// <summary>Describes the next intersection; false when the route is done.</summary>
		internal bool DescribeNext()
		{
			// Without a start link there is nothing to describe.
			if (_done || _start == null)
				return false;

			DirectionLink inbound, outbound;
			IntersectionAppearance appearance;
			if (_lastDesc == null)
			{
				// The first description is at the start link's origin; its inbound is the link
				// before, which may be null.
				inbound = _start.Prev;
				outbound = _start;
				appearance = _start.m_From;
			}
			else
			{
				// Later descriptions follow on from the previous description's outbound link.
				inbound = _lastDesc.outbound;
				outbound = inbound == null ? null : inbound.Next;
				appearance = inbound == null ? null : inbound.m_To;
			}
			// The link after the last waypoint leads nowhere: the route is described.
			if (outbound == null || appearance == null)
			{
				_done = true;
				return false;
			}

			var first = _lastDesc == null;
			var desc = _directions.CreateIntersectionDescriptionForDirections(_lastDesc, appearance);
			Describe(desc, inbound, outbound, first);
			if (first)
			{
				FirstDesc = desc;
				// The departure event must exist before Consume, which extends or appends to
				// _drivingEvent; _lastSeen marks it so that Emit converts only the events after
				// it.
				_drivingEvent = _lastSeen = new DepartEvent(desc, _directions);
			}

			// Kept so that Emit also collects the notes of the event Consume extended.
			var before = _drivingEvent;
			_state = _state.Consume(desc, ref _drivingEvent, _directions);
			Emit(desc, before);
			// Set last: the next call continues from this description's outbound link.
			_lastDesc = desc;
			return true;
		}

		/// <summary>
		/// Records the illegal movements the route makes so that the router can avoid them; false
		/// when there were new ones (the route is to be calculated again), true when it is legal.
		/// </summary>
		internal bool HandleIllegalRoute()
		{
			// No recorded violations counts as none known.
			var known = _directions.m_Violations ?? new ConstraintLinks[0];
			var added = false;
			foreach (var movement in _info.IllegalMovements)
			{
				// No early exit: every illegal movement is recorded, even after the first new one.
				if (_routing.RememberIllegalUturn(movement, known))
					added = true;
			}
			return !added;
		}

		#region Describing an intersection

		void Describe(IntersectionDescription desc, DirectionLink inbound, DirectionLink outbound, bool first)
		{
			desc.inbound = inbound;
			desc.outbound = outbound;
			desc.loc = desc.IntersectionAppearance.Location;
			// Without an inbound link, or with a one-point inbound link, the outbound start
			// heading is used; a one-point outbound link reuses the entry heading, which gives a
			// turn angle of 0.
			desc.EntryHeading = (float)(inbound != null && inbound.Points.Length > 1 ? inbound.EndHeading : outbound.StartHeading);
			desc.ExitHeading = (float)(outbound.Points.Length > 1 ? outbound.StartHeading : desc.EntryHeading);
			desc.TurnAngle = MathUtil.HeadingDiff(desc.EntryHeading, desc.ExitHeading);
			desc.EnterStreetNameDetails = inbound != null ? inbound.DetailedStreetName : StreetNameDetails.EmptyNameDetails;
			desc.ExitStreetNameDetails = outbound.DetailedStreetName;
			desc.PrimaryExitStreetName = desc.GetTargetStreetName();
			desc.ExitDistance = outbound.CalculateDistance(DistanceUnit.METERS);
			desc.InboundStreet = inbound != null ? inbound.Street : FeatureInfo.Unknown;
			desc.InboundLink = inbound != null ? inbound.LinkNo : (ushort)0;
			desc.OutboundStreet = outbound.Street;
			desc.OutboundLink = outbound.LinkNo;
			desc.DrivingSide = DrivingSideAt(outbound, inbound);
			desc.Time = TimeAt(desc);
			desc.EnterStreetFreeway = inbound != null && inbound.Flags != null && inbound.Flags.CONTRACC;
			desc.ExitStreetFreeway = outbound.Flags != null && outbound.Flags.CONTRACC;
			desc.ChangesName = inbound != null && !inbound.DetailedStreetName.NameMatches(outbound.DetailedStreetName, desc.TurnAngle);
			desc.descrVars = new IntersectionDescription.DescribeVars { OtherIntersectionLinks = new List<IntersectionLink>() };

			// A run starts at a stop: its first description and the one after the stop's own
			// (waypoint) link depart; a stop reached on the way is an end point.
			if (first || inbound is WayPointLink)
			{
				desc.Type = IntersectionType.int_Departure;
				return;
			}
			if (outbound is WayPointLink || desc.IntersectionAppearance is StopIntersectionAppearance)
			{
				desc.Type = IntersectionType.int_EndPoint;
				return;
			}
			// Non-real intersections and links without a source link are not scanned.
			if (!desc.IntersectionAppearance.isRealIntersection() || inbound.SourceLink == null || outbound.SourceLink == null)
			{
				desc.Type = IntersectionType.int_Continue;
				return;
			}

			var links = StreetLinksAt(desc);
			var linkCount = links.Count;
			var inboundStreet = inbound.SourceLink;
			var outboundStreet = outbound.SourceLink;
			// The extremes start at the route's own turn, so they always include it.
			double maxLeft = desc.TurnAngle, maxRight = desc.TurnAngle, minTurn = desc.TurnAngle;
			var straightOption = false;
			var otherSameName = false;
			var inboundContinues = false;
			foreach (var link in links)
			{
				desc.descrVars.OtherIntersectionLinks.Add(link);
				var isInbound = IsLink(link.StreetLink, inboundStreet);
				var isOutbound = IsLink(link.StreetLink, outboundStreet);
				// The link we came in on is skipped. The outbound link counts only in
				// OtherIntersectionLinks. A link that is both still goes on.
				if (isInbound && !isOutbound)
					continue;
				if (!isOutbound)
					desc.OtherLinks.Add(link.StreetLink);
				// maxLeft keeps the smallest angle and maxRight the largest.
				var angle = MathUtil.HeadingDiff(desc.EntryHeading, link.Heading);
				if (!isOutbound && NamedAs(link.StreetLink, inbound.DetailedStreetName))
					inboundContinues = true;
				// A link that cannot be driven from here still counts for inboundContinues and
				// OtherLinks, but not as a turn option.
				if (isOutbound || !desc.LinkCanBeTraversedFromHere(link.StreetLink))
					continue;
				maxLeft = Math.Min(maxLeft, angle);
				maxRight = Math.Max(maxRight, angle);
				if (Math.Abs(angle) < Math.Abs(minTurn))
					minTurn = angle;
				if (Math.Abs(angle) <= TurnClassifier.ObviousTurnDegrees)
					straightOption = true;
				if (NamedAs(link.StreetLink, outbound.DetailedStreetName))
					otherSameName = true;
				if (desc.IsLeftStreet(link.StreetLink, link.Heading))
					desc.HasLeft = true;
				else if (desc.IsRightStreet(link.StreetLink, link.Heading))
					desc.HasRight = true;
			}
			desc.MaxLeftTurnAngle = maxLeft;
			desc.MaxRightTurnAngle = maxRight;
			desc.MinTurn = (float)minTurn;
			desc.descrVars.HasStraightAhead = straightOption;
			desc.HasOtherSameName = otherSameName;
			// End of street only when the name changes and no other link carries on the inbound
			// name.
			desc.EndOfStreet = !inboundContinues && desc.ChangesName;

			// linkCount includes the inbound and outbound links, and counts a loop link twice.
			var type = IntersectionTypeOf(desc, linkCount);
			desc.Type = type;
			if (type == IntersectionType.int_T || type == IntersectionType.int_4Way || type == IntersectionType.int_Complex
				|| type == IntersectionType.int_YSplit || type == IntersectionType.int_Continue)
			{
				var throughLink = RoadContinuationClassifier.Classify(desc);
				var turning = TurnClassifier.Classify(new TurnClassifier.TurnContext
				{
					IntersectionDescription = desc,
					ThroughLink = throughLink,
					LinkCount = linkCount,
					ChangeHwy = desc.EnterStreetFreeway != desc.ExitStreetFreeway,
					APOffStreet = inbound.OffStreet && outbound.OffStreet
				});
				desc.TurnLeft = turning.TurnLeft;
				desc.TurnRight = turning.TurnRight;
				desc.RealTurn = turning.TurnLeft || turning.TurnRight;
				// A U-turn overrides every type; a Continue with a real turn becomes a T.
				if (TurnClassifier.IsUTurn(desc, linkCount, desc.TurnAngle))
					desc.Type = IntersectionType.int_UTurn;
				else if (type == IntersectionType.int_Continue && desc.RealTurn)
					desc.Type = IntersectionType.int_T;
			}
		}

		static IntersectionType IntersectionTypeOf(IntersectionDescription desc, int linkCount)
		{
			var inFlags = desc.inbound.Flags;
			var outFlags = desc.outbound.Flags;
			// The first match wins: ferries, then roundabouts, then ramps, then the link count.
			if (inFlags.FERRY_TYPE != 'B' && outFlags.FERRY_TYPE == 'B')
				return IntersectionType.int_EmbarkFerry;
			if (inFlags.FERRY_TYPE == 'B' && outFlags.FERRY_TYPE != 'B')
				return IntersectionType.int_DisembarkFerry;
			if (!inFlags.ROUNDABOUT && outFlags.ROUNDABOUT)
				return IntersectionType.int_RoundAboutEntry;
			if (inFlags.ROUNDABOUT && outFlags.ROUNDABOUT)
				return linkCount > 2 ? IntersectionType.int_RoundAboutInside : IntersectionType.int_Continue;
			if (inFlags.ROUNDABOUT && !outFlags.ROUNDABOUT)
				return IntersectionType.int_RoundAboutExit;
			if (!inFlags.RAMP && outFlags.RAMP)
				return IntersectionType.int_RampEntry;
			if (inFlags.RAMP && !outFlags.RAMP)
				return IntersectionType.int_RampExit;
			if (linkCount <= 2)
				return IntersectionType.int_Continue;
			if (linkCount == 3)
			{
				// Two branches ahead, neither much of a turn: the road forks.
				var ahead = 0;
				foreach (var link in desc.descrVars.OtherIntersectionLinks)
				{
					if (IsLink(link.StreetLink, desc.inbound.SourceLink))
						continue;
					// Within 45 degrees either way counts as ahead; branches at +20 and -30 make a
					// Y split.
					if (Math.Abs(MathUtil.HeadingDiff(desc.EntryHeading, link.Heading)) < 45)
						ahead++;
				}
				return ahead >= 2 ? IntersectionType.int_YSplit : IntersectionType.int_T;
			}
			return linkCount == 4 ? IntersectionType.int_4Way : IntersectionType.int_Complex;
		}

		/// <summary>The street links that meet at the description's intersection, each with the heading it leaves at.</summary>
		static List<IntersectionLink> StreetLinksAt(IntersectionDescription desc)
		{
			var result = new List<IntersectionLink>();
			// Keyed on street and link number, so a link listed twice at the intersection is taken
			// once.
			var seen = new HashSet<KeyValuePair<FeatureInfo, ushort>>();
			var inter = desc.Intersection;
			if (inter == null)
				return result;
			foreach (var link in inter.Links)
			{
				if (link.IsOffStreet || link.Street == FeatureInfo.Empty || !seen.Add(new KeyValuePair<FeatureInfo, ushort>(link.Street, link.LinkNo)))
					continue;
				var streetLink = LocalStreetLink.GetStreetLink(link);
				var points = streetLink.Points;
				// A one-point link has no heading.
				if (points.Length < 2)
					continue;
				// Only links that start or end exactly here, ignoring height, meet at this
				// intersection.
				var atStart = points[0].EqualsNoZ(desc.loc);
				var atEnd = points[points.Length - 1].EqualsNoZ(desc.loc);
				if (!atStart && !atEnd)
					continue;
				result.Add(new IntersectionLink { StreetLink = streetLink, Heading = streetLink.StartHeading(desc.loc) });
				// A link that starts and ends here (a loop) leaves both ways.
				if (atStart && atEnd)
					result.Add(new IntersectionLink { StreetLink = streetLink, Heading = MathUtil.GetHeading(points[points.Length - 1], points[points.Length - 2]) });
			}
			return result;
		}

		static bool IsLink(StreetLink streetLink, Intersection.Link link)
		{
			// A null link never matches.
			return link != null && streetLink.linkid == link.Street && streetLink.linkno == link.LinkNo;
		}

		static bool NamedAs(StreetLink streetLink, StreetNameDetails name)
		{
			var primary = name == null ? null : name.PrimaryName;
			return !string.IsNullOrEmpty(primary) && Array.IndexOf(streetLink.Names, primary) >= 0;
		}

		static DrivingSide DrivingSideAt(DirectionLink outbound, DirectionLink inbound)
		{
			// The outbound street is used unless it is Unknown or Empty, then the inbound one;
			// Right when neither gives a repository.
			var link = outbound.Street != FeatureInfo.Unknown && outbound.Street != FeatureInfo.Empty ? outbound : inbound;
			if (link == null || link.Street == FeatureInfo.Unknown || link.Street == FeatureInfo.Empty)
				return DrivingSide.Right;
			var repository = SimpleRepository.FindRepository(link.Street.file);
			return repository == null ? DrivingSide.Right : repository.GetDrivingSide(link.QueryCountry());
		}

		/// <summary>Seconds from the start of the route to the intersection.</summary>
		double TimeAt(IntersectionDescription desc)
		{
			var link = desc.inbound ?? desc.outbound;
			// Times are in centiseconds, so 12345 gives 123.45 s. Without an inbound link, the
			// appearance's cost time is used.
			var centiseconds = desc.inbound != null ? link.Time : (desc.IntersectionAppearance.Cost.Time);
			return centiseconds / 100.0;
		}

		#endregion

		#region Directions from the driving events

		/// <summary>
		/// Turns the driving events the state machine appended into directions: each movement gets
		/// the distance and time of the way to it, and the notes of the intersection follow.
		/// </summary>
		void Emit(IntersectionDescription desc, DrivingEvent before)
		{
			// before comes first so that its notes are collected even when Consume appended
			// nothing.
			var events = new List<DrivingEvent> { before };
			// Only events after _lastSeen are visited, and _lastSeen advances, so each event
			// becomes a movement once.
			for (var e = _lastSeen == null ? null : _lastSeen.next; e != null; e = e.next)
			{
				events.Add(e);
				_lastSeen = e;
				var movement = e as MovementEvent;
				if (movement == null)
					continue;
				var at = movement.inter ?? desc;
				// A departure, or the first movement, has distance and duration 0.
				movement.distance = _lastMovementDesc == null || movement is DepartureMovementEvent ? 0 : DistanceBetween(_lastMovementDesc, at);
				movement.Time = at.Time;
				movement.Duration = _lastMovement == null || movement is DepartureMovementEvent ? 0 : movement.Time - _lastMovement.Time;
				_directs.Add(movement.CreateMovement());
				_lastMovement = movement;
				_lastMovementDesc = at;
			}
			// Notes come with the intersection (waypoints) or with the driving event it extends
			// (name changes); each becomes a direction after the movement before it.
			var notes = new List<DrivingNoteEvent>(desc.GetNotes());
			foreach (var e in events)
			{
				if (e != null)
					notes.AddRange(e.GetNotes().OfType<DrivingNoteEvent>());
			}
			foreach (var note in notes)
			{
				// An event extended over several intersections yields the same note again; it is
				// emitted once.
				if (!_emittedNotes.Add(note))
					continue;
				note.NoteDistance = _lastMovementDesc == null ? 0 : DistanceBetween(_lastMovementDesc, desc);
				// A note whose direction already exists reuses it.
				_directs.Add(note.m_Direction as Note ?? note.CreateNote());
			}
		}

		readonly HashSet<DrivingNoteEvent> _emittedNotes = new HashSet<DrivingNoteEvent>();

		/// <summary>The length, in radians, of the links from one description's exit to another's entry.</summary>
		static double DistanceBetween(IntersectionDescription from, IntersectionDescription to)
		{
			var meter = new DistanceMeter();
			// Walks forward from from's exit until to's inbound link; if that link is never met,
			// it measures to the end of the links.
			for (var link = from.outbound; link != null; link = link.Next)
			{
				meter.AddPoints(link.Points);
				if (link == to.inbound)
					break;
			}
			return meter.Distance(DistanceUnit.RADIANS);
		}

		#endregion
	}
}
