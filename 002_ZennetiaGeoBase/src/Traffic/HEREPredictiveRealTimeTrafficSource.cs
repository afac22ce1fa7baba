/*
 * Builds a traffic source from a HERE flow XML feed in the constructor, starting with the header.
 * The header's document version picks the path: versions below _here2Traffic read each FLOW_ITEM
 * here, versions at or above _here3Traffic pass every node to HEREV3Reader, and versions matching
 * neither test are read through without adding data. Each older-format flow item yields eight
 * predicted-speed slots, written per TMC code as consecutive windows into the native table.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Traffic
{
    public class HEREPredictiveRealTimeTrafficSource : TMCTrafficBase, ITrafficSource, IGenericTrafficSource
    {
        /// <summary>
        /// Width of one speed slot added to the header start time: slot i spans start + 900·i to
        /// start + 900·(i+1), so slot 2 covers 1800 to 2700 past start.
        /// </summary>
        private const ulong WindowRadius = 900;

        private readonly HEREXMLHelper.HERERealTimeHeader _realTimeHeader;
        
        public HEREPredictiveRealTimeTrafficSource(XmlReader reader)
        {
            _realTimeHeader = HEREXMLHelper.ParseHEREHeader(reader);

            while (reader.Read())
            {
                if (_realTimeHeader.DocumentVersion < HEREXMLHelper._here2Traffic && reader.Name == "FLOW_ITEM")
                {
                    ReadFlowItem(reader);
                }
                else if (_realTimeHeader.DocumentVersion >= HEREXMLHelper._here3Traffic)
                {
                    HEREV3Reader.ParseHEREV3TrafficItem(reader, _realTimeHeader.TrafficStartTime, WindowRadius, native, _realTimeHeader);
                }
            }

            reader.Close();
        }

        private void ReadFlowItem(XmlReader reader)
        {
            // Kept so the loop below can stop at this element's own end tag.
            var flowItem = reader.Name;
            var startTime = _realTimeHeader.TrafficStartTime;

            reader.ReadStartElement("FLOW_ITEM");
            TMC[] tmcs = null;
            var speeds = new List<double>();
            var hasSpeeds = false;

            // Runs until the FLOW_ITEM end tag; the None check below stops it if input ends first.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != flowItem)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "RDS_LINK")
                    {
                        reader.ReadToDescendant("LOCATION");
                        tmcs = HEREXMLHelper.ReadTMC(reader);
                    }
                    else if (reader.Name == "LANE_TYPE" && speeds.Count == 0)
                    {
                        // Only the first LANE_TYPE is read, since speeds is then filled; count
                        // takes 15, 30 … 120, giving eight attributes MIN15 to MIN120.
                        reader.ReadToDescendant("PREDICTIVE_FLOW_AVERAGE_SPEED");
                        for (var count = 15; count <= 120; count += 15)
                        {
                            var speedFlow = reader.GetAttribute("MIN" + count);

                            if (speedFlow != null && speedFlow != "0")
                            {
                                speeds.Add(double.Parse(speedFlow, CultureInfo.InvariantCulture));
                                hasSpeeds = true;
                            }
                            else
                            {
                                // A missing or "0" speed is stored as -1 so later slots keep their
                                // positions: with MIN30 absent, MIN45 still lands at index 2.
                                speeds.Add(-1);
                            }
                        }
                    }
                    else
                    {
                        // Skip jumps past the whole element and its children.
                        reader.Skip();
                    }
                }
                else
                {
                    reader.Read();
                }
                if (reader.NodeType == XmlNodeType.None)
                    break;
            }

            // Needs codes and at least one real speed; slots holding -1 are still written as -1.
            if (tmcs != null & hasSpeeds)
            {
                foreach (var tmc in tmcs)
                {
                    for (var i = 0; i < speeds.Count; i++)
                    {
                        // The cast truncates, so a speed of 47.8 is stored as 47.
                        TrafficInterop.RealTimeAddEntry(native, startTime + WindowRadius * (ulong)i, startTime + WindowRadius * ((ulong)i + 1), LinkIdToTMC.PackTMC(tmc.ToString()), (int)speeds[i]);
                    }
                }
            }
        }
    }
}
