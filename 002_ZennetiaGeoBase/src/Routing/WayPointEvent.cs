/*
 * Event that reports an approaching waypoint and builds the matching note.
 */
namespace Zennetia.GeoBase.Routing
{
using System;

#pragma warning disable 1591


	[Serializable]
	[Zennetia.GeoBase.Internal.JSONSerializable]
	public class WayPointEvent : DrivingNoteEvent {
		private WayPointEvent() : base() {}

		public WayPointEvent (IntersectionDescription where, Directions directions) : base (where, directions)
		{
		}

		public override NoteType GetNoteType ()
		{
			return NoteType.WayPointApproaching;
		}

		public override Note CreateNote ()
		{
			// Keeps the new note in the inherited m_Direction field and sets Loc from location
			// before returning the same object as a Note.
			m_Direction = new WayPointNote (this);
			Loc = location;
			return (Note)m_Direction;
		}
	}
}
