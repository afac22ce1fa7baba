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
	abstract class BaseEffectConverter<T> : TypeInfererConverter<T>
		where T : IConstraintEffect
	{
		private const string EffectJsonName = "effect";

		public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(EffectJsonName);
			writer.WriteValue(EffectName);

			WriteEffectSpecificJson(writer, value, serializer);
			writer.WriteEndObject();
		}

		public override TypeInfererDelegate TypeInferer
		{
			get
			{
				return (json) =>
				{
					JToken val;
					return json.TryGetValue(EffectJsonName, out val) && (string) val == EffectName;
				};
			}
		}

		public abstract void WriteEffectSpecificJson(JsonWriter writer, T value, JsonSerializer serializer);
		public abstract string EffectName { get; }
	}
}
