using System;
using Zennetia.GeoBase.Navigation;
using Math = System.Math;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Raw turn event data; IsUTurn and GetMovementType classify it from the intersection angle and
	/// road flags.
	/// </summary>
	[JSONSerializable,Preserve(AllMembers=true)] public class TurnMovementEvent : MovementEvent
	{
		protected TurnMovementEvent()
			:base()
		{
		}

		public TurnMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
			idesc = intr;
		}

		[Serialize]				  public int NumLefts;
		[Serialize]				  public int NumRights;
		[Serialize]				  public string PrevLeft;
		[Serialize]				  public string PrevRight;
		[Serialize]				  public bool TurnLeft;
		[Serialize]				  public bool TurnRight;
		[Serialize]				  bool m_EndOfStreet;
		[Serialize(OnlyIf = GeoStreamMode.Navigation)] IntersectionDescription idesc;

		public bool ConfidentAboutNumLefts = true;
		public bool ConfidentAboutNumRights = true;

		/// <summary>
		/// Setting the description also copies its exit street, turn sides and end-of-street flag;
		/// it must not be null.
		/// </summary>
		public IntersectionDescription InterDesc
		{
			get { return idesc; }
			set
			{
				idesc = value;
				TargetStreet = idesc.ExitStreetName;
				TurnLeft = idesc.TurnLeft;
				TurnRight = idesc.TurnRight;
				m_EndOfStreet = idesc.EndOfStreet;
			}
		}
		public bool IsUTurn
		{
			get
			{
				if (idesc.Type == IntersectionType.int_UTurn)
					return true;
				
				//------------------------------------------------------------
				// Walking segments have no bearing on u-turns at all.  
				// The vehicle doesn't make a turn even if the geometry
				// of the segments would suggest otherwise.
				//------------------------------------------------------------
				if ((FirstLink.m_From.isRealIntersection() || FirstLink.m_To.isRealIntersection()) &&
					(LastLink.m_From.isRealIntersection() || LastLink.m_To.isRealIntersection()))
				{
					var degrees = Math.Abs(idesc.MovementDegrees);

					// More than 170 degrees is always a uturn
					if (degrees > 170d)
					{
						return true;
					}

					// Between 135 and 170 degrees we have make a decision
					// Whether it's an actual uturn, or if it's a two part
					// continue onto instruction
					if (degrees > (180d - 45d))
					{
						// Get the flags from the arrow segments
						RouteFlag firstFlags = idesc.inbound.Flags;
						RouteFlag lastFlags = idesc.outbound.Flags;
						RouteFlag curFlags = null;
						RouteFlag nextFlags = null;

						bool haveCur = false;
						bool haveNext = false;

						// If we have a segment prior to the inbound, store that segments flags
						if (FirstLink != idesc.inbound)
						{
							curFlags = FirstLink.Flags;
							haveCur = true;
						}

						// If we have a segment after the outbound, store that segments flags
						if (LastLink != idesc.outbound)
						{
							nextFlags = LastLink.Flags;
							haveNext = true;
						}

						bool curMultiDigit = false;
						bool nextMultiDigit = false;
						bool curInterInter = false;
						bool nextInterInter = false;

						if (firstFlags != null)
						{
							curMultiDigit |= firstFlags.MULTIDIGIT;
							curInterInter |= firstFlags.INTERINTER;
						}

						if (lastFlags != null)
						{
							nextMultiDigit |= lastFlags.MULTIDIGIT;
							nextInterInter |= lastFlags.INTERINTER;
						}

						if (curFlags != null)
						{
							curMultiDigit |= curFlags.MULTIDIGIT;
							curInterInter |= curFlags.INTERINTER;
						}

						if (nextFlags != null)
						{
							nextMultiDigit |= nextFlags.MULTIDIGIT;
							nextInterInter |= nextFlags.INTERINTER;
						}

						bool bothMultiDigit = curMultiDigit && nextMultiDigit;
						bool bothInterInter = curInterInter && nextInterInter;

						// check if next and last are not inbound or outbound segments, if they ARE, the value will be true
						// before && with logical inverse, then && with the bool for both being multi digit
						// NOTE: Multi-digit == divider road
						return bothMultiDigit && !((!haveCur && !haveNext) && bothInterInter);
					}
					// Less than 135 degrees we assume no uturn
					return false;
				}
				return false;
			}
		}

		public override global::Zennetia.GeoBase.Routing.MovementType GetMovementType()
		{
			var type = MovementType.Turn;

			var degrees = Math.Abs(idesc.MovementDegrees);
			// Unlike IsUTurn, this ignores whether the links touch real intersections.
			if (degrees > 170)
			{
				type |= MovementType.UTurn;
				return type;
			}

			//if it's something greater than 135, we need to do some more checking to see if it's a one or two part instruction
			if (degrees > 135d)
			{
				var intFlags = idesc.inbound.Flags;
				var outFlags = idesc.outbound.Flags;
				if (intFlags != null && outFlags != null)
				{
					if (outFlags.MULTIDIGIT && intFlags.MULTIDIGIT)
					{
						type |= MovementType.UTurn;
						return type;
					}
				}
			}

			// Both sides set means a straight movement, its rotation chosen by the sign of the
			// angle.
			if (TurnLeft && TurnRight)
				type |= idesc.MovementDegrees > 0 ? MovementType.StraightClockwise : MovementType.StraightAntiClockwise;
			else if (TurnLeft)
				type |= MovementType.Left;
			else if (TurnRight)
				type |= MovementType.Right;

			return type;
		}

		public int GetTurnNum()
		{
			// Counts the turns already passed plus this one: NumLefts 2 gives turn 3.
			if (TurnLeft)
				return NumLefts + 1;
			else if (TurnRight)
				return NumRights + 1;
			else
				return 0;
		}

		public bool EndOfStreet { get { return m_EndOfStreet; } }

		public override Movement CreateMovement()
		{
			// Keeps the created movement in m_Direction as well as returning it.
			m_Direction = new TurnMovement(this, InterDesc);
			return (Movement)m_Direction;
		}
	}
}
