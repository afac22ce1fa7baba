/*
 * Json.NET converter for TimePenaltyEffect that reads and writes one TimePenalty property holding
 * a TimeSpan.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters.Constraints.Conditions
{
	public class TimePenaltyEffectConverter : BaseConverter<TimePenaltyEffect>
	{
		const string TimePenalty = "TimePenalty";

		public override TimePenaltyEffect ReadJson(JsonReader reader, Type objectType, TimePenaltyEffect existingValue, JsonSerializer serializer)
		{
			var obj = (JObject)JToken.ReadFrom(reader);
			// The helper validates the TimePenalty property against the target type before the
			// value is read.
			ConverterHelper.ValidateRequiredProperties(objectType, obj, TimePenalty);
			// The explicit JToken-to-TimeSpan cast parses the token, so a string that is not a
			// valid TimeSpan throws.
			return new TimePenaltyEffect((TimeSpan)obj[TimePenalty]);
		}

		public override void WriteJson(JsonWriter writer, TimePenaltyEffect value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			// The type field is written before the data property, inside the same JSON object.
			ConverterHelper.AddJsonTypeField(writer, value.GetType());

			writer.WritePropertyName(TimePenalty);
			// Serializing through the serializer keeps the TimeSpan format consistent with what
			// ReadJson parses back.
			serializer.Serialize(writer, value.TimePenalty);

			writer.WriteEndObject();
		}
	}
}
