namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Converter for <see cref="DirectionsArguments"/>: the routing arguments plus the unit system
    /// and culture of the directions text. A null culture is left out.
    /// </summary>
    public class DirectionsArgumentsConverter : CommonArgumentsConverter<DirectionsArguments>
    {
        private const string DirectionsName = "Directions";
        private const string StopsJsonName = "stops";
        private const string UnitSystemJsonName = "unitSystem";
        private const string CultureJsonName = "culture";

        public override DirectionsArguments ReadJson(JsonReader reader, Type objectType, DirectionsArguments existingValue, JsonSerializer serializer)
        {
            var json = (JObject)JToken.ReadFrom(reader);

            ValidateRequiredCommonProperties(json);

            // Stops and unit system are required on top of the common properties.
            ValidateRequiredProperties(json, StopsJsonName, UnitSystemJsonName);

            // Culture is optional and an absent property gives null. A name the runtime does not
            // know makes the CultureInfo constructor throw.
            var culture = json[CultureJsonName] != null ? new CultureInfo((string)json[CultureJsonName]) : null;

            return new DirectionsArguments(
                ReadStrategyFromJson(json, serializer),
                ReadRouteStartTimestampFromJson(json),
                json[UnitSystemJsonName].ToObject<UnitSystem>(serializer),
                culture,
                ReadCustomerIdFromJson(json),
                ReadDriverIdFromJson(json),
                ReadUnitIdFromJson(json),
                json[StopsJsonName].ToObject<RouteStop[]>(serializer));
        }

        public override void WriteJson(JsonWriter writer, DirectionsArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            // The inferer matches on this value, so it must stay equal to DirectionsName.
            writer.WritePropertyName(ArgumentsJsonName);
            writer.WriteValue(DirectionsName);

            writer.WritePropertyName(StopsJsonName);
            writer.WriteStartArray();
            foreach (var s in value.Stops)
            {
                serializer.Serialize(writer, s);
            }
            writer.WriteEndArray();

            writer.WritePropertyName(UnitSystemJsonName);
            // Written as the enum name, so reading depends on the serializer accepting enum names.
            writer.WriteValue(value.UnitSystem.ToString());

            if (value.Culture != null)
            {
                writer.WritePropertyName(CultureJsonName);
                writer.WriteValue(value.Culture.Name);
            }

            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Only the kind name is checked; the remaining properties are validated in ReadJson.
        /// </summary>
        public override TypeInfererDelegate TypeInferer =>
            json => json.TryGetValue(ArgumentsJsonName, out var argument) && (string)argument == DirectionsName;
    }
}
