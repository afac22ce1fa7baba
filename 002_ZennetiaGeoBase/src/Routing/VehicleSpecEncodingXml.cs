using System;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Zennetia.GeoBase.Routing
{
	/// <summary>
	/// Vehicle specs in a saved route's XML: the VehicleSpec element, and the older VehicleType
	/// form that reads the rest of its spec from the document.
	/// </summary>
	internal static class VehicleSpecEncodingXml
	{
		/// <summary>The dimension, weight and count fields, written as attributes by their names.</summary>
		static readonly FieldInfo[] Measures = Array.FindAll(typeof(VehicleSpec).GetFields(BindingFlags.Public | BindingFlags.Instance),
			f => f.FieldType == typeof(int));

		/// <summary>
		/// For the VehicleSpec element, or an older VehicleType element whose measures are its own
		/// children.
		/// </summary>
		internal static VehicleSpec DecodeVehicleSpec(XmlNode node)
		{
			return DecodeVehicleSpec(node, node);
		}

		/// <param name="context">Where the older form's other elements are looked up.</param>
		internal static VehicleSpec DecodeVehicleSpec(XmlNode node, XmlNode context)
		{
			// Held as object so that, if VehicleSpec is a value type, every SetValue writes the
			// same boxed copy rather than a temporary.
			object spec = new VehicleSpec();
			// In the older form the element's text is the type, and each measure is a child of
			// context named after the field.
			var older = node.Name == "VehicleType";
			foreach (var field in Measures)
			{
				var text = older ? InnerTextOf(context.SelectSingleNode(field.Name)) : AttributeOf(node, field.Name);
				// A missing or empty measure stays 0. Text that is not an integer throws
				// FormatException.
				if (!string.IsNullOrEmpty(text))
					field.SetValue(spec, int.Parse(text, CultureInfo.InvariantCulture));
			}
			var result = (VehicleSpec)spec;
			var type = older ? node.InnerText : AttributeOf(node, "VehicleType");
			// No type means Auto. An unknown name throws ArgumentException, and Enum.Parse also
			// accepts a number.
			result.VehicleType = string.IsNullOrEmpty(type) ? VehicleType.Auto : (VehicleType)Enum.Parse(typeof(VehicleType), type.Trim());
			var loads = node.SelectNodes("Load");
			// Load elements beyond LoadLength are ignored.
			for (int i = 0; loads != null && i < loads.Count && i < VehicleSpec.LoadLength; i++)
			{
				// A missing Type or Kg attribute gives null, which both parsers reject by
				// throwing.
				result.SetLoadInfo(i, (LoadType)Enum.Parse(typeof(LoadType), AttributeOf(loads[i], "Type")),
					uint.Parse(AttributeOf(loads[i], "Kg"), CultureInfo.InvariantCulture));
			}
			return result;
		}

		internal static void EncodeVehicleSpec(VehicleSpec spec, XmlNode parent)
		{
			// parent may be the document itself, whose OwnerDocument is null.
			var document = parent as XmlDocument ?? parent.OwnerDocument;
			var element = document.CreateElement("VehicleSpec");
			foreach (var field in Measures)
			{
				var value = (int)field.GetValue(spec);
				// Zero is left out. Decoding reads a missing measure as 0, so the value
				// round-trips.
				if (value != 0)
					element.SetAttribute(field.Name, value.ToString(CultureInfo.InvariantCulture));
			}
			// Always written, Auto included.
			element.SetAttribute("VehicleType", spec.VehicleType.ToString());
			for (int i = 0; i < spec.LoadCount; i++)
			{
				LoadType type;
				uint kg;
				spec.GetLoadInfo(i, out type, out kg);
				var load = document.CreateElement("Load");
				load.SetAttribute("Type", type.ToString());
				load.SetAttribute("Kg", kg.ToString(CultureInfo.InvariantCulture));
				element.AppendChild(load);
			}
			parent.AppendChild(element);
		}

		/// <summary>
		/// Null when the node has no attributes at all (a text node, say) or lacks this one.
		/// </summary>
		internal static string AttributeOf(XmlNode node, string name)
		{
			var attribute = node.Attributes == null ? null : node.Attributes[name];
			return attribute == null ? null : attribute.Value;
		}

		static string InnerTextOf(XmlNode node)
		{
			return node == null ? null : node.InnerText;
		}
	}

	/// <summary>
	/// Routing strategies in a saved route's XML: the kind of strategy and its switches.
	/// </summary>
	internal static class StrategyEncodingXml
	{
		internal static RoutingStrategy DecodeStrategy(XmlNode node)
		{
			RoutingStrategy strategy;
			// A missing or unknown Type reads as Fastest.
			switch (VehicleSpecEncodingXml.AttributeOf(node, "Type"))
			{
				case "Shortest":
					strategy = new RoutingStrategyShortest();
					break;
				case "Pedestrian":
					strategy = new RoutingStrategyForPedestrian();
					break;
				default:
					strategy = new RoutingStrategyFastest();
					break;
			}
			var allowUTurns = VehicleSpecEncodingXml.AttributeOf(node, "AllowUTurns");
			// An absent switch keeps the new strategy's default. bool.Parse takes "True" or
			// "False" in any case and throws on anything else.
			if (allowUTurns != null)
				strategy.AllowUTurns = bool.Parse(allowUTurns);
			var useTollRoads = VehicleSpecEncodingXml.AttributeOf(node, "UseTollRoads");
			if (useTollRoads != null)
				strategy.UseTollRoads = bool.Parse(useTollRoads);
			var useFerries = VehicleSpecEncodingXml.AttributeOf(node, "UseFerries");
			if (useFerries != null)
				strategy.UseFerries = bool.Parse(useFerries);
			return strategy;
		}

		internal static void EncodeStrategy(RoutingStrategy strategy, XmlNode parent)
		{
			var document = parent as XmlDocument ?? parent.OwnerDocument;
			var element = document.CreateElement("Strategy");
			// Any strategy class other than these two is written as Fastest.
			element.SetAttribute("Type", strategy is RoutingStrategyShortest ? "Shortest"
				: strategy is RoutingStrategyForPedestrian ? "Pedestrian" : "Fastest");
			// bool.ToString writes "True"/"False", which DecodeStrategy parses back.
			element.SetAttribute("AllowUTurns", strategy.AllowUTurns.ToString());
			element.SetAttribute("UseTollRoads", strategy.UseTollRoads.ToString());
			element.SetAttribute("UseFerries", strategy.UseFerries.ToString());
			parent.AppendChild(element);
		}
	}
}
