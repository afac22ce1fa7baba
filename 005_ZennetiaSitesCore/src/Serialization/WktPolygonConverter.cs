/*
 * Converts LatLon arrays to and from WKT polygon strings in JSON. Reading maps null, empty or
 * empty-polygon text to an empty array and otherwise returns the outer ring's points; writing
 * wraps the points in a LineString-based Polygon and writes its WKT.
 */
using System;
using Newtonsoft.Json;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Geometry;
using Polygon = Zennetia.GeoBase.Geometry.Polygon;

namespace Zennetia.Sites.Core.Serialization
{
    internal class WktPolygonConverter : JsonConverter
    {
        private const string EMPTY_POLYGON = "POLYGON(())";

        public override bool CanConvert(Type objectType) =>
            objectType == typeof (LatLon[]) ||
            objectType == typeof (LatLon?[]);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var wkt = (string) reader.Value;
            // Empty input yields a zero-length array rather than null.
            if (string.IsNullOrEmpty(wkt) || wkt == EMPTY_POLYGON)
                return new LatLon[0];

            var polygon = new Polygon(wkt);
            return polygon.OuterRing.Points.Points;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
                writer.WriteValue(EMPTY_POLYGON);

            // A null value fails this type test, so only the empty polygon text is written for it.
            if (value is LatLon[])
            {
                var points = (LatLon[]) value;
                var polygon = new Polygon(new LineString(points));
                writer.WriteValue(polygon.WKT);
            }
        }
    }
}
