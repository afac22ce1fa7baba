using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Boarding, leaving or changing a ferry.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FerryMovement : Movement
	{
		private FerryMovement() { }

		internal FerryMovement(FerryMovementEvent ev)
			: base(ev)
		{
		}

		public override string XmlDirectionId
		{
			get
			{
				// EmbarkFerry is tested first, so a type carrying both flags reads as taking the
				// ferry. One with neither reads as changing.
				if ((MovementType & MovementType.EmbarkFerry) != 0)
					return "gb_take_ferry";
				if ((MovementType & MovementType.DisembarkFerry) != 0)
					return "gb_leave_ferry";
				return "gb_change_ferry";
			}
		}
	}
}
