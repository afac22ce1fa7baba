/*
 * Follows a route along a ramp from its starting description until the ramp exit, then hands over
 * to a DrivingState. Splits met on the ramp are held in interimEvents rather than chained at once.
 * At the exit, one ramp movement event is chosen by whether the entry and exit streets are
 * freeways and chained after the tail, and the held events follow it in order. A sharp exit may
 * add a turn event, which can be flagged as an illegal U-turn. A description that also carries a
 * second type is passed on to the DrivingState before returning.
 */
using System.Collections.Generic;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>The storytelling state of the directions engine for processing a Ramp.</summary>
	class RampState : DirectionState
	{
		/// <summary>
		/// Description where the ramp began; it supplies the exit name, the first link and whether
		/// the entry street is a freeway.
		/// </summary>
		private IntersectionDescription idStart;
		/// <summary>
		/// Events found on the ramp, kept across Consume calls and chained after the ramp event at
		/// the exit.
		/// </summary>
		private List<DrivingEvent> interimEvents = new List<DrivingEvent>();
		public RampState(DirectionStateInfo info, IntersectionDescription _id_start) : base(info)
		{
			idStart = _id_start;
		}
		public override DirectionState Consume(IntersectionDescription interDesc, ref DrivingEvent drivingEvent, Directions directions)
		{
			if (interDesc.Type == IntersectionType.int_EndPoint && interDesc.last != null && directions.CheckIsNextStop(interDesc.Intersection) && interDesc.last.Type != IntersectionType.int_EndPoint)//arrived
			{
				if (interDesc.IsWaypoint)
				{
					interDesc.AddNote(new WayPointEvent(interDesc, directions));
					return this;
				}
				else
				{
					var ame = new ArrivalMovementEvent(interDesc.last, directions);
					ame.interDesc = interDesc.last;
					if (drivingEvent != null)
						drivingEvent.next = ame;
					drivingEvent = ame;
					drivingEvent.next = new ArriveEvent(interDesc, directions);
					drivingEvent = drivingEvent.next;
					return new StartState(info);
				}
			}

			switch (interDesc.Type)
			{
				case IntersectionType.int_RampExit:
					{
						DirectionState	ds;
						RampMovementEvent rme = null;
						// When the current event already targets the exit street, no ramp event is
						// made, distance is added from idStart, and rme stays null.
						if (idStart.EnterStreetFreeway && interDesc.ExitStreetFreeway) //Freeway-To-Freeway transitions
						{
							if (drivingEvent.TargetStreet != interDesc.ExitStreetName)
							{
								var ffrme		= new FFRampMovementEvent(idStart, directions);
								rme				= ffrme;
								
								// Exit number from the start's exit name: "Ramp 12A" becomes "
								// 12A" and then "12A"; a name of exactly "Ramp" sets none, and a
								// name without the prefix is only trimmed.
								if (idStart.ExitStreetName != "Ramp")
									{
									string	el	= idStart.ExitStreetName;
									
									if (el.StartsWith("Ramp"))
										el = el.Substring("Ramp".Length);

									ffrme.ExitNumber = el.Trim();
									}
								  
								ffrme.TargetStreet  = interDesc.ExitStreetName;
								ffrme.LastLink		= interDesc.outbound;
								ffrme.FirstLink		= idStart.inbound;
								ffrme.heading		= interDesc.ExitHeading;
								// Distance goes through the current tail before the ramp event is
								// attached and becomes the new tail.
								AddDistance(ref	drivingEvent, interDesc, directions);

								if (drivingEvent != null) drivingEvent.next = ffrme;
								drivingEvent = ffrme;
							}
							else
							{
								AddDistance(ref	drivingEvent, idStart, directions);
							}
							ds = new DrivingState(info);
						}
						else if (interDesc.ExitStreetFreeway) //Slip-Freeway transitions
						{
							// A slip ramp onto a freeway gets no exit number.
							var sfrme		= new SFRampMovementEvent(idStart, directions);
							rme				= sfrme;
							sfrme.LastLink	= interDesc.outbound;
							sfrme.FirstLink	= idStart.inbound;
							sfrme.TargetStreet = interDesc.ExitStreetName;
							sfrme.heading	= interDesc.ExitHeading;
							AddDistance(ref drivingEvent, interDesc, directions);

							if(drivingEvent != null) drivingEvent.next = sfrme;
							drivingEvent = sfrme;
							ds = new DrivingState(info);
						}
						else //Freeway - Street transitions
						{
							// Any exit to a street that is not a freeway takes this branch.
							var fsrme		= new FSRampMovementEvent(idStart, directions);
							rme				= fsrme;
							
							if (idStart.ExitStreetName != "Ramp")
								{
								string	el	= idStart.ExitStreetName;
								
								if (el.StartsWith("Ramp"))
									el = el.Substring("Ramp".Length);

								fsrme.ExitNumber = el.Trim();
								}

							fsrme.TargetStreet	= interDesc.ExitStreetName;
							// Only this event keeps the exit description, and the turn check below
							// reads its entry and exit headings.
							fsrme.interDesc		= interDesc;
							
							fsrme.LastLink		= interDesc.outbound;
							fsrme.FirstLink		= idStart.inbound;
							
							fsrme.heading		= interDesc.ExitHeading;
							
							AddDistance(ref drivingEvent, interDesc, directions);

							if (drivingEvent != null) drivingEvent.next = fsrme;
							drivingEvent = fsrme;
							ds = new DrivingState(info);
						}

						// Held split events follow the ramp event in the order they were found.
						foreach (DrivingEvent de in interimEvents)
						{
							drivingEvent.next = de;
							drivingEvent = de;
						}

						// With no second type, or the same one, the ramp ends here; otherwise the
						// turn check is skipped.
						if (interDesc.SecondType == IntersectionType.int_None || interDesc.SecondType == interDesc.Type)
						{
							// process heading difference [headings at entry and exit for the ramp intersection] and possibly create a TurnMovementEvent.
							FSRampMovementEvent fsrme = rme as FSRampMovementEvent;
							if (fsrme != null)
							{
								//the following is an important calculation because it is the factor which determines if we need to add a turn event after the link.
								double headingDiff = MathUtil.HeadingDiff(fsrme.interDesc.EntryHeading, fsrme.interDesc.ExitHeading);
								// A heading difference of 60 exceeds 35 and adds a turn event; one
								// of 20 does not.
								if (System.Math.Abs(headingDiff) > 35)    //Entry heading and exit heading differ by more than 35 degrees, need to add turn event after the link
								{
									if (interDesc.TurnLeft || interDesc.TurnRight)	//somewhat safety check, should always be the case
									{
										TurnMovementEvent tme = new TurnMovementEvent(fsrme.interDesc, directions);
										if (drivingEvent != null) 
											drivingEvent.next = tme;
										drivingEvent = tme;

										tme.heading = interDesc.ExitHeading;
										interimEvents.Add(tme);
										
										// The turn gets zero lefts and rights, both marked
										// confident.
										tme.NumLefts						= 0;
										tme.NumRights						= 0;
										tme.ConfidentAboutNumLefts			= true;
										tme.ConfidentAboutNumRights			= true;
										tme.InterDesc						= interDesc;

										// drivingEvent is now the turn event, so its
										// intersection's inbound link is used when the previous
										// description changes name, and the one before it
										// otherwise.
										if(interDesc.last.ChangesName)
											tme.FirstLink					= drivingEvent.inter.inbound;
										else
											tme.FirstLink					= drivingEvent.inter.last.inbound;
								
										tme.LastLink						= drivingEvent.inter.outbound;									
										
										if(tme.IsUTurn)
										{
											// The U-turn is remembered when the strategy forbids
											// it at this spot or charges an internal penalty; the
											// OR means a true IsIllegal is never reset.
											if(info.Strategy.AllowUTurn(tme.FirstLink.m_To.Inter.IsDeadend()) == false || info.Strategy.InternalUTurnPenaltyCentiseconds != 0)
											{
												bool	illegal			= info.RememberUturn(tme);
												interDesc.IsIllegal		|= illegal;
											}
										}
									}
								}
							}
							return ds;
						}
						else // need to process first intersection then secondary intersection
						{
							// The type saved by ShoveType is given back to UnshoveType after the
							// driving state consumes the description.
							IntersectionType iType = interDesc.ShoveType();
							ds = ds.Consume(interDesc, ref drivingEvent, directions);
							interDesc.UnshoveType(iType);
							return ds;
						}
					}
				case IntersectionType.int_YSplit:
				case IntersectionType.int_T:
					// Only the first other link is checked; fromSl is 'F' when that link starts at
					// this location, and it counts if it is two-way or its travel flag matches
					// fromSl.
					if (interDesc.OtherLinks.Count != 0)
					{
						StreetLink sl		= interDesc.OtherLinks[0];
						char fromSl = 'T';

						if (sl.FirstPoint.Equals(interDesc.loc))
							fromSl = 'F';

						if (sl.Flags.DIR_TRAVEL == 'B' || sl.Flags.DIR_TRAVEL == fromSl)
						{
							double headingDiff = MathUtil.HeadingDiff(interDesc.EntryHeading, interDesc.OtherHeadings[0]);
							// A split event is held when the other branch differs by under 70
							// degrees or the movement exceeds 4 degrees; a difference of 100 with
							// a movement of 2 adds none.
							if (System.Math.Abs(headingDiff) < 70 || System.Math.Abs(interDesc.MovementDegrees) > 4) //turning in same direction as the exit ramp
							{
								var	sme		= new SplitMovementEvent(interDesc, directions);
								sme.interDesc	= interDesc;
								sme.heading		= interDesc.ExitHeading;
								interimEvents.Add(sme);
							}
						}
					}
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				case IntersectionType.int_YJoin:
				case IntersectionType.int_4Way:
				case IntersectionType.int_Complex:
				case IntersectionType.int_SkipBypass:
				case IntersectionType.int_UTurn:
				case IntersectionType.int_InsideIntersection:
				case IntersectionType.int_Continue:
					// Other intersections on a ramp only add distance and keep this state.
					AddDistance(ref drivingEvent, interDesc, directions);
					return this;
				default:
					return GetUnhandledIntersection(interDesc, info);
			}
		}
	}
}
