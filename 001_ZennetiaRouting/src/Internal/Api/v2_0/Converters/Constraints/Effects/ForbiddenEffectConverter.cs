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
	class ForbiddenEffectConverter : BaseEffectConverter<ForbiddenEffect>
	{
		public override ForbiddenEffect ReadJson(JsonReader reader, Type objectType, ForbiddenEffect existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			return default(ForbiddenEffect);
		}

		public override void WriteEffectSpecificJson(JsonWriter writer, ForbiddenEffect value, JsonSerializer serializer) {}
		public override string EffectName { get; } = "Forbidden";
	}
}
