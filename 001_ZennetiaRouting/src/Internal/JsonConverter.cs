/*
 * Wraps Newtonsoft.Json around one settings object built in the constructor, so every method in
 * the class serialises, deserialises and converts to JToken by the same rules: no type names, ISO
 * dates, dates parsed as DateTimeOffset, null members left out, and the given contract resolver.
 * The string, JToken and deserialise methods rethrow JsonSerializationException as
 * CentralRoutingInternalException; the stream serialise method lets it pass through unwrapped.
 */
namespace Zennetia.Routing.Internal
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json.Serialization;
    using System;
    using System.IO;

    public class JsonConverter
    {
        /// <summary>
        /// Internal, so only code in the same assembly can create one.
        /// </summary>
        internal JsonConverter(IContractResolver contractResolver)
        {
            JsonSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.DateTimeOffset,
                ContractResolver = contractResolver,
                NullValueHandling = NullValueHandling.Ignore
            };
        }

        public JsonSerializerSettings JsonSettings { get; private set; }

        public virtual string Serialise(object value, bool formatOutput = false)
        {
            var formatting = formatOutput ? Formatting.Indented : Formatting.None;
            try
            {
                return JsonConvert.SerializeObject(value, formatting, JsonSettings);
            }
            catch (JsonSerializationException exception)
            {
                throw new CentralRoutingInternalException(exception);
            }
        }

        public virtual void Serialise(Stream outputStream, object value, bool formatOutput = false)
        {
            var serialiser = JsonSerializer.Create(JsonSettings);
            serialiser.Formatting = formatOutput ? Formatting.Indented : Formatting.None;
            // Writes UTF-8; the writers are flushed but never disposed, so outputStream stays open
            // for the caller.
            JsonWriter writer = new JsonTextWriter(new StreamWriter(outputStream, System.Text.Encoding.UTF8));
            serialiser.Serialize(writer, value);
            // The writer is not disposed, so without this flush buffered text might never reach
            // the stream.
            writer.Flush();
        }

        public virtual JToken ConvertToLinq(object value)
        {
            try
            {
                // A serializer built from the shared settings, so the token matches what Serialise
                // would write.
                return JToken.FromObject(value, JsonSerializer.Create(JsonSettings));
            }
            catch (JsonSerializationException exception)
            {
                throw new CentralRoutingInternalException(exception);
            }
        }

        public virtual T Deserialise<T>(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json, JsonSettings);
            }
            catch (JsonSerializationException exception)
            {
                throw new CentralRoutingInternalException(exception);
            }
        }

        public virtual T Deserialise<T>(Stream jsonStream, System.Text.Encoding encoding = null)
        {
            var serializer = JsonSerializer.Create(JsonSettings);

            try
            {
                // Reads as UTF-8 when encoding is null; the reader is not disposed, leaving
                // jsonStream open.
                StreamReader textReader = new StreamReader(jsonStream, encoding ?? System.Text.Encoding.UTF8);
                JsonReader reader = new JsonTextReader(textReader);
                return serializer.Deserialize<T>(reader);
            }
            catch (JsonSerializationException exception)
            {
                throw new CentralRoutingInternalException(exception);
            }
        }
    }
}
