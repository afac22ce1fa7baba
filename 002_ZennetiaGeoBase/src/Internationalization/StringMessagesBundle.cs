using System.Text;
using System.Xml;
using System.IO;
using Zennetia.GeoBase.Exceptions;
#if ANDROID
using Zennetia.GeoBase;
#elif __IOS__
using Zennetia.GeoBase;
#else
using System.Windows;
#endif

namespace Zennetia.GeoBase.Internationalization
{
	/// <summary>
	/// A bundle of messages read from an xml string.
	/// </summary>
	public class StringMessagesBundle : MessagesBundle
	{
		/// <summary>
		/// Load the bundle from the xml string.
		/// </summary>
		/// <param name="XmlString">Valid xml containing a messages bundle.</param>
		public StringMessagesBundle(string XmlString)
		{
			xmlSource = "<StringMessagesBundle>";

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;

			xmlDoc.Load(new MemoryStream(Encoding.UTF8.GetBytes(XmlString)));

			LoadXML(xmlDoc);
		}
	}
}
