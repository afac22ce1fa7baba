using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Boarding, leaving or changing a ferry (the intersection's type says which).
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FerryMovementEvent : MovementEvent
	{
		protected FerryMovementEvent() { }

		public FerryMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
		}

		public override MovementType GetMovementType()
		{
			// Any intersection type other than the two named gives ChangeFerry, even one that is
			// not a ferry type.
			switch (inter.Type)
			{
				case IntersectionType.int_EmbarkFerry:
					return MovementType.EmbarkFerry;
				case IntersectionType.int_DisembarkFerry:
					return MovementType.DisembarkFerry;
				default:
					return MovementType.ChangeFerry;
			}
		}

		public override Movement CreateMovement()
		{
			// Each call replaces the movement kept in m_Direction.
			m_Direction = new FerryMovement(this);
			return (Movement)m_Direction;
		}
	}
}
