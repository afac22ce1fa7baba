using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// The note that the street's name changes.
	/// </summary>
	[JSONSerializable]
	[Preserve(AllMembers = true)]
	public class NameChangeNote : Note
	{
		internal NameChangeNote(NameChangeNoteEvent ev) : base(ev) { }

		private NameChangeNote() { }

		public override string XmlDirectionId { get { return "gb_name_changes_to"; } }
	}
}
