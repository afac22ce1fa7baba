using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Leaving a freeway by an exit ramp to a street.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FSRampMovementEvent : RampMovementEvent
	{
		protected FSRampMovementEvent() { }

		public FSRampMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
		}

		/// <summary>The intersection the ramp leaves at.</summary>
		public IntersectionDescription interDesc
		{
			get { return inter; }
			set { inter = value; }
		}

		/// <summary>The number of the exit as signed, e.g. "12b"; null when it has none.</summary>
		[Serialize]
		public string ExitNumber { get; set; }

		public override MovementType GetMovementType()
		{
			return MovementType.LeaveFreeway | TurnDirection;
		}

		public override Movement CreateMovement()
		{
			m_Direction = new FSRampMovement(this);
			return (Movement)m_Direction;
		}
	}
}
