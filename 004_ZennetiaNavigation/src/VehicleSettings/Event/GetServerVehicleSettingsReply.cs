/*
 * Server reply holding a flat list of Setting entries for one vehicle. The typed accessors find an
 * entry by category and name, parse its Value with the invariant culture, and parse its Unit name
 * into a UnitsNet unit. CreateNavVehicleSpec gathers type, height, length, width and gross weight
 * into a NavVehicleSpec in meters and kilograms. A missing entry or an unparsable value or unit
 * throws, so it fails at the point of access, not when the reply is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using Zennetia.Navigation.Event;
using Zennetia.Navigation.Settings;
using Zennetia.GeoBase.Routing;
using UnitsNet;
using UnitsNet.Units;


namespace Zennetia.Navigation.VehicleSettings.Event
{
  public class GetServerVehicleSettingsReply : IEventBusReply
  {
	public string Id { get; set; }
	public string Tag { get; set; }

	/// <summary>
	/// Filled from JSON by GetVehicleSpecsByVehicelD, or by FillWithTestData.
	/// </summary>
	public List<Setting> Settings { get; set; } = new List<Setting>();

	public EventBusRequest Request { get; set; }
	/// <summary>
	/// A single reply answers the whole request.
	/// </summary>
	public bool EndOfStream { get; } = true;

	/// <summary>
	/// Computed on every access, not cached, so each read repeats the lookup and parse.
	/// </summary>
	public VehicleType VehicleType => GetVehicleType(GetSettingStringValue(SettingCategory.routing_vehicle, SettingName.VehicleType));

	public Length VehicleWidth => GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Width);

	public Length VehicleLength => GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Length);

	public Length VehicleHeight => GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Height);

	public UnitsNet.Mass VehicleGrossWeight => GetMassSetting(SettingCategory.routing_vehicle, SettingName.GrossWeight);

	/// <summary>
	/// Height, length and width are converted to meters and weight to kilograms. Example: Height
	/// 0.0015 Kilometers becomes 1.5.
	/// </summary>
	public NavVehicleSpec CreateNavVehicleSpec(IPreferenceService prefService)
	{
	  return new NavVehicleSpec(
		GetVehicleType(GetSettingStringValue(SettingCategory.routing_vehicle, SettingName.VehicleType)),
		GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Height).Meters,
		GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Length).Meters,
		GetLengthSetting(SettingCategory.routing_vehicle, SettingName.Width).Meters,
		GetMassSetting(SettingCategory.routing_vehicle, SettingName.GrossWeight).Kilograms,
		prefService
	  );
	}

	private Length GetLengthSetting(SettingCategory category, SettingName name)
	{
	  var setting = GetSetting(category, name);
	  // TrimEnd removes every trailing s, turning the plural Kilometers into Kilometer, which is
	  // then matched to the enum name case-insensitively. A null Unit throws
	  // NullReferenceException.
	  if (Enum.TryParse<LengthUnit>(setting.Unit.TrimEnd('s'), true, out var unit))
	  {
		// A non-numeric Value makes double.Parse throw FormatException instead of reaching the
		// custom exception below.
		return Length.From(double.Parse(setting.Value, CultureInfo.InvariantCulture), unit);
	  }
	  throw new Exception($"[GetServerVehicleSettingsReply] Could not parse length setting {name}.");
	}

	private Mass GetMassSetting(SettingCategory category, SettingName name)
	{
	  var setting = GetSetting(category, name);
	  if (Enum.TryParse<MassUnit>(setting.Unit.TrimEnd('s'), true, out var unit))
	  {
		return Mass.From(double.Parse(setting.Value, CultureInfo.InvariantCulture), unit);
	  }

	  throw new Exception($"[GetServerVehicleSettingsReply] Could not parse mass setting {name}.");
	}

	/// <summary>
	/// Explicit mappings are checked first and use exact case. The fallback parse ignores case, so
	/// Automobile maps to Auto, while a name such as truck goes through the enum parse.
	/// </summary>
	public static VehicleType GetVehicleType(string esVehicleType)
	{
	  // Map some vehicle types to the GeoBase enum
	  if (VEHICLE_TYPE_MAPPINGS.ContainsKey(esVehicleType))
	  {
		return VEHICLE_TYPE_MAPPINGS[esVehicleType];
	  }

	  // Assume parity with GeoBase enum for the rest
	  if (Enum.TryParse(esVehicleType, true, out VehicleType geoBaseVehicleType))
	  {
		return geoBaseVehicleType;
	  }

	  throw new Exception($"[GetServerVehicleSettingsReply] Could not parse vehicle type {esVehicleType}.");
	}

	private string GetSettingStringValue(SettingCategory category, SettingName name)
	{
	  return GetSetting(category, name).Value;
	}

	private Setting GetSetting(SettingCategory category, SettingName name)
	{
	  // The category enum name has underscores turned into dots, so routing_vehicle matches
	  // "routing.vehicle". Name must equal the enum name exactly. With no match, First throws
	  // InvalidOperationException; with duplicates, the first entry wins.
	  return Settings
		.Where(s => s.Category.Equals(category.ToString().Replace('_', '.')) && s.Name.Equals(name.ToString()))
		.First();
	}

	/// <summary>
	/// Keys use the default case-sensitive string comparer.
	/// </summary>
	private static readonly ImmutableDictionary<string, VehicleType> VEHICLE_TYPE_MAPPINGS =
	  new Dictionary<string, VehicleType>
	{
	  { "Automobile", VehicleType.Auto },
	  { "StandardSingleTruck", VehicleType.StraightTruck },
	  { "StandardDoubleTruck", VehicleType.StandardDouble },
	  { "IntermediateDoubleTruck", VehicleType.IntermediateDouble },
	  { "LongDoubleTruck", VehicleType.LongDouble },
	  { "StandardTripleTruck", VehicleType.Triple }
	}.ToImmutableDictionary();

	public GetServerVehicleSettingsReply()
	{
	}

	public GetServerVehicleSettingsReply(EventBusRequest request)
	{
		Request = request;
	}

	/// <summary>
	/// The values resolve to 1.5 m high, 5 m long, 2 m wide and 3000 kg. VehicleType Truck has no
	/// explicit mapping, so it relies on the enum parse. Returns this so it can be chained after
	/// construction.
	/// </summary>
	public GetServerVehicleSettingsReply FillWithTestData()
	{
	  Settings = new List<Setting>
	  {
		new Setting
		{
		  Category = "routing.vehicle",
		  Name = "VehicleType",
		  Value = "Truck"
		},
		new Setting
		{
		  Category = "routing.vehicle",
		  Name = "Height",
		  Value = "0.0015",
		  Unit = "Kilometers"
		},
		new Setting
		{
		  Category = "routing.vehicle",
		  Name = "Length",
		  Value = "0.005",
		  Unit = "Kilometers"
		},
		new Setting
		{
		  Category = "routing.vehicle",
		  Name = "Width",
		  Value = "0.002",
		  Unit = "Kilometers"
		},
		new Setting
		{
		  Category = "routing.vehicle",
		  Name = "GrossWeight",
		  Value = "3000",
		  Unit = "Kilograms"
		}
	  };

	  return this;
	}
  }
}
