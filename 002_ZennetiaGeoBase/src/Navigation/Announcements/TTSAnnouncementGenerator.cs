/*
 * Specializes the XML generator to read phrases from the bundle's TTSAnnouncements messages and to
 * create TTS instructions that call back into that lookup.
 */
namespace Zennetia.GeoBase.Navigation.Announcements
{
	using Internationalization;
	using Routing;

	internal class TTSAnnouncementGenerator : XmlAnnouncementGenerator
	{
		internal bool SupportsTTS
		{
			get
			{
				return Bundle.SupportsMessageType("TTSAnnouncements");
			}
		}

		internal override LazyString GetAnnouncement(string phrase, object obj)
		{
			return Bundle.GetLazyString("TTSAnnouncements", phrase, obj);
		}

		internal override Instruction CreateInstruction()
		{
			return new TTSXmlInstruction(GetAnnouncement);
		}
	}
}
