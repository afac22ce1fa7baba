using System;
using System.Xml;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Vehicle specs in a saved route's XML: the VehicleSpec element, and the older VehicleType
	/// form that reads the rest of its spec from the document.
	/// </summary>
	internal static class VehicleSpecEncodingXml
	{
		internal static VehicleSpec DecodeVehicleSpec(XmlNode node)
		{
			return DecodeVehicleSpec(node, node);
		}

		/// <param name="context">Where the older form's other elements are looked up.</param>
		internal static VehicleSpec DecodeVehicleSpec(XmlNode node, XmlNode context)
		{
			throw new NotImplementedException("issue 8");
		}

		internal static void EncodeVehicleSpec(VehicleSpec spec, XmlNode parent)
		{
			throw new NotImplementedException("issue 8");
		}
	}

	/// <summary>
	/// Routing strategies in a saved route's XML.
	/// </summary>
	internal static class StrategyEncodingXml
	{
		internal static RoutingStrategy DecodeStrategy(XmlNode node)
		{
			throw new NotImplementedException("issue 8");
		}

		internal static void EncodeStrategy(RoutingStrategy strategy, XmlNode parent)
		{
			throw new NotImplementedException("issue 8");
		}
	}
}
