namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using System.Collections.Generic;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Departure, arrival and plain actions share one shape; the type field tells them apart and
    /// picks the constructor.
    /// </summary>
    public class DrivingActionConverter : BaseConverter<DrivingAction>
    {
        /// <summary>
        /// Only these three types can be read. A type field naming any other type makes the lookup
        /// throw KeyNotFoundException. A new subclass needs an entry here with the same
        /// seven-argument constructor.
        /// </summary>
        private static readonly Dictionary<Type, Func<Distance, TimeSpan, string, LatLon, string, DateTimeOffset, Heading, DrivingAction>> Creators =
            new Dictionary<Type, Func<Distance, TimeSpan, string, LatLon, string, DateTimeOffset, Heading, DrivingAction>>
            {
                {typeof(DrivingAction), (d, t, s, l, st, ts, h) => new DrivingAction(d, t, s, l, st, ts, h)},
                {typeof(DepartureDrivingAction), (d, t, s, l, st, ts, h) => new DepartureDrivingAction(d, t, s, l, st, ts, h)},
                {typeof(ArrivalDrivingAction), (d, t, s, l, st, ts, h) => new ArrivalDrivingAction(d, t, s, l, st, ts, h)},
            };

        private const string Distance = nameof(DrivingAction.Distance);
        private const string Duration = nameof(DrivingAction.Duration);
        private const string Description = nameof(DrivingAction.Description);
        private const string Location = nameof(DrivingAction.Location);
        private const string Street = nameof(DrivingAction.Street);
        private const string Timestamp = nameof(DrivingAction.Timestamp);
        private const string Heading = nameof(DrivingAction.Heading);

        public override DrivingAction ReadJson(JsonReader reader, Type objectType, DrivingAction existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // Description, Street and Heading are optional on read and are left out on write when
            // null.
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Distance, Duration, Location, Timestamp);

            // With no type field, the declared type is used. For example, a plain DrivingAction is
            // built when objectType is DrivingAction.
            return Creators[ConverterHelper.GetTypeFromJsonTypeField(jObject) ?? objectType](jObject[Distance].ToObject<Distance>(serializer),
                                        (TimeSpan) jObject[Duration],
                                        (string) jObject[Description],
                                        jObject[Location].ToObject<LatLon>(serializer),
                                        (string) jObject[Street],
                                        (DateTimeOffset) jObject[Timestamp],
                                        jObject[Heading]?.ToObject<Heading>(serializer));
        }


        public override void WriteJson(JsonWriter writer, DrivingAction value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The type field is what lets a departure or arrival action read back as that kind.
            ConverterHelper.AddJsonTypeField(writer, value.GetType());

            writer.WritePropertyName(Distance);
            serializer.Serialize(writer, value.Distance);

            writer.WritePropertyName(Duration);
            // Duration is written as a TimeSpan value and cast straight back on read.
            writer.WriteValue(value.Duration);

            if (value.Description != null)
            {
                writer.WritePropertyName(Description);
                writer.WriteValue(value.Description);
            }

            writer.WritePropertyName(Location);
            serializer.Serialize(writer, value.Location);

            if (value.Street != null)
            {
                writer.WritePropertyName(Street);
                writer.WriteValue(value.Street);
            }

            writer.WritePropertyName(Timestamp);
            writer.WriteValue(value.Timestamp);

            if (value.Heading != null)
            {
                writer.WritePropertyName(Heading);
                serializer.Serialize(writer, value.Heading);
            }

            writer.WriteEndObject();
        }
    }
}
