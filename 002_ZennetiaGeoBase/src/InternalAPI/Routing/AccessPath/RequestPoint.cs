/*
 * Describes one routing request location with a snapping rule and snap distance thresholds. Its
 * properties are serialized to JSON through attributes, and it converts to and from a RequestPoint
 * XML element holding LatLon, SnapBehavior and SnapStreetLinkThresholdMeter.
 */
using System;
using System.Xml;

using Zennetia.GeoBase.Geocoding;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.InternalAPI.Routing.AccessPath
{
	[JSONSerializable]
	public class  RequestPoint
	{
		[Serialize]
		public LatLon LatLon { get; set; }
		[Serialize]
		public RequestPoint.Snap SnapBehavior { get; set; }
		[Serialize]
		public float SnapStreetLinkThresholdMeter { get; set; }

		[Serialize(StartAtVersion = "4.26.0.0"), OptionalMember]
		public float SnapStreetLinkToIntersectionThresholdMeter { get; set; }

		public readonly Version MinVersion = InternalJSONFormatter.MIN_VERSION_4_3_0_0;

		public enum Snap : byte { Force, Allow, Prohibit, Insert }

		public RequestPoint()
		{ }

		/// <summary>
		/// Leaves the intersection threshold at 0.
		/// </summary>
		public RequestPoint(LatLon latlon, Snap snap, float snapThreshold)
		{
			LatLon = latlon;
			SnapBehavior = snap;
			SnapStreetLinkThresholdMeter = snapThreshold;
			SnapStreetLinkToIntersectionThresholdMeter = 0.0f;
		}

		public RequestPoint(LatLon latlon, Snap snap, float snapThreshold, float snapThresholdIntersection)
        {
            LatLon = latlon;
            SnapBehavior = snap;
            SnapStreetLinkThresholdMeter = snapThreshold;
            SnapStreetLinkToIntersectionThresholdMeter = snapThresholdIntersection;
        }

		/// <summary>
		/// Requires an element named RequestPoint with all three attributes, otherwise throws
		/// ArgumentException with a message saying which check failed. SnapBehavior is parsed by
		/// enum name, ignoring case, and the threshold is parsed with the current culture. The
		/// intersection threshold is not read and stays 0.
		/// </summary>
		public RequestPoint(XmlElement node)
		{
			MinVersion = InternalJSONFormatter.MIN_VERSION_4_3_0_0;
			if (node.Name == "RequestPoint" &&
				node.HasAttribute("LatLon") && node.HasAttribute("SnapBehavior") && node.HasAttribute("SnapStreetLinkThresholdMeter"))
			{
				LatLon = new LatLon(node.GetAttribute("LatLon"));
				SnapBehavior = (Snap)Enum.Parse(SnapBehavior.GetType(), node.GetAttribute("SnapBehavior"), true);
				SnapStreetLinkThresholdMeter = (float)Convert.ToDouble(node.GetAttribute("SnapStreetLinkThresholdMeter"));
			}
			else
			{
				// throw : we need the Lat,Lon,SnapBehavior & SnapStreetLinkThresholdMeter attributes
				throw new ArgumentException(node.Name == "RequestPoint" ? "<RequestPoint> Xml requires LatLon, SnapBehavior and SnapStreetLinkThresholdMeter Attributes."
					: "Xml node passed in with name \"" + node.Name + "\" not \"RequestPoint\".");
			}
		}

		/// <summary>
		/// Writes only the three original attributes, with the threshold in current-culture format,
		/// so the intersection threshold is not part of the XML form.
		/// </summary>
		public XmlNode GetXml(XmlDocument doc)
		{
			XmlElement root = doc.CreateElement("RequestPoint");
			XmlAttribute latLon = doc.CreateAttribute("LatLon");
			XmlAttribute snapBehavior = doc.CreateAttribute("SnapBehavior");
			XmlAttribute snapStreetLinkThMeter = doc.CreateAttribute("SnapStreetLinkThresholdMeter");

			latLon.Value = LatLon.ToStringWithZ();
			snapBehavior.Value = SnapBehavior.ToString();
			snapStreetLinkThMeter.Value = SnapStreetLinkThresholdMeter.ToString();

			root.Attributes.Append(latLon);
			root.Attributes.Append(snapBehavior);
			root.Attributes.Append(snapStreetLinkThMeter);

			return root;
		}
	}
}
