/*
 * Site model choices, written to and read from JSON by member name rather than number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Zennetia.Sites.Core.Query
{
    [JsonConverter(typeof (StringEnumConverter))]
    public enum SiteModelType
    {
        Map,
        Full,
        MinimalMap
    }
}
