/*
 * Converts RoutingArguments to and from JSON. The shared argument properties are handled by the
 * CommonArgumentsConverter base, and this class adds the stop list. The arguments property set to
 * Routing marks the object as routing arguments on both write and inference.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class RoutingArgumentsConverter : CommonArgumentsConverter<RoutingArguments>
    {
        private const string RoutingName = "Routing";
        private const string StopsJsonName = "stops";

        public override RoutingArguments ReadJson(JsonReader reader, Type objectType,
            RoutingArguments existingValue, JsonSerializer serializer)
        {
            var json = (JObject) JToken.ReadFrom(reader);
            // The base validates its shared properties first, then this class requires stops.
            ValidateRequiredCommonProperties(json);
            ValidateRequiredProperties(json, StopsJsonName);

            // The base helpers pull the strategy, start timestamp, and customer, driver and unit
            // ids from the same object.
            var strategy = ReadStrategyFromJson(json, serializer);
            var startTime = ReadRouteStartTimestampFromJson(json);
            var customerId = ReadCustomerIdFromJson(json);
            var driverId = ReadDriverIdFromJson(json);
            var unitId = ReadUnitIdFromJson(json);
            // Each stop is deserialized through the serializer, so the RouteStop converter applies
            // per element.
            var stops = json[StopsJsonName].ToObject<RouteStop[]>(serializer);

            return new RoutingArguments(strategy, startTime, customerId, driverId, unitId, stops);
        }

        public override void WriteJson(JsonWriter writer, RoutingArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The discriminator value Routing is written first, and TypeInferer later matches on
            // it.
            writer.WritePropertyName(ArgumentsJsonName);
            writer.WriteValue(RoutingName);
            writer.WritePropertyName(StopsJsonName);
            writer.WriteStartArray();
            foreach (var stop in value.Stops)
            {
                serializer.Serialize(writer, stop);
            }
            writer.WriteEndArray();
            // The common properties are written into the same object, after the stops and before
            // WriteEndObject, because ReadJson looks for them alongside stops.
            WriteCommonPropertiesJson(writer, serializer, value);
            writer.WriteEndObject();
        }

        /// <summary>
        /// For example, an object whose ArgumentsJsonName property holds the string Routing
        /// matches. One holding any other string, or lacking the property, does not.
        /// </summary>
        public override TypeInfererDelegate TypeInferer => json => json.TryGetValue(ArgumentsJsonName,
            out JToken args) && (string) args == RoutingName;
    }
}
