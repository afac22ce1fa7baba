using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Constraints;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Constraints.Conditions
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class BasicConditionConverter<T> : BaseConditionConverter<T> where T : IConstraintCondition
	{
		private Func<T> Creator { get; }

		public BasicConditionConverter(string name, Func<T> creator)
		{
			ConditionName = name;
			Creator = creator;
		}

		public override string ConditionName { get; }

		public override T ReadJson(JsonReader reader, Type objectType, T existingValue, JsonSerializer serializer)
		{
			JToken.ReadFrom(reader);

			return Creator();
		}

		public override void WriteConditionSpecificJson(JsonWriter writer, T value, JsonSerializer serializer) {}
	}
}
