/*
 * Json.NET LINQ-to-JSON helpers: listing an object's property names, and deserializing a token
 * with a given serializer before wrapping the result through Resolvable.
 */
namespace Zennetia.Routing.Internal.Api.v2_0
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Collections.Generic;
    using System.Linq;

    public static class JLinqExtensions
    {
        /// <summary>
        /// Lazy, and yields the names in the order the object holds its properties.
        /// </summary>
        public static IEnumerable<string> PropertyNames(this JObject json)
        {
            return json.Properties().Select(p => p.Name);
        }

        /// <summary>
        /// Deserialization uses the passed serializer, so its settings and converters apply to T.
        /// </summary>
        public static IResolvable<T> ToResolvableObject<T>(this JToken json, JsonSerializer serializer)
        {
            return Resolvable.Create(json.ToObject<T>(serializer));
        }

        /// <summary>
        /// The token is read as T[], so it must hold a JSON array for this to succeed.
        /// </summary>
        public static IResolvable<IEnumerable<T>> ToResolvableEnumerableObject<T>(this JToken json, JsonSerializer serializer)
        {
            return Resolvable.CreateEnumerable(json.ToObject<T[]>(serializer));
        }
    }
}
