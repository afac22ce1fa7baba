namespace Zennetia.Routing.Internal.Api.v0_1
{
    using System;
    using Routing.Internal.Json;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// The properties every argument kind shares: the strategy, the start time and the ids of the
    /// customer, driver and unit. Ids that are null are left out.
    /// </summary>
    public abstract class CommonArgumentsConverter<T> : BaseConverter<T> where T : CommonArguments
    {
        private const string RoutingStrategy = nameof(CommonArguments.RoutingStrategy);
        private const string RouteStartTimestamp = nameof(CommonArguments.RouteStartTimestamp);
        private const string CustomerId = nameof(CommonArguments.CustomerId);
        private const string DriverId = nameof(CommonArguments.DriverId);
        private const string UnitId = nameof(CommonArguments.UnitId);

        /// <summary>
        /// Only the strategy and the start timestamp are required. The three ids may be absent.
        /// </summary>
        protected static void ValidateRequiredCommonProperties(JObject jObject)
        {
            ConverterHelper.ValidateRequiredProperties(typeof(T), jObject, RoutingStrategy, RouteStartTimestamp);
        }

        /// <summary>
        /// The strategy is written with a type field; see WriteCommonPropertiesJson.
        /// </summary>
        protected static IRoutingStrategy ReadStrategyFromJson(JObject jObject, JsonSerializer serializer) =>
            jObject[RoutingStrategy].ToObject<RoutingStrategy>(serializer);

        protected static DateTimeOffset ReadRouteStartTimestampFromJson(JObject jObject) =>
            (DateTimeOffset) jObject[RouteStartTimestamp];

        /// <summary>
        /// A missing id casts to null. This matches WriteIfNotNull, which leaves null ids out.
        /// </summary>
        protected static string ReadCustomerIdFromJson(JObject jObject) => (string) jObject[CustomerId];

        protected static string ReadDriverIdFromJson(JObject jObject) => (string) jObject[DriverId];

        protected static string ReadUnitIdFromJson(JObject jObject) => (string) jObject[UnitId];

        /// <summary>
        /// This writes properties only, so the caller must open and close the object around the
        /// call.
        /// </summary>
        protected static void WriteCommonPropertiesJson(JsonWriter writer, JsonSerializer serializer, T value)
        {
            writer.WritePropertyName(RoutingStrategy);
            // This goes through the helper so the strategy carries a type field.
            ConverterHelper.SerialiseObjectWithTypeInformation(writer, serializer, value.RoutingStrategy);

            writer.WritePropertyName(RouteStartTimestamp);
            writer.WriteValue(value.RouteStartTimestamp);

            WriteIfNotNull(writer, CustomerId, value.CustomerId);
            WriteIfNotNull(writer, DriverId, value.DriverId);
            WriteIfNotNull(writer, UnitId, value.UnitId);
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
