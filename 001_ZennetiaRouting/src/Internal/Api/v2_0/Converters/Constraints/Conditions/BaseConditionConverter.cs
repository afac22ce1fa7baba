using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	abstract class BaseConditionConverter<T> : TypeInfererConverter<T>
		where T : IConstraintCondition
	{
		private const string ConditionJsonName = "condition";

		public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName(ConditionJsonName);
			writer.WriteValue(ConditionName);

			WriteConditionSpecificJson(writer, value, serializer);
			writer.WriteEndObject();
		}

		public override TypeInfererDelegate TypeInferer
		{
			get
			{
				return (json) =>
				{
					JToken val;
					return json.TryGetValue(ConditionJsonName, out val) && (string)val == ConditionName;
				};
			}
		}

		public abstract void WriteConditionSpecificJson(JsonWriter writer, T value, JsonSerializer serializer);
		public abstract string ConditionName { get; }
	}
}
