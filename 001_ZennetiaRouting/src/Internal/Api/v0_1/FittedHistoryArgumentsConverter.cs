namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Vehicle;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The vehicle may be null and is then left out.
    /// </summary>
    public class FittedHistoryArgumentsConverter : CommonArgumentsConverter<FittedHistoryArguments>
    {
        private const string Vehicle = nameof(FittedHistoryArguments.Vehicle);
        private const string GpsPoints = nameof(FittedHistoryArguments.GpsPoints);

        public override FittedHistoryArguments ReadJson(JsonReader reader, Type objectType, FittedHistoryArguments existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            // The vehicle and the GPS points are optional. Missing points read as an empty array.
            ValidateRequiredCommonProperties(jObject);

            // The vehicle is read as IVehicle, so it needs the type field that is written with it
            // below.
            return new FittedHistoryArguments(ReadStrategyFromJson(jObject, serializer),
                                              jObject[Vehicle]?.ToObject<IVehicle>(serializer),
                                              ReadRouteStartTimestampFromJson(jObject),
                                              ReadCustomerIdFromJson(jObject),
                                              ReadDriverIdFromJson(jObject),
                                              ReadUnitIdFromJson(jObject),
                                              jObject[GpsPoints]?.ToObject<GpsPoint[]>(serializer) ?? new GpsPoint[0]);
        }


        public override void WriteJson(JsonWriter writer, FittedHistoryArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            if (value.Vehicle != null)
            {
                writer.WritePropertyName(Vehicle);
                // writeTypeInfo must stay true so that the IVehicle read can find the concrete
                // type.
                VehicleConverter.Serialise(writer, value.Vehicle, serializer, writeTypeInfo: true);
            }

            writer.WritePropertyName(GpsPoints);
            writer.WriteStartArray();

            foreach (var gpsPoint in value.GpsPoints)
            {
                // Each GPS point carries a type field.
                ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, gpsPoint);
            }

            writer.WriteEndArray();

            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }
    }
}
