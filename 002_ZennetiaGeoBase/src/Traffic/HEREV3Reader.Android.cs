/*
 * Reads one HERE traffic item from the reader's current node and adds timed TMC speed entries to
 * native traffic storage. RWS sets the country code and RW sets the linear id. TMC combines them
 * with its own attributes into a TMC list. The CF and P elements that follow apply their speeds to
 * that list, so the element order matters.
 */
using System;
using System.Globalization;
using System.Xml;

namespace Zennetia.GeoBase.Traffic
{
	static class HEREV3Reader
	{
		
		// ReSharper disable once CyclomaticComplexity
		internal static void ParseHEREV3TrafficItem(XmlReader reader, ulong startTime, ulong windowRadius, IntPtr native, HEREXMLHelper.HERERealTimeHeader header)
		{
			string linearId = null;
			string countryCode = null;
			string locationCode = null;
			TMC[] tmcs = null;
			// Stops at the closing RWS element; the None check below also stops it at the end of
			// input.
			while((reader.NodeType != XmlNodeType.EndElement||reader.Name != "RWS"))
			{
				if(reader.NodeType == XmlNodeType.Element)
				{
					switch(reader.Name)
					{
					case "RWS":
						countryCode = reader.GetAttribute("EBU_COUNTRY_CODE");
						break;
					case "RW":
						linearId = reader.GetAttribute("LI");
						break;
					case "TMC":
						locationCode = reader.GetAttribute("PC");
						string extentCode = reader.GetAttribute("QD");
						tmcs = HEREXMLHelper.CreateTMCFromHereLiveData(linearId, locationCode, extentCode);
						break;
					case "CF":
						// CF elements that come before any TMC are skipped.
						if(tmcs != null)
						{
							if(reader.GetAttribute("TY") == "TR")
							{
								double speed = double.Parse(reader.GetAttribute("SP"), NumberFormatInfo.InvariantInfo);
								if(header.SpeedUnits == SpeedUnit.MilesPerHour)
								{
									if(countryCode == "C" || countryCode == "F")
									{
										// Canada or France
										speed = MathUtil.ConvertUnits(speed, SpeedUnit.MilesPerHour, SpeedUnit.KilometersPerHour);
									}
									else if(countryCode == "E1")
									{
										// UK
										speed = MathUtil.ConvertUnits(speed, SpeedUnit.KilometersPerHour, SpeedUnit.MilesPerHour);
									}
								}

								foreach(var tmc in tmcs)
								{
									// Current flow covers startTime ± windowRadius; for example,
									// 1000 and 300 give 700 to 1300, and the speed is rounded.
									TrafficInterop.RealTimeAddEntry(native, startTime - windowRadius, startTime + windowRadius, LinkIdToTMC.PackTMC(tmc.ToString()), Convert.ToInt32(Math.Round(speed)));
								}
							}
						}
						break;
					case "P":
						{
							double speed = double.Parse(reader.GetAttribute("SP"), NumberFormatInfo.InvariantInfo);
							int basetime = int.Parse(reader.GetAttribute("UT"), NumberFormatInfo.InvariantInfo);
							foreach(var tmc in tmcs)
							{
								// A prediction starts UT minutes after startTime; UT 15 at 1000
								// starts at 1900. The cast truncates its speed.
								TrafficInterop.RealTimeAddEntry(native, startTime + (ulong)basetime * 60L, startTime + (ulong)basetime * 60L + windowRadius, LinkIdToTMC.PackTMC(tmc.ToString()), (int)speed);
							}
						}
						break;
					}
				}
				if(reader.NodeType == XmlNodeType.None)
				{
					break;
				}
				reader.Read();
			}
		}
	}
}
