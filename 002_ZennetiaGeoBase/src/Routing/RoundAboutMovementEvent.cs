using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Going round a roundabout: where it is entered, the exit taken and the direction it leads.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class RoundAboutMovementEvent : MovementEvent
	{
		protected RoundAboutMovementEvent() { }

		/// <param name="entry">The intersection the roundabout is entered at.</param>
		/// <param name="intr">The intersection it is left at.</param>
		public RoundAboutMovementEvent(IntersectionDescription entry, IntersectionDescription intr, Directions directions)
			: base(intr, directions)
		{
			Entry = entry;
			TurnDirection = RoundAboutTurnDirection.None;
		}

		public IntersectionDescription Entry { get; private set; }

		/// <summary>The exit taken, counting from the entry: 1 is the first.</summary>
		[Serialize]
		public int ExitNumber { get; set; }

		[Serialize]
		public RoundAboutTurnDirection TurnDirection { get; set; }

		/// <summary>True when the direction is one of Left, Right, None and UTurn, not a class between two.</summary>
		public bool HasDefiniteTurnDirection
		{
			get
			{
				return TurnDirection == RoundAboutTurnDirection.Left || TurnDirection == RoundAboutTurnDirection.Right
					|| TurnDirection == RoundAboutTurnDirection.None || TurnDirection == RoundAboutTurnDirection.UTurn;
			}
		}

		/// <summary>Roundabout, with the exit number in the low bits.</summary>
		public override MovementType GetMovementType()
		{
			return MovementType.Roundabout | (MovementType)ExitNumber;
		}

		public override Movement CreateMovement()
		{
			m_Direction = new RoundAboutMovement(this);
			return (Movement)m_Direction;
		}
	}
}
