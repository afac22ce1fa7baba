using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Effects
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class TimePenaltyEffectConverter : BaseEffectConverter<TimePenaltyEffect>
	{
		private const string TimeJsonName = "time";

		public override TimePenaltyEffect ReadJson(JsonReader reader, Type objectType, TimePenaltyEffect existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(json, TimeJsonName);

			return new TimePenaltyEffect(
				(TimeSpan) json[TimeJsonName]);
		}

		public override void WriteEffectSpecificJson(JsonWriter writer, TimePenaltyEffect value, JsonSerializer serializer)
		{
			writer.WritePropertyName(TimeJsonName);
			serializer.Serialize(writer, value.TimePenalty);
		}

		public override string EffectName { get; } = "TimePenalty";
	}
}
