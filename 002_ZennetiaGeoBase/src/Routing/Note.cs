/*
 * Wraps a driving note event as a route direction, fixing its note type at construction and
 * reporting its distance in the event's units.
 */
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	[JSONSerializable]
	[JSONSerializeVersionSpecific(VersionLessThan = "3.5", SerializeAs = "Zennetia.GeoBase.Routing.Note")]
	public class Note : Direction
	{
		[Serialize]
		private DrivingNoteEvent dir;
		[Serialize]
		private NoteType noteType;

		public override DrivingEvent Dir { get { return dir; } }
		internal Note(DrivingNoteEvent d) { dir = d; noteType = dir.GetNoteType(); }
		public NoteType NoteType { get { return noteType; } }
		protected Note() { }
		public override string XmlDirectionId { get { return string.Empty; } }
		/// <summary>
		/// A new value is built on each read from the event's raw distance and units.
		/// </summary>
		public DistanceValue NoteDistance { get { return new DistanceValue(dir.NoteDistance, Dir.Units); } }
	}
}
