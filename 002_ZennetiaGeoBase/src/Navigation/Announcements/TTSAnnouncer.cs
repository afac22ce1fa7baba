/*
 * Announcer base that names its thread after the culture and loads that culture's lang.xml bundle
 * from the given directory into a TTS generator.
 */
namespace Zennetia.GeoBase.Navigation.Announcements
{
	using System;
	using Internationalization;

	public abstract class TTSAnnouncer : Announcer
	{
		public TTSAnnouncer(string path, string cultureName, bool debugMode)
			: base("TTSAnnouncer (" + cultureName + ") Thread", debugMode)
		{
			AnnouncementGenerator = new TTSAnnouncementGenerator
			{
				Bundle = new DirectoryMessagesBundle(path, "lang.xml", cultureName, debugMode)
			};

			// Construction fails when the bundle has no TTSAnnouncements messages.
			if (!(AnnouncementGenerator as TTSAnnouncementGenerator).SupportsTTS)
			{
				throw new InvalidOperationException("TTS is not supported for this culture");
			}
		}
	}
}
