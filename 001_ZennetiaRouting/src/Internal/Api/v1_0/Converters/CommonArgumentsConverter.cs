namespace Zennetia.Routing.Internal.Api.v1_0.Converters
{
    using System;
    using global::Newtonsoft.Json;
    using global::Newtonsoft.Json.Linq;

    /// <summary>
    /// The properties every argument kind shares. Each kind writes its name under
    /// <see cref="ArgumentsJsonName"/>, which its type inferer matches; ids that are null are left
    /// out.
    /// </summary>
    public abstract class CommonArgumentsConverter<T> : TypeInfererConverter<T> where T : CommonArguments
    {
        /// <summary>
        /// Each argument kind writes its fixed name under this key and its inferer compares against
        /// that name, so no two kinds may share a name.
        /// </summary>
        protected const string ArgumentsJsonName = "arguments";
        private const string RoutingStrategyJsonName = "routingStrategy";
        private const string RouteStartTimestampJsonName = "routeStartTimestamp";
        private const string CustomerIdJsonName = "customerId";
        private const string DriverIdJsonName = "driverId";
        private const string UnitIdJsonName = "unitId";

        /// <summary>
        /// Only the shared keys are checked here. Each subclass checks its own keys after this
        /// call.
        /// </summary>
        protected static void ValidateRequiredCommonProperties(JObject json)
        {
            ValidateRequiredProperties(json, ArgumentsJsonName, RoutingStrategyJsonName, RouteStartTimestampJsonName);
        }

        /// <summary>
        /// The strategy is read untyped, so the registered type inferers decide what it is.
        /// </summary>
        protected static object ReadStrategyFromJson(JObject json, JsonSerializer serializer) =>
            json[RoutingStrategyJsonName].ToObject<object>(serializer);

        protected static DateTimeOffset ReadRouteStartTimestampFromJson(JObject json) =>
            (DateTimeOffset)json[RouteStartTimestampJsonName];

        /// <summary>
        /// A missing id reads back as null, the same as an id that WriteIfNotNull left out, so
        /// absent and null ids round trip alike.
        /// </summary>
        protected static string ReadCustomerIdFromJson(JObject json) => (string)json[CustomerIdJsonName];

        protected static string ReadDriverIdFromJson(JObject json) => (string)json[DriverIdJsonName];

        protected static string ReadUnitIdFromJson(JObject json) => (string)json[UnitIdJsonName];

        protected static void WriteCommonPropertiesJson(JsonWriter writer, JsonSerializer serializer, T value)
        {
            // The strategy goes through the serializer so that its own converter writes it.
            // ReadStrategyFromJson then relies on that converter's inferer to read it back.
            writer.WritePropertyName(RoutingStrategyJsonName);
            serializer.Serialize(writer, value.RoutingStrategy);

            writer.WritePropertyName(RouteStartTimestampJsonName);
            writer.WriteValue(value.RouteStartTimestamp);

            WriteIfNotNull(writer, CustomerIdJsonName, value.CustomerId);
            WriteIfNotNull(writer, DriverIdJsonName, value.DriverId);
            WriteIfNotNull(writer, UnitIdJsonName, value.UnitId);
        }

        private static void WriteIfNotNull(JsonWriter writer, string name, string value)
        {
            if (value != null)
            {
                writer.WritePropertyName(name);
                writer.WriteValue(value);
            }
        }
    }
}
