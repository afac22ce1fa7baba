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
	class WeightConverter : TypeInfererConverter<Weight>
	{
		private const string WeightValueJsonName = "weightValue";
		private const string UnitsJsonName = "units";

		public override Weight ReadJson(JsonReader reader, Type objectType, Weight existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(
				json,
				new[]
				{
					WeightValueJsonName,
					UnitsJsonName,
				});

			var value = (double)json[WeightValueJsonName];
			return new Weight(json[UnitsJsonName].ToObject<Weight.Unit>(serializer), value);
		}

		public override void WriteJson(JsonWriter writer, Weight value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(WeightValueJsonName);
			writer.WriteValue(value.Kg);
			writer.WritePropertyName(UnitsJsonName);
			writer.WriteValue(Weight.Unit.Kg.ToString());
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
						.ContainsExactly(new [] {WeightValueJsonName, UnitsJsonName});
				};
			}
		}
	}
}
