/*
 * Wires a wave announcer to an XML message bundle loaded from the "lang.xml" files of a language
 * directory. Every public constructor funnels into the path, culture name and debug flag form.
 * That form loads the bundle, takes the bundle's resolved directory as the base path and gives an
 * XmlAnnouncementGenerator the same bundle. The static helpers list the available and default
 * cultures for the same directory and file name. Instructions are created with a callback that
 * resolves phrases lazily from the bundle's "Announcements" section.
 */
using System.Collections.Generic;
using System.Globalization;
using Zennetia.GeoBase.Internationalization;

namespace Zennetia.GeoBase.Navigation.Announcements
{
	public class XmlWaveAnnouncer : WaveAnnouncer
	{
		readonly MessagesBundle _bundle;

		public XmlWaveAnnouncer() : this(Settings.GetLangsPath(), CultureInfo.CurrentCulture){}

		public XmlWaveAnnouncer(string path) : this(path, CultureInfo.CurrentCulture){}

		public XmlWaveAnnouncer(string path, CultureInfo culture) : this(path, culture, false){}

		public XmlWaveAnnouncer(string path, string cultureName, bool debugMode)
			: base(path, string.Format("WaveAnnouncer ({0}) Thread", cultureName), debugMode)
		{
			_bundle = new DirectoryMessagesBundle(path, "lang.xml", cultureName, debugMode);
			basePath = ((DirectoryMessagesBundle) _bundle).Directory;
			AnnouncementGenerator = new XmlAnnouncementGenerator {Bundle = _bundle};
		}

		public XmlWaveAnnouncer(string path, CultureInfo culture, bool debugMode) : this(path, culture.Name, debugMode){}

		internal XmlWaveAnnouncer(string path, MessagesBundle messagesBundle)
			: base(path, "WaveAnnouncer Thread", false)
		{
			_bundle = messagesBundle;
		}

		public static Dictionary<string, string> GetAvailableCultures()
		{
			return GetAvailableCultures(Settings.GetLangsPath());
		}

		public static Dictionary<string, string> GetAvailableCultures(string path)
		{
			return DirectoryMessagesBundle.GetAvailableCultures(path, "lang.xml");
		}

		public static string GetDefaultCulture()
		{
			return GetDefaultCulture(Settings.GetLangsPath());
		}

		public static string GetDefaultCulture(string path)
		{
			return DirectoryMessagesBundle.GetDefaultCulture(path, "lang.xml");
		}

		public override void Bell()
		{
			// A bell or click is dropped while another announcement is already scheduled.
			if (IsAnnouncementScheduled) return;

			var text = AnnouncementGenerator.GetBellAnnouncement();

			Play(new PlayItem
			{
				Text = text
			});
		}

		public override void Click()
		{
			if (IsAnnouncementScheduled) return;

			var text = AnnouncementGenerator.GetClickAnnouncement();

			Play(new PlayItem
			{
				Text = text
			});
		}

		internal override Instruction CreateInstruction()
		{
			var instruction = new XmlInstruction(GetAnnouncement);
			return instruction;
		}

		private LazyString GetAnnouncement(string phrase, object obj)
		{
			return _bundle.GetLazyString("Announcements", phrase, obj);
		}

		/// <summary>
		/// Unlike GetAnnouncement, this resolves the phrase right away with GetString before
		/// wrapping it in a play item.
		/// </summary>
		public PlayItem CreatePlayItem(string type, string phrase, object obj)
		{
			return CreatePlayItem(_bundle.GetString(type, phrase, obj));
		}

		internal List<string> ListAllFiles()
		{
			return _bundle.ListAllFiles();
		}
	}
}
