using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// A toll road begins.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class TollwayBeginsNoteEvent : DrivingNoteEvent
	{
		protected TollwayBeginsNoteEvent() { }

		public TollwayBeginsNoteEvent(IntersectionDescription where, Directions directions)
			: base(where, directions)
		{
		}

		public override NoteType GetNoteType()
		{
			return NoteType.TollwayBegins;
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
