using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Keeping to one side where the road splits.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class SplitMovement : Movement
	{
		private SplitMovement() { }

		internal SplitMovement(SplitMovementEvent ev, IntersectionDescription idesc)
			: base(ev)
		{
			var type = ev.GetMovementType();
			// Left wins when both the left and right bits are set. Neither bit gives None.
			Direction = (type & MovementType.Left) != 0 ? Navigation.TurnDirection.Left
				: (type & MovementType.Right) != 0 ? Navigation.TurnDirection.Right
				: Navigation.TurnDirection.None;
		}

		[Serialize]
		public Navigation.TurnDirection Direction { get; private set; }

		public override string XmlDirectionId { get { return "gb_keep"; } }
	}
}
