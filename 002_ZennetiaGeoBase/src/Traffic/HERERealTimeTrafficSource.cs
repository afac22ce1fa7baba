/*
 * Builds a real-time traffic source from a HERE traffic XML document. The constructor reads the
 * header first, passes its speed units to the native handle, and then ParseVersion walks the
 * remaining nodes. For documents of version 3.0 and newer, each node is handed to HEREV3Reader.
 * Older documents are read element by element here. Each current average speed becomes one entry
 * per TMC location, valid for a window of 900 seconds either side of the document's start time.
 */
using System;
using System.Xml;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Traffic {
	/// <summary>
	/// 提供HERE的RealTime Traffic交通数据。
	/// </summary>
	public class HERERealTimeTrafficSource : TMCTrafficBase {
		/// <summary>
		/// Traffic事件有效期（秒）。
		/// </summary>
		private const ulong WindowRadius = 900;

		/// <summary>
		/// Set once in the constructor; ParseVersion reads its version, start time and units.
		/// </summary>
		private readonly HEREXMLHelper.HERERealTimeHeader _realTimeHeader;

		#region Construction

		/// <summary>
		/// 从XmlReader构造HERERealTimeTrafficSource。构造完成后将不再保留对Reader的引用。
		/// </summary>
		public HERERealTimeTrafficSource(XmlReader reader) {
			// Parse the document header (VERSION, timestamp and UNITS attributes)
			_realTimeHeader = HEREXMLHelper.ParseHEREHeader(reader);

			// Units are set before ParseVersion adds any entries.
			TrafficInterop.RealTimeSetTrafficUnits(native, _realTimeHeader.SpeedUnits);
			ParseVersion(reader);

			// The reader is closed here, so the caller cannot go on using it after construction.
			reader.Close();
		}

		/// <summary>
		/// 解析RealTime数据。
		/// </summary>
		private void ParseVersion(XmlReader reader) {
			string Id = null;
			var timestamp = _realTimeHeader.TrafficStartTime;

			TMC[] TrafficLocation = null;

			bool ProcessCurrentTravelTime = false;
			bool skipRead = false;

			// ReadElementContentAsString, and ReadTMC for the attribute form, already leave the
			// reader on the following node; skipRead stops Read from stepping over that node.
			while (skipRead || reader.Read()) {
				skipRead = false;
				// 3.0 and newer documents
				if(_realTimeHeader.DocumentVersion >= HEREXMLHelper._here3Traffic) {
					// For these versions the element switch below is never used.
					HEREV3Reader.ParseHEREV3TrafficItem(reader, timestamp, WindowRadius, native, _realTimeHeader);
				} else if (reader.NodeType == XmlNodeType.Element) {
					switch (reader.Name) {
					case "ID":
						Id = reader.ReadElementContentAsString();
						skipRead = true;
						break;
					case "LOCATION":
						TrafficLocation = HEREXMLHelper.ReadTMC(Id, reader);
						// An attribute location is skipped onto the next node; others stay on their tag.
						skipRead = reader.Name != "LOCATION";
						break;
					case "TRAVEL_TIME":
						// Only the first attribute is checked, and only a value of "current" arms
						// the next AVERAGE_SPEED.
						if (reader.GetAttribute(0).Equals("current"))
							ProcessCurrentTravelTime = true;
						break;
					case "AVERAGE_SPEED":
						if(!ProcessCurrentTravelTime)
							break;

						// The speed is parsed with invariant formatting and cut to an int, so
						// "57.9" adds 57. With a start time of 10000, each entry runs from 9100 to
						// 10900. ReadTMC yields two TMCs per location, one for each direction, so
						// each speed adds two entries.
						double Speed = double.Parse(reader.ReadElementContentAsString(), System.Globalization.NumberFormatInfo.InvariantInfo);
						foreach(var tmc in TrafficLocation)
							TrafficInterop.RealTimeAddEntry(native, timestamp - WindowRadius, timestamp + WindowRadius, LinkIdToTMC.PackTMC(tmc.ToString()), (int)(Speed));

						// Resetting the flag means a later AVERAGE_SPEED with no current
						// TRAVEL_TIME before it is ignored.
						ProcessCurrentTravelTime = false;
						break;
					}
				}
			}
		}

		#endregion
	}
}
