using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Going round a roundabout to an exit.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class RoundAboutMovement : Movement
	{
		private RoundAboutMovement() { }

		internal RoundAboutMovement(RoundAboutMovementEvent ev)
			: base(ev)
		{
			// Both values are copied once. Later changes to the event do not reach the movement.
			ExitNumber = ev.ExitNumber;
			TurnDirection = ev.TurnDirection;
		}

		[Serialize]
		public int ExitNumber { get; private set; }

		[Serialize]
		public RoundAboutTurnDirection TurnDirection { get; private set; }

		public override string XmlDirectionId { get { return "gb_roundabout"; } }
	}
}
