/*
 * Picks a Json.NET converter for each type as its contract is built, from a dictionary of
 * converter factories keyed by type. Enums always become string-valued; otherwise the first match
 * wins in this order: the type itself or its open generic definition, then each base class the
 * same way, then the implemented interfaces, and last an ObjectConverter for object and interface
 * types still without one.
 */
using System;
using System.Collections.Immutable;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Zennetia.Routing.Internal.Api.v2_0
{
    public class JsonContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// Factories rather than instances, so each matched contract receives its own converter.
        /// </summary>
        readonly ImmutableDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> _typeConverters;

        public JsonContractResolver(ImmutableDictionary<Type, Func<Newtonsoft.Json.JsonConverter>> typeConverters) : base()
        {
            _typeConverters = typeConverters;
        }

        protected override JsonContract CreateContract(Type objectType)
        {
            var contract = base.CreateContract(objectType);

            // Enums return before the dictionary is consulted, so an enum key in it is never used.
            if (objectType.IsEnum)
            {
                contract.Converter = new Newtonsoft.Json.Converters.StringEnumConverter();
                return contract;
            }


            // Example: for List<Foo> with only typeof(List<>) registered, the exact lookup fails
            // and the generic-definition lookup matches on the first pass.
            var parentType = objectType;
            do
            {
                if (_typeConverters.TryGetValue(parentType, out var converter))
                {
                    contract.Converter = converter.Invoke();
                    break;
                }
                if (parentType.IsGenericType &&
                    _typeConverters.TryGetValue(parentType.GetGenericTypeDefinition(), out converter))
                {
                    contract.Converter = converter.Invoke();
                    break;
                }

                // An interface type has no BaseType, so for interfaces the loop runs once.
                parentType = parentType.BaseType;
            }
            while (parentType != null);

            if (contract.Converter == null)
            {
                // Reached only when no class in the chain matched; the first registered interface
                // in GetInterfaces order wins.
                foreach (var parent in objectType.GetInterfaces())
                {
                    if (_typeConverters.ContainsKey(parent))
                    {
                        contract.Converter = _typeConverters[parent].Invoke();
                        break;
                    }
                }
            }

            if (contract.Converter == null)
            {
                // The fallback converter receives the same factory dictionary.
                if (contract.CreatedType == typeof(object) || objectType.IsInterface)
                {
                    contract.Converter = new ObjectConverter(_typeConverters);
                }
            }

            return contract;
        }
    }
}
