/*
 * Describes version 1.0.0 of the JSON API as one shared instance, since the constructor is
 * private, and picks a Newtonsoft converter for each type from a table of converter factories. For
 * a given type the resolver checks in this order: enums, which always get a string enum converter;
 * then the type and each of its base classes; then its interfaces. Last, object or interface
 * targets that still have no converter get an ObjectConverter built from the same table.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zennetia.Routing.Internal.Api.v1_0
{
    public class JsonApiV1 : JsonApi
    {
        public static JsonApiV1 Instance { get; } = new JsonApiV1();

        public override Version Version { get; } = new Version(1, 0, 0);

        private JsonApiV1()
        {
        }

        /// <summary>
        /// A new converter and resolver are built each time this property is read.
        /// </summary>
        public override JsonConverter JsonConverter => new JsonConverter(new JsonContractResolver(TypeConverters.Instance));
    }
    
    public class JsonContractResolver : DefaultContractResolver
    {
        private readonly System.Collections.Immutable.ImmutableDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> _typeConverters;

        public JsonContractResolver(System.Collections.Immutable.ImmutableDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> typeConverters)
        {
            _typeConverters = typeConverters;
        }
        
        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);
            if (objectType.IsEnum)
            {
                contract.Converter = new Newtonsoft.Json.Converters.StringEnumConverter();
                return contract;
            }

            Type t = objectType;
            // Walks up the base classes and stops at the first match, so an entry for a derived
            // type overrides an entry for its base.
            do
            {
                if (_typeConverters.ContainsKey(t))
                {
                    contract.Converter = _typeConverters[t]();
                    break;
                }
                t = t.BaseType;
            }
            while (t != null);

            if (contract.Converter == null)
            {
                foreach (var @interface in objectType.GetInterfaces())
                {
                    if (_typeConverters.ContainsKey(@interface))
                    {
                        contract.Converter = _typeConverters[@interface]();
                        break;
                    }
                }
            }

            if (contract.Converter == null && (contract.CreatedType == typeof(object) || objectType.IsInterface))
            {
                contract.Converter = new ObjectConverter(_typeConverters);
            }
            return contract;
        }
    }
}
