/*
 * Builds the serializable closing "arrive" instruction of a route from an arrival event. It takes
 * the destination text from the route stop, or failing that from an intersection address. When the
 * last link is off-street, it also picks a turn side and the previous street name from the final
 * intersection's movement angle. The constructor then adds up exit distances from that side
 * intersection to the final one and stores the total, which PrevDistance reports in the
 * direction's units. A private constructor serves deserialization.
 */
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Navigation;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class ArrivalMovement : Movement
	{
		/// <summary>
		/// Compared against the last link's length in meters: a 4 m final link gives no Direction,
		/// but PrevStreet is still filled in.
		/// </summary>
		const int MinDistanceForArrivalTurn = 5; // In Meters

		#region Serilizable Properties

		[Serialize]
		public string Destination
		{
			get; private set;
		}

		[Serialize]
		public string Number
		{
			get; private set;
		}

		[Serialize]
		public TurnDirection Direction
		{
			get; private set;
		}

		/// <summary>
		/// Backing number for PrevDistance; the setter converts the incoming value to radians using
		/// the primary unit of its units, and the getter wraps the stored number with Dir.Units.
		/// </summary>
		double m_prevDistanceRadians;

		[Serialize]
		public DistanceValue PrevDistance
		{
			get { return new DistanceValue(m_prevDistanceRadians, Dir.Units); }

			set
			{
				var unit = DistanceValue.FindPrimaryDistanceUnit(value.Units);
				m_prevDistanceRadians = MathUtil.UnitsToRadians(value.Value, unit);
			}
		}


		[Serialize]
		public string PrevStreet
		{
			get;
			private set;
		}

		#endregion

		public override string XmlDirectionId
		{
			get { return "gb_arrival_instruction"; }
		}

		public ArrivalMovement(ArrivalMovementEvent movement)
			: base(movement)
		{
			IntersectionDescription to = null;

			// movement.next must be an ArriveEvent; otherwise the "as" cast gives null and reading
			// RouteStop throws.
			var arriveEvent = (movement.next as ArriveEvent).RouteStop;
			
			IntersectionDescription dest;

			// A non-empty stop description wins and carries no street number; otherwise the
			// address of the next intersection is used, or of this one when there is no next.
			if (arriveEvent != null && arriveEvent.Description != null && arriveEvent.Description != string.Empty)
			{
				Destination = arriveEvent.Description;
				Number = null;
			}
			else
			{
				if (movement.inter.next != null)
				{
					dest = movement.interDesc.next;
				}
				else
				{
					dest = movement.interDesc;
				}

				var destAddress = dest.Intersection.DirectionsGenerationAddress;

				// Intersections without a stored address fall back to reverse geocoding their
				// location.
				if (destAddress == null)
				{
					destAddress = GeoCoder.ReverseGeoCode(dest.loc);
				}

				// Only the first name is used, so Names must hold at least one entry.
				Destination = destAddress.Names[0];
				Number = destAddress.StreetNumberFull;
			}



			Direction = TurnDirection.None;
			PrevStreet = string.Empty;
			// Only an off-street final link yields a turn side and previous street.
			if (movement.LastLink.OffStreet)
			{
				double dist = Dir.LastLink.CalculateDistance(DistanceUnit.METERS);

				bool shouldTurn = dist > MinDistanceForArrivalTurn;

				// Angles from -45 to 45 inclusive match neither branch, which leaves Direction
				// None, PrevStreet empty and 'to' null, so the summed distance stays 0.
				if (movement.interDesc.MovementDegrees < -45)
				{
					if (shouldTurn)
					{
						Direction = TurnDirection.Left;
					}

					if (movement.PrevLeft != null && movement.PrevLeft.LeftStreetNameDetails != null)
						PrevStreet = movement.PrevLeft.LeftStreetNameDetails.ConcatenatedName;
					to = movement.PrevLeft;
				}
				else if (movement.interDesc.MovementDegrees > 45)
				{
					if (shouldTurn)
					{
						Direction = TurnDirection.Right;
					}

					if (movement.PrevRight != null && movement.PrevRight.RightStreetNameDetails != null)
						PrevStreet = movement.PrevRight.RightStreetNameDetails.ConcatenatedName;
					to = movement.PrevRight;
				}
			}
			// Work out total length
			double cost = 0;
			// Follows the next chain from the side intersection until it reaches interDesc or the
			// chain ends, adding each exit distance on the way.
			for (; to != null && to != movement.interDesc; to = to.next)
			{
				cost += to.ExitDistance;
			}

			m_prevDistanceRadians = cost;
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		private ArrivalMovement()
		{
		}
	}
}
