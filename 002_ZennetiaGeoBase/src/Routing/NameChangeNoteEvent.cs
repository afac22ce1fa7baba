using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The street's name changes.
	/// </summary>
	[Unobfuscated]
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class NameChangeNoteEvent : DrivingNoteEvent
	{
		protected NameChangeNoteEvent() { }

		public NameChangeNoteEvent(IntersectionDescription where, Directions directions)
			: base(where, directions)
		{
			// The name the road takes on from here.
			TargetStreet = where.ExitStreetName;
		}

		public override NoteType GetNoteType()
		{
			return NoteType.NameChange;
		}

		public override Note CreateNote()
		{
			var note = new NameChangeNote(this);
			m_Direction = note;
			Loc = location;
			return note;
		}
	}
}
