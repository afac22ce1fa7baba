namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    /// <summary>
    /// Converter for <see cref="RoutingArguments"/>
    /// </summary>
    public class RoutingArgumentsConverter : CommonArgumentsConverter<RoutingArguments>
    {
        /// <summary>
        /// Discriminator value written under the shared arguments property so the type inferer can
        /// pick this converter.
        /// </summary>
        private const string RoutingName = "Routing";
        private const string StopsJsonName = "stops";

        /// <summary>
        /// Reads out json and creates an instance of the converted type
        /// </summary>
        /// <param name="reader">The <see cref="JsonReader"/> to read from</param>
        /// <param name="objectType">The type of object being read</param>
        /// <param name="existingValue">The existing value of object being read</param>
        /// <param name="serializer">The calling serializer</param>
        /// <returns>Instance of <see cref="RoutingArguments"/></returns>
        public override RoutingArguments ReadJson(JsonReader reader, Type objectType, RoutingArguments existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            // Common properties are checked before the stops so a malformed shared part is
            // reported first.
            ValidateRequiredCommonProperties(json);

            ValidateRequiredProperties(json, StopsJsonName);

            // The strategy is cast to IRoutingStrategy; a strategy of another kind fails here with
            // an invalid cast.
            return new RoutingArguments(
                (IRoutingStrategy)ReadStrategyFromJson(json, serializer),
                ReadRouteStartTimestampFromJson(json),
                ReadCustomerIdFromJson(json),
                ReadDriverIdFromJson(json),
                ReadUnitIdFromJson(json),
                json[StopsJsonName].ToObject<RouteStop[]>(serializer));
        }
        public override void WriteJson(JsonWriter writer, RoutingArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(ArgumentsJsonName);
            writer.WriteValue(RoutingName);

            // Stops are written element by element so each goes through its own registered
            // converter.
            writer.WritePropertyName(StopsJsonName);
            writer.WriteStartArray();
            foreach (var s in value.Stops)
            {
                serializer.Serialize(writer, s);
            }
            writer.WriteEndArray();

            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Determines if the json should be passed to this converter
        /// </summary>
        /// <returns>true if the json properties are a match, false otherwise</returns>
        public override TypeInfererDelegate TypeInferer
        {
            get
            {
                return (json) =>
                {
                    // Matches only on the exact discriminator value, not on which other properties
                    // are present.
                    return json.TryGetValue(ArgumentsJsonName, out var argument) && (string)argument == RoutingName;
                };
            }
        }
    }
}
