namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Zennetia.Routing.Vehicle;

    /// <summary>
    /// Converter for <see cref="FittedHistoryArguments"/>: the common arguments, the vehicle and
    /// the GPS trace. A null vehicle is left out.
    /// </summary>
    public class FittedHistoryArgumentsConverter : CommonArgumentsConverter<FittedHistoryArguments>
    {
        private const string FittedHistoryName = "FittedHistory";
        private const string VehicleJsonName = "vehicle";
        private const string GpsPointsJsonName = "gpsPoints";

        public override FittedHistoryArguments ReadJson(JsonReader reader, Type objectType, FittedHistoryArguments existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredCommonProperties(json);

            // The GPS points are required on top of the common properties. The vehicle is
            // optional.
            ValidateRequiredProperties(json, GpsPointsJsonName);

            // An absent vehicle gives null through the null-conditional operator. Reading as
            // IVehicle lets the converter registered for the interface pick the vehicle.
            return new FittedHistoryArguments(
                ReadStrategyFromJson(json, serializer),
                json[VehicleJsonName]?.ToObject<IVehicle>(serializer),
                ReadRouteStartTimestampFromJson(json),
                ReadCustomerIdFromJson(json),
                ReadDriverIdFromJson(json),
                ReadUnitIdFromJson(json),
                json[GpsPointsJsonName].ToObject<GpsPoint[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, FittedHistoryArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(ArgumentsJsonName);
            // The inferer matches on this value, which must stay different from the on/off-street
            // kind's name, because both kinds share the vehicle and gpsPoints keys.
            writer.WriteValue(FittedHistoryName);

            if (value.Vehicle != null)
            {
                writer.WritePropertyName(VehicleJsonName);
                serializer.Serialize(writer, value.Vehicle);
            }

            writer.WritePropertyName(GpsPointsJsonName);
            writer.WriteStartArray();
            foreach (var gpsPoint in value.GpsPoints)
            {
                serializer.Serialize(writer, gpsPoint);
            }
            writer.WriteEndArray();

            // Adds the common properties to the object opened above, then the object is closed
            // here.
            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Exact string equality, so the on/off-street kind's longer name never matches here.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.TryGetValue(ArgumentsJsonName, out var argument) && (string)argument == FittedHistoryName;
    }
}
