/*
 * Converts a route stop to a JSON object with a required "stop" property holding the LatLon
 * location, plus optional "description" and "outboundVehicle" properties. Writing leaves out
 * either optional property when it is null, and reading turns an absent one into null, so a stop
 * without them round-trips unchanged.
 */
namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;
    using LatLon = Zennetia.GeoBase.LatLon;
    using Zennetia.Routing.Vehicle;

    public class RouteStopConverter : TypeInfererConverter<RouteStop>
    {
        private const string StopJsonName = "stop";
        private const string DescriptionJsonName = "description";
        private const string OutboundVehicleJsonName = "outboundVehicle";

        public override RouteStop ReadJson(JsonReader reader, System.Type objectType, RouteStop existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredProperties(json, StopJsonName);

            var location = json[StopJsonName].ToObject<LatLon>(serializer);
            // Casting a missing token to string gives null instead of throwing, so no presence
            // check is needed here.
            var description = (string)json[DescriptionJsonName];
            // The null-conditional operator leaves the vehicle null when the property is absent; a
            // present one is read as IVehicle through the serializer's converters.
            var outboundVehicle = json[OutboundVehicleJsonName]?.ToObject<IVehicle>(serializer);

            return new RouteStop(location, outboundVehicle, description);
        }

        public override void WriteJson(JsonWriter writer, RouteStop value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(StopJsonName);
            // The location is nested through the serializer, so the converter for LatLon decides
            // its JSON form.
            serializer.Serialize(writer, value.Location);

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

        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // Only the "stop" name takes part in the match; the optional properties do
                    // not.
                    return json.PropertyNames().ContainsAllOf(StopJsonName);
                };
            }
        }
    }
}
