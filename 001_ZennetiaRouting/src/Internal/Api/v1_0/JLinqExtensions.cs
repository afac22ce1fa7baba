/*
 * Adds an extension that yields the names of a JSON object's top-level properties, in the order
 * Properties() returns them.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Zennetia.Routing.Internal.Api.v1_0
{
    public static class JLinqExtensions
    {
        public static IEnumerable<string> PropertyNames(this JObject json) => json.Properties().Select(p => p.Name);
        
    }
}
