namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;
    public class FittedPathConverter : BaseConverter<FittedPath>
    {
        private const string Points = nameof(FittedPath.Points);
        private const string StartTimestamp = nameof(FittedPath.StartTimestamp);
        private const string TotalTimeAndDistance = nameof(FittedPath.TotalTimeAndDistance);
        private const string TotalOffstreetDistance = nameof(FittedPath.TotalOffstreetDistance);
        private const string TotalOnstreetDistance = nameof(FittedPath.TotalOnstreetDistance);

        public override FittedPath ReadJson(JsonReader reader, Type objectType, FittedPath existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // All five properties are required, and none of them has a default.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Points, StartTimestamp, TotalTimeAndDistance, TotalOffstreetDistance, TotalOnstreetDistance);

            return new FittedPath(jObject[Points].ToObject<LatLon[]>(serializer),
                                  (DateTimeOffset) jObject[StartTimestamp],
                                  jObject[TotalTimeAndDistance].ToObject<TimeAndDistance>(serializer),
                                  jObject[TotalOffstreetDistance].ToObject<Distance>(serializer),
                                  jObject[TotalOnstreetDistance].ToObject<Distance>(serializer));
        }


        public override void WriteJson(JsonWriter writer, FittedPath value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            // The points are written one by one as a JSON array, which reads back as LatLon[].
            writer.WritePropertyName(Points);
            writer.WriteStartArray();
            foreach (var point in value.Points)
            {
                serializer.Serialize(writer, point);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(StartTimestamp);
            // The start timestamp is written as a DateTimeOffset and cast straight back, so its
            // offset is kept.
            writer.WriteValue(value.StartTimestamp);

            writer.WritePropertyName(TotalTimeAndDistance);
            serializer.Serialize(writer, value.TotalTimeAndDistance);

            // The off-street and on-street distances are separate required properties. Neither is
            // derived from the total.
            writer.WritePropertyName(TotalOffstreetDistance);
            serializer.Serialize(writer, value.TotalOffstreetDistance);

            writer.WritePropertyName(TotalOnstreetDistance);
            serializer.Serialize(writer, value.TotalOnstreetDistance);

            writer.WriteEndObject();
        }
    }
}
