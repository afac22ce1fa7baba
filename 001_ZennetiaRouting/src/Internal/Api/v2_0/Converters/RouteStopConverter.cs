/*
 * Converts a RouteStop to and from JSON. The stop location is required; the outbound vehicle and
 * description are optional. Nested values go through the serializer, so LatLon and IVehicle use
 * their own converters.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;
using Zennetia.Routing.Vehicle;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class RouteStopConverter : TypeInfererConverter<RouteStop>
    {
        private const string StopJsonName = "stop";
        private const string DescriptionJsonName = "description";
        private const string OutboundVehicleJsonName = "outboundVehicle";

        public override RouteStop ReadJson(JsonReader reader, Type objectType, RouteStop existingValue,
            JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);

            // Only stop is validated; description and outboundVehicle may be absent.
            ValidateRequiredProperties(json, StopJsonName);

            var latLon = json[StopJsonName].ToObject<Zennetia.GeoBase.LatLon>(serializer);
            // Casting a missing token to string yields null, so an absent description becomes
            // null.
            var description = (string) json[DescriptionJsonName];
            // The null-conditional keeps a missing vehicle null. A present one is deserialized as
            // the IVehicle interface, so a converter for that interface must pick its concrete
            // type.
            var outboundVehicle = json[OutboundVehicleJsonName]?.ToObject<IVehicle>(serializer);

            return new RouteStop(latLon, outboundVehicle, description);
        }

        public override void WriteJson(JsonWriter writer, RouteStop value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(StopJsonName);
            serializer.Serialize(writer, value.Location);
            // Optional properties are written only when non-null. Reading the output back
            // therefore yields the same nulls.
            if (value.OutboundVehicle != null)
            {
                writer.WritePropertyName(OutboundVehicleJsonName);
                serializer.Serialize(writer, value.OutboundVehicle);
            }
            if (value.Description != null)
            {
                writer.WritePropertyName(DescriptionJsonName);
                writer.WriteValue(value.Description);
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Any object containing stop is inferred as a RouteStop, whatever else it holds.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.PropertyNames().ContainsAllOf(StopJsonName);
    }
}
