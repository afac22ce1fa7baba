using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Joining a freeway by a ramp.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class SFRampMovement : RampMovement
	{
		private SFRampMovement() { }

		internal SFRampMovement(SFRampMovementEvent ev)
			: base(ev)
		{
		}

		public override string XmlDirectionId { get { return "gb_take_ramp"; } }
	}
}
