namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using System.Globalization;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class DirectionsArgumentsConverter : CommonArgumentsConverter<DirectionsArguments>
    {
        private const string Stops = nameof(DirectionsArguments.Stops);
        private const string UnitSystem = nameof(DirectionsArguments.UnitSystem);
        private const string Culture = nameof(DirectionsArguments.Culture);

        public override DirectionsArguments ReadJson(JsonReader reader, Type objectType, DirectionsArguments existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ValidateRequiredCommonProperties(jObject);

            // A missing unit system reads as UnitSystem.Unknown. It is written as the enum name.
            var unitSystem = jObject[UnitSystem]?.ToObject<UnitSystem>(serializer) ?? Routing.UnitSystem.Unknown;
            // The culture travels by its name, for example "en-US", and is left out when null.
            var culture = jObject[Culture] != null ? new CultureInfo((string) jObject[Culture]) : null;

            // Missing stops read as an empty array, never null.
            return new DirectionsArguments(ReadStrategyFromJson(jObject, serializer),
                                           ReadRouteStartTimestampFromJson(jObject),
                                           unitSystem,
                                           culture,
                                           ReadCustomerIdFromJson(jObject),
                                           ReadDriverIdFromJson(jObject),
                                           ReadUnitIdFromJson(jObject),
                                           jObject[Stops]?.ToObject<RouteStop[]>(serializer) ?? new RouteStop[0]);
        }


        public override void WriteJson(JsonWriter writer, DirectionsArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Stops);
            writer.WriteStartArray();

            foreach (var stop in value.Stops)
            {
                // Each stop carries a type field.
                ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, stop);
            }

            writer.WriteEndArray();

            writer.WritePropertyName(UnitSystem);
            writer.WriteValue(value.UnitSystem.ToString());

            if (value.Culture != null)
            {
                writer.WritePropertyName(Culture);
                writer.WriteValue(value.Culture.Name);
            }

            // The common properties are written last. Order does not matter on read, because the
            // whole object is loaded first.
            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }
    }
}
