using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters
{
    /// <summary>
    /// For types with no data beyond their identity: only the type field is written, and reading
    /// ignores the JSON content and returns a fresh instance from the factory.
    /// </summary>
    public class EmptyObjectConverter<T> : BaseConverter<T>
    {
        private Func<T> ObjectCreator { get; }

        public EmptyObjectConverter(Func<T> objectCreator)
        {
            ObjectCreator = objectCreator;
        }
        /// <summary>
        /// The token is not consumed here, so the reader is left where the serializer handed it
        /// over.
        /// </summary>
        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, JsonSerializer serializer)
        {
            return ObjectCreator();
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            ConverterHelper.AddJsonTypeField(writer, value.GetType());
            writer.WriteEndObject();
        }
    }
}
