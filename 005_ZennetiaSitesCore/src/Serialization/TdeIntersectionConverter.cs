/*
 * Variant of LatLonConverter for intersection fields that may be absent. A JSON null or an empty
 * string reads as null instead of failing, and every other value goes through the shared
 * InternalReadJson parsing. Writing is inherited unchanged.
 */
using Newtonsoft.Json;
using System;
using Zennetia.GeoBase;

namespace Zennetia.Sites.Core.Serialization
{
    class TdeIntersectionConverter : LatLonConverter
    {
        public TdeIntersectionConverter() { }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType != typeof(LatLon) && objectType != typeof(LatLon?))
            {
                throw new JsonSerializationException("Could not convert invalid type");
            }
            var output = serializer.Deserialize(reader);
            if (output == null || output as string == string.Empty)
                return null;

            return InternalReadJson(output);
        }
    }
}
