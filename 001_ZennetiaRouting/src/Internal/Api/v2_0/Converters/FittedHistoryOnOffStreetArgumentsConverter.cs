namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Zennetia.Routing.Vehicle;

    /// <summary>
    /// Converter for <see cref="FittedHistoryOnOffStreetArguments"/>: the common arguments, the vehicle
    /// and the GPS trace with its delta odometers. A null vehicle is left out.
    /// </summary>
    public class FittedHistoryOnOffStreetArgumentsConverter : CommonArgumentsConverter<FittedHistoryOnOffStreetArguments>
    {
        /// <summary>
        /// Same constant name as in the plain fitted history converter but a different value; only
        /// this value keeps the two kinds apart, since both have the same keys.
        /// </summary>
        private const string FittedHistoryName = "FittedHistoryWithOnOffStreetDistance";
        private const string VehicleJsonName = "vehicle";
        private const string GpsPointsJsonName = "gpsPoints";

        public override FittedHistoryOnOffStreetArguments ReadJson(JsonReader reader, Type objectType, FittedHistoryOnOffStreetArguments existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredCommonProperties(json);

            // The GPS points are required on top of the common properties. The vehicle is
            // optional.
            ValidateRequiredProperties(json, GpsPointsJsonName);

            // The points are read as GpsPointWithDeltaOdometer, so each element must carry the
            // fields that the converter for that type requires.
            return new FittedHistoryOnOffStreetArguments(
                ReadStrategyFromJson(json, serializer),
                json[VehicleJsonName]?.ToObject<IVehicle>(serializer),
                ReadRouteStartTimestampFromJson(json),
                ReadCustomerIdFromJson(json),
                ReadDriverIdFromJson(json),
                ReadUnitIdFromJson(json),
                json[GpsPointsJsonName].ToObject<GpsPointWithDeltaOdometer[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, FittedHistoryOnOffStreetArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            // The inferer matches on this value, so it must stay equal to FittedHistoryName.
            writer.WritePropertyName(ArgumentsJsonName);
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
        /// Exact string equality on the kind name; the other properties are not checked until
        /// ReadJson.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.TryGetValue(ArgumentsJsonName, out var argument) && (string)argument == FittedHistoryName;
    }
}
