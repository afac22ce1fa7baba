/*
 * Converts a PathSegment to and from JSON: the street links travelled between two stops plus their
 * time and distance. Reading asks the serializer for IStreetLink[], so an interface converter such
 * as IStreetLinkConverter must choose each link's concrete type. Writing hands each link to the
 * serializer as an object, so it is written by its runtime type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class PathSegmentConverter : TypeInfererConverter<PathSegment>
    {
        private const string StreetLinksJsonName = "streetLinks";
        private const string TimeAndDistanceJsonName = "timeAndDistance";

        public override PathSegment ReadJson(JsonReader reader, Type objectType, PathSegment existingValue,
            JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, StreetLinksJsonName, TimeAndDistanceJsonName);

            // The element type is the interface, so the concrete link classes are never named
            // here.
            var links = json[StreetLinksJsonName].ToObject<IStreetLink[]>(serializer);
            var timeAndDistance = json[TimeAndDistanceJsonName].ToObject<TimeAndDistance>(serializer);

            return new PathSegment(links, timeAndDistance);
        }

        public override void WriteJson(JsonWriter writer, PathSegment value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(StreetLinksJsonName);
            writer.WriteStartArray();
            // Links are serialized one by one within the array, each by its own runtime type.
            foreach (var streetLink in value.Links)
            {
                serializer.Serialize(writer, streetLink);
            }
            writer.WriteEndArray();
            writer.WritePropertyName(TimeAndDistanceJsonName);
            serializer.Serialize(writer, value.TimeAndDistance);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Inference needs exactly streetLinks and timeAndDistance.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsExactly(StreetLinksJsonName, TimeAndDistanceJsonName);
    }
}
