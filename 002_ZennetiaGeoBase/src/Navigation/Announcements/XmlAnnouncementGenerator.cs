/*
 * Builds announcements by looking up phrase keys in Bundle's Announcements messages, so Bundle
 * must be set before use. The instructions it creates call back into GetAnnouncement, so
 * overriding that method changes both.
 */
namespace Zennetia.GeoBase.Navigation.Announcements
{
	using Internationalization;
	using Routing;

	internal class XmlAnnouncementGenerator : AnnouncementGenerator
	{
		internal MessagesBundle Bundle;

		internal override Instruction CreateInstruction()
		{
			return new XmlInstruction(GetAnnouncement);
		}

		internal virtual LazyString GetAnnouncement(string phrase, object obj)
		{
			return Bundle.GetLazyString("Announcements", phrase, obj);
		}

		protected override LazyString GetDoubleAnnouncement(Instruction instruction)
		{
			// The instruction itself is the phrase argument.
			return GetAnnouncement("gb_two_instructions", instruction);
		}

		internal override LazyString GetBellAnnouncement()
		{
			return GetAnnouncement("gb_bell", null);
		}

		internal override LazyString GetClickAnnouncement()
		{
			return GetAnnouncement("gb_click", null);
		}
	}
}
