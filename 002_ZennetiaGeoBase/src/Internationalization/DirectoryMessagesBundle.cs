using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using Zennetia.GeoBase.Exceptions;
using System.IO;
using Zennetia.GeoBase.Internal;
#if ANDROID
using Zennetia.GeoBase;
#elif __IOS__
using Zennetia.GeoBase;
#else
using System.Windows;
#endif

namespace Zennetia.GeoBase.Internationalization
{
	// A DirectoryMessagesBundle looks at a directory containing
	// several resource files, one for each culture.  Example:
	// Let's say the current culture is "en-NZ", and your disk layout
	// looks something like this:
	//   root/en-US/bundle.xml  <- defines "en" culture
	//   root/en-NZ/bundle.xml  <- defines "en-NZ" culture
	//   root/en-GB/bundle.xml  <- defines "en-GB" culture
	// 
	// A DirectoryMessagesBundle will recognise the correct bundle.xml file to use,
	// in this case root/en-NZ/bundle.xml.  It uses rules to figure out which culture
	// to use from the culture specified.  It uses inheritance, so can figure out that
	// en-US/bundle.xml is the correct file to use if i.e. en-NZ is asked for.  This allows
	// one messages bundle to service lots of cultures.

	public class DirectoryMessagesBundle : MessagesBundle
	{
		/// <summary>
		///  Gets a list of available localisations in the specified path
		/// </summary>
		/// <param name="rootPath">Directory where the localisations are located</param>
		/// <param name="bundleFilename">Name of the localisation file</param>
		public static Dictionary<string, string> GetAvailableCultures(string rootPath, string bundleFilename)
		{
			var ret = new Dictionary<string, string>();
			var DirInfo = new DirectoryInfo(rootPath);

			if (!DirInfo.Exists)
				return ret;

			var dirs = DirInfo.GetDirectories();
			foreach (var d in dirs)
			{
				// Process this directory
				if (File.Exists(Path.Combine(d.FullName, bundleFilename)))
				{

					var xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(Path.Combine(d.FullName, bundleFilename));

					var cultures = xmlDoc.SelectNodes("Lang/Cultures/Culture");

					if(cultures.Count > 0)
					{
						if (ret.ContainsKey(cultures[0].InnerText))
						{
							throw new MessagesBundleException(string.Format("Culture {0} is defined in more than one folder" , cultures[0].InnerText));
						}

						ret.Add(cultures[0].InnerText , xmlDoc.SelectSingleNode("Lang/Desc").InnerText);
					}
				}
			}

			return ret;
		}

		public static string GetDefaultCulture(string rootPath, string bundleFilename)
		{
			int minDiff = int.MaxValue;
			string ret = null;

			var DirInfo = new DirectoryInfo(rootPath);

			if (!DirInfo.Exists)
				return null;

			var dirs = DirInfo.GetDirectories();
			foreach (var d in dirs)
			{
				// Process this directory
				var xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				try
				{
					xmlDoc.Load(d.FullName + Path.DirectorySeparatorChar + bundleFilename);
				}
				catch(Exception)
				{
					continue;
				}
				var cultures = xmlDoc.SelectNodes("Lang/Cultures/Culture");

				foreach (XmlNode cultNode in cultures)
				{
					string currCult = CultureInfo.CurrentCulture.Name;
					int diff = 0;
					while (true) {
						if (cultNode.InnerText.Equals (currCult)) {
							if (diff < minDiff) {
								minDiff = diff;
								ret = cultures [0].InnerText;
							}
							break;
						} else if (currCult.LastIndexOf ("-") != -1) {
							currCult = currCult.Substring (0, currCult.LastIndexOf ("-"));
							diff++;
						} else if (currCult.Length > 0) {
							currCult = "";
							diff++;
						} else
							break;
					}
				}
			}
			return ret;
		}

		string subDir;

		public DirectoryMessagesBundle(
			string rootPath,
			string bundleFilename, 
			CultureInfo culture,
			bool debugMode)
			: this(rootPath, bundleFilename, culture.Name, debugMode)
		{

		}

