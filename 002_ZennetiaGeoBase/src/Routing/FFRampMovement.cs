using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Changing freeways by a ramp.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FFRampMovement : RampMovement
	{
		private FFRampMovement() { }

		internal FFRampMovement(FFRampMovementEvent ev)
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
