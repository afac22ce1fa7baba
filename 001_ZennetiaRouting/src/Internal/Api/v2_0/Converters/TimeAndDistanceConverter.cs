using System;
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
	class TimeAndDistanceConverter : TypeInfererConverter<TimeAndDistance>
	{
		private const string DistanceJsonName = "distance";
		private const string TimeJsonName = "time";

		public override TimeAndDistance ReadJson(JsonReader reader, Type objectType, TimeAndDistance existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(
				json,
				new []
				{
					DistanceJsonName,
					TimeJsonName
				});

			var distance = json[DistanceJsonName].ToObject<Distance>(serializer);
			var time = (TimeSpan) json[TimeJsonName];
			return new TimeAndDistance(distance, time);
		}

		public override void WriteJson(JsonWriter writer, TimeAndDistance value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(DistanceJsonName);
			serializer.Serialize(writer, value.Distance);
			writer.WritePropertyName(TimeJsonName);
			writer.WriteValue(value.Time);
			writer.WriteEndObject();
		}

		public override TypeInfererDelegate TypeInferer
		{
			get
			{
				return json =>
				{
					return json
						.PropertyNames()
						.ContainsExactly(DistanceJsonName, TimeJsonName);
				};
			}
		}
	}
}
