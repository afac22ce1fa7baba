/*
 * Converts a points-only street link, a list of LatLon points plus a travel time, to and from
 * JSON. WriteJson emits exactly the properties StreetLinkPts and Time. That two-property count is
 * what IStreetLinkConverter relies on to read the output back as a PointsOnlyStreetLink.
 */
using System;
using System.Collections.Immutable;
using Zennetia.GeoBase;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class PointsOnlyStreetLinkConverter : TypeInfererConverter<PointsOnlyStreetLink>
    {
        private const string PointsJsonName = "StreetLinkPts";
        private const string TimeJsonName = "Time";

        public override TypeInfererDelegate TypeInferer => json =>
            json.PropertyNames().ContainsExactly(PointsJsonName, TimeJsonName);

        public override PointsOnlyStreetLink ReadJson(JsonReader reader, Type objectType,
            PointsOnlyStreetLink existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            // Only the point list is validated. Time is cast directly from its token to TimeSpan.
            ValidateRequiredProperties(json, PointsJsonName);
            var points = json[PointsJsonName].ToObject<LatLon[]>(serializer);
            var time = (TimeSpan) json[TimeJsonName];

            // The deserialized array is turned into an immutable list for the constructor.
            return new PointsOnlyStreetLink(points.ToImmutableList(), time);
        }

        public override void WriteJson(JsonWriter writer, PointsOnlyStreetLink value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(PointsJsonName);
            writer.WriteStartArray();
            foreach (var point in value.Points)
            {
                // Each point goes through the serializer, so LatLon's own converter decides its
                // shape.
                serializer.Serialize(writer, point);
            }
            writer.WriteEndArray();
            writer.WritePropertyName(TimeJsonName);
            // The time is written as a TimeSpan value, which the cast in ReadJson reads back.
            writer.WriteValue(value.Time);
            writer.WriteEndObject();
        }
    }
}
