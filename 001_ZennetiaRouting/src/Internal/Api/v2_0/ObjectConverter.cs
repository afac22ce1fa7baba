/*
 * Deserializes JSON of any declared type into plain values, object arrays or objects of an
 * inferred type. The constructor calls each converter factory once and keeps the inference
 * predicates of converters implementing ITypeInferer. ReadJson tests each JSON object against
 * these predicates to choose a target type, returning the raw token otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v2_0
{
    public class ObjectConverter : Newtonsoft.Json.JsonConverter
    {
        private ImmutableDictionary<Type, TypeInfererDelegate> _typeInferers;

        public ObjectConverter(IDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> typeConverters)
        {
            // Converters that are not ITypeInferer contribute nothing, and the created converters
            // are dropped once their delegates are taken.
            _typeInferers = typeConverters.Select(kvp => new KeyValuePair<Type, Newtonsoft.Json.JsonConverter>(kvp.Key, kvp.Value()))
                .Where(kvp => kvp.Value is ITypeInferer)
                .ToDictionary(kvp => kvp.Key, kvp => ((ITypeInferer)kvp.Value).TypeInferer)
                .ToImmutableDictionary();
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jToken = JToken.ReadFrom(reader);
            if (jToken is JValue)
                return ((JValue)jToken).Value;
            if (jToken is JArray)
                return jToken.ToObject<object[]>(serializer);
            if (jToken is JObject)
            {
                // If no predicate matches, FirstOrDefault yields a default pair whose null Key
                // skips conversion. If several match, dictionary enumeration order decides.
                var objType = _typeInferers.FirstOrDefault(p => p.Value(jToken as JObject)).Key;
                if (objType != null)
                    try
                    {
                        return jToken.ToObject(objType, serializer);
                    }
                    catch
                    {
                    }
            }
            // Reached for unmatched objects and for conversions whose exceptions were swallowed
            // above.
            return jToken;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException("This converter only reads JSON.");
        }

        /// <summary>
        /// This getter-only auto-property stays false, so the serializer does not send writes to
        /// WriteJson.
        /// </summary>
        public override bool CanWrite { get; }
    }
}
