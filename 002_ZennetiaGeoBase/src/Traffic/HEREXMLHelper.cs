/*
 * Parses HERE traffic XML into the values the traffic sources need. ParseHEREHeader runs first; it
 * yields the document version, the start time in routing time and the speed units. ReadTMC reads a
 * location written either as attributes or as child elements. ReadTMC and
 * CreateTMCFromHereLiveData both return a TMC for the given direction and one for the inverted
 * direction. TMC formats location codes into a nine-character form, parses them back, and compares
 * and hashes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO;
using Zennetia.GeoBase.Routing;
using Zennetia.GeoBase.Diagnostics;

namespace Zennetia.GeoBase.Traffic
{
	internal class HEREXMLHelper {
		/// <summary>
		/// ParseHEREHeader compares only the major number with 3.0. The reader path in
		/// HERERealTimeTrafficSource compares the whole version.
		/// </summary>
		internal static readonly Version _here2Traffic = new Version("2.0");
		internal static readonly Version _here3Traffic = new Version("3.0");

		internal struct HERERealTimeHeader {
			internal ulong TrafficStartTime;
			internal Version DocumentVersion;
			internal SpeedUnit SpeedUnits;

			internal HERERealTimeHeader(ulong startTime, Version version, SpeedUnit units) {
				TrafficStartTime = startTime;
				DocumentVersion = version;
				SpeedUnits = units;
			}
		}


		internal static HERERealTimeHeader ParseHEREHeader(XmlReader reader) {
			// Elements before the first TRAFFICML_PREDICTIVE or TRAFFICML_REALTIME element that
			// has a VERSION attribute are passed over. The reader is left on that element, so
			// later parsing starts from the node after it.
			while (reader.Read()) {
				if (reader.NodeType == XmlNodeType.Element) {
					if (reader.Name.Equals("TRAFFICML_PREDICTIVE") || reader.Name.Equals("TRAFFICML_REALTIME")) {
						string versionString = reader.GetAttribute("VERSION");
						SpeedUnit units = SpeedUnit.Unknown;
						if (versionString != null) {
							Version version = new Version(versionString);
							string dateString;
							// "3.1" reads CREATED_TIMESTAMP; "2.5" reads TIMESTAMP.
							if (version.Major >= _here3Traffic.Major) {
								dateString = reader.GetAttribute("CREATED_TIMESTAMP");
							} else {
								dateString = reader.GetAttribute("TIMESTAMP");
							}

							// Assume UTC, if the GMT is missing
							if (!dateString.ToUpper().Contains("GMT") && !dateString.ToUpper().Contains("Z"))
								dateString += "Z";

							// The match is case-sensitive; a missing or any other value leaves the
							// units Unknown.
							string unitsString = reader.GetAttribute("UNITS");
							if(unitsString != null) {
								if(unitsString == "imperial") {
									units = SpeedUnit.MilesPerHour;
								} else if(unitsString == "metric") {
									units = SpeedUnit.KilometersPerHour;
								}
							}

							DateTime parsedDate = DateTime.Parse(dateString, System.Globalization.CultureInfo.InvariantCulture);
							// The parsed time is turned to UTC and then into routing time by
							// NativeRouting.
							ulong startTimestamp = (ulong)NativeRouting.ConvertRoutingTime(parsedDate.ToUniversalTime());
							return new HERERealTimeHeader(startTimestamp, version, units);
						}
					}
				}
			}
			// Reached only when the document ends without a matching header element.
			throw new InvalidDataException("HERE traffic data must contain a valid header.");
		}

		public static TMC[] ReadTMC(XmlReader reader) {
			return ReadTMC(null, reader);
		}

		/// <summary>
		/// Attribute form: the four attributes are read and Skip moves past the element, onto the
		/// next node. Element form: the child nodes are walked up to this element's end tag. Each
		/// known child is consumed by ReadElementContentAsString and any other node by Read, so the
		/// reader stops on the end tag. An empty element without the attributes leaves every field
		/// empty.
		/// </summary>
		public static TMC[] ReadTMC(string id, XmlReader reader) {
			string country = String.Empty;
			string table = String.Empty;
			string location = String.Empty;
			string direction = String.Empty;
			string element = reader.Name;
			if(reader.GetAttribute("EBU_COUNTRY_CODE") != null) {
				country = reader.GetAttribute("EBU_COUNTRY_CODE");
				table = reader.GetAttribute("TABLE_ID");
				location = reader.GetAttribute("LOCATION_ID");
				direction = reader.GetAttribute("RDS_DIRECTION");
				reader.Skip();
			} else if (!reader.IsEmptyElement) {
				while (reader.Name != element || reader.NodeType != XmlNodeType.EndElement) {
					if (reader.Name == "EBU_COUNTRY_CODE") {
						country = reader.ReadElementContentAsString();
					} else if (reader.Name == "TABLE_ID") {
						table = reader.ReadElementContentAsString();
					} else if (reader.Name == "RDS_DIRECTION") {
						direction = reader.ReadElementContentAsString();
					} else if (reader.Name == "LOCATION_ID") {
						location = reader.ReadElementContentAsString();
					} else {
						reader.Read();
					}
				}
			}
			// Without a location ID no TMC is built, and callers that loop over the result add
			// nothing.
			if (location == String.Empty)
				return new TMC[] { };
			// A direction of "+" gives a pair with "+" and "P".
			return new[] { new TMC(String.Empty, country, table, direction, location),
			               new TMC(String.Empty,  country, table, InvertDirection(direction), location) };
		}

		/// <summary>
		/// 这个函数根据Here的数据，创建两个方向的TMC对象。
		/// </summary>
		/// <param name="id">基础TMC的Id.</param>
		/// <param name="tmcLocationNumber">本地TMC位置编号.</param>
		/// <param name="queueDirection">队列方向</param>
		public static TMC[] CreateTMCFromHereLiveData(string id, string tmcLocationNumber, string queueDirection) {
			// An id of "A12+" gives country "A", region "12" and RDS direction "+"; a location
			// number of "123" is padded to "00123".
			var country = id.Substring(0, 1);
			var region = id.Substring(1, 2);
			var rdsDirection = id.Substring(3, 1);
			var paddedTMCLocationNumber = tmcLocationNumber.PadLeft(5,'0');

			// A mismatch is only logged; both TMCs are still returned.
			if (FlipDirection(queueDirection) != rdsDirection) {
				Log.Error("Queue direction is not opposite to TMC direction for RS with id {}", id);
			}

			return new[] { new TMC(String.Empty, country, region, rdsDirection, paddedTMCLocationNumber),
			               new TMC(String.Empty,  country, region, InvertDirection(rdsDirection), paddedTMCLocationNumber) };
		}

		/// <summary>
		/// Swaps within the same notation, + with - and P with N. Only the first character is read,
		/// and any other first character returns the input unchanged.
		/// </summary>
		private static string FlipDirection(string direction) {
			switch (direction[0]) {
			case '+':
				return "-";
			case '-':
				return "+";
			case 'P':
				return "N";
			case 'N':
				return "P";
			default:
				return direction;
			}
		}

		/// <summary>
		/// Maps across notations: + to P, - to N, P to +, N to -. Any other first character returns
		/// the input unchanged.
		/// </summary>
		public static string InvertDirection(string direction) {
			switch (direction[0]) {
			case '+':
				return "P";
			case '-':
				return "N";
			case 'P':
				return "+";
			case 'N':
				return "-";
			default:
				return direction;
			}
		}
	}

	/// <summary>
	/// 交通消息通道（TMC）位置代码。
	/// </summary>
	internal struct TMC {
		/// <summary>
		/// 国家代码。
		/// </summary>
		string Country;
		/// <summary>
		/// 位置表（区域）代码。
		/// </summary>
		string Region;
		/// <summary>
		/// 位置代码。
		/// </summary>
		string Code;
		/// <summary>
		/// 行驶方向。
		/// </summary>
		string Direction;
		/// <summary>
		/// RDS方向。
		/// </summary>
		string RDSDirection;

		/// <summary>
		/// The argument order differs from the output order. Region is padded to two characters and
		/// code to five, so "1" becomes "01" and "42" becomes "00042".
		/// </summary>
		public TMC(string direction, string country, string region, string rdsDirection, string code) {
			Direction = direction;
			Country = country;
			Region = region.PadLeft(2, '0');
			RDSDirection = rdsDirection;
			Code = code.PadLeft(5, '0');
		}

		public override string ToString() {
			// Direction "", country "A", region "01", RDS direction "+" and code "00042" give
			// "A01+00042", the form Parse reads back and PackTMC receives.
			return String.Format("{0}{1}{2}{3}{4}", Direction, Country, Region.PadLeft(2, '0'), RDSDirection, Code.PadLeft(5, '0'));
		}

		/// <summary>
		/// Direction is compared only when both sides have one, so "-A01+00042" equals "A01+00042".
		/// The other four fields must always match exactly.
		/// </summary>
		public override bool Equals(object obj) {
			bool result = false;
			if (!(obj is TMC)) return false;

			TMC realObj = (TMC)obj;

			// If the directions are provided, they must match.
			if (!String.IsNullOrEmpty(Direction) &&
				!String.IsNullOrEmpty(realObj.Direction) &&
			   Direction != realObj.Direction) {
				result = false;
			} else {
				if (Country == realObj.Country &&
					Region == realObj.Region &&
					Code == realObj.Code &&
				    RDSDirection == realObj.RDSDirection) {
					result = true;
				} else {
					result = false;
				}
			}
			return result;
		}

		public override int GetHashCode() {
			// Direction is left out of the hash, in line with Equals, which ignores it when either
			// side lacks one.
			var s = Country + Region.PadLeft(2, '0') + RDSDirection + Code.PadLeft(5, '0');

			return (int)LinkIdToTMC.PackTMC(s);
		}

		/// <summary>
		/// 将一个String转换为TMC。
		/// </summary>
		public static TMC Parse(string tmc) {
			// A null or empty string gives a TMC whose fields are all empty.
			TMC result = new TMC();
			result.RDSDirection = result.Country = result.Direction = result.Code = result.Region = String.Empty;
			if (!String.IsNullOrEmpty(tmc)) {
				string baseTmc;
				SplitDirection(tmc, out result.Direction, out baseTmc);
				// Fields are cut from the end. "-A01+00042" gives code "00042", RDS direction "+",
				// region "01", country "A" and direction "-".
				result.Code = baseTmc.Substring(baseTmc.Length - 5);
				result.RDSDirection = baseTmc.Substring(baseTmc.Length - 6, 1);
				result.Region = baseTmc.Substring(baseTmc.Length - 8, 2);
				result.Country = baseTmc.Substring(baseTmc.Length - 9, 1);
			}
			return result;
		}

		internal static void SplitDirection(string tmc, out string direction, out string baseTmc) {
			// Only a leading + or - counts as a direction; a leading P or N stays part of the base
			// code.
			if (tmc[0] == '+' || tmc[0] == '-') {
				direction = tmc.Substring(0, 1);
				baseTmc = tmc.Substring(1);
			} else {
				direction = String.Empty;
				baseTmc = tmc;
			}
		}
	}
}