		public DirectoryMessagesBundle(
			string rootPath, 
			string bundleFilename, 
			string cultureId,
			bool debugMode)
		{
			this.debugMode = debugMode;

			// First, find the correct directory to load the bundle from
			subDir = GetSubDir(rootPath, bundleFilename, cultureId);

			// Did we find our directory?  If not, throw an exception.  
			// We assume that we've been asked for a culture we don't have.  Tell the caller.
			if (subDir == null)
				throw new CultureNotAvailableException(string.Format("Culture '{0}' is not available", cultureId));

			// Now we have the directory, load from there.
			string xmlFile = subDir + Path.DirectorySeparatorChar +  bundleFilename;
			this.xmlSource = xmlFile;

			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.Load(xmlFile);

			// Now load it like a regular bundle.
			this.LoadXML(xmlDoc);
		}

		public string Directory
		{
			get { return subDir; }
		}

		private string GetSubDir(string rootPath, string bundleFilename, string cultureId)
		{
			// disk layout looks something like this:
			//   root/en-US/bundle.xml	<- defines "en" culture
			//   root/en-NZ/bundle.xml	<- defines "en-NZ" culture
			//   root/en-GB/bundle.xml	<- defines "en-GB" culture
			// Let's say the culture we're looking for is "en-AU", we will match
			// root/en-US/bundle.xml, because it's the best match ("en" is a superset of "en-AU").

			// Recognise the correct bundle.xml file to use, in this case root/en-US/bundle.xml.
			// It uses some rules to figure out which culture to use from the culture specified.  
			// It uses inheritance, so can figure out that en-US/bundle.xml is the correct file to use if 
			// i.e.en-NZ is asked for.  This allows one messages bundle to service lots of cultures.

			// The inheritance foo.  Essentially, we go through each directory in the root, including
			// peeking inside each bundle.xml file to figure out the cultures supported by this file.
			// We then calculate our "culture distance" between the given culture and each culture
			// in our search.  We attempt to figure out which is the closest, and use that.

			int minDiff = int.MaxValue;
			string ret = null;

			DirectoryInfo DirInfo = new DirectoryInfo(rootPath);

			if (!DirInfo.Exists)
				throw new ArgumentException(string.Format("Path {0} does not exist", rootPath));

			var dirs = System.IO.Directory.GetDirectories(rootPath);
			foreach (var d in dirs)
			{
				// Process this directory
				 var xmlDoc = new XmlDocument();
				 xmlDoc.XmlResolver = null;
				 String potXmlFile = d + Path.DirectorySeparatorChar + bundleFilename;
				 try
				 {
				 	xmlDoc.Load(potXmlFile);
				 }
				 catch(Exception e)
				 {
					if(debugMode)
					{
				 		String msg = string.Format("While parsing \"{0}\": {1}", potXmlFile, e.Message);
				 		throw new XmlException(msg, e);
					}
					else
					{
						continue;
					}
				 }

				var cultures = xmlDoc.SelectNodes("Lang/Cultures/Culture");

				foreach (XmlNode cultNode in cultures)
				{
					string currCult = cultureId;
					int diff = 0;
					while (true) {
						// Compare the culture id of this directory (e.g., "en")
						// with the culture to got (say "en-NZ").  
						// If we match exactly (diff = 0), then use this dir, return
						if (cultNode.InnerText.Equals (currCult)) {
							if (diff < minDiff) {
								minDiff = diff;
								ret = d;
							}
							break;
						} else if (currCult.LastIndexOf ("-") != -1) {
							// Remove the last part, compare that
							currCult = currCult.Substring (0, currCult.LastIndexOf ("-"));
							// Increment the diff, i.e. "en-NZ" is 1 way away from "en"
							diff++;
						} else if (currCult.Length > 0) {
							currCult = "";
							diff++;
						} else
							break;
					}
				}
			}

			// If no culture matched, we return null and our caller throws
			// a CultureNotAvailableException.
			return ret;
		}
	}
}
