/*
 * Converts a RoutingStrategy to and from JSON. Every setting is optional, and the converter
 * declares no TypeInferer. On read, each absent property becomes null and each present one is
 * wrapped by the resolvable-object helpers. On write, only resolved settings are emitted, so an
 * unresolved setting comes back as absent, and therefore null, after a round trip.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Zennetia.Routing.Internal.Json;

namespace Zennetia.Routing.Internal.Api.v2_0.Converters
{
    public class RoutingStrategyConverter : BaseConverter<RoutingStrategy>
    {
        private const string AllowUTurnsJsonName = "allowUTurns";
        private const string UseTollRoadsJsonName = "useTollRoads";
        private const string AllowFerriesJsonName = "allowFerries";
        private const string AllowEstimatedResultJsonName = "allowEstimatedResult";
        private const string CustomRoutingAccessKeysJsonName = "customRoutingAccessKeys";
        private const string NavigoConfigIdJsonName = "navigoConfigId";
        private const string NavigoUriJsonName = "navigoUri";
        private const string SameSideRoutingJsonName = "sameSideRouting";

        public override RoutingStrategy ReadJson(JsonReader reader, Type objectType, RoutingStrategy existingValue,
            JsonSerializer serializer)
        {
            // No property is validated, so an empty object yields a strategy with every setting
            // null.
            var json = (JObject) JToken.ReadFrom(reader);
            // The null-conditional turns a missing key into null instead of calling the helper on
            // a null token.
            var sameSideRouting = json[SameSideRoutingJsonName]?.ToResolvableObject<bool>(serializer);
            var allowUTurns = json[AllowUTurnsJsonName]?.ToResolvableObject<bool>(serializer);
            var allowFerries = json[AllowFerriesJsonName]?.ToResolvableObject<bool>(serializer);
            var useTollRoads = json[UseTollRoadsJsonName]?.ToResolvableObject<bool>(serializer);
            var allowEstimatedResult = json[AllowEstimatedResultJsonName]?.ToResolvableObject<bool>(serializer);
            // The access keys are read as a list of strings through the enumerable variant of the
            // helper.
            var customRoutingAccessKeys =
                json[CustomRoutingAccessKeysJsonName]?.ToResolvableEnumerableObject<string>(serializer);
            var navigoUri = json[NavigoUriJsonName]?.ToResolvableObject<Uri>(serializer);
            var navigoConfigId = json[NavigoConfigIdJsonName]?.ToResolvableObject<string>(serializer);
            // The constructor arguments are positional, in an order that differs from the constant
            // declarations. A new setting must be inserted at the matching position. The final
            // argument is always null here.
            return new RoutingStrategy(sameSideRouting, allowUTurns, allowFerries, useTollRoads, allowEstimatedResult,
                customRoutingAccessKeys, navigoUri, navigoConfigId, null);
        }

        public override void WriteJson(JsonWriter writer, RoutingStrategy value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // Each setting is written only when IsResolved is true, and then as its ResolvedValue.
            // Unresolved settings leave no property behind.
            if (value.SameSideRouting.IsResolved)
            {
                writer.WritePropertyName(SameSideRoutingJsonName);
                serializer.Serialize(writer, value.SameSideRouting.ResolvedValue);
            }

            if (value.AllowUTurns.IsResolved)
            {
                writer.WritePropertyName(AllowUTurnsJsonName);
                serializer.Serialize(writer, value.AllowUTurns.ResolvedValue);
            }

            if (value.AllowFerries.IsResolved)
            {
                writer.WritePropertyName(AllowFerriesJsonName);
                serializer.Serialize(writer, value.AllowFerries.ResolvedValue);
            }

            if (value.UseTollRoads.IsResolved)
            {
                writer.WritePropertyName(UseTollRoadsJsonName);
                serializer.Serialize(writer, value.UseTollRoads.ResolvedValue);
            }

            if (value.AllowEstimatedResult.IsResolved)
            {
                writer.WritePropertyName(AllowEstimatedResultJsonName);
                serializer.Serialize(writer, value.AllowEstimatedResult.ResolvedValue);
            }

            // The key list is serialized as a whole by the serializer, giving the JSON array that
            // ReadJson reads back.
            if (value.CustomRoutingAccessKeys.IsResolved)
            {
                writer.WritePropertyName(CustomRoutingAccessKeysJsonName);
                serializer.Serialize(writer, value.CustomRoutingAccessKeys.ResolvedValue);
            }

            // The write order differs from the read order. This does no harm because ReadJson
            // looks each property up by name.
            if (value.NavigoConfigId.IsResolved)
            {
                writer.WritePropertyName(NavigoConfigIdJsonName);
                serializer.Serialize(writer, value.NavigoConfigId.ResolvedValue);
            }

            if (value.NavigoUri.IsResolved)
            {
                writer.WritePropertyName(NavigoUriJsonName);
                serializer.Serialize(writer, value.NavigoUri.ResolvedValue);
            }
            writer.WriteEndObject();
        }
    }
}
