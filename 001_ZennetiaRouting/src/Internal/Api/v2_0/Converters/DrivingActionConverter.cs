namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;

    /// <summary>
    /// Converts a driving action; "action" tells a departure and an arrival from a plain action.
    /// Null description, street and heading are left out.
    /// </summary>
    public class DrivingActionConverter : TypeInfererConverter<DrivingAction>
    {
        private const string ActionJsonName = "action";
        private const string DistanceJsonName = "distance";
        private const string DurationJsonName = "duration";
        private const string DescriptionJsonName = "description";
        private const string LocationJsonName = "location";
        private const string StreetJsonName = "street";
        private const string TimestampJsonName = "timestamp";
        private const string HeadingJsonName = "heading";

        /// <summary>
        /// Keyed by exact runtime type: writing a subclass not listed here throws
        /// KeyNotFoundException. The inferer accepts only these three names.
        /// </summary>
        private static readonly Dictionary<Type, string> ActionNames = new Dictionary<Type, string>
        {
            { typeof(DrivingAction), "Driving" },
            { typeof(DepartureDrivingAction), "Departure" },
            { typeof(ArrivalDrivingAction), "Arrival" },
        };

        public override DrivingAction ReadJson(JsonReader reader, Type objectType, DrivingAction existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            // Description, street and heading are optional; an absent one reads as null.
            ValidateRequiredProperties(json, ActionJsonName, DistanceJsonName, DurationJsonName, LocationJsonName, TimestampJsonName);

            var distance = json[DistanceJsonName].ToObject<Distance>(serializer);
            var duration = (TimeSpan)json[DurationJsonName];
            var description = (string)json[DescriptionJsonName];
            var location = json[LocationJsonName].ToObject<LatLon>(serializer);
            var street = (string)json[StreetJsonName];
            var timestamp = (DateTimeOffset)json[TimestampJsonName];
            var heading = json[HeadingJsonName]?.ToObject<Heading>(serializer);

            // Any name other than Departure or Arrival, including Driving, gives a plain
            // DrivingAction. The inferer accepts only listed names, but a typed read does not go
            // through it.
            switch ((string)json[ActionJsonName])
            {
                case "Departure":
                    return new DepartureDrivingAction(distance, duration, description, location, street, timestamp, heading);
                case "Arrival":
                    return new ArrivalDrivingAction(distance, duration, description, location, street, timestamp, heading);
                default:
                    return new DrivingAction(distance, duration, description, location, street, timestamp, heading);
            }
        }

        public override void WriteJson(JsonWriter writer, DrivingAction value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(ActionJsonName);
            // Uses GetType, not an is-check, so each listed type writes its own name.
            writer.WriteValue(ActionNames[value.GetType()]);

            writer.WritePropertyName(DistanceJsonName);
            serializer.Serialize(writer, value.Distance);

            writer.WritePropertyName(DurationJsonName);
            // Written as a string by the writer and parsed back by the TimeSpan cast in ReadJson.
            writer.WriteValue(value.Duration);

            if (value.Description != null)
            {
                writer.WritePropertyName(DescriptionJsonName);
                writer.WriteValue(value.Description);
            }

            writer.WritePropertyName(LocationJsonName);
            serializer.Serialize(writer, value.Location);

            if (value.Street != null)
            {
                writer.WritePropertyName(StreetJsonName);
                writer.WriteValue(value.Street);
            }

            writer.WritePropertyName(TimestampJsonName);
            writer.WriteValue(value.Timestamp);

            if (value.Heading != null)
            {
                writer.WritePropertyName(HeadingJsonName);
                serializer.Serialize(writer, value.Heading);
            }

            writer.WriteEndObject();
        }

        /// <summary>
        /// The token type is checked first because casting an object or array token to string would
        /// throw. Optional keys and extra keys do not stop the match.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json[ActionJsonName]?.Type == JTokenType.String
                    && ActionNames.ContainsValue((string)json[ActionJsonName])
                    && json.PropertyNames().ContainsAllOf(DistanceJsonName, DurationJsonName, LocationJsonName, TimestampJsonName);
    }
}
