using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v0_1.Converters
{
    /// <summary>
    /// For values declared as an interface: the type field names the concrete type, whose own
    /// converter then reads the object. Writing adds the type field.
    /// </summary>
    public class InterfaceConverter<T> : BaseConverter<T>
    {
        public override T ReadJson(JsonReader reader, Type objectType, T existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            var type = ConverterHelper.GetTypeFromJsonTypeField(json);
            if (type == null)
            {
                throw new JsonSerializationException(string.Format("A type field is required for {0}", objectType.FullName));
            }
            return (T) json.ToObject(type, serializer);
        }

        public override void WriteJson(JsonWriter writer, T value, JsonSerializer serializer)
        {
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value);
        }
    }
}
