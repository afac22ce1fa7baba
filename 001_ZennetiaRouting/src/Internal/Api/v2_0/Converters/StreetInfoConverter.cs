using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class StreetInfoConverter : TypeInfererConverter<IStreetInfo>
	{
		private const string FlagsJsonName = "StreetInfoFlags";
		private const string FuncClassJsonName = "StreetInfoFuncClass";
		private const string TravelForwardJsonName = "StreetInfoTForward";
		private const string TravelBackwardJsonName = "StreetLinkTBackward";
		private const string AllowedVehiclesJsonName = "AllowedVehicles";
		private const string OnStreetJsonName = "OnStreet";
		private const string NamesJsonName = "Names";
		private const string CityJsonName = "City";
		private const string RegionJsonName = "Region";
		private const string CountyJsonName = "County";

		public override TypeInfererDelegate TypeInferer
		{
			get
			{
				var requiredFields = new[]
				{
					FlagsJsonName,
					FuncClassJsonName,
					TravelForwardJsonName,
					TravelBackwardJsonName,
				};

				return json =>
				{
					return json
						.PropertyNames()
						.ContainsAllOf(requiredFields);
				};
			}
		}

		public override IStreetInfo ReadJson(JsonReader reader, Type objectType, IStreetInfo existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(
				json,
				new[]
				{
					FlagsJsonName,
					FuncClassJsonName,
					TravelForwardJsonName,
					TravelBackwardJsonName,
				});

			var flags = json[FlagsJsonName].ToObject<RoadFlags[]>(serializer);
			var functionalClass = json[FuncClassJsonName].ToObject<uint>(serializer);
			var travelForward = json[TravelForwardJsonName].ToObject<bool>(serializer);
			var travelBackward = json[TravelBackwardJsonName].ToObject<bool>(serializer);
			var allowedVehicles = json[AllowedVehiclesJsonName]?.ToObject<VehicleType[]>(serializer);
			var onStreet = json[OnStreetJsonName] != null ? json[OnStreetJsonName].ToObject<bool>(serializer) : StreetInfo.Empty.OnStreet;
			var names = json[NamesJsonName]?.ToObject<string[]>(serializer);
			var city = json[CityJsonName]?.ToObject<string>(serializer);
			var region = json[RegionJsonName]?.ToObject<string>(serializer);
			var county = json[CountyJsonName]?.ToObject<string>(serializer);

			return new StreetInfo(
				flags,
				allowedVehicles,
				onStreet,
				functionalClass,
				travelForward,
				travelBackward,
				names,
				city,
				region,
				county);
		}

		public override void WriteJson(JsonWriter writer, IStreetInfo value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(FlagsJsonName);
			writer.WriteStartArray();
			foreach (var r in value.Flags)
			{
				serializer.Serialize(writer, r.ToString());
			}

			writer.WriteEndArray();
			writer.WritePropertyName(FuncClassJsonName);
			serializer.Serialize(writer, value.FunctionalClass);
			writer.WritePropertyName(TravelForwardJsonName);
			serializer.Serialize(writer, value.TravelForward);
			writer.WritePropertyName(TravelBackwardJsonName);
			serializer.Serialize(writer, value.TravelBackward);

			if (value.AllowedVehicles?.Count() > 0)
			{
				writer.WritePropertyName(AllowedVehiclesJsonName);
				writer.WriteStartArray();
				foreach (var vehicle in value.AllowedVehicles)
				{
					serializer.Serialize(writer, vehicle.ToString());
				}

				writer.WriteEndArray();
			}

			writer.WritePropertyName(OnStreetJsonName);
			serializer.Serialize(writer, value.OnStreet);

			if (value.Names?.Count() > 0)
			{
				writer.WritePropertyName(NamesJsonName);
				writer.WriteStartArray();
				foreach (var name in value.Names)
				{
					serializer.Serialize(writer, name);
				}

				writer.WriteEndArray();
			}

			if (!string.IsNullOrWhiteSpace(value.City))
			{
				writer.WritePropertyName(CityJsonName);
				serializer.Serialize(writer, value.City);
			}

			if (!string.IsNullOrWhiteSpace(value.Region))
			{
				writer.WritePropertyName(RegionJsonName);
				serializer.Serialize(writer, value.Region);
			}

			if (!string.IsNullOrWhiteSpace(value.County))
			{
				writer.WritePropertyName(CountyJsonName);
				serializer.Serialize(writer, value.County);
			}

			writer.WriteEndObject();
		}
	}
}
