/*
 * Builds a traffic source from a HERE incident XML feed by walking the reader once in the
 * constructor and adding a closure entry to the native table for each TMC code of a closed road.
 * START_TIME and END_TIME set the time window, location elements gather TMC codes into a list
 * shared across branches, and ROAD_CLOSED ends the incident: when true it writes one entry per
 * gathered code, then it clears the list and the location flag. RDS-TMC locations give codes
 * directly, while GEOLOC coordinates are reverse geocoded to a street link whose codes are looked
 * up. The reader is closed at end of input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Zennetia.GeoBase.Routing;

namespace Zennetia.GeoBase.Traffic
{
    public class HEREIncidentTrafficSource : TMCTrafficBase
    {
        /// <summary>
        /// Set once an RDS-TMC location is read for the current incident so a later GEOLOC in the
        /// same incident is skipped; ROAD_CLOSED resets it.
        /// </summary>
        private bool _rdsLocation;

        public HEREIncidentTrafficSource(XmlReader reader)
        {
            // Routing-time values carried from the time elements to the ROAD_CLOSED branch; they
            // stay 0 until a time element is seen and are not reset between incidents.
            ulong startTime = 0;
            ulong endTime = 0;
            List<TMC> tmcs = new List<TMC>();

            // Every branch must move the reader on (read, skip or descend), or the loop would test
            // the same node forever.
            while (!reader.EOF)
            {
                // skip whitespace to avoid reading odd bits
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // The root element's TIMESTAMP attribute becomes the source's creation time,
                    // marked as UTC.
                    if (reader.Name.Equals("TRAFFICML_INCIDENTS"))
                    {
                        if (reader.AttributeCount > 0)
                        {
                            // remove the last three characters because DateTime.Parse doesn't like them
                            m_CreatedTime = DateTime.SpecifyKind(DateTime.Parse(reader.GetAttribute("TIMESTAMP").Substring(0, reader.GetAttribute("TIMESTAMP").Length - 3), CultureInfo.InvariantCulture.DateTimeFormat), DateTimeKind.Utc);
                        }
                        reader.Read();
                    }
                    // A plain if rather than else: after stepping past the root, the next node is
                    // tested in the same pass.
                    if (reader.Name.Equals("START_TIME"))
                    {
                        string startTimeString = reader.ReadElementContentAsString();
                        // The parsed time is converted by NativeRouting.ConvertRoutingTime and
                        // cast to ulong, the form RealTimeAddEntry takes.
                        startTime = (ulong)NativeRouting.ConvertRoutingTime(DateTime.Parse(startTimeString, CultureInfo.InvariantCulture.DateTimeFormat));
                    }
                    else if (reader.Name.Equals("END_TIME"))
                    {
                        string endTimeString = reader.ReadElementContentAsString();
                        endTime = (ulong)NativeRouting.ConvertRoutingTime(DateTime.Parse(endTimeString, CultureInfo.InvariantCulture.DateTimeFormat));
                    }
                    else if (reader.Name.Equals("RDS-TMC_LOCATIONS"))
                    {
                        // RDS TMC locations take priority; once one is seen, GEOLOC locations are
                        // ignored for that incident.
                        if (reader.ReadToDescendant("RDS-TMC") && reader.ReadToDescendant("ORIGIN"))
                        {
                            // ReadTMC is handed the reader positioned on the ORIGIN element.
                            tmcs.AddRange(HEREXMLHelper.ReadTMC(reader));
                            _rdsLocation = true;
                        }

                        reader.Read();
                    }
                    else if (reader.Name.Equals("GEOLOC") && !_rdsLocation)
                    {
                        // Latitude and longitude are read from the ORIGIN children up to its end
                        // tag; a missing value stays 0.0.
                        if (reader.ReadToDescendant("ORIGIN"))
                        {
                            var lat = 0.0;
                            var lon = 0.0;
                            while (reader.NodeType != XmlNodeType.EndElement)
                            {
                                if (reader.Name == "LATITUDE")
                                {
                                    lat = reader.ReadElementContentAsDouble();
                                }
                                else if (reader.Name == "LONGITUDE")
                                {
                                    lon = reader.ReadElementContentAsDouble();
                                }
                                else
                                {
                                    reader.Read();
                                }
                            }

                            var ll = new LatLon(lat, lon);
                            // A null result means no street was matched, so no codes are added for
                            // this location.
                            var info = GeoCoder.ReverseGeoCodeFull(ll);

                            if (info != null)
                            {
                                var t = new LinkIdToTMC();
                                // The street link's TMC codes come back as strings and are parsed
                                // one by one.
                                var tmc = t.GetTMCForLink(info.StreetLink.LinkId);
                                foreach (var aTmc in tmc)
                                {
                                    tmcs.Add(TMC.Parse(aTmc));
                                }
                            }

                            _rdsLocation = false;
                        }
                    }
                    else if (reader.Name.Equals("ROAD_CLOSED"))
                    {
                        // The boolean content follows XML Schema rules, so "true" or "1" count as
                        // closed.
                        if (reader.ReadElementContentAsBoolean())
                        {
                            foreach (TMC tmc in tmcs)
                            {
                                // Each code gets an entry over startTime to endTime with value 1,
                                // the TMC packed from its string form.
                                TrafficInterop.RealTimeAddEntry(native, startTime, endTime, LinkIdToTMC.PackTMC(tmc.ToString()), 1);
                            }
                        }
                        // Cleared whether or not the road was closed, so the next incident starts
                        // with no codes.
                        tmcs.Clear();
                        _rdsLocation = false;
                    }
                    else
                    {
                        // Unrecognised elements are stepped over one node at a time, which also
                        // walks into their children.
                        reader.Read();
                    }
                }
                else
                {
                    reader.Read();
                }
            }

            // Reached only at end of input; the reader is closed here rather than by the caller.
            reader.Close();
        }
    }
}
