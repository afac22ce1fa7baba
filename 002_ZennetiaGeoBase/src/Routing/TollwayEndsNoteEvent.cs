using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A toll road ends.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class TollwayEndsNoteEvent : DrivingNoteEvent
	{
		protected TollwayEndsNoteEvent() { }

		public TollwayEndsNoteEvent(IntersectionDescription where, Directions directions)
			: base(where, directions)
		{
		}

		public override NoteType GetNoteType()
		{
			return NoteType.TollwayEnds;
		}

		public override Note CreateNote()
		{
			var note = new Note(this);
			m_Direction = note;
			// Loc comes from location only when the note is created, not in the constructor.
			Loc = location;
			return note;
		}
	}
}
