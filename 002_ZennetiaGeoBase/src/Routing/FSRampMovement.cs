using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Leaving a freeway by an exit ramp.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FSRampMovement : RampMovement
	{
		private FSRampMovement() { }

		internal FSRampMovement(FSRampMovementEvent ev)
			: base(ev)
		{
			ExitNumber = ev.ExitNumber;
		}

		/// <summary>The number of the exit as signed; null when it has none.</summary>
		[Serialize]
		public string ExitNumber { get; private set; }

		public override string XmlDirectionId { get { return "gb_take_exit"; } }
	}
}
