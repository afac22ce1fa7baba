/*
 * Converts a route stop to a JSON object in which only Location is required. The outbound vehicle
 * and the description are written only when they are not null, and they read back as null when
 * absent.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using LatLon = Zennetia.GeoBase.LatLon;
    using Routing.Internal.Json;
    using Vehicle;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class RouteStopConverter : BaseConverter<RouteStop>
    {
        private const string Location = nameof(RouteStop.Location);
        private const string Description = nameof(RouteStop.Description);
        private const string OutboundVehicle = nameof(RouteStop.OutboundVehicle);

        public override RouteStop ReadJson(JsonReader reader, Type objectType, RouteStop existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ConverterHelper.ValidateRequiredProperties(objectType, jObject, Location);

            var location = jObject[Location].ToObject<LatLon>(serializer);
            // A missing Description gives null from the string cast.
            var description = (string) jObject[Description];
            // The null-conditional leaves the vehicle null when the property is missing, which
            // matches the writer leaving it out for a null vehicle.
            var vehicle = jObject[OutboundVehicle]?.ToObject<IVehicle>(serializer);

            return new RouteStop(location, vehicle, description);
        }


        public override void WriteJson(JsonWriter writer, RouteStop value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Location);
            serializer.Serialize(writer, value.Location);

            if (value.OutboundVehicle != null)
            {
                writer.WritePropertyName(OutboundVehicle);
                // The vehicle goes through VehicleConverter.Serialise with its type field
                // included, which VehicleConverter.WriteJson does not write.
                VehicleConverter.Serialise(writer, value.OutboundVehicle, serializer, writeTypeInfo:true);
            }

            if (value.Description != null)
            {
                writer.WritePropertyName(Description);
                writer.WriteValue(value.Description);
            }

            writer.WriteEndObject();
        }
    }
}
