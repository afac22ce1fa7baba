using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The last movement of a leg: reaching its stop, with the intersections passed just before.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class ArrivalMovementEvent : MovementEvent
	{
		protected ArrivalMovementEvent() { }

		public ArrivalMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
		}

		/// <summary>The intersection the stop is reached at.</summary>
		public IntersectionDescription interDesc
		{
			get { return inter; }
			set { inter = value; }
		}

		/// <summary>The last intersection before the stop with a street on the left.</summary>
		public IntersectionDescription PrevLeft;

		/// <summary>The last intersection before the stop with a street on the right.</summary>
		public IntersectionDescription PrevRight;

		public override MovementType GetMovementType()
		{
			return MovementType.Arrive;
		}

		public override Movement CreateMovement()
		{
			m_Direction = new ArrivalMovement(this);
			return (Movement)m_Direction;
		}
	}
}
