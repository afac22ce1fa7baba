/*
 * Reads and writes NuGet SemanticVersion values as JSON strings. Reading deserializes the token,
 * requires it to be a string and parses it, turning a non-string token or any parse exception into
 * a JsonSerializationException; writing emits the version's full string form.
 */
using System;
using Newtonsoft.Json;
using NuGet.Versioning;

namespace Zennetia.Sites.Core.Serialization
{
    public class SemanticVersionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof (SemanticVersion);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            // Rejects calls for any other type, matching what CanConvert accepts.
            if (objectType != typeof (SemanticVersion))
                throw new JsonSerializationException("Could not convert invalid type");

            var input = serializer.Deserialize(reader);
            SemanticVersion result;

            var asString = input as string;
            if (asString != null)
            {
                try
                {
                    result = SemanticVersion.Parse(asString);
                }
                catch (Exception ex)
                {
                    // Wraps the parse failure so the message keeps both the offending text and the
                    // inner reason.
                    throw new JsonSerializationException(string.Format("Could not convert, invalid semantic version {0}: {1}", asString, ex.Message));
                }
            }
            else
                throw new JsonSerializationException("Could not convert invalid semantic version");

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var version = (SemanticVersion) value;
            serializer.Serialize(writer, version.ToFullString());
        }
    }
}
