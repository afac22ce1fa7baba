using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class VehicleConverter : BaseConverter<Vehicle.Vehicle>
	{
		private const string VehicleTypeJsonName = "vehicleType";
		private const string HeightJsonName = "height";
		private const string LengthJsonName = "length";
		private const string WidthJsonName = "width";
		private const string KingpinToLastAxleJsonName = "kingpinToLastAxle";
		private const string NumberOfAxlesJsonName = "axles";
		private const string NumberOfTrailersJsonName = "trailers";
		private const string NumberOfWheelsJsonName = "wheels";
		private const string GrossWeightJsonName = "grossWeight";
		private const string UnladenWeightJsonName = "unladenWeight";
		private const string LoadsJsonName = "loads";

		public override Vehicle.Vehicle ReadJson(JsonReader reader, Type objectType, Vehicle.Vehicle existingValue, JsonSerializer serializer)
		{
			var json = JObject.Load(reader);

			var vehicleType = json[VehicleTypeJsonName]?.ToResolvableObject<VehicleType>(serializer);
			var height = json[HeightJsonName]?.ToResolvableObject<Distance>(serializer);
			var length = json[LengthJsonName]?.ToResolvableObject<Distance>(serializer);
			var width = json[WidthJsonName]?.ToResolvableObject<Distance>(serializer);
			var kgt = json[KingpinToLastAxleJsonName]?.ToResolvableObject<Distance>(serializer);
			var noa = json[NumberOfAxlesJsonName]?.ToResolvableObject<int>(serializer);
			var not = json[NumberOfTrailersJsonName]?.ToResolvableObject<int>(serializer);
			var now = json[NumberOfWheelsJsonName]?.ToResolvableObject<int>(serializer);
			var gw = json[GrossWeightJsonName]?.ToResolvableObject<Weight>(serializer);
			var uw = json[UnladenWeightJsonName]?.ToResolvableObject<Weight>(serializer);
			var loads = json[LoadsJsonName]?.ToResolvableEnumerableObject<ILoadSpec>(serializer);

			return new Vehicle.Vehicle(
				vehicleType,
				height,
				length,
				width,
				kgt,
				noa,
				not,
				now,
				uw,
				gw,
				loads);
		}

		public override void WriteJson(JsonWriter writer, Vehicle.Vehicle value, JsonSerializer serializer)
		{
			writer.WriteStartObject();

			if (value.Type.IsResolved)
			{
				writer.WritePropertyName(VehicleTypeJsonName);
				serializer.Serialize(writer, value.Type.ResolvedValue);
			}
			if (value.Height.IsResolved)
			{
				writer.WritePropertyName(HeightJsonName);
				serializer.Serialize(writer, value.Height.ResolvedValue);
			}
			if (value.Length.IsResolved)
			{
				writer.WritePropertyName(LengthJsonName);
				serializer.Serialize(writer, value.Length.ResolvedValue);
			}
			if (value.Width.IsResolved)
			{
				writer.WritePropertyName(WidthJsonName);
				serializer.Serialize(writer, value.Width.ResolvedValue);
			}
			if (value.KingpinToLastAxle.IsResolved)
			{
				writer.WritePropertyName(KingpinToLastAxleJsonName);
				serializer.Serialize(writer, value.KingpinToLastAxle.ResolvedValue);
			}
			if (value.NumberOfAxles.IsResolved)
			{
				writer.WritePropertyName(NumberOfAxlesJsonName);
				serializer.Serialize(writer, value.NumberOfAxles.ResolvedValue);
			}
			if (value.NumberOfTrailers.IsResolved)
			{
				writer.WritePropertyName(NumberOfTrailersJsonName);
				serializer.Serialize(writer, value.NumberOfTrailers.ResolvedValue);
			}
			if (value.NumberOfWheels.IsResolved)
			{
				writer.WritePropertyName(NumberOfWheelsJsonName);
				serializer.Serialize(writer, value.NumberOfWheels.ResolvedValue);
			}
			if (value.UnladenWeight.IsResolved)
			{
				writer.WritePropertyName(UnladenWeightJsonName);
				serializer.Serialize(writer, value.UnladenWeight.ResolvedValue);
			}
			if (value.GrossWeight.IsResolved)
			{
				writer.WritePropertyName(GrossWeightJsonName);
				serializer.Serialize(writer, value.GrossWeight.ResolvedValue);
			}
			if (value.Loads.IsResolved)
			{
				writer.WritePropertyName(LoadsJsonName);
				serializer.Serialize(writer, value.Loads.ResolvedValue);
			}

			writer.WriteEndObject();
		}
	}
}
