/*
 * Converts IAccessPath[] members that are stored in JSON as a string holding a nested JSON array.
 * Reading takes the current token's string value and deserializes that text as AccessPath[].
 * Writing serializes the array to text and emits it as a single string value, so the two
 * directions mirror each other.
 */
using System;
using System.IO;

using Newtonsoft.Json;
using Zennetia.Sites.Core.Models;

namespace Zennetia.Sites.Core.Serialization
{
    internal class AccessPathConverter : JsonConverter
    {
        public AccessPathConverter()
        {
        }

        #region Implementation of IAccessPathJsonConverter specifics
        public override bool CanConvert(Type objectType) { return objectType == typeof(IAccessPath[]); }
        #endregion // Implementation of IAccessPathJsonConverter specifics

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (CanConvert(objectType))
            {
                // A token without a value, such as JSON null, reads as null.
                if (reader.Value == null)
                {
                    return null;
                }

                var reader2 = new StringReader(reader.Value.ToString());
                return (AccessPath[])serializer.Deserialize(reader2, typeof(AccessPath[]));
            }
            else throw new JsonSerializationException("Could not convert to invalid type");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) 
        {
            var stringWriter = new StringWriter();
            serializer.Serialize(stringWriter, value);
            var outJson = stringWriter.ToString();
            writer.WriteValue(outJson);
        }
    }
}
