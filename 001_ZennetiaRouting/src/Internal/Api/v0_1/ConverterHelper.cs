namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The v0.1 wire format names the concrete type of an object in a leading "$type" field, in
    /// Json.NET's own "Full.Type.Name, Assembly" form, so that interface and object typed values
    /// can be read back as the type that was written.
    /// </summary>
    public static class ConverterHelper
    {
        private const string TypeJsonName = "$type";

        public static void AddJsonTypeField(JsonWriter writer, Type type)
        {
            writer.WritePropertyName(TypeJsonName);
            writer.WriteValue(GetTypeName(type));
        }

        /// <summary>
        /// Gives null when the token is not an object or carries no type field. Only types of this
        /// assembly are named; any other type is unknown.
        /// </summary>
        public static Type GetTypeFromJsonTypeField(JToken json)
        {
            var typeName = (string) (json as JObject)?[TypeJsonName];
            if (typeName == null)
            {
                return null;
            }
            var ownAssembly = typeof(ConverterHelper).Assembly;
            return Type.GetType(typeName, name => name.Name == ownAssembly.GetName().Name ? ownAssembly : null,
                       (assembly, name, ignoreCase) => (assembly ?? ownAssembly).GetType(name, false, ignoreCase), false)
                   ?? throw new JsonSerializationException(string.Format("Unknown type {0}", typeName));
        }

        /// <summary>
        /// Writes the value through its own converter and puts the type field first, unless the
        /// converter already wrote one.
        /// </summary>
        public static void SerialiseObjectWithTypeInformation(JsonWriter writer, JsonSerializer serializer, object value)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            var json = JToken.FromObject(value, serializer);
            var jObject = json as JObject;
            if (jObject != null && jObject[TypeJsonName] == null)
            {
                jObject.AddFirst(new JProperty(TypeJsonName, GetTypeName(value.GetType())));
            }
            json.WriteTo(writer);
        }

        public static void ValidateRequiredProperties(Type objectType, JObject json, params string[] propertyNames)
        {
            foreach (var name in propertyNames)
            {
                if (json[name] == null)
                {
                    throw new JsonSerializationException(string.Format("{0} is an required json property for {1}", name, objectType.FullName));
                }
            }
        }

        private static string GetTypeName(Type type) => $"{type.FullName}, {type.Assembly.GetName().Name}";
    }
}
