using System;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters.Resolvable
{
#if INTERNAL_SERIALIZATION
	internal
#else
	public
#endif
	class ResolvableConverter : Newtonsoft.Json.JsonConverter
	{
		private const string ResolvedJsonName = "resolved";
		private const string ValueJsonName = "value";
		private const string IsResolvedPropertyName = nameof(IResolvable<object>.IsResolved);
		private const string ResolvedValuePropertyName = nameof(IResolvable<object>.ResolvedValue);

		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var json = (JObject) JToken.ReadFrom(reader);

			BaseConverter<object>.ValidateRequiredProperties(json, ResolvedJsonName);

			var resolved = (bool) json[ResolvedJsonName];

			var containedType = objectType.GetGenericArguments()[0];
			var resolvableType = typeof(Zennetia.Routing.Resolvable<>).MakeGenericType(containedType);

			if (resolved && json[ValueJsonName] != null)
			{
				object value = null;
				var valueToken = json[ValueJsonName];

				var isEnumerable = containedType.IsGenericType &&
								   containedType.GetGenericTypeDefinition() == typeof (System.Collections.Generic.IEnumerable<>);

				if (valueToken.Type == JTokenType.Array && isEnumerable)
				{
					var listType =  typeof(System.Collections.Generic.List<>).MakeGenericType(containedType.GetGenericArguments()[0]);
					value = valueToken.ToObject(listType, serializer);
				}
				else
				{
					value = valueToken.ToObject(containedType, serializer);
				}

				return Activator.CreateInstance(resolvableType, value);
			}

			return Activator.CreateInstance(resolvableType);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			var resolvableType = typeof(IResolvable<>).MakeGenericType(value.GetType().GetGenericArguments()[0]);
			var isResolved = (bool) resolvableType.GetProperty(IsResolvedPropertyName, typeof (bool)).GetValue(value);

			writer.WriteStartObject();

			writer.WritePropertyName(ResolvedJsonName);
			serializer.Serialize(writer, isResolved);

			if (isResolved)
			{
				writer.WritePropertyName(ValueJsonName);
				var objectValue = resolvableType.GetProperty(ResolvedValuePropertyName).GetValue(value);
				var enumerable = objectValue as IEnumerable;

				// A string is enumerable too, but must be written as a single value rather than as an array of characters
				if (enumerable != null && objectValue.GetType() != typeof(string))
				{
					writer.WriteStartArray();
					foreach (var value1 in enumerable)
					{
						serializer.Serialize(writer, value1);
					}

					writer.WriteEndArray();
				}
				else
				{
					serializer.Serialize(writer, objectValue);
				}
			}

			writer.WriteEndObject();
		}
	}
}
