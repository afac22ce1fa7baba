/*
 * Converts routing arguments to JSON: the stop list plus the common argument properties handled by
 * the base converter. Reading checks the common properties first, then builds the arguments from
 * the base read helpers and the stops.
 */
namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    public class RoutingArgumentsConverter : CommonArgumentsConverter<RoutingArguments>
    {
        private const string Stops = nameof(RoutingArguments.Stops);

        public override RoutingArguments ReadJson(JsonReader reader, Type objectType, RoutingArguments existingValue, JsonSerializer serializer)
        {
            var jObject = (JObject) JObject.ReadFrom(reader);
            ValidateRequiredCommonProperties(jObject);

            // A missing Stops property becomes an empty array, so this reader never passes a null
            // stop list.
            return new RoutingArguments(ReadStrategyFromJson(jObject, serializer),
                                        ReadRouteStartTimestampFromJson(jObject),
                                        ReadCustomerIdFromJson(jObject),
                                        ReadDriverIdFromJson(jObject),
                                        ReadUnitIdFromJson(jObject),
                                        jObject[Stops]?.ToObject<RouteStop[]>(serializer) ?? new RouteStop[0]);
        }



        public override void WriteJson(JsonWriter writer, RoutingArguments value, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName(Stops);
            writer.WriteStartArray();

            foreach (var stop in value.Stops)
            {
                // Each stop is written with type information, and the reader deserialises the
                // array back as RouteStop elements.
                ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, stop);
            }

            writer.WriteEndArray();

            // The common properties follow the Stops array inside the same object.
            WriteCommonPropertiesJson(writer, serializer, value);

            writer.WriteEndObject();
        }
    }
}
