using System;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.GeoBase;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class StreetLinkConverter : TypeInfererConverter<StreetLink>
	{
		private const string PointsJsonName = "StreetLinkPts";
		private const string StreetInfoJsonName = "StreetInfo";
		private const string KnownStreetsConnectedToStartJsonName = "StartConnStreets";
		private const string KnownStreetsConnectedToEndJsonName = "EndConnStreets";
		private const string TimeJsonName = "Time";

		public override TypeInfererDelegate TypeInferer
		{
			get
			{
				return json =>
				{
					var names = json.PropertyNames();
					return names.ContainsAllOf(PointsJsonName, TimeJsonName) && names.Count() > 2;
				};
			}
		}

		public override StreetLink ReadJson(JsonReader reader, Type objectType, StreetLink existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(json, PointsJsonName);

			var points = json[PointsJsonName].ToObject<LatLon[]>(serializer);
			var streetInfo = json[StreetInfoJsonName]?.ToObject<IStreetInfo>(serializer);
			var connectedStreetsStart = json[KnownStreetsConnectedToStartJsonName]?.ToObject<IStreetLink[]>(serializer);
			var connectedStreetsEnd = json[KnownStreetsConnectedToEndJsonName]?.ToObject<IStreetLink[]>(serializer);
			var time = (TimeSpan)json[TimeJsonName];

			return new StreetLink(
				points.ToImmutableList(),
				streetInfo,
				connectedStreetsStart?.ToImmutableList(),
				connectedStreetsEnd?.ToImmutableList(),
				time);
		}

		public override void WriteJson(JsonWriter writer, StreetLink value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(PointsJsonName);
			writer.WriteStartArray();
			foreach (var coord in value.Points)
			{
				serializer.Serialize(writer, coord);
			}
			writer.WriteEndArray();

			if (value.StreetInformation != StreetInfo.Empty)
			{
				writer.WritePropertyName(StreetInfoJsonName);
				serializer.Serialize(writer, value.StreetInformation);
			}

			if (value.KnownStreetsConnectedToStart?.Count() > 0)
			{
				writer.WritePropertyName(KnownStreetsConnectedToStartJsonName);
				writer.WriteStartArray();
				foreach (var streetLink in value.KnownStreetsConnectedToStart)
				{
					serializer.Serialize(writer, streetLink);
				}
				writer.WriteEndArray();
			}

			if (value.KnownStreetsConnectedToEnd?.Count() > 0)
			{
				writer.WritePropertyName(KnownStreetsConnectedToEndJsonName);
				writer.WriteStartArray();
				foreach (var streetLink in value.KnownStreetsConnectedToEnd)
				{
					serializer.Serialize(writer, streetLink);
				}
				writer.WriteEndArray();
			}

			writer.WritePropertyName(TimeJsonName);
			writer.WriteValue(value.Time);

			writer.WriteEndObject();
		}
	}
}
