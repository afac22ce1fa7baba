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
	class SpeedLimitEffectConverter : BaseEffectConverter<SpeedLimitEffect>
	{
		private const string SpeedJsonName = "speed";

		public override SpeedLimitEffect ReadJson(JsonReader reader, Type objectType, SpeedLimitEffect existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			ValidateRequiredProperties(json, SpeedJsonName);

			return new SpeedLimitEffect(
				json[SpeedJsonName].ToObject<Speed>(serializer));
		}

		public override void WriteEffectSpecificJson(JsonWriter writer, SpeedLimitEffect value, JsonSerializer serializer)
		{
			writer.WritePropertyName(SpeedJsonName);
			serializer.Serialize(writer, value.SpeedLimit);
		}

		public override string EffectName { get; } = "SpeedLimit";
	}
}
