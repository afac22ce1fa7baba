using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The freeway ends.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class FreewayEndsNoteEvent : DrivingNoteEvent
	{
		protected FreewayEndsNoteEvent() { }

		public FreewayEndsNoteEvent(IntersectionDescription where, Directions directions)
			: base(where, directions)
		{
		}

		public override NoteType GetNoteType()
		{
			return NoteType.FreewayEnds;
		}

		public override Note CreateNote()
		{
			var note = new Note(this);
			m_Direction = note;
			// Loc takes location only when the note is built, not in the constructor.
			Loc = location;
			return note;
		}
	}
}
