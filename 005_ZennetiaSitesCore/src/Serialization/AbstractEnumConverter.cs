/*
 * Reads JSON strings into TEnum values and writes enums back as their names. ReadJson first tries
 * a subclass's TryParse, then an exact enum parse limited to defined members. If a subclass
 * enables fuzzy matching, it then tries the nearest member name by whitespace-free edit distance,
 * and otherwise falls back to DefaultValue.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Serialization
{
	internal abstract class AbstractEnumConverter<TEnum> : JsonConverter
		where TEnum : struct
	{
		/// <summary>
		/// Sentinel returned by the base GetMaxLevenshteinDistance, which switches fuzzy matching
		/// off.
		/// </summary>
		private const int LEVENSHTEIN_DISTANCE_NOT_SUPPORTED = -1;

		protected abstract TEnum DefaultValue { get; }

		private readonly System.Text.RegularExpressions.Regex RemoveWhitespaceRegex = new System.Text.RegularExpressions.Regex("\\s");

		protected AbstractEnumConverter() { }

		protected string RemoveWhitespace(string input)
		{
			return RemoveWhitespaceRegex.Replace(input, string.Empty);
		}

		protected virtual int GetMaxLevenshteinDistance(string value)
		{
			return LEVENSHTEIN_DISTANCE_NOT_SUPPORTED;
		}

		protected virtual bool TryParse(string value, out TEnum result)
		{
			result = DefaultValue;
			return false;
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof (TEnum);
		}

		private int GetDistance(string value1, string value2)
		{
			return MathUtil.EditDistance(RemoveWhitespace(value1), RemoveWhitespace(value2));
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			var enumValue = DefaultValue;

			var enumString = reader.Value as string;

			if (!TryParse(enumString, out enumValue))
			{
				TEnum parsedValue;
				// IsDefined rejects numeric strings such as "99" that parse but name no member.
				if (Enum.TryParse(enumString, out parsedValue) && Enum.IsDefined(typeof(TEnum), parsedValue))
				{
					enumValue = parsedValue;
				}
				else if (enumString != null && GetMaxLevenshteinDistance(string.Empty) != LEVENSHTEIN_DISTANCE_NOT_SUPPORTED)
				{
					// Ranks every member name by distance; OrderBy is stable, so ties keep
					// declaration order.
					var condition = Enum.GetNames(typeof(TEnum))
					                    .OrderBy(countryName => GetDistance(countryName, enumString))
					                    .First();

					// Accepts the nearest name only within its limit, so a limit of 2 and a
					// distance of 3 leaves DefaultValue.
					if (GetDistance(condition, enumString) <= GetMaxLevenshteinDistance(condition))
					{
						enumValue = (TEnum)Enum.Parse(typeof(TEnum), condition);
					}
				}
			}

			return enumValue;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value.ToString());
		}
	}
}
