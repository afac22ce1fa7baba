/*
 * Reads JSON into a loosely typed value for object and interface targets. Scalars come back as
 * their raw value, and arrays become object arrays whose items go through the same serializer. A
 * JSON object is offered to each registered inferer until one accepts it, and is then converted to
 * that inferer's key type. The constructor calls every converter factory once and keeps only the
 * converters that implement ITypeInferer. Writing is not supported.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0
{
    public class ObjectConverter : Newtonsoft.Json.JsonConverter
    {
        private ImmutableDictionary<Type, TypeInfererDelegate> _typeInferers;

        public ObjectConverter(IDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> typeConverters)
        {
            _typeInferers = typeConverters.Select(kvp => new KeyValuePair<Type, Newtonsoft.Json.JsonConverter>(kvp.Key, kvp.Value()))
                                          .Where(kvp => kvp.Value is ITypeInferer)
                                          .ToImmutableDictionary(kvp => kvp.Key, kvp => ((ITypeInferer) kvp.Value).TypeInferer);
        }

        public override bool CanConvert(Type objectType) => true;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.ReadFrom(reader);
            if (token is JValue)
            {
                return ((JValue)token).Value;
            }

            if (token is JArray)
            {
                return token.ToObject<object[]>(serializer);
            }

            if (token is JObject)
            {
                // When the dictionary is empty or no inferer accepts the object, FirstOrDefault
                // yields a default pair with a null Key, and inference is skipped.
                var inferType = _typeInferers.FirstOrDefault(p => p.Value((JObject) token)).Key;
                if (inferType != null)
                {
                    // If the inferred conversion throws, the error is swallowed and the raw JToken
                    // is returned instead.
                    try
                    {
                        return token.ToObject(inferType, serializer);
                    }
                    catch { }
                }
            }
            
            return token;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// Has no setter, so it stays false and Newtonsoft never calls WriteJson for this
        /// converter.
        /// </summary>
        public override bool CanWrite { get; }
    }
}
