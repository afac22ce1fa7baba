/*
 * A route stop marked as a break, with three optional settings that round-trip through XML. The
 * XmlNode constructor reads each setting from its attribute, and GetXml writes the base element
 * plus a Break flag and each setting only when it differs from its default of false or zero.
 */
using System;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	[JSONSerializable]
	public class Break : RouteStop
	{
		private bool m_timeIncludesExtraTravel;
		private bool m_startTimeIsFixed;
		private TimeSpan m_minimumTime = TimeSpan.Zero;

		[OptionalMember, Serialize]
		public bool TimeIncludesExtraTravel
		{
			get { return m_timeIncludesExtraTravel; }
			set { m_timeIncludesExtraTravel = value; }
		}

		[OptionalMember, Serialize]
		public bool StartTimeIsFixed
		{
			get { return m_startTimeIsFixed; }
			set { m_startTimeIsFixed = value; }
		}

		[OptionalMember, Serialize]
		public TimeSpan MinimumTime
		{
			get { return m_minimumTime; }
			set { m_minimumTime = value; }
		}

		public Break(LatLon loc) : base(loc)
		{
		}

		public Break(double lat, double lon) : base(lat, lon)
		{
		}

		protected Break() {}

		internal Break(System.Xml.XmlNode node) : base(node)
		{
			// A missing attribute leaves the field false; Boolean.Parse throws FormatException on
			// any text other than true or false, ignoring case and surrounding whitespace.
			if (node.Attributes["TimeIncludesExtraTravel"] != null)
			{
				TimeIncludesExtraTravel = Boolean.Parse(node.Attributes["TimeIncludesExtraTravel"].Value);
			}
			if (node.Attributes["StartTimeIsFixed"] != null)
			{
				StartTimeIsFixed = Boolean.Parse(node.Attributes["StartTimeIsFixed"].Value);
			}
			MinimumTime = GetTimeSpanFromAttribute(node, "MinimumTime");
		}

		internal override System.Xml.XmlElement GetXml(System.Xml.XmlDocument doc, string name)
		{
			var newElem = base.GetXml(doc, name);
			// The Break attribute is always written as "True" to tag the element, though this
			// class's reader does not check it.
			var breakAttrib = doc.CreateAttribute("Break");
			breakAttrib.Value = System.Boolean.TrueString;
			newElem.SetAttributeNode(breakAttrib);
			// Only true is written, since an absent attribute reads back as false.
			if (TimeIncludesExtraTravel)
			{
				var timeIncludesExtraTravelAttrib = doc.CreateAttribute("TimeIncludesExtraTravel");
				timeIncludesExtraTravelAttrib.Value = TimeIncludesExtraTravel.ToString();
				newElem.SetAttributeNode(timeIncludesExtraTravelAttrib);
			}
			if (StartTimeIsFixed)
			{
				var startTimeIsFixedAttrib = doc.CreateAttribute("StartTimeIsFixed");
				startTimeIsFixedAttrib.Value = StartTimeIsFixed.ToString();
				newElem.SetAttributeNode(startTimeIsFixedAttrib);
			}
			// A zero span is left out; TimeSpan.ToString uses the constant format, so 90 minutes
			// is written as "01:30:00".
			if (MinimumTime != TimeSpan.Zero)
			{
				newElem.SetAttribute("MinimumTime", MinimumTime.ToString());
			}
			return newElem;
		}
	}
}
