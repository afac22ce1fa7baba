/*
 * A route stop tagged in XML with a Waypoint attribute of "True". It has an internal Visited flag
 * that GetXml does not write, and a step that moves its location onto a street.
 */
using System;
using Zennetia.GeoBase.Exceptions;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	public class Waypoint : RouteStop
	{
		internal bool Visited { get; set; }

		public Waypoint(LatLon loc) : base(loc)
		{
		}

		public Waypoint(double lat, double lon) : base(lat, lon)
		{
		}

		internal Waypoint(System.Xml.XmlNode node) : base(node)
		{
		}

		internal void SnapToStreet()
		{
			// The location becomes the reverse-geocoded intersection; a null result throws
			// RouteStopTooFarAwayException carrying the unchanged location.
			GeoCodeFull g = ReverseGeoCode();
			if (g != null)
			{
				Location = g.Intersection;
			}
			else
			{
            	throw new RouteStopTooFarAwayException(Location);
			}
		}

		protected Waypoint() {}

		internal override System.Xml.XmlElement GetXml(System.Xml.XmlDocument doc, string name)
		{
			var newElem = base.GetXml(doc, name);
			var waypointAttrib = doc.CreateAttribute("Waypoint");
			waypointAttrib.Value = System.Boolean.TrueString;
			newElem.SetAttributeNode(waypointAttrib);
			return newElem;
		}
	}
}
