using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The route crosses into another state or country.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class StateChangesNoteEvent : DrivingNoteEvent
	{
		protected StateChangesNoteEvent() { }

		/// <param name="loc">Where the border is crossed.</param>
		/// <param name="region">The state entered.</param>
		/// <param name="country">The country entered.</param>
		public StateChangesNoteEvent(LatLon loc, string region, IntersectionDescription where, Country country, Directions directions)
			: base(where, directions)
		{
			Loc = loc;
			Region = region;
			Country = country;
		}

		[Serialize]
		public string Region { get; private set; }

		[Serialize]
		public Country Country { get; private set; }

		public override NoteType GetNoteType()
		{
			return NoteType.StateChange;
		}

		public override Note CreateNote()
		{
			var note = new Note(this);
			m_Direction = note;
			return note;
		}
	}
}
