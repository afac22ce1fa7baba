/*
 * Generic Json.NET converter that lets an interface-typed member be read as a chosen concrete
 * class. It claims only the exact interface type and deserializes the reader as TConcrete, while
 * writing hands the value straight back to the serializer.
 */
using System;
using Newtonsoft.Json;

namespace Zennetia.Sites.Core.Serialization
{
    internal abstract class AbstractInterfaceConverter<TInterface, TConcrete> : JsonConverter
    {
        protected AbstractInterfaceConverter()
        {
        }

        #region Implementation of ILatLonJsonConverter specifics
        public override bool CanConvert(Type objectType) { return objectType == typeof(TInterface); }
        #endregion // Implementation of ILatLonJsonConverter specifics

        /// <summary>
        /// Throws for any type other than the interface itself, including the concrete class.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(TInterface))
            {
                return serializer.Deserialize<TConcrete>(reader);
            }
            else throw new JsonSerializationException("Could not convert to invalid type");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
