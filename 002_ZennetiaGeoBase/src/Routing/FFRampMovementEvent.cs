using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Changing freeways by a ramp.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FFRampMovementEvent : RampMovementEvent
	{
		protected FFRampMovementEvent() { }

		public FFRampMovementEvent(IntersectionDescription intr, Directions directions)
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
			return MovementType.ChangeFreeways | TurnDirection;
		}

		public override Movement CreateMovement()
		{
			m_Direction = new FFRampMovement(this);
			return (Movement)m_Direction;
		}
	}
}
