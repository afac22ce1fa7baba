using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A movement by a ramp, on or off a freeway or between two.
	/// </summary>
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public abstract class RampMovement : Movement
	{
		protected RampMovement() { }

		internal RampMovement(RampMovementEvent ev)
			: base(ev)
		{
			TurnDirection = ev.TurnDirection;
		}

		[Serialize]
		public MovementType TurnDirection { get; private set; }
	}
}
