/*
 * Adapts Json.NET's object-typed JsonConverter to a typed pair of ReadJson and WriteJson methods
 * for T: the overrides cast and forward to the abstract typed versions that subclasses implement.
 */
namespace Zennetia.Routing.Internal.Json
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// Base converter class for simplified type conversions with the newtonsoft json library
    /// </summary>
    /// <typeparam name="T">The type of the converter</typeparam>
    public abstract class BaseConverter<T> : JsonConverter
    {
        public abstract T ReadJson(JsonReader reader, Type objectType, T existingValue, JsonSerializer serializer);

        public abstract void WriteJson(JsonWriter writer, T value, JsonSerializer serializer);

        #region JsonConverter implementation

        /// <summary>
        /// True when objectType is T or a base type or interface of T: for T = string,
        /// typeof(object) is accepted but typeof(int) is not.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType.IsAssignableFrom(typeof(T));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Casting null to a value type T would throw, so a missing existing value becomes
            // default(T), such as 0 for int, before the cast.
            if (existingValue == null)
            {
                existingValue = default(T);
            }

            return ReadJson(reader, objectType, (T)existingValue, serializer);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value is cast to T without a check, so it must be a T.
            WriteJson(writer, (T)value, serializer);
        }

        #endregion

        /// <summary>
        /// Checks names in the order given and throws on the first missing one, with T's full name
        /// in the message.
        /// </summary>
        public static void ValidateRequiredProperties(JObject json, params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                if (json[name] == null)
                {
                    throw new JsonSerializationException(string.Format("{0} is an required json property for {1}", name, typeof(T).FullName));
                }
            }
        }
    }
}
