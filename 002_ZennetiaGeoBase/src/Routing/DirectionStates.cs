/*
 * Turns a linked sequence of IntersectionDescription nodes into a chain of DrivingEvent objects by
 * running a state machine over it. Each state's Consume looks at one node, appends to or extends
 * the event chain through its ref parameter, and returns the state that should see the next node.
 * StartState and DepartingState open a leg, DrivingState counts passed side streets until a real
 * maneuver, and RoundAboutState counts exits and works out how a roundabout exit should be
 * described. All states share one DirectionStateInfo, which carries the routing strategy and
 * collects U-turn, crossing, forbidden-turn and loop constraints. DepthFirstRoundaboutLinkSearch
 * follows roundabout links around an entry point to count exits and measure distance along the
 * ring.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Navigation;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Holds the data every state in one pass shares: each state hands this same instance to any
	/// state it creates, so constraints collected anywhere end up in one list.
	/// </summary>
	internal class DirectionStateInfo
	{
		/// <summary>
		/// Constraints gathered while directions are built. The Remember methods append to it and
		/// then log the entry they just added, which is always the last one.
		/// </summary>
		internal List<ConstraintInfo> IllegalMovements;
		internal RoutingStrategy Strategy;

		internal DirectionStateInfo(RoutingStrategy strategy)
		{
			Strategy = strategy;
			IllegalMovements = new List<ConstraintInfo>();
		}

		/// <summary>
		/// Records a loop from startInterDesc to endInterDesc as a constraint with a speed limit of
		/// 0. The walk moves one node ahead before it reads that node's inbound link, so
		/// startInterDesc.next's own inbound link is never collected; only the start's outbound id
		/// is passed separately. Example: start -&gt; A -&gt; B -&gt; end collects B.inbound and
		/// end.inbound. If A is already at the end location, the list stays empty.
		/// </summary>
		internal void RememberDonut(IntersectionDescription endInterDesc, IntersectionDescription startInterDesc)
		{
			var DonutEdges = new List<ulong>();
			var interDesc = startInterDesc.next;
			while (interDesc.loc != endInterDesc.loc)
			{
				interDesc = interDesc.next;
				DonutEdges.Add(interDesc.inbound.LinkId);
			}

			ConstraintInfo illegalMovement = new SpeedLimitConstraint(0);
			illegalMovement.SetInfo(startInterDesc.outbound.LinkId,
				DonutEdges,
				endInterDesc.loc,
				startInterDesc.next.loc,
				endInterDesc.loc,
				true);

			IllegalMovements.Add(illegalMovement);
		}

		internal bool RememberUturn(TurnMovementEvent turnEvt)
		{
			return RememberUturn(turnEvt.FirstLink, turnEvt.LastLink);
		}

		/// <summary>
		/// Both checks call AllowUTurn with the same dead-end flag. So either a time penalty is
		/// added (U-turn allowed and the penalty is above zero) or a zero-speed constraint is added
		/// (not allowed). When the U-turn is allowed with no penalty, nothing is added and the
		/// method returns false.
		/// </summary>
		internal bool RememberUturn(DirectionLink firstLink, DirectionLink endLink)
		{
			var result = false;
			if (Strategy.AllowUTurn(firstLink.m_To.Inter.IsDeadend()) && Strategy.InternalUTurnPenaltyCentiseconds > 0)
			{
				IllegalMovements.Add(
					TimePenaltyConstraint.CreatePenaltyForUTurn(firstLink,endLink,Strategy.InternalUTurnPenaltyCentiseconds));
				result = true;
			}

			if (!Strategy.AllowUTurn(firstLink.m_To.Inter.IsDeadend()))
			{
				IllegalMovements.Add(SpeedLimitConstraint.CreatePenaltyForUTurn(firstLink, endLink, 0));
				result = true;
			}

			// Only logs when something was added, so the last list entry is the constraint created
			// above.
			if (result)
			{
				IllegalMovements[IllegalMovements.Count - 1].WriteToDebugLog("U-Turn", DebugLogSet.RouteDetail);
			}
			return result;
		}

		/// <summary>
		/// Adds the crossing penalty unconditionally, even when the strategy's crossing penalty is
		/// zero.
		/// </summary>
		internal void RememberTrafficCrossing(DirectionLink fromLink, DirectionLink toLink)
		{
			IllegalMovements.Add(
				TimePenaltyConstraint.CreatePenaltyForTrafficCrossing(fromLink, toLink, Strategy.InternalCrossingTurnPenaltyCentiseconds));
			IllegalMovements[IllegalMovements.Count - 1].WriteToDebugLog("Traffic Crossing-Turn", DebugLogSet.RouteDetail);
		}

		internal void RememberForbiddenTurn(DirectionLink fromLink, DirectionLink toLink)
		{
			IllegalMovements.Add(
				SpeedLimitConstraint.CreateForbidForIllegalTurn(fromLink, toLink));

			IllegalMovements[IllegalMovements.Count - 1].WriteToDebugLog("Forbidden Turn", DebugLogSet.RouteDetail);
		}
	}

	/// <summary>
	/// Base for the states. Subclasses keep their own counters, while shared output goes through
	/// info and the ref event chain.
	/// </summary>
	internal abstract class DirectionState
	{
		protected DirectionStateInfo info;

		public DirectionState(DirectionStateInfo info)
		{
			this.info = info;
		}

		/// <summary>
		/// Handles one node. When it creates an event, it links that event after the current tail
		/// and puts it into drivingEvent. It returns this, a new state, or the result of handing
		/// the same node to a new state's Consume.
		/// </summary>
		public abstract DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent,
			Directions directions);

		/// <summary>
		/// Extends the current DrivingDirectionEvent so it ends at this node's outbound link, or
		/// else appends a new one that starts and ends there with distance 0. The new event is
		/// linked after any existing tail.
		/// </summary>
		public void AddDistance(ref DrivingEvent drivingEvent, IntersectionDescription interDesc, Directions directions)
		{
			Debug.Assert(drivingEvent == null || !(drivingEvent is DepartEvent));

			if (drivingEvent is DrivingDirectionEvent)
			{
				drivingEvent.LastLink = interDesc.outbound;
			}
			else
			{
				var ddEvt = new DrivingDirectionEvent(interDesc, directions);
				ddEvt.distance = 0;
				ddEvt.FirstLink = interDesc.outbound;
				ddEvt.LastLink = interDesc.outbound;

				if (drivingEvent != null)
				{
					drivingEvent.next = ddEvt;
				}
				drivingEvent = ddEvt;
			}

			// Fills TargetStreet only while it is null or blank. The first non-empty exit name
			// along a driving stretch therefore sticks, and later nodes don't overwrite it.
			if (((drivingEvent.TargetStreet == null) || (drivingEvent.TargetStreet.Trim().Length == 0)))
			{
				drivingEvent.TargetStreet = interDesc.ExitStreetName;
			}
		}

		/// <summary>
		/// Fallback for node types no branch handles. It ignores the node and returns a fresh
		/// DrivingState, which drops any side-street counts.
		/// </summary>
		protected DirectionState GetUnhandledIntersection(IntersectionDescription inter, DirectionStateInfo info)
		{
			return new DrivingState(info);
		}



		/// <summary>
		/// Decides whether a side street passed in direction dir should be counted as a real turn
		/// option. Waypoint links always count. Links flagged INTERINTER or MANEUVER on either side
		/// never count. When both links are MULTIDIGIT, a single side link whose far end leads only
		/// onto same-named MULTIDIGIT links does not count.
		/// </summary>
		protected bool HeuristicallyCheckForRealTurn(IntersectionDescription interDesc, MovementType dir)
		{
			if (interDesc.inbound is WayPointLink || interDesc.outbound is WayPointLink)
			{
				return true;
			}

			if (!interDesc.LeftOrRightStreetLinkIsSafeToCount(dir))
			{
				return false;
			}
			var inFl = interDesc.inbound.Flags;
			var outFl = interDesc.outbound.Flags;
			if (inFl.INTERINTER || outFl.INTERINTER ||
				inFl.MANEUVER || outFl.MANEUVER)
			{
				return false;
			}

			if (inFl.MULTIDIGIT && outFl.MULTIDIGIT)
			{
				var leftOrRightStreetLinks = interDesc.GetLeftOrRightStreetLinks(dir);
				// With zero or several side links in this direction, the far end can't be picked,
				// so the turn is treated as not real.
				if (leftOrRightStreetLinks.Count != 1)
				{
					return false;
				}
				// Takes whichever end of the side link is not the current location, i.e. the far
				// end of the side street.
				LatLon leftOrRightMid = leftOrRightStreetLinks[0].first == interDesc.loc
					? leftOrRightStreetLinks[0].second
					: leftOrRightStreetLinks[0].first;
				
				Intersection.Link outgoingStreet = interDesc.Intersection.LinkTo(leftOrRightMid);
				if (ReachableLinksAreSameMultiDigitizedRoad(interDesc, outgoingStreet))
				{
					return false;
				}
			}

			return true;
		}
		/// <summary>
		/// Returns true when every link at the far intersection, except the one leading back to
		/// interDesc.loc, is MULTIDIGIT and carries the inbound street's name. The first link that
		/// fails sets false and stops the loop. A far intersection with no other links yields
		/// false; a null link yields true.
		/// </summary>
		private bool ReachableLinksAreSameMultiDigitizedRoad(IntersectionDescription interDesc, Intersection.Link outgoingStreet)
		{
			bool result = false;
			if (outgoingStreet == null)
			{
				return true;
			}
			foreach (var link in outgoingStreet.Other.Links)
			{
				if (link.End != interDesc.loc)
				{
					var st = GBMarshalHelper.QueryStreet(link.Street);
					if (link.Flags.MULTIDIGIT && st.IsNamed(interDesc.inbound.Name))
					{
						result = true;
					}
					else
					{
						result = false;
						break;
					}
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Opens a leg. A departure or endpoint node produces no event and only switches to
	/// DepartingState for the next node. Any other node is accepted only right after an endpoint,
	/// and then goes straight to a DepartingState; otherwise routing fails with an exception.
	/// </summary>
	internal class StartState : DirectionState
	{
		public StartState(DirectionStateInfo info)
			: base(info)
		{
		}

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent,
			Directions directions)
		{
			if (interDesc.Type != IntersectionType.int_Departure && interDesc.Type != IntersectionType.int_EndPoint)
			{
				if (interDesc.last.Type == IntersectionType.int_EndPoint)
				{
					return new DepartingState(info).Consume(interDesc, ref drivingEvent, directions);
				}
				throw new InternalRoutingException("Must start at Departure");
			}

			return new DepartingState(info);
		}
	}

	/// <summary>
	/// Emits the start of a leg and then picks the state that matches the first node's type.
	/// </summary>
	internal class DepartingState : DirectionState
	{
		public DepartingState(DirectionStateInfo info)
			: base(info)
		{
		}

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent,
			Directions directions)
		{
			// After a waypoint, no new departure event is made, so the leg carries on in the
			// existing event chain.
			if (!interDesc.last.IsWaypoint)
			{
				var depEvt = new DepartureMovementEvent(interDesc, directions);
				if (drivingEvent != null)
				{
					drivingEvent.next = depEvt;
				}
				drivingEvent = depEvt;
			}
			AddDistance(ref drivingEvent, interDesc, directions);

			// When the node has a second type, ShoveType is called before the switch and returns
			// the old type. The finally block hands that type back to UnshoveType even when a
			// nested Consume returns early or throws.
			var isShoved = false;
			var oldType = IntersectionType.int_None;
			try
			{
				if (interDesc.SecondType != IntersectionType.int_None)
				{
					oldType = interDesc.ShoveType();
					isShoved = true;
				}
				switch (interDesc.Type)
				{
					case IntersectionType.int_RampEntry: return new RampState(info, interDesc);
					case IntersectionType.int_RoundAboutEntry:
					{
						var dirState = new RoundAboutState(info, interDesc);
						return dirState.Consume(interDesc, ref drivingEvent, directions);
					}
					// Every intersection-complex type is consumed as an entry. Turn flags are
					// cleared while IntersectionState consumes it with zero counts and full
					// confidence, then restored so later readers of the node see the original
					// flags.
					case IntersectionType.int_IntersectionEntry:
					case IntersectionType.int_IntersectionExit:
					case IntersectionType.int_InsideIntersection:

						interDesc.Type = IntersectionType.int_IntersectionEntry;
						var turnLeft = interDesc.TurnLeft;
						var turnRight = interDesc.TurnRight;
						interDesc.TurnLeft = interDesc.TurnRight = false;
						var dirState1 = new IntersectionState(info, interDesc, 0, 0, true, true, string.Empty, string.Empty);

						var dirState2 = dirState1.Consume(interDesc, ref drivingEvent, directions);
						interDesc.TurnLeft = turnLeft;
						interDesc.TurnRight = turnRight;

						return dirState2;

					default:

						// An outbound link with FERRY_TYPE 'B' starts a FerryState; every other
						// default case goes on in a fresh DrivingState.
						if (interDesc.outbound != null && interDesc.outbound.Flags != null)
						{
							// if it's an outbound ferry.
							if (interDesc.outbound.Flags != null && interDesc.outbound.Flags.FERRY_TYPE == 'B')
							{
								return new FerryState(info, interDesc);
							}
						}
						return new DrivingState(info);
				}
			}
			finally
			{
				if (isShoved)
				{
					interDesc.UnshoveType(oldType);
				}
			}
		}
	}

	/// <summary>
	/// State for plain driving. It counts side streets passed on each side since the last maneuver
	/// and copies those counts, names and confidence into the next turn or intersection event. A
	/// confidence flag becomes false as soon as one counted side street fails
	/// HeuristicallyCheckForRealTurn, and it stays false for the rest of this state.
	/// </summary>
	internal class DrivingState : DirectionState
	{
		private bool confidentAboutNumLefts = true;
		private bool confidentAboutNumRights = true;
		private IntersectionDescription idLeft;
		private IntersectionDescription idRight;
		private int numLefts;
		private int numRights;
		private string prevLeft;
		private string prevRight;

		public DrivingState(DirectionStateInfo info)
			: base(info)
		{
			numLefts = numRights = 0;
		}

		/// <summary>
		/// Lets a nested DrivingState carry on the current counts. The RampEntry branch uses it to
		/// consume a node on this state's behalf.
		/// </summary>
		public DrivingState(DirectionStateInfo info, int _numLefts, int _numRights, bool _confidentAboutNumLefts,
			bool _confidentAboutNumRights, string _prevLeft, string _prevRight)
			: base(info)
		{
			numLefts = _numLefts;
			numRights = _numRights;
			confidentAboutNumLefts = _confidentAboutNumLefts;
			confidentAboutNumRights = _confidentAboutNumRights;
			prevLeft = _prevLeft;
			prevRight = _prevRight;
		}

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent,
			Directions directions)
		{
			// Arrival at the next stop. A waypoint only gets a note and keeps this state. A real
			// stop appends an ArrivalMovementEvent followed by an ArriveEvent, and returns
			// StartState so the next leg must open with a departure.
			if (interDesc.Type == IntersectionType.int_EndPoint && interDesc.last != null &&
				directions.CheckIsNextStop(interDesc.Intersection))
			{
				if (interDesc.IsWaypoint)
				{
					interDesc.AddNote(new WayPointEvent(interDesc, directions));
					return this;
				}

				var arrivalDesc = interDesc.last;
				// When the inbound link id equals 1, the arrival is described from the previous
				// node instead of this one.
				if (interDesc.inbound.LinkId != 1)
				{
					arrivalDesc = interDesc;
				}
				var arvEvt = new ArrivalMovementEvent(arrivalDesc, directions);
				arvEvt.PrevLeft = idLeft;
				arvEvt.PrevRight = idRight;
				arvEvt.interDesc = arrivalDesc;
				if (drivingEvent != null)
				{
					drivingEvent.next = arvEvt;
				}
				drivingEvent = arvEvt;

				drivingEvent.next = new ArriveEvent(interDesc, directions);
				drivingEvent = drivingEvent.next;
				return new StartState(info);
			}

			if (interDesc.Type == IntersectionType.int_T || interDesc.Type == IntersectionType.int_4Way
				|| interDesc.Type == IntersectionType.int_Complex)
			{
				// A turn at this node, or an outbound link just off a street access point, becomes
				// a TurnMovementEvent. The counts gathered so far travel with it, and a fresh
				// DrivingState then resets them.
				if (interDesc.TurnLeft || interDesc.TurnRight || interDesc.outbound.JustOffStreetAP)
				{
					AddDistance(ref drivingEvent, interDesc, directions);

					var turnMovement = new TurnMovementEvent(interDesc, directions);
					turnMovement.NumLefts = numLefts;
					turnMovement.NumRights = numRights;
					turnMovement.ConfidentAboutNumLefts = confidentAboutNumLefts;
					turnMovement.ConfidentAboutNumRights = confidentAboutNumRights;
					turnMovement.PrevLeft = prevLeft;
					turnMovement.PrevRight = prevRight;
					turnMovement.InterDesc = interDesc;
					turnMovement.heading = interDesc.ExitHeading;

					// If the previous node already changed the street name, the turn starts at
					// this node's inbound link. Otherwise it reaches back to the previous node's
					// inbound link.
					if (interDesc.last.ChangesName)
					{
						turnMovement.FirstLink = interDesc.inbound;
					}
					else
					{
						turnMovement.FirstLink = interDesc.last.inbound;
					}

					turnMovement.LastLink = interDesc.outbound;

					if (drivingEvent != null)
					{
						drivingEvent.next = turnMovement;
					}
					drivingEvent = turnMovement;

					if (turnMovement.IsUTurn)
					{
						// Only asks for a constraint when the U-turn is forbidden or has a nonzero
						// penalty. The node is marked illegal if any constraint was added.
						if (!info.Strategy.AllowUTurn(turnMovement.FirstLink.m_To.Inter.IsDeadend()) || info.Strategy.InternalUTurnPenaltyCentiseconds != 0)
						{
							var isIllegal = info.RememberUturn(turnMovement);
							interDesc.IsIllegal |= isIllegal;
						}
					}

					return new DrivingState(info);
				}

				// No turn here: the node only counts as a side street passed, and driving goes on
				// in the same state.
				if (interDesc.HasLeft)
				{
					confidentAboutNumLefts = confidentAboutNumLefts
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Left)
						: false;
					numLefts++;
					prevLeft = interDesc.LeftStreetName;
					idLeft = interDesc;
				}
				if (interDesc.HasRight)
				{
					confidentAboutNumRights = confidentAboutNumRights
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Right)
						: false;
					numRights++;
					prevRight = interDesc.RightStreetName;
					idRight = interDesc;
				}

				AddDistance(ref drivingEvent, interDesc, directions);
				// A name change is noted only when freeway status stays the same on entry and
				// exit.
				if (interDesc.ChangesName && interDesc.EnterStreetFreeway == interDesc.ExitStreetFreeway)
				{
					drivingEvent.AddNote(new NameChangeNoteEvent(interDesc, directions));
				}
				return this;
			}

			// A freeway-to-freeway split with no other links, or whose first other link is not
			// CONTRACC or is a RAMP, is folded into the current stretch when the name stays the
			// same. Every other Y split appends a SplitMovementEvent and resets the counts.
			if (interDesc.Type == IntersectionType.int_YSplit)
			{
				var hmevt = new SplitMovementEvent(interDesc, directions);
				hmevt.interDesc = interDesc; // necessary for rendering - but only split fork/ramp turns
				hmevt.heading = interDesc.ExitHeading;
				if (interDesc.EnterStreetFreeway && interDesc.ExitStreetFreeway)
				{
					if (interDesc.OtherLinks.Count == 0 || !interDesc.OtherLinks[0].Flags.CONTRACC ||
						interDesc.OtherLinks[0].Flags.RAMP)
					{
						if (!interDesc.ChangesName)
						{
							AddDistance(ref drivingEvent, interDesc, directions);
							return this;
						}
					}
				}
				if (drivingEvent != null)
				{
					drivingEvent.next = hmevt;
				}
				drivingEvent = hmevt;
				return new DrivingState(info);
			}

			// A bypass always produces a split event, without a heading, and resets the counts.
			if (interDesc.Type == IntersectionType.int_SkipBypass)
			{
				var hmevt = new SplitMovementEvent(interDesc, directions);
				
				hmevt.interDesc = interDesc;				
				
				if (drivingEvent != null)
				{
					drivingEvent.next = hmevt;
				}
				drivingEvent = hmevt;
				return new DrivingState(info);
			}

			// Hands the node to an IntersectionState that inherits the current counts, names and
			// confidence flags.
			if (interDesc.Type == IntersectionType.int_IntersectionEntry)
			{
				var dirState = new IntersectionState(info, interDesc, numLefts, numRights, confidentAboutNumLefts,
					confidentAboutNumRights, prevLeft, prevRight);

				if (interDesc.ChangesName)
					drivingEvent.AddNote(new NameChangeNoteEvent(interDesc, directions));

				return dirState.Consume(interDesc, ref drivingEvent, directions);
			}

			if (interDesc.Type == IntersectionType.int_Continue)
			{
				if (interDesc.HasLeft)
				{
					confidentAboutNumLefts = confidentAboutNumLefts
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Left)
						: false;
					numLefts++;
					prevLeft = interDesc.LeftStreetName;
					idLeft = interDesc;
				}
				if (interDesc.HasRight)
				{
					confidentAboutNumRights = confidentAboutNumRights
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Right)
						: false;
					numRights++;
					prevRight = interDesc.RightStreetName;
					idRight = interDesc;
				}
				// Here the name-change note is added before AddDistance, so it goes on the event
				// that was current on arrival. In the T/4-way branch it goes on the event
				// AddDistance leaves current.
				if (interDesc.ChangesName && interDesc.EnterStreetFreeway == interDesc.ExitStreetFreeway)
				{
					drivingEvent.AddNote(new NameChangeNoteEvent(interDesc, directions));
				}
				AddDistance(ref drivingEvent, interDesc, directions);
				return this;
			}

			if (interDesc.Type == IntersectionType.int_Split || interDesc.Type == IntersectionType.int_YJoin)
			{
				if (interDesc.HasLeft)
				{
					confidentAboutNumLefts = confidentAboutNumLefts
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Left)
						: false;
					numLefts++;
					prevLeft = interDesc.LeftStreetName;
					idLeft = interDesc;
				}
				if (interDesc.HasRight)
				{
					confidentAboutNumRights = confidentAboutNumRights
						? HeuristicallyCheckForRealTurn(interDesc, MovementType.Right)
						: false;
					numRights++;
					prevRight = interDesc.RightStreetName;
					idRight = interDesc;
				}
				if (interDesc.ChangesName && interDesc.EnterStreetFreeway == interDesc.ExitStreetFreeway)
				{
					drivingEvent.AddNote(new NameChangeNoteEvent(interDesc, directions));
				}
				AddDistance(ref drivingEvent, interDesc, directions);
				return this;
			}

			// Catches next-stop endpoints that the first arrival branch let through, such as one
			// with no previous node. It appends only an ArriveEvent.
			if (interDesc.Type == IntersectionType.int_EndPoint && directions.CheckIsNextStop(interDesc.Intersection))
			{
				drivingEvent.next = new ArriveEvent(interDesc, directions);
				drivingEvent = drivingEvent.next;
				return new StartState(info);
			}

			if (interDesc.Type == IntersectionType.int_RampEntry)
			{
				// Example: a movement of 40 or -40 degrees meets the 35-degree threshold, while 30
				// does not.
				var isUTurn = Math.Abs(interDesc.MovementDegrees) >= (180 - 145);
				// Sharp ramp entries, and entries from a street that is neither freeway nor
				// roundabout, first let a copy of this state consume the node with its type
				// shoved, so a turn onto the ramp is emitted. The copy's returned state is
				// discarded, and RampState takes over either way.
				if (isUTurn ||
					(!interDesc.EnterStreetFreeway && !interDesc.inbound.Flags.ROUNDABOUT))
				{
					if (isUTurn)
					{
						interDesc.SecondType = IntersectionType.int_T;
					}
					var dirState2 = new DrivingState(info, numLefts, numRights, confidentAboutNumLefts,
						confidentAboutNumRights, prevLeft, prevRight);
					var oldType = interDesc.ShoveType();
					dirState2.Consume(interDesc, ref drivingEvent, directions);
					interDesc.UnshoveType(oldType);
				}
				return new RampState(info, interDesc);
			}

			if (interDesc.Type == IntersectionType.int_RoundAboutEntry)
			{
				var dirState2 = new RoundAboutState(info, interDesc);
				return dirState2.Consume(interDesc, ref drivingEvent, directions);
			}

			if (interDesc.Type == IntersectionType.int_EmbarkFerry)
			{
				var dirState2 = new FerryState(info, interDesc);
				return dirState2.Consume(interDesc, ref drivingEvent, directions);
			}

			// Built like the turn event above. A U-turn back along the same link id is recorded
			// from this node's inbound and outbound links; otherwise it is recorded from the
			// event's first and last links.
			if (interDesc.Type == IntersectionType.int_UTurn)
			{
				var uturn = new TurnMovementEvent(interDesc, directions);
				uturn.NumLefts = numLefts;
				uturn.NumRights = numRights;
				uturn.ConfidentAboutNumLefts = confidentAboutNumLefts;
				uturn.ConfidentAboutNumRights = confidentAboutNumRights;
				uturn.PrevLeft = prevLeft;
				uturn.PrevRight = prevRight;
				uturn.InterDesc = interDesc;
				uturn.heading = interDesc.ExitHeading;

				if (interDesc.last.ChangesName)
				{
					uturn.FirstLink = interDesc.inbound;
				}
				else
				{
					uturn.FirstLink = interDesc.last.inbound;
				}
				uturn.LastLink = interDesc.outbound;

				if (drivingEvent != null)
				{
					drivingEvent.next = uturn;
				}
				drivingEvent = uturn;
				AddDistance(ref drivingEvent, interDesc, directions);
				if (!info.Strategy.AllowUTurn(interDesc.inbound.m_To.Inter.IsDeadend()) || info.Strategy.InternalUTurnPenaltyCentiseconds != 0)
				{
					if (interDesc.inbound.LinkId == interDesc.outbound.LinkId)
					{
						var isIllegal = info.RememberUturn(interDesc.inbound, interDesc.outbound);
						interDesc.IsIllegal |= isIllegal;
					}
					else
					{
						var isIllegal = info.RememberUturn(uturn); //call this rather than the above
						interDesc.IsIllegal |= isIllegal;
					}
				}
				return new DrivingState(info);
			}

			// Leaving an intersection, ramp or roundabout needs no event of its own; driving
			// resumes with zeroed counts.
			if (interDesc.Type == IntersectionType.int_InsideIntersection ||
				interDesc.Type == IntersectionType.int_IntersectionExit ||
				interDesc.Type == IntersectionType.int_RampExit ||
				interDesc.Type == IntersectionType.int_RoundAboutExit)
			{
				return new DrivingState(info);
			}

			return GetUnhandledIntersection(interDesc, info);
		}
	}

	/// <summary>
	/// Finds the chain of roundabout links that leads from startLoc around and back to it. It also
	/// counts, among the visited nodes, those that have at least one non-roundabout link leaving
	/// them.
	/// </summary>
	internal class DepthFirstRoundaboutLinkSearch
	{
		private readonly List<LatLon> allIntersections = new List<LatLon>();
		private readonly List<StreetLink> linkChain = new List<StreetLink>();
		/// <summary>
		/// Keyed by the point a link may be entered from: 'F' links by their first point, 'T' links
		/// by their last point, 'B' links by both.
		/// </summary>
		private Dictionary<LatLon, List<StreetLink>> linksByStartLoc = new Dictionary<LatLon, List<StreetLink>>();
		private readonly List<LatLon> intersections = new List<LatLon>();
		private readonly LatLon startLocation;
		public int ExitCount { get; private set; }

		public DepthFirstRoundaboutLinkSearch(LatLon startLoc)
		{
			ExitCount = 0;
			// search for all links ahead of this.
			var boundingBox = new BoundingBox(new LatLon[] { startLoc });
			// Only links within 300 meters of the start are loaded, so a ring that extends further
			// can't be closed and Intersections falls back to every visited point.
			boundingBox.Inflate(MathUtil.ConvertUnits(300, DistanceUnit.METERS, DistanceUnit.DEGREES));
			var strs = DataQuery.QueryLinks(boundingBox);
			foreach (var str in strs)
			{
				List<StreetLink> lst;
				if (str.Flags.DIR_TRAVEL == 'B' || str.Flags.DIR_TRAVEL == 'F')
				{
					if (linksByStartLoc.ContainsKey(str.FirstPoint))
					{
						lst = linksByStartLoc[str.FirstPoint];
					}
					else
					{
						lst = new List<StreetLink>();
						linksByStartLoc.Add(str.FirstPoint, lst);
					}
					lst.Add(str);
				}
				if (str.Flags.DIR_TRAVEL == 'B' || str.Flags.DIR_TRAVEL == 'T')
				{
					if (linksByStartLoc.ContainsKey(str.LastPoint))
					{
						lst = linksByStartLoc[str.LastPoint];
					}
					else
					{
						lst = new List<StreetLink>();
						linksByStartLoc.Add(str.LastPoint, lst);
					}
					lst.Add(str);
				}
			}
			startLocation = startLoc;
			Search(startLoc);
		}
		/// <summary>
		/// Returns the ring nodes when a loop was found, in reverse travel order; otherwise every
		/// point the search visited.
		/// </summary>
		public List<LatLon> Intersections { get { if (intersections.Count > 0) return intersections; else return allIntersections; } }
		/// <summary>
		/// Depth-first search along ROUNDABOUT links only, with visited points never re-entered.
		/// Reaching startLocation marks success. While unwinding, each node is recorded and its
		/// link is inserted at the front, so linkChain ends up in travel order from the start.
		/// Example: ring A-&gt;B-&gt;C-&gt;A from A gives linkChain A-&gt;B, B-&gt;C, C-&gt;A.
		/// </summary>
		private bool Search(LatLon source)
		{
			if (allIntersections.Contains(source))
				return false;
			allIntersections.Add(source);
			var found = false;
			if (!linksByStartLoc.ContainsKey(source))
				return false;
			foreach (var link in linksByStartLoc[source])
			{
				if (link.Flags.ROUNDABOUT)
				{
					LatLon endLoc;
					if (link.FirstPoint == source)
					{
						endLoc = link.LastPoint;
					}
					else
						endLoc = link.FirstPoint;
					if (endLoc == startLocation)
						found = true;
					else
						found = Search(endLoc);
				}
				if (found)
				{
					intersections.Add(source);
					linkChain.Insert(0, link);
					break;
				}
			}
			// Runs even after the loop is closed. Every visited node, including ones on dead
			// branches, adds at most one to ExitCount.
			foreach (var link in linksByStartLoc[source])
			{
				if (!link.Flags.ROUNDABOUT)
				{
					ExitCount += 1;
					break;
				}
			}
			return found;
		}
		/// <summary>
		/// Sums the polyline lengths of chain links in order and stops after the link whose travel
		/// direction ends at point. Example: links of 20, 30 and 40 m with point at the end of the
		/// second give 50. 'B' links never stop the sum, and an unmatched point gives the whole
		/// ring.
		/// </summary>
		public double GetDistance(LatLon point, DistanceUnit unit)
		{
			double dist = 0;
			foreach (var link in linkChain)
			{
				for (int x = 0; x < link.Points.Length - 1; x++)
				{
					dist += link.Points[x].QuickDistanceTo(link.Points[x + 1], unit);
				}
				if (link.Flags.DIR_TRAVEL == 'F' && link.LastPoint == point)
					break;
				else if (link.Flags.DIR_TRAVEL == 'T' && link.FirstPoint == point)
					break;
			}
			return dist;
		}
	}

	/// <summary>
	/// Follows the route through a roundabout from its entry node to its exit node and emits one
	/// RoundAboutMovementEvent with the exit number.
	/// </summary>
	internal class RoundAboutState : DirectionState
	{
		private readonly IntersectionDescription idEntry;
		/// <summary>
		/// Starts at 1 and goes up by one for every inside node, so it counts the exits reached so
		/// far.
		/// </summary>
		private int exitNumber = 1;

		public RoundAboutState(DirectionStateInfo info, IntersectionDescription interDesc)
			: base(info)
		{
			idEntry = interDesc;
			exitNumber = 1;
		}

		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent,
			Directions directions)
		{
			switch (interDesc.Type)
			{
				case IntersectionType.int_RoundAboutEntry:
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				case IntersectionType.int_RoundAboutExit:
					{
						var ram = new RoundAboutMovementEvent(idEntry, interDesc, directions);
						ram.ExitNumber = exitNumber;
						ram.FirstLink = idEntry.inbound;
						ram.LastLink = interDesc.outbound;
						CalculateTurnDirection(ram);
						var targetStreet = interDesc.ExitStreetName;
						// Example: "Ramp Main St" becomes "Main St" after the prefix is removed
						// and the result is trimmed.
						if (targetStreet.StartsWith("Ramp"))
						{
							targetStreet = targetStreet.Substring("Ramp".Length);
						}
						ram.TargetStreet = targetStreet.Trim();
						if (drivingEvent != null)
						{
							drivingEvent.next = ram;
						}
						drivingEvent = ram;
						// An exit that also has a different second type is consumed again by a
						// fresh DrivingState, with the type shoved and turn flags cleared. Both
						// are restored afterward, and that state's result becomes the next state.
						if (interDesc.SecondType != IntersectionType.int_None &&
							interDesc.SecondType != interDesc.Type)
						{
							var oldLeft = interDesc.TurnLeft;
							var oldRight = interDesc.TurnRight;
							var oldType = interDesc.ShoveType();
							interDesc.TurnRight = interDesc.TurnLeft = false;
							var dirState = new DrivingState(info).Consume(interDesc, ref drivingEvent, directions);
							interDesc.TurnRight = oldRight;
							interDesc.TurnLeft = oldLeft;
							interDesc.UnshoveType(oldType);
							return dirState;
						}
						return new DrivingState(info);
					}
				case IntersectionType.int_RoundAboutInside:
					exitNumber += 1;
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				// A next stop inside the roundabout ends the leg the same way as in DrivingState,
				// except that the ArrivalMovementEvent gets no previous side-street nodes.
				case IntersectionType.int_EndPoint:
					if (directions.CheckIsNextStop(interDesc.Intersection))
					{
						AddDistance(ref drivingEvent, interDesc, directions);
						if (interDesc.IsWaypoint)
						{
							interDesc.AddNote(new WayPointEvent(interDesc, directions));
							return this;
						}
						var arvEvt = new ArrivalMovementEvent(interDesc, directions);
						arvEvt.interDesc = interDesc;
						if (drivingEvent != null)
						{
							drivingEvent.next = arvEvt;
						}
						drivingEvent = arvEvt;

						drivingEvent.next = new ArriveEvent(interDesc, directions);
						drivingEvent = drivingEvent.next;
						return new StartState(info);
					}
					return GetUnhandledIntersection(interDesc, info);
				case IntersectionType.int_4Way:
				case IntersectionType.int_Continue:
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				default:
					return GetUnhandledIntersection(interDesc, info);
			}
		}

		/// <summary>
		/// Classifies the exit first by angle. If that is not definite, it searches the ring from
		/// the entry link's end and uses the local driving side. In left-hand traffic, early exits
		/// are described as left and late ones as right; otherwise the other way round. With
		/// exactly 4 exits it tries the exit number, and otherwise it falls back to the share of
		/// the ring travelled.
		/// </summary>
		private void CalculateTurnDirection(RoundAboutMovementEvent roundAboutMovementEvent)
		{
			SetTurnAngleOptions(roundAboutMovementEvent);
			if (roundAboutMovementEvent.HasDefiniteTurnDirection)
				return;

			var depthFirstRoundAboutSearch = new DepthFirstRoundaboutLinkSearch(roundAboutMovementEvent.FirstLink.LastPoint);

			var country = roundAboutMovementEvent.FirstLink.QueryCountry();
			if (country == Country.Unknown)
				country = roundAboutMovementEvent.LastLink.QueryCountry();
			var drivingSide = SimpleRepository.FindRepository(roundAboutMovementEvent.FirstLink.Street.file).GetDrivingSide(country);
			RoundAboutTurnDirection earlyTurnDirection, lateTurnDirection;
			if (drivingSide == DrivingSide.Left)
			{
				earlyTurnDirection = RoundAboutTurnDirection.Left;
				lateTurnDirection = RoundAboutTurnDirection.Right;
			}
			else
			{
				earlyTurnDirection = RoundAboutTurnDirection.Right;
				lateTurnDirection = RoundAboutTurnDirection.Left;
			}

			if (depthFirstRoundAboutSearch.ExitCount == 4)
			{
				Handle4Exits(roundAboutMovementEvent, earlyTurnDirection, lateTurnDirection);
			}
			if (roundAboutMovementEvent.HasDefiniteTurnDirection)
				return;

			SetBasedOnDistRouted(roundAboutMovementEvent, depthFirstRoundAboutSearch, earlyTurnDirection, lateTurnDirection);
		}





		/// <summary>
		/// Buckets the heading change from the entry link's end to the exit link's start into
		/// 40-degree bands, except for the middle band from -20 to 20. Example: -90 gives Left and
		/// 30 gives MildRight. Beyond ±150 both sides give SharpLeftUTurn.
		/// </summary>
		private void SetTurnAngleOptions(RoundAboutMovementEvent roundAboutMovementEvent)
		{
			var anglePassed = MathUtil.HeadingDiff(roundAboutMovementEvent.FirstLink.GeneralEndHeading,
				roundAboutMovementEvent.LastLink.GeneralStartHeading);
			if (anglePassed < -150)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.SharpLeftUTurn;
			}
			else if (anglePassed < -110)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.SharpLeft;
			}
			else if (anglePassed < -70)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.Left;
			}
			else if (anglePassed < -20)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.MildLeft;
			}
			else if (anglePassed < 20)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.None;
			}
			else if (anglePassed < 70)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.MildRight;
			}
			else if (anglePassed < 110)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.Right;
			}
			else if (anglePassed < 150)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.SharpRight;
			}
			else
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.SharpLeftUTurn;
			}
		}

		/// <summary>
		/// Exits 1 to 4 map to the early side, None, the late side and UTurn. Each candidate
		/// replaces the angle bucket only when it shares a flag bit with it, so the angle still has
		/// to agree.
		/// </summary>
		private void Handle4Exits(RoundAboutMovementEvent roundAboutMovementEvent,
			RoundAboutTurnDirection earlyTurnDirection, RoundAboutTurnDirection lateTurnDirection)
		{
			if ((roundAboutMovementEvent.ExitNumber == 1) &&
				((roundAboutMovementEvent.TurnDirection & earlyTurnDirection) != 0))
			{
				roundAboutMovementEvent.TurnDirection = earlyTurnDirection;
				return;
			}
			if ((roundAboutMovementEvent.ExitNumber == 2) &&
				((roundAboutMovementEvent.TurnDirection & RoundAboutTurnDirection.None) != 0))
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.None;
				return;
			}
			if ((roundAboutMovementEvent.ExitNumber == 3) &&
				((roundAboutMovementEvent.TurnDirection & lateTurnDirection) != 0))
			{
				roundAboutMovementEvent.TurnDirection = lateTurnDirection;
				return;
			}
			if ((roundAboutMovementEvent.ExitNumber == 4) &&
				((roundAboutMovementEvent.TurnDirection & RoundAboutTurnDirection.UTurn) != 0))
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.UTurn;
			}
		}

		/// <summary>
		/// When the entry's outbound link starts at the search start, distEntered sums the whole
		/// chain back to that point, so the ratio is the share of the ring travelled. Example:
		/// exiting after 60 m of a 100 m ring gives 0.6 and None.
		/// </summary>
		private void SetBasedOnDistRouted(RoundAboutMovementEvent roundAboutMovementEvent,
			DepthFirstRoundaboutLinkSearch depthFirstRoundAboutSearch,
			RoundAboutTurnDirection earlyTurnDirection, RoundAboutTurnDirection lateTurnDirection)
		{
			// If all fails, base on how far you've routed around the roundabout
			double distEntered = depthFirstRoundAboutSearch.GetDistance(idEntry.outbound.FirstPoint, DistanceUnit.METERS);
			double distExited = depthFirstRoundAboutSearch.GetDistance(roundAboutMovementEvent.LastLink.FirstPoint,
				DistanceUnit.METERS);
			double distRatio = distExited/distEntered;

			if (distRatio < 0.25)
			{
				roundAboutMovementEvent.TurnDirection = earlyTurnDirection;
			}
			else if (distRatio < 0.70)
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.None;
			}
			else if (distRatio < 0.85)
			{
				roundAboutMovementEvent.TurnDirection = lateTurnDirection;
			}
			else
			{
				roundAboutMovementEvent.TurnDirection = RoundAboutTurnDirection.UTurn;
			}
		}
	}
}
